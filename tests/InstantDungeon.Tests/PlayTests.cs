/*
 * Starts new games in several modes from the title's game select menu and plays parts of a dungeon
 * level through the fixture's loop. The checks cover each mode's start level, lives and light; the
 * key opening the door and leading to the next level; the entrance blocking the way out; the
 * camera's follow_player script; and a monster's touch. Collisions are triggered by putting the
 * player straight onto an actor, and the results are read from the player record, game state,
 * triggers and scene actors. Every test begins with NewGame or Title on the shared fixture.
 */
using System;
using aldeTor;
using aldeTor.GameObjects;
using aldeTor.Input;
using aldeTor.Scenes;
using aldeTor.Scripting;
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
        /// <summary>
        /// Shared fixture of the "game" collection; its engine stays alive between tests, so each
        /// test resets the game itself.
        /// </summary>
        readonly GameFixture game;

        public PlayTests(GameFixture game)
        {
            this.game = game;
        }

        [Fact]
        public void EachModeStartsAtItsLevelWithItsLives()
        {
            // NewGame takes the game select item index; items 0, 2, 3, 4 and 6 map to the modes
            // asserted below.
            PlayerRecord pr = game.NewGame(0);
            Assert.Equal(PlayMode.ActionRecipe, pr.play_mode);
            Assert.Equal(1, pr.current_level);
            Assert.Equal(1, pr.lives);
            // ActionRecipe plays at full ambient light, while DarkRoast below starts at 0.
            Assert.Equal(1f, GameFixture.Actor<AmbientLightObject>("ambient").ambient.intensity);

            pr = game.NewGame(2);
            Assert.Equal(PlayMode.BossBlend, pr.play_mode);
            Assert.Equal(5, pr.current_level);
            Assert.Equal(LevelType.Dragon, pr.level_type);

            pr = game.NewGame(3);
            Assert.Equal(PlayMode.DarkRoast, pr.play_mode);
            // DarkRoast starts one level past its configured start level; for example, a
            // darkroast_start_level of 10 gives level 11.
            Assert.Equal(Game.conf.darkroast_start_level + 1, pr.current_level);
            Assert.Equal(0f, GameFixture.Actor<AmbientLightObject>("ambient").ambient.intensity);

            pr = game.NewGame(4);
            Assert.Equal(PlayMode.SoulSuccor, pr.play_mode);
            Assert.Equal(Game.conf.soulsuccor_start_level + 1, pr.current_level);

            pr = game.NewGame(6);
            Assert.Equal(PlayMode.WeakSauce, pr.play_mode);
            Assert.Equal(1, pr.current_level);
            // WeakSauce is the mode with three lives; ActionRecipe has one.
            Assert.Equal(3, pr.lives);
        }

        [Fact]
        public void TheKeyOpensTheDoorToTheNextLevel()
        {
            PlayerRecord pr = game.NewGame(0);
            DoorObject door = GameFixture.Actor<DoorObject>("door");
            Assert.False(door.open);

            // a one-shot callback that removes itself while the hit is resolved
            uint once = 0;
            // The lambda captures the variable once, not its value, so by the time it runs it
            // reads the id that Add returned and can remove its own callback during the hit.
            int fired = 0;
            once = Engine.collision.Add("player", "key", data => { fired++; Engine.collision.Remove(once); });
            game.MovePlayerOnto(GameFixture.Actor<GameSpriteObject>("key"));
            // Exactly one call shows the callback fired and its removal from inside the hit did
            // not break dispatch.
            Assert.Equal(1, fired);
            Assert.Equal(1, pr.keys);
            // The door opens one frame after the key is picked up, not in the same step.
            game.Frames(1);
            Assert.True(door.open);

            game.MovePlayerOnto(door);
            // Touching the open door only sets switch_level; the level change itself happens over
            // later frames, so the loop waits up to 200 of them.
            Assert.True(Game.switch_level);
            for (int i = 0; i < 200 && pr.current_level == 1; i++)
                game.Frames(1);
            Assert.Equal(2, pr.current_level);
            // Keys are not carried over to the next level.
            Assert.Equal(0, pr.keys);
            // the new level starts where the player left, facing the same way
            Assert.Equal(door.face_dir, pr.entry_dir);
        }

        [Fact]
        public void TheEntranceBlocksTheWayOutOfTheMap()
        {
            PlayerRecord pr = game.NewGame(0);
            // A fresh game enters level 1 facing Up, so holding Down walks back towards the
            // entrance.
            Assert.Equal(MoveDir.Up, pr.entry_dir);
            DungeonMapObject map = GameFixture.Actor<DungeonMapObject>("map");
            PlayerObject player = GameFixture.Actor<PlayerObject>("player");
            game.KeyEvent(SceptreeKeyCode.Down, true);
            game.Frames(100);
            game.KeyEvent(SceptreeKeyCode.Down, false);
            // Pixel position becomes a map cell by floor division by the sprite size; for example,
            // x = 40 with 16-pixel sprites is cell 2. The player must still be in the entry cell
            // after 100 frames of pushing.
            Assert.Equal(pr.entry_map_pos.x, (int)Math.Floor(player.mat.x / map.spritesheet_asset.sprite_width));
            Assert.Equal(pr.entry_map_pos.y, (int)Math.Floor(player.mat.y / map.spritesheet_asset.sprite_height));
        }

        [Fact]
        public void TheCameraWaitsForThePlayerAndTheMapThenKeepsItsTopOnTheMap()
        {
            // The camera is built by hand with top 16 and bottom -16, and its VelocityObject kid
            // holds the y that follow_player moves.
            OrthoCameraObject camera = new OrthoCameraObject();
            camera.top = 16;
            camera.bottom = -16;
            VelocityObject velobj = null;
            camera.CreateKid<VelocityObject>(ref velobj);
            // Time, the "lock_top" argument and the instruction state are shared by every call of
            // loop, as one script instruction would keep them.
            uint time = 16;
            string[] args = { "lock_top" };
            ScriptInstructionState state = new ScriptInstructionState();
            // Each call runs follow_player once and then counts the loop, the way a script engine
            // repeats a waiting instruction.
            Func<CameraScriptEngine, eScriptReturnCode> loop = camera_engine => {
                eScriptReturnCode code = camera_engine.follow_player(state, ref time, args);
                state.loops++;
                return code;
            };

            // the title has a map and no player
            game.Title();
            CameraScriptEngine player_late = new CameraScriptEngine();
            player_late.parent_object = camera;
            // On the title there is a map but no player, so every loop returns Wait.
            Assert.Equal(eScriptReturnCode.Wait, loop(player_late));
            Assert.Equal(eScriptReturnCode.Wait, loop(player_late));

            game.NewGame(0);
            TileMapObject map = GameFixture.Actor<TileMapObject>("map");
            PlayerObject player = GameFixture.Actor<PlayerObject>("player");
            player.mat.Trans(player.center.x, map.bounding_box.top - 8, 20);
            game.Frames(1);
            // The locked y is the map's top minus the camera's top; for example, a map top of 100
            // gives 84, which puts the camera's top edge on the map's top.
            float locked = map.bounding_box.top - camera.top;
            // Starting the camera at the map's top means that reaching the locked value shows the
            // script moved it.
            velobj.trans.val.y = map.bounding_box.top;
            loop(player_late);
            Assert.Equal(locked, velobj.trans.val.y);

            // the map is not ready on the first loop
            state.loops = 0;
            // A new engine with loops reset to 0; renaming the map hides it from lookup on the
            // first loop only, and the second loop must still lock.
            CameraScriptEngine map_late = new CameraScriptEngine();
            map_late.parent_object = camera;
            map.name = "map_not_ready";
            loop(map_late);
            map.name = "map";
            velobj.trans.val.y = map.bounding_box.top;
            loop(map_late);
            Assert.Equal(locked, velobj.trans.val.y);
        }

        [Fact]
        public void AMonstersTouchEndsArcadeAndCostsALifeInWeakSauce()
        {
            PlayerRecord pr = game.NewGame(0);
            // The "new_skeleton" trigger spawns a skeleton, and one frame lets it appear before
            // the lookup.
            Engine.triggers.SetTrigger("new_skeleton");
            game.Frames(1);
            game.MovePlayerOnto(GameFixture.Actor<WandererObject>("skeleton"));
            // ActionRecipe's single life is lost, so the touch goes straight to GameOver.
            Assert.Equal(0, pr.lives);
            Assert.Equal(GameState.GameOver, Game.state);
            // The "gameover" trigger must be set within two frames of the state change.
            Assert.True(game.FramesUntil("gameover", 2));
            // the game over text waits, then action lets the game go on (a new game, same mode)
            for (int i = 0; i < 400 && Engine.triggers.CheckTrigger("gameover"); i++)
                game.Key(SceptreeKeyCode.Return);
            // Pressing action past the game over text starts the same mode again with a fresh
            // life.
            Assert.Equal(GameState.PlayingGame, Game.state);
            Assert.Equal(1, pr.lives);

            pr = game.NewGame(6);
            Engine.triggers.SetTrigger("new_skeleton");
            game.Frames(1);
            game.MovePlayerOnto(GameFixture.Actor<WandererObject>("skeleton"));
            // In WeakSauce the touch takes one of three lives and leaves the player Dying, and
            // within 200 frames he walks again.
            Assert.Equal(2, pr.lives);
            Assert.Equal(GameState.PlayingGame, Game.state);
            Assert.Equal(PlayerState.Dying, pr.state);
            for (int i = 0; i < 200 && pr.state == PlayerState.Dying; i++)
                game.Frames(1);
            Assert.Equal(PlayerState.Walking, pr.state);
        }
    }
}
