/*
 * Checks the script system by attaching scripts to ScriptObjects and watching Engine.triggers, the
 * one trigger table all these tests share. The scripts come from the test bank or are written as
 * loose files and loaded. Each frame is run through Loop or KidsLoop, and a test passes when the
 * expected triggers are set or left clear. Run, and the bank scripts, need TestData.LoadBank to
 * have built the temp bank folder.
 */
using System.IO;
using System.Threading.Tasks;
using aldeTor;
using aldeTor.GameObjects;
using aldeTor.Scripting;
using Xunit;

namespace InstantDungeon.Tests
{
    public class ScriptTests
    {
        [Fact]
        public void BankScriptRunsOnItsObjectAndAnswersTriggers()
        {
            // LoadBank puts the bank into Engine.assets so that SetScript can find "Intro" by
            // name. A later call only returns the cached folder.
            TestData.LoadBank();
            GameObject root = new GameObject();
            ScriptObject intro = null;
            root.CreateKid<ScriptObject>(ref intro);
            Assert.True(intro.SetScript("Intro"));

            // One frame runs Intro up to its trigger_wait on intro_b, so intro_a is set but
            // intro_c is not yet.
            root.KidsLoop(16);
            Assert.True(Engine.triggers.CheckTrigger("intro_a"));
            Assert.False(Engine.triggers.CheckTrigger("intro_c"));

            // The trigger_event that Intro registered answers as soon as intro_ping is set, with
            // no frame in between.
            Engine.triggers.SetTrigger("intro_ping");
            Assert.True(Engine.triggers.CheckTrigger("intro_pong"));

            // Once intro_b is set, the next frame gets past the wait and reaches trigger_set
            // intro_c.
            Engine.triggers.SetTrigger("intro_b");
            root.KidsLoop(16);
            Assert.True(Engine.triggers.CheckTrigger("intro_c"));
        }

        [Fact]
        public void LoopWaitsJumpsAndExits()
        {
            // The engine name is unknown, yet the object still gets a GameScriptEngine (checked
            // below). The lines after exit never run, but both trigger_event lines are registered.
            string file = TestData.Write(Path.GetDirectoryName(TestData.LoadBank()) + "/loose/Flow.txt",
                "scriptengine NoSuchEngine\n" +
                "// sleeps, then spins on a branch until s_stop is set\n" +
                "sleep 100\n" +
                "trigger_set s_slept\n" +
                "label again\n" +
                "trigger_branch s_stop, out\n" +
                "goto again\n" +
                "label out\n" +
                "exit\n" +
                "trigger_set s_never\n" +
                "trigger_event s_pre trigger_set s_pre_seen\n" +
                "trigger_event s_pre trigger_set s_pre_seen2\n");
            Script script = new Script();
            Assert.True(script.Load(file));
            // The script name comes from the file name in lower case: Flow.txt gives "flow".
            Assert.Equal("flow", script.name);

            // an event whose trigger is already set fires when the script is set
            Engine.triggers.SetTrigger("s_pre");
            ScriptObject obj = new ScriptObject();
            Assert.True(obj.SetScript(script));
            Assert.IsType<GameScriptEngine>(obj.script_engine);
            Assert.True(Engine.triggers.CheckTrigger("s_pre_seen"));
            Assert.True(Engine.triggers.CheckTrigger("s_pre_seen2"));

            // After 60 ms the sleep of 100 is still running. The second 60 ms frame passes it and
            // then spins on the goto.
            obj.Loop(60);
            Assert.False(Engine.triggers.CheckTrigger("s_slept"));
            // the goto loop never waits; the per-frame cap returns anyway
            Assert.True(Task.Run(() => obj.Loop(60)).Wait(5000), "the frame did not return");
            Assert.True(Engine.triggers.CheckTrigger("s_slept"));
            // While it spins, the script still points at a live instruction.
            Assert.True(obj.script_engine.current_instruction >= 0);

            Engine.triggers.SetTrigger("s_stop");
            obj.Loop(1);
            // exit leaves current_instruction at -1.
            Assert.Equal(-1, obj.script_engine.current_instruction);
            // A finished script runs nothing more, so the trigger_set after exit never happens.
            obj.Loop(1);
            Assert.False(Engine.triggers.CheckTrigger("s_never"));
        }

        /// <summary>
        /// Writes text to loose/&lt;name&gt;.txt, loads it, and attaches it as a new kid of parent.
        /// set_field and vel in these scripts act on that parent and on its other kids.
        /// </summary>
        static ScriptObject Run(string name, string text, GameObject parent)
        {
            Script script = new Script();
            Assert.True(script.Load(TestData.Write(Path.GetDirectoryName(TestData.LoadBank()) + "/loose/" + name + ".txt", text)));
            ScriptObject obj = null;
            parent.CreateKid<ScriptObject>(ref obj);
            Assert.True(obj.SetScript(script));
            return obj;
        }

        [Fact]
        public void ALoopedWaitWaitsItsFullCountEachTime()
        {
            // the loop jumps back onto the sloop, which then waits its three frames again
            ScriptObject obj = Run("Count", "do 2\nsloop 3\nloop\ntrigger_set c_done\n", new GameObject());
            for (int i = 0; i < 6; i++)
                obj.Loop(16);
            Assert.False(Engine.triggers.CheckTrigger("c_done"));
            obj.Loop(16);
            Assert.True(Engine.triggers.CheckTrigger("c_done"));
        }

        [Fact]
        public void HandlersTakeEachArgumentAsWritten()
        {
            GameObject parent = new GameObject();
            VelocityObject velobj = null;
            parent.CreateKid<VelocityObject>(ref velobj);
            // a "!" waits for that trigger alone to be clear; a field or axis with no value is left
            Engine.triggers.SetTrigger("w_a");
            ScriptObject obj = Run("Args",
                "trigger_wait !w_a, w_b\n" +
                "set_field name, moved, hide\n" +
                "vel set, trans, x, 5, y\n" +
                "trigger_set w_done\n", parent);
            obj.Loop(16);
            Assert.False(Engine.triggers.CheckTrigger("w_done"));
            Engine.triggers.SetTrigger("w_b");
            obj.Loop(16);
            Assert.True(Engine.triggers.CheckTrigger("w_done"));
            // set_field wrote "moved" into the parent's name, and the trailing hide changed
            // nothing that is checked here.
            Assert.Equal("moved", parent.name);
            // vel set the sibling's trans x to 5, and the y with no value is left as it was.
            Assert.Equal(5f, velobj.trans.val.x);
        }
    }
}
