/*
 * Drives the whole game through the shared GameFixture in the "game" collection. The tests press
 * keys, step frames, and check triggers, scene actors and the player record. Each test starts from
 * game.Title or game.NewGame because the fixture's game state carries over between tests.
 */
using System.IO;
using aldeTor;
using aldeTor.GameObjects;
using aldeTor.Input;
using GamePlay;
using Xunit;

namespace InstantDungeon.Tests
{
    [Collection("game")]
    public class TitleTests
    {
        readonly GameFixture game;

        public TitleTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void TitleMenuSetsTheChosenItemAndEscQuits()
        {
            // no saved game: continue is dropped, so a down and an action choose options
            Game.save_data.continue_data.valid = false;
            game.Title();
            Assert.Equal(GameState.TitleScreen, Game.state);
            Assert.True(Engine.triggers.CheckTrigger("top_on"));
            TopMenuObject menu = null;
            Assert.True(aldeTor.Scenes.Scene.FindSceneActor<TopMenuObject>("top_menu", ref menu));
            Assert.Equal(2, menu.item_count);
            game.Key(SceptreeKeyCode.Down);
            game.Key(SceptreeKeyCode.Return);
            Assert.True(game.FramesUntil("options_on", 5));
            // Opening options turns off the top menu's trigger.
            Assert.False(Engine.triggers.CheckTrigger("top_on"));

            // Esc on the top menu: quit, quit_game, and the main loop's quit input
            game.Title();
            game.Key(SceptreeKeyCode.Escape);
            Assert.True(game.FramesUntil("quit_game", 10));
            game.Frames(2);
            // The quit shows up either as a pressed game input or as a held hardware input.
            Assert.True(Engine.input.game_input.quit.pressed > 0 || Engine.input.hw_input.quit.held > 0);
        }

        [Fact]
        public void ASaveThatCantBeWrittenShowsTheSaveErrorBoxUntilConfirmed()
        {
            PlayerRecord pr = game.NewGame(0);
            // a folder where save.dat should be: the save at the next level's start fails
            string save = Path.Combine(GameFixture.UserDir, "Instant Dungeon", "save.dat");
            File.Delete(save);
            Directory.CreateDirectory(save);
            try
            {
                // Picking up the key before using the door moves the player to level 2, where the
                // save is tried.
                game.MovePlayerOnto(GameFixture.Actor<GameSpriteObject>("key"));
                game.Frames(1);
                game.MovePlayerOnto(GameFixture.Actor<DoorObject>("door"));
                Assert.True(game.FramesUntil("save_error_on", 200));
                Assert.Equal(2, pr.current_level);
                game.Frames(5);
                UiTextBoxObject box = GameFixture.Actor<UiTextBoxObject>("save_error_box");
                // Return is pressed up to 400 times until the error trigger clears.
                for (int i = 0; i < 400 && Engine.triggers.CheckTrigger("save_error_on"); i++)
                    game.Key(SceptreeKeyCode.Return);
                Assert.False(Engine.triggers.CheckTrigger("save_error_on"));
                Assert.True(box.dead);
            }
            finally
            {
                Directory.Delete(save);
            }
        }
    }
}
