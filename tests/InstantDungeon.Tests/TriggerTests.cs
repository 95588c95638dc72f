/*
 * Uses a new TriggerAndEventSystem in each test, so nothing here touches Engine's shared triggers.
 */
using aldeTor.Triggers;
using Xunit;

namespace InstantDungeon.Tests
{
    public class TriggerTests
    {
        [Fact]
        public void SetTriggerIsSeenByCheckTrigger()
        {
            TriggerAndEventSystem triggers = new TriggerAndEventSystem();
            triggers.SetTrigger("Title_Done");
            // Trigger names match without regard to case: "Title_Done" is found as "title_done".
            Assert.True(triggers.CheckTrigger("title_done"));
        }

        [Fact]
        public void AnEventAddedByACallbackFiresOnce()
        {
            TriggerAndEventSystem triggers = new TriggerAndEventSystem();
            int fired = 0;
            // The outer callback adds a second event on "go" while SetTrigger is running. That
            // inner event is counted exactly once.
            triggers.AddTriggerEvent("go", 1, (trigger, e, args) =>
                triggers.AddTriggerEvent("go", 0, (t2, e2, a2) => fired++, null), null);
            triggers.SetTrigger("go");
            Assert.Equal(1, fired);
        }
    }
}
