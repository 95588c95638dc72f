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
            Assert.True(triggers.CheckTrigger("title_done"));
        }
    }
}
