/*
 * Program entry. On the "sdl" platform, Main runs EncryptionHelpers.XorDir on the data and shader
 * folders from ../edat into a temp directory and points the engine at them. It then hands GameMain
 * to Engine.Go, and afterwards removes the temp directory unless a restart was requested. GameMain
 * fixes the thread culture, configures and sets up the engine, loads config and scores, loads
 * asset banks and runs the loop until quit is pressed.
 */
using System;
using System.IO;
using System.Globalization;
using System.Threading;
using aldeTor;
using aldeTor.Assets;
using aldeTor.Helpers;
using aldeTor.Scripting;
using aldeTor.GameObjects;
using GamePlay;

namespace instantdungeon {
    public class AppMain
    {
        public static string key = "<DATA_XOR_KEY>";

        public static void GameMain(string[] args)
        {
     		// CurrentCulture is per thread, so it is set here again for whichever thread Engine.Go
     		// runs this on. This keeps number and bool parsing independent of the machine locale.
     		Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

            Engine.debug = false;

            Game.video_settings.Load();

            Engine.Setup_SetGameName("Instant Dungeon!");
            Engine.Setup_SetFullscreen(Game.video_settings.fullscreen);
            Engine.Setup_SetScreenSize(Game.video_settings.screen_width, Game.video_settings.screen_height);
            Engine.render.Setup_SetRenderPipeline("deferred2d_sans_normals");
            Engine.render.Setup_SetDfltTextureFilterMode(dornenoTextureFilterMode.dornenoTFM_LINEAR);
            // The Setup_ calls above configure the engine and must come before Engine.Setup.
            Engine.Setup();

            Game.LoadConf();
            Game.HighScoreInit();

            // The progress callback uses the "loading" texture asset, so it is set only after that
            // bank has loaded.
            Engine.SetLoadingProgressCB(null);
            Engine.Initialize();
            Engine.assets.LoadAssetBank("loading");
            Engine.SetLoadingProgressCB(Engine.render.BaseLoadingProgressCB);
            Engine.render.SetBaseLoadingProgressCBTextureAsset("loading");

            Engine.assets.LoadAssetBank("perm");

            Game.Initialize();
            Game.Start();
            // Each pass advances the engine, then hands the game the "main" clock's loop delta.
            while(Engine.input.game_input.quit.pressed == 0) {
                Engine.Loop();
                Game.Loop(Engine.clocks.GetLoopDelta("main"));
            }
            Engine.Final();
        }

        public static void Main(string[] args) {

            string extract_path = "/tmp/idungeon";
            string data_dir = "/tmp/idungeon/data";
            string shaders_dir = "/tmp/idungeon/shaders";
            bool unpack = true;
            bool use_render_thread = true;

            // Either argument may come first, so skip_unpack and record go together.
            foreach (string arg in args) {
                if (arg.Equals("skip_unpack"))
                    unpack = false;

                if (arg.Equals("record"))
                    use_render_thread = false;
            }

     		Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");

            // on *nix systems unpack /data and /shaders to a temp directory
            if (Engine.platform.Equals("sdl")) {
                if (unpack) {
                    Console.WriteLine("Unpacking data...");

                    try {
                        // Removes leftovers from an earlier run. The error raised when nothing is
                        // there is ignored.
                        Directory.Delete(extract_path, true);
                    } catch {
                    }

                    try {
                        Directory.CreateDirectory("/tmp");
                        Directory.CreateDirectory(extract_path);
                    } catch {
                    }

                    // The source paths are relative to the working directory.
                    EncryptionHelpers.XorDir(key, "../edat/data", data_dir, true);
                    EncryptionHelpers.XorDir(key, "../edat/shaders", shaders_dir, true);
                }
                Engine.Setup_SetPath(data_dir, shaders_dir);
            }

            Engine.Go(GameMain, args, use_render_thread);

            //and delete it when done
            if (Engine.platform.Equals("sdl")) {
                try {
                    // The extracted files are left in place when Game.restart_on_exit is set.
                    if (!Game.restart_on_exit)
                        Directory.Delete(extract_path, true);
                } catch {
                }
            }

            Game.Final();

        }
    }
}
