/*
 * Tests of the engine's asset bank and of the helpers built on it. Most tests first call
 * TestData.LoadBank, which fills the shared Engine.assets and returns a path whose folder the save
 * test writes under. The tests check lookup by name and type, scene playback that sets a global
 * trigger, save and load round trips of scenes and scripts, reflection field paths, and animation
 * key order. Span and Fields are fixtures for the field-path test only.
 */
using System.Collections.Generic;
using System.IO;
using aldeTor;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Helpers;
using aldeTor.Scripting;
using Xunit;

namespace InstantDungeon.Tests
{
    public class AssetTests
    {
        [Fact]
        public void SceneFromLoadedBankPlaysItsActorWithTheScenesScript()
        {
            TestData.LoadBank();
            GameObject root = new GameObject();
            SceneObject scene = null;
            // The new child comes back through the ref, so scene is not null after this call.
            root.CreateKid<SceneObject>(ref scene);

            Assert.True(scene.SetScene("LEVEL1"));
            Assert.True(scene.Play());
            ScriptObject door = null;
            Assert.True(scene.FindKid<ScriptObject>("door", ref door));
            // A single 16 ms pass over the root's kids must be enough for the door actor's script
            // to set the trigger, which is read back from the global Engine.triggers.
            root.KidsLoop(16);

            Assert.True(Engine.triggers.CheckTrigger("level1_door_ran"));
        }

        [Fact]
        public void FindByNameTypeAndScene()
        {
            TestData.LoadBank();
            AssetBank bank = Engine.assets;
            SpriteSheetAsset sheet = null;
            AnimationAsset anim = null;
            ScriptAsset script = null;
            SceneAsset scene = null;

            // one name, two types; names ignore case; a sheet without its texture still loads
            Assert.True(bank.Find<SpriteSheetAsset>("HERO", ref sheet));
            // Checks a value read from the file, not only that a match was found.
            Assert.Equal(8f, sheet.half_sprite_width);
            Assert.True(bank.Find<AnimationAsset>("hero", ref anim));
            Assert.Equal(200u, anim.length);

            // a miss, a wrong type, an empty or null name: false and the ref cleared
            Assert.False(bank.Find<SpriteSheetAsset>("nobody", ref sheet));
            Assert.Null(sheet);
            Assert.False(bank.Find<ScriptAsset>("hero", ref script));
            Assert.Null(script);
            // Finds hero first so anim is not null, which proves the empty-name miss on the next
            // line clears the ref.
            Assert.True(bank.Find<AnimationAsset>("hero", ref anim));
            Assert.False(bank.Find<AnimationAsset>("", ref anim));
            Assert.Null(anim);
            Assert.False(bank.Find<AnimationAsset>(null, ref anim));

            // a file that fails to load is left out; a folder with no asset class is skipped
            Assert.False(bank.Find<AnimationAsset>("broken", ref anim));
            Asset any = null;
            // Even the base type Asset finds nothing named thing, so that folder was not loaded
            // under any class.
            Assert.False(bank.Find<Asset>("thing", ref any));

            // global scripts, one subfolder deep; scene scripts only through their scene
            Assert.True(bank.Find<ScriptAsset>("intro", ref script));
            Assert.True(bank.Find<ScriptAsset>("outro", ref script));
            Assert.True(bank.Find<SceneAsset>("level1", ref scene));
            Assert.True(scene.GetScript("door", out script));
            Assert.Equal("door", script.script.name);
            // Scene scripts do not reach the global lookup, and the next line shows GetScript does
            // not fall back to global scripts.
            Assert.False(bank.Find<ScriptAsset>("door", ref script));
            Assert.False(scene.GetScript("intro", out script));

            // Add replaces the asset of the same type and name only
            AnimationAsset first = new AnimationAsset(), second = new AnimationAsset();
            first.name = second.name = "Outro";
            bank.Add(first);
            // The name Outro is stored with a capital letter and found as outro; the second Add
            // replaces the first, while the ScriptAsset named outro stays, so replacement is per
            // type.
            bank.Add(second);
            Assert.True(bank.Find<AnimationAsset>("outro", ref anim));
            Assert.Same(second, anim);
            Assert.True(bank.Find<ScriptAsset>("outro", ref script));

            Assert.False(bank.LoadAssetBank("no_such_bank"));
        }

        [Fact]
        public void ASavedSceneAndScriptLoadBackWithTheirScriptsAndTriggers()
        {
            // The saved files go in a saved folder next to the bank file that LoadBank returns.
            string dir = Path.GetDirectoryName(TestData.LoadBank()) + "/saved";
            SceneAsset level = null;
            Assert.True(Engine.assets.Find("level1", ref level));
            // Saving under the name copy writes the scene's scripts to copy/scripts, where the
            // door script is read back with trigger_set as its first instruction.
            Assert.True(level.scene.Save(dir, "copy"));
            Script door = new Script();
            Assert.True(door.Load(dir + "/copy/scripts/door.txt"));
            Assert.Equal("trigger_set", door.instructions[0].method);

            ScriptAsset intro = null;
            Assert.True(Engine.assets.Find("intro", ref intro));
            Assert.True(intro.script.Save(dir + "/intro.txt"));
            Script again = new Script();
            Assert.True(again.Load(dir + "/intro.txt"));
            Assert.Equal(intro.script.instructions.Count, again.instructions.Count);
            Assert.Single(again.trigger_events);
            Assert.Equal("intro_ping", again.trigger_events[0].trigger_name);
        }

        public struct Span
        {
            public int from, to;
        }

        /// <summary>
        /// order starts as 4, 7 so order[1] writes as 7; none and child stay null, so the writer
        /// has to pass a null array and a null nested Fields and still return true.
        /// </summary>
        public class Fields
        {
            public Span span;
            public Dictionary<string, int> counts = new Dictionary<string, int>();
            public List<int> order = new List<int> { 4, 7 };
            public int[] none;
            public Fields child;
        }

        [Fact]
        public void FieldPathsReachStructsAndSetKeysAgainAndEveryFieldIsWritten()
        {
            Fields fields = new Fields();
            // span is a struct, so the path setter has to write the changed copy back into fields
            // for the next line to see 3.
            Assert.True(ObjHelpers.SetFieldByString(fields, "span.to", "3"));
            Assert.Equal(3, fields.span.to);
            // an animation channel sets its cached field every frame
            ObjFieldSummary count = new ObjFieldSummary(fields, "counts[a]");
            Assert.True(count.SetValue("1"));
            // The same cached summary sets key a to 1 and then adds 1, giving 2.
            Assert.True(count.IncrementValue(1));
            Assert.Equal(2, fields.counts["a"]);

            Dictionary<string, string> written = null;
            // written starts as null and is passed by ref, so the call creates the dictionary; its
            // keys use the same path syntax the setters read.
            Assert.True(ObjHelpers.ObjFieldsToKeyValuePairs(fields, ref written, null, null));
            Assert.Equal("3", written["span.to"]);
            Assert.Equal("2", written["counts[a]"]);
            Assert.Equal("7", written["order[1]"]);
        }

        [Fact]
        public void AnimationKeysPlayInOrderAndHoldTheLastKey()
        {
            TestData.LoadBank();
            AnimationObject player = new AnimationObject();
            Assert.True(player.SetAnimation("hero", false, true));
            player.Update(50, false);
            Assert.Equal(0, player.current_key);
            Assert.Equal(5f, player.current_vals["trans.val.x"]);
            player.Update(150, false);
            Assert.Equal(1, player.current_key);
            Assert.False(player.done);
            // The hero animation has length 200 (checked in FindByNameTypeAndScene); after this
            // update it is done, and x holds the last key's 10 instead of going back to the first
            // key.
            player.Update(250, false);
            Assert.True(player.done);
            Assert.Equal(10f, player.current_vals["trans.val.x"]);
        }
    }
}
