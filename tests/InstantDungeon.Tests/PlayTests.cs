using aldeTor;
using aldeTor.GameObjects;
using aldeTor.Input;
using aldeTor.Scenes;
using GamePlay;
using Xunit;

namespace InstantDungeon.Tests
{
    /// <summary>
    /// New games from the title's game select menu, and a dungeon level played through the
    /// program's own loop (GameFixture); the player is moved by hand onto what he should touch.
    /// </summary>
    [Collection("game")]
    public class PlayTests
    {
        readonly GameFixture game;

        public PlayTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// PLAY on the title, then the mode that many steps right of arcade, then action.
        /// </summary>
        void ChooseMode(int steps)
        {
            Game.save_data.continue_data.valid = false;
            game.Title();
            game.Key(SceptreeKeyCode.Return);
            Assert.True(game.FramesUntil("select_active", 5));
            for (int i = 0; i < steps; i++)
                game.Key(SceptreeKeyCode.Right);
            game.Key(SceptreeKeyCode.Return);
        }

        PlayerRecord NewGame(int steps)
        {
            ChooseMode(steps);
            for (int i = 0; i < 200 && Game.state == GameState.TitleScreen; i++)
                game.Frames(1);
            Assert.Equal(GameState.PlayingGame, Game.state);
            game.Frames(2);
            return Game.GetPlayerRecord(0);
        }

        static T Actor<T>(string name) where T : GameObject
        {
            T actor = null;
            Assert.True(Scene.FindSceneActor<T>(name, ref actor), name);
            return actor;
        }

        void MovePlayerOnto(GameSpriteObject target)
        {
            PlayerObject player = Actor<PlayerObject>("player");
            player.mat.Trans(target.center.x, target.center.y, 20);
            game.Frames(1);
        }

        [Fact]
        public void EachModeStartsAtItsLevelWithItsLives()
        {
            PlayerRecord pr = NewGame(0);
            Assert.Equal(PlayMode.ActionRecipe, pr.play_mode);
            Assert.Equal(1, pr.current_level);
            Assert.Equal(1, pr.lives);
            Assert.Equal(1f, Actor<AmbientLightObject>("ambient").ambient.intensity);

            pr = NewGame(2);
            Assert.Equal(PlayMode.BossBlend, pr.play_mode);
            Assert.Equal(5, pr.current_level);
            Assert.Equal(LevelType.Dragon, pr.level_type);

            pr = NewGame(3);
            Assert.Equal(PlayMode.DarkRoast, pr.play_mode);
            Assert.Equal(Game.conf.darkroast_start_level + 1, pr.current_level);
            Assert.Equal(0f, Actor<AmbientLightObject>("ambient").ambient.intensity);

            pr = NewGame(4);
            Assert.Equal(PlayMode.SoulSuccor, pr.play_mode);
            Assert.Equal(Game.conf.soulsuccor_start_level + 1, pr.current_level);

            pr = NewGame(6);
            Assert.Equal(PlayMode.WeakSauce, pr.play_mode);
            Assert.Equal(1, pr.current_level);
            Assert.Equal(3, pr.lives);

            // practice opens the practice menu, whose start sets practice
            ChooseMode(5);
            Assert.True(game.FramesUntil("practice_on", 5));
            Engine.triggers.SetTrigger("practice");
            Assert.True(game.FramesUntil("new_level", 200));
            pr = Game.GetPlayerRecord(0);
            Assert.Equal(PlayMode.Practice, pr.play_mode);
            Assert.Equal(1, pr.practice_round);
        }

        [Fact]
        public void TheKeyOpensTheDoorToTheNextLevel()
        {
            PlayerRecord pr = NewGame(0);
            DoorObject door = Actor<DoorObject>("door");
            Assert.False(door.open);

            MovePlayerOnto(Actor<GameSpriteObject>("key"));
            Assert.Equal(1, pr.keys);
            game.Frames(1);
            Assert.True(door.open);

            MovePlayerOnto(door);
            Assert.True(Game.switch_level);
            for (int i = 0; i < 200 && pr.current_level == 1; i++)
                game.Frames(1);
            Assert.Equal(2, pr.current_level);
            Assert.Equal(0, pr.keys);
            // the new level starts where the player left, facing the same way
            Assert.Equal(door.face_dir, pr.entry_dir);
        }

        [Fact]
        public void AMonstersTouchEndsArcadeAndCostsALifeInWeakSauce()
        {
            PlayerRecord pr = NewGame(0);
            Engine.triggers.SetTrigger("new_skeleton");
            game.Frames(1);
            MovePlayerOnto(Actor<WandererObject>("skeleton"));
            Assert.Equal(0, pr.lives);
            Assert.Equal(GameState.GameOver, Game.state);
            Assert.True(game.FramesUntil("gameover", 2));
            // the game over text waits, then action lets the game go on (a new game, same mode)
            for (int i = 0; i < 400 && Engine.triggers.CheckTrigger("gameover"); i++)
                game.Key(SceptreeKeyCode.Return);
            Assert.Equal(GameState.PlayingGame, Game.state);
            Assert.Equal(1, pr.lives);

            pr = NewGame(6);
            Engine.triggers.SetTrigger("new_skeleton");
            game.Frames(1);
            MovePlayerOnto(Actor<WandererObject>("skeleton"));
            Assert.Equal(2, pr.lives);
            Assert.Equal(GameState.PlayingGame, Game.state);
            Assert.Equal(PlayerState.Dying, pr.state);
            for (int i = 0; i < 200 && pr.state == PlayerState.Dying; i++)
                game.Frames(1);
            Assert.Equal(PlayerState.Walking, pr.state);
        }
    }
}
