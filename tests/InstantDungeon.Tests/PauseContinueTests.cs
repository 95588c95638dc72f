/*
 * Drives the shared game fixture through pausing, quitting to the title and continuing a saved
 * run, judging each step by engine triggers, clock deltas, scene lookups and the player record. A
 * pause is recognised by the "paused" trigger and by the "default" clock reporting a zero loop
 * delta while the "main" clock keeps counting. WaitWhilePaused and DefaultClockDelta let a test
 * step frames until the unpause lands and then sample the default clock over real elapsed time.
 * Each test starts its own run with NewGame, because the "game" collection shares one engine
 * between test classes.
 */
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
    /// Esc during play (scene pause), quit from the pause menu, and continue from the title with the
    /// run that the level start saved into save.dat.
    /// </summary>
    [Collection("game")]
    public class PauseContinueTests
    {
        /// <summary>
        /// Shared fixture that owns the running engine; Frames, Key and the other helpers step its
        /// loop.
        /// </summary>
        readonly GameFixture game;

        public PauseContinueTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Steps at most 10 frames while "paused" is still set, then fails if it is, so a resume
        /// has to clear the trigger within ten frames.
        /// </summary>
        void WaitWhilePaused()
        {
            for (int i = 0; i < 10 && Engine.triggers.CheckTrigger("paused"); i++)
                game.Frames(1);
            Assert.False(Engine.triggers.CheckTrigger("paused"));
        }

        /// <summary>
        /// Sleeps 20 ms before a frame so a running clock has real time to report; a zero delta
        /// after that means the "default" clock is stopped.
        /// </summary>
        uint DefaultClockDelta()
        {
            Thread.Sleep(20);
            game.Frames(1);
            return Engine.clocks.GetLoopDelta("default");
        }

        [Fact]
        public void PauseStopsTheDefaultClockAndResumeRestartsIt()
        {
            game.NewGame(0);
            game.Key(SceptreeKeyCode.Escape);
            Assert.True(Engine.triggers.CheckTrigger("paused"));
            SimpleTextMenuLayoutObject menu = null;
            Assert.True(Scene.FindSceneActor<SimpleTextMenuLayoutObject>("pause_menu", ref menu));
            // Even after the 20 ms sleep the default clock reads 0, while the main clock below
            // still advances, so the pause stops only the default clock.
            Assert.Equal(0u, DefaultClockDelta());
            Assert.True(Engine.clocks.GetLoopDelta("main") > 0);

            // RESUME on the menu
            game.Key(SceptreeKeyCode.Return);
            // Return picks the first menu item, and the unpause may take several frames to clear
            // the trigger.
            WaitWhilePaused();
            Assert.True(DefaultClockDelta() > 0);
            // The same ref variable is reused; the lookup failing shows the pause menu actor was
            // removed on resume.
            Assert.False(Scene.FindSceneActor<SimpleTextMenuLayoutObject>("pause_menu", ref menu));

            // a second Esc resumes too
            game.Key(SceptreeKeyCode.Escape);
            // The first Esc has paused again; the second Esc below must resume without using the
            // menu.
            Assert.Equal(0u, DefaultClockDelta());
            game.Key(SceptreeKeyCode.Escape);
            WaitWhilePaused();
            Assert.True(DefaultClockDelta() > 0);
            // After two pause and resume rounds the game state is still PlayingGame.
            Assert.Equal(GameState.PlayingGame, Game.state);
        }

        [Fact]
        public void QuitFromPauseGoesBackToTheTitle()
        {
            game.NewGame(0);
            // level 2: the run is saved
            Game.NextLevel();
            game.Key(SceptreeKeyCode.Escape);
            // Down moves the selection from the first item to the second, and Return picks it,
            // which quits to the title.
            game.Key(SceptreeKeyCode.Down);
            game.Key(SceptreeKeyCode.Return);
            game.WaitForState(GameState.TitleScreen);
            SceneObject scene = null;
            // Only the title scene remains among the engine's top-level objects; the dungeon and
            // pause scenes are gone.
            Assert.True(Engine.objects.FindKid<SceneObject>("title", ref scene, 0));
            Assert.False(Engine.objects.FindKid<SceneObject>("dungeon", ref scene, 0));
            Assert.False(Engine.objects.FindKid<SceneObject>("pause", ref scene, 0));
            // The default clock runs again on the title, so quitting does not leave the pause's
            // clock stop in place.
            Assert.True(DefaultClockDelta() > 0);
            // the quit keeps the saved run: the title offers continue
            TopMenuObject menu = null;
            Assert.True(Scene.FindSceneActor<TopMenuObject>("top_menu", ref menu));
            Assert.Equal(3, menu.item_count);
        }

        [Fact]
        public void ContinueRestoresTheRunSavedInSaveDat()
        {
            // The score, lives and power-up are set to values a new game would not give, so
            // finding them after continue shows they came from the save.
            PlayerRecord pr = game.NewGame(0);
            pr.score = 1234;
            pr.lives = 2;
            pr.current_powerup = PowerUpType.Knife;
            // the start of level 2 saves the run
            Game.NextLevel();
            Assert.Equal(2, pr.current_level);

            // read back from the file, then CONTINUE (item 0 again) on the title
            Game.save_data = new GameSaveData();
            // A fresh GameSaveData has nothing from memory, so a successful Load and a valid
            // continue_data can only come from the file written at the start of level 2.
            Assert.True(Game.save_data.Load());
            Assert.True(Game.save_data.continue_data.valid);
            game.Title();
            TopMenuObject menu = null;
            Assert.True(Scene.FindSceneActor<TopMenuObject>("top_menu", ref menu));
            Assert.Equal(3, menu.item_count);
            // With three items on the menu, Return on the first item is continue.
            game.Key(SceptreeKeyCode.Return);
            game.WaitForState(GameState.PlayingGame);

            // The record is fetched again rather than reusing pr, so the checks read whatever
            // record continue put in place.
            pr = Game.GetPlayerRecord(0);
            Assert.Equal(PlayMode.ActionRecipe, pr.play_mode);
            Assert.Equal(2, pr.current_level);
            Assert.Equal(1234, pr.score);
            Assert.Equal(2, pr.lives);
            Assert.Equal(PowerUpType.Knife, pr.current_powerup);
        }
    }
}
