/*
 * Reads the deferred2d_sans_normals render pipeline's text files from the repository and checks
 * what they parse to, with no GL context. Render targets are read as key=value files straight into
 * RenderTarget fields; render layers go through a dictionary and ObjHelpers into RenderLayer. The
 * render script is loaded as a ScriptAsset and attached to a ScriptObject, and each of its
 * instructions is matched to a method on the script engine that was chosen.
 */
using System.Collections.Generic;
using System.IO;
using aldeTor;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Helpers;
using aldeTor.Render;
using aldeTor.Scripting;
using Xunit;

namespace InstantDungeon.Tests
{
    /// <summary>
    /// The deferred2d_sans_normals pipeline data, read the way RenderSystem.Load reads it, without
    /// the GL work.
    /// </summary>
    public class RenderDataTests
    {
        /// <summary>
        /// Pipeline folder under the repository root, found through TestData.
        /// </summary>
        static string Pipeline()
        {
            return Path.Combine(TestData.RepoRoot(), "data/render_pipelines/deferred2d_sans_normals");
        }

        [Fact]
        public void FramebufferTargetIsTheScreen()
        {
            RenderTarget rt = new RenderTarget();
            // Each key=value line of the file sets the matching RenderTarget field.
            Assert.True(FileHelpers.LoadKeyValuePairs(Pipeline() + "/render_targets/framebuffer.txt", "=", rt));
            Assert.False(rt.offscreen);
            // The on-screen target takes the screen's size on Initialize, not from the file.
            rt.Initialize();
            Assert.Equal(Engine.ScreenWidth, rt.width);
            Assert.Equal(Engine.ScreenHeight, rt.height);
        }

        [Fact]
        public void OffscreenTargetsLayersAndScriptLoad()
        {
            string dir = Pipeline();
            // Every offscreen target must be 480 by 272 with a single named Rgba8 surface and no
            // depth.
            foreach (string name in new[] { "diffuse", "lightbuffer", "final" })
            {
                RenderTarget rt = new RenderTarget();
                Assert.True(FileHelpers.LoadKeyValuePairs(dir + "/render_targets/" + name + ".txt", "=", rt));
                Assert.True(rt.offscreen, name);
                Assert.Equal(480, rt.width);
                Assert.Equal(272, rt.height);
                Assert.Equal(1, rt.surface_count);
                Assert.False(string.IsNullOrEmpty(rt.surface_names[0]), name);
                Assert.Equal(RenderTargetFormat.Rgba8, rt.surface_formats[0]);
                Assert.False(rt.has_depth);
            }

            foreach (string name in new[] { "main", "ui", "debug" })
            {
                // Layers are read into a dictionary first and then copied onto RenderLayer fields,
                // unlike targets, which load directly.
                Dictionary<string, string> dict = new Dictionary<string, string>();
                Assert.True(FileHelpers.LoadKeyValuePairs(dir + "/render_layers/" + name + ".txt", "=", ref dict));
                RenderLayer rl = new RenderLayer();
                ObjHelpers.KeyValuePairsToObjFields(dict, rl);
                RenderList list;
                // Each layer must have a "main" render list that accepts by default and sorts
                // LesserZ.
                Assert.True(rl.render_lists.TryGetValue("main", out list), name);
                Assert.True(list.default_accept);
                Assert.Equal(RenderListSortOrder.LesserZ, list.sortorder);
            }

            ScriptAsset script = new ScriptAsset();
            script.src_filename = dir + "/render_script.txt";
            Assert.True(script.Initialize());
            ScriptObject obj = new ScriptObject();
            // SetScript picks the engine type, and for this script it must be
            // GameRenderScriptEngine.
            Assert.True(obj.SetScript(script));
            Assert.IsType<GameRenderScriptEngine>(obj.script_engine);
            // Every instruction except "scriptengine" must name a public method on that engine
            // type, or GetMethod returns null and the test fails.
            foreach (ScriptInstruction instruction in script.script.instructions)
                if (instruction.method != "scriptengine")
                    Assert.NotNull(obj.script_engine.GetType().GetMethod(instruction.method));
        }
    }
}
