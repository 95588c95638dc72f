using System;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using aldeTor;
using aldeTor.GameObjects;
using aldeTor.Input;
using aldeTor.Scenes;
using GamePlay;
using Xunit;

namespace InstantDungeon.Tests
{
    /// <summary>
    /// Starts the whole program once, the way AppMain.GameMain does (render thread, window, mixer, the
    /// loading and perm banks of the repository's data, Game.Initialize, Game.Start), with a user folder of
    /// its own. The test thread then takes the CPU thread's place and runs frames.
    /// </summary>
    public class GameFixture : IDisposable
    {
        public static string UserDir;

        public GameFixture()
        {
            string root = TestData.RepoRoot();
            UserDir = Path.Combine(Path.GetTempPath(), "idgame_" + System.Diagnostics.Process.GetCurrentProcess().Id);
            if (Directory.Exists(UserDir))
                Directory.Delete(UserDir, true);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", UserDir);

            ManualResetEvent ready = new ManualResetEvent(false);
            Exception failure = null;
            Thread render_thread = new Thread(() => Engine.Go(args => {
              try {
                Thread.CurrentThread.CurrentCulture = CultureInfo.CreateSpecificCulture("en-US");
                Game.video_settings.Load();
                Engine.Setup_SetGameName("Instant Dungeon!");
                Engine.Setup_SetFullscreen(false);
                Engine.Setup_SetScreenSize(480, 272);
                Engine.render.Setup_SetRenderPipeline("deferred2d_sans_normals");
                Engine.Setup_SetPath(root + "/data", root + "/shaders");
                Engine.Setup();
                Game.LoadConf();
                Game.HighScoreInit();
                Engine.SetLoadingProgressCB(null);
                Engine.Initialize();
                Engine.assets.LoadAssetBank("loading");
                Engine.assets.LoadAssetBank("perm");
                Game.Initialize();
                Game.Start();
              } catch (Exception e) {
                failure = e;
              }
                ready.Set();
            }, new string[0], true));
            render_thread.IsBackground = true;
            render_thread.Start();
            Assert.True(ready.WaitOne(120000), "the game did not start");
            Assert.Null(failure);
            Frames(2);
        }

        /// <summary>
        /// Runs n frames of AppMain's main loop.
        /// </summary>
        public void Frames(int n)
        {
            for (int i = 0; i < n; i++)
            {
                Engine.Loop();
                Game.Loop(Engine.clocks.GetLoopDelta("main"));
            }
        }

        /// <summary>
        /// Back to a fresh title screen, as after a quit from play.
        /// </summary>
        public void Title()
        {
            aldeTor.GameObjects.SceneObject scene = null;
            while (Engine.objects.FindKid<aldeTor.GameObjects.SceneObject>("title", ref scene))
                scene.Kill();
            Game.StartTitle();
            Frames(5);
        }

        /// <summary>
        /// Runs frames until the trigger is set, at most max frames; true if it was set.
        /// </summary>
        public bool FramesUntil(string trigger, int max)
        {
            for (int i = 0; i < max && !Engine.triggers.CheckTrigger(trigger); i++)
                Frames(1);
            return Engine.triggers.CheckTrigger(trigger);
        }

        /// <summary>
        /// A key press and release, queued as the SDL key handlers queue them, one frame each.
        /// </summary>
        public void Key(SceptreeKeyCode key)
        {
            KeyEvent(key, true);
            KeyEvent(key, false);
        }

        /// <summary>
        /// A key pressed (and held) or released, then one frame.
        /// </summary>
        public void KeyEvent(SceptreeKeyCode key, bool press)
        {
            Digital digital = Engine.input.hw_input.keyboard.keys[(int)key];
            MethodInfo log_event = typeof(InputSystem).GetMethod("LogEvent", BindingFlags.NonPublic | BindingFlags.Instance);
            log_event.Invoke(Engine.input, new object[] { digital, press ? InputEventType.Press : InputEventType.Release });
            Frames(1);
        }

        /// <summary>
        /// A new game from the title: PLAY, then the mode that many steps right of arcade, then action.
        /// </summary>
        public PlayerRecord NewGame(int steps)
        {
            Game.save_data.continue_data.valid = false;
            Title();
            Key(SceptreeKeyCode.Return);
            Assert.True(FramesUntil("select_active", 5));
            for (int i = 0; i < steps; i++)
                Key(SceptreeKeyCode.Right);
            Key(SceptreeKeyCode.Return);
            WaitForState(GameState.PlayingGame);
            Frames(2);
            return Game.GetPlayerRecord(0);
        }

        public void WaitForState(GameState state)
        {
            for (int i = 0; i < 1000 && Game.state != state; i++)
                Frames(1);
            Assert.Equal(state, Game.state);
        }

        public static T Actor<T>(string name) where T : GameObject
        {
            T actor = null;
            Assert.True(Scene.FindSceneActor<T>(name, ref actor), name);
            return actor;
        }

        public void MovePlayerOnto(GameSpriteObject target)
        {
            Actor<PlayerObject>("player").mat.Trans(target.center.x, target.center.y, 20);
            Frames(1);
        }

        public void Dispose()
        {
            Engine.Final();
        }
    }

    [CollectionDefinition("game")]
    public class GameCollection : ICollectionFixture<GameFixture>
    {
    }
}
