/*
 * Plays power-ups and boss levels through the fixture's loop: actors are spawned by setting their
 * triggers, and the player is either placed on a map cell or moved onto an actor to make it
 * collide. Spawn, PlacePlayer and FindCorridor set up the checks. Spawn sets a trigger and waits
 * two frames before looking the actor up by name. PlacePlayer turns a map cell into a pixel
 * position at its centre. FindCorridor scans the tile map for three open cells side by side,
 * giving power-ups and throws room on both sides of the player. Using a power-up is a Space press
 * and release, and each check reads the named projectile, light or player state that results.
 */
using aldeTor;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Input;
using aldeTor.Scenes;
using GamePlay;
using Xunit;

namespace InstantDungeon.Tests
{
    /// <summary>
    /// Power-ups and boss levels played through the program's own loop (GameFixture): things are
    /// spawned by their triggers and the player is moved by hand onto what he should touch.
    /// </summary>
    [Collection("game")]
    public class PowerUpBossTests
    {
        /// <summary>
        /// Shared fixture of the "game" collection; every test here starts its own run with
        /// NewGame.
        /// </summary>
        readonly GameFixture game;

        public PowerUpBossTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Spawns the actor by its trigger and returns it once it is placed.
        /// </summary>
        T Spawn<T>(string trigger, string name) where T : GameSpriteObject
        {
            // Two frames pass after the trigger, so the spawned actor exists and has been placed
            // before Actor looks it up by name.
            Engine.triggers.SetTrigger(trigger);
            game.Frames(2);
            return GameFixture.Actor<T>(name);
        }

        /// <summary>
        /// Runs frames until at least ms of wall time has passed, however many frames that takes,
        /// for effects timed in real time.
        /// </summary>
        void FramesFor(int ms)
        {
            System.Diagnostics.Stopwatch watch = System.Diagnostics.Stopwatch.StartNew();
            while (watch.ElapsedMilliseconds < ms)
                game.Frames(1);
        }

        /// <summary>
        /// Puts the player on the centre of map cell (x, y), facing dir.
        /// </summary>
        PlayerObject PlacePlayer(int x, int y, MoveDir dir)
        {
            DungeonMapObject map = GameFixture.Actor<DungeonMapObject>("map");
            PlayerObject player = GameFixture.Actor<PlayerObject>("player");
            // The centre of cell (x, y) is (x + 0.5) times the sprite size; for example, cell 3
            // with 16-pixel sprites is at 56. The z of 20 is the one the other placements here
            // use.
            player.mat.Trans((x + 0.5f) * map.spritesheet_asset.sprite_width, (y + 0.5f) * map.spritesheet_asset.sprite_height, 20);
            player.face_dir = dir;
            // One frame lets the new position and facing take effect before the caller acts.
            game.Frames(1);
            return player;
        }

        /// <summary>
        /// True only for an inner cell whose tile does not block motion; the outer ring of the map
        /// counts as closed even if its tile is open.
        /// </summary>
        static bool Open(DungeonMapObject map, int x, int y)
        {
            TileProperties p;
            map.GetTileProps(x, y, out p);
            return x > 0 && y > 0 && x < map.tilemap_asset.map.width - 1 && y < map.tilemap_asset.map.height - 1 && !p.block_motion;
        }

        /// <summary>
        /// An open cell whose right and left neighbours are open too (x, y), for throws both ways.
        /// </summary>
        static void FindCorridor(out int x, out int y)
        {
            DungeonMapObject map = GameFixture.Actor<DungeonMapObject>("map");
            // Rows start at 1 and columns run from 2 to width - 3, so x - 1 and x + 1 are never on
            // the outer ring; for example, a width of 10 scans x from 2 to 7. The first match in
            // row order wins.
            for (y = 1; y < map.tilemap_asset.map.height - 1; y++)
                for (x = 2; x < map.tilemap_asset.map.width - 2; x++)
                    if (Open(map, x - 1, y) && Open(map, x, y) && Open(map, x + 1, y))
                        return;
            // A map with no three open cells in a row fails the test here rather than later.
            throw new System.Exception("no corridor");
        }

        [Fact]
        public void EachPowerUpIsPickedUpShownAndUsed()
        {
            // WeakSauce's three lives let the loop use every power-up without the game ending, and
            // the last check confirms none were lost.
            PlayerRecord pr = game.NewGame(6);
            UiPowerUpObject icon = GameFixture.Actor<UiPowerUpObject>("ui_powerup");
            int x, y;
            // One corridor is found once and reused for every power-up, since the map stays the
            // same.
            FindCorridor(out x, out y);
            foreach (PowerUpType type in new[] { PowerUpType.Knife, PowerUpType.Fireball, PowerUpType.Lightning, PowerUpType.Torch, PowerUpType.Sheild, PowerUpType.Teleport })
            {
                // The icon is hidden whenever no power-up is held; each round ends with None, so
                // it is hidden again at the start of the next.
                Assert.True(icon.hide);
                // Trigger and actor names come from the lowercased enum name; for example,
                // Fireball gives "new_fireball" and "powerup_fireball".
                game.MovePlayerOnto(Spawn<PowerUpObject>("new_" + type.ToString().ToLower(), "powerup_" + type.ToString().ToLower()));
                Assert.Equal(type, pr.current_powerup);
                game.Frames(1);
                Assert.False(icon.hide);
                // Facing right in the corridor leaves open cells on both sides for knives and
                // fireballs.
                PlayerObject player = PlacePlayer(x, y, MoveDir.Right);
                // A press and release of Space uses the held power-up.
                game.KeyEvent(SceptreeKeyCode.Space, true);
                game.KeyEvent(SceptreeKeyCode.Space, false);
                switch (type)
                {
                    case PowerUpType.Knife:
                        // The knife actor's name carries its direction, and its dir must match the
                        // facing.
                        Assert.Equal(MoveDir.Right, GameFixture.Actor<ProjectileObject>("knife_right").dir);
                        break;
                    case PowerUpType.Fireball:
                        // a pair, both ways along the way the player faces
                        GameFixture.Actor<ProjectileObject>("fireball_right");
                        GameFixture.Actor<ProjectileObject>("fireball_left");
                        break;
                    case PowerUpType.Lightning:
                        // Lightning and the torch need two frames before their actors can be
                        // found.
                        game.Frames(2);
                        Assert.True(GameFixture.Actor<LightningObject>("lightning").player_spawned);
                        break;
                    case PowerUpType.Torch:
                        game.Frames(2);
                        GameFixture.Actor<SpriteObject>("lit_torch");
                        GameFixture.Actor<TorchPointLightObject>("torch_light");
                        break;
                    case PowerUpType.Sheild:
                        // held up while the action is held; kept until it takes a hit
                        game.KeyEvent(SceptreeKeyCode.Space, true);
                        Assert.Equal(PlayerState.Sheilding, pr.state);
                        game.KeyEvent(SceptreeKeyCode.Space, false);
                        Assert.Equal(PlayerState.Walking, pr.state);
                        Assert.Equal(PowerUpType.Sheild, pr.current_powerup);
                        // The shield survives use, so it is cleared by hand to keep the None check
                        // below true for every type.
                        pr.current_powerup = PowerUpType.None;
                        break;
                    case PowerUpType.Teleport:
                        // gone (no collisions) until the second press; he comes back where he went
                        Assert.True(player.hide);
                        Assert.False(player.colbox.active);
                        GameFixture.Actor<SpriteObject>("teleport_cloud");
                        // Each try nudges the player 0.1 to the right and presses again, at most
                        // 100 times, until he is shown again.
                        for (int i = 0; i < 100 && player.hide; i++)
                        {
                            player.mat.x += 0.1f;
                            game.KeyEvent(SceptreeKeyCode.Space, true);
                            game.KeyEvent(SceptreeKeyCode.Space, false);
                        }
                        Assert.False(player.hide);
                        Assert.True(player.colbox.active);
                        break;
                }
                // Every power-up except the shield, which was cleared above, is used up by one
                // press.
                Assert.Equal(PowerUpType.None, pr.current_powerup);
                // lightning freezes the player for a second
                FramesFor(1100);
            }
            // None of the six rounds cost a life.
            Assert.Equal(3, pr.lives);
        }

        [Fact]
        public void AThrownKnifeKillsAWandererWhichDropsACoin()
        {
            // ActionRecipe gives one life, so the checks at the end also show the dead skeleton
            // did no harm.
            PlayerRecord pr = game.NewGame(0);
            int x, y;
            FindCorridor(out x, out y);
            game.MovePlayerOnto(Spawn<PowerUpObject>("new_knife", "powerup_knife"));
            WandererObject skeleton = Spawn<WandererObject>("new_skeleton", "skeleton");
            DungeonMapObject map = GameFixture.Actor<DungeonMapObject>("map");
            // Speed 0 keeps the skeleton at the centre of the cell right of the player (x + 1.5
            // cells), which FindCorridor made sure is open.
            skeleton.speed = 0;
            skeleton.mat.Trans((x + 1.5f) * map.spritesheet_asset.sprite_width, (y + 0.5f) * map.spritesheet_asset.sprite_height, 20);
            PlacePlayer(x, y, MoveDir.Right);
            game.KeyEvent(SceptreeKeyCode.Space, true);
            game.KeyEvent(SceptreeKeyCode.Space, false);
            // The knife gets up to 60 frames to reach the skeleton and kill it.
            for (int i = 0; i < 60 && !skeleton.is_dead; i++)
                game.Frames(1);
            Assert.True(skeleton.is_dead);
            // A dead monster's collision box is switched off, so it can no longer hurt.
            Assert.False(skeleton.colbox.active);
            // the coin lies where it died
            int score = pr.score;
            // Moving onto the dead skeleton's spot picks up the coin it left, which raises the
            // score.
            game.MovePlayerOnto(skeleton);
            Assert.True(pr.score > score);
            Assert.Equal(1, pr.lives);
            Assert.Equal(GameState.PlayingGame, Game.state);
        }

        [Fact]
        public void AShieldAbsorbsOneHitAndBreaks()
        {
            // WeakSauce's three lives make the absorbed hit visible as lives staying at 3.
            PlayerRecord pr = game.NewGame(6);
            WandererObject skeleton = Spawn<WandererObject>("new_skeleton", "skeleton");
            skeleton.speed = 0;
            game.MovePlayerOnto(Spawn<PowerUpObject>("new_sheild", "powerup_sheild"));
            // Space is held down, not released, so the shield stays up while the skeleton is
            // touched.
            game.KeyEvent(SceptreeKeyCode.Space, true);
            Assert.Equal(PlayerState.Sheilding, pr.state);
            // The hit is absorbed: lives stay at 3, the shield is used up, the state goes back to
            // Walking and a broken_sheild sprite appears.
            game.MovePlayerOnto(skeleton);
            Assert.Equal(3, pr.lives);
            Assert.Equal(PowerUpType.None, pr.current_powerup);
            Assert.Equal(PlayerState.Walking, pr.state);
            GameFixture.Actor<SpriteObject>("broken_sheild");
            game.KeyEvent(SceptreeKeyCode.Space, false);
            // the next touch costs a life
            PlacePlayer(pr.entry_map_pos.x, pr.entry_map_pos.y, MoveDir.Up);
            game.Frames(1);
            game.MovePlayerOnto(skeleton);
            Assert.Equal(2, pr.lives);
        }

        /// <summary>
        /// BossBlend: levels 5, 10 and 15 hold the dragon, the snake and the wizard, each fights
        /// back, and the key and door lead on.
        /// </summary>
        [Fact]
        public void BossBlendPlaysTheBossesInTurn()
        {
            // Menu item 2 is BossBlend, which starts on level 5.
            PlayerRecord pr = game.NewGame(2);
            string[] bosses = { "dragon", "snake", "wizard" };
            // One stopwatch is restarted for each boss that needs a timed wait.
            System.Diagnostics.Stopwatch watch;
            for (int b = 0; b < 3; b++)
            {
                // Boss levels come every five levels: 5, 10 and 15 for b = 0, 1 and 2.
                Assert.Equal(5 * (b + 1), pr.current_level);
                // The level type is b + 1 cast to LevelType; b = 0 gives Dragon, matching the boss
                // names in order.
                Assert.Equal((LevelType)(b + 1), pr.level_type);
                MonsterObject boss = GameFixture.Actor<MonsterObject>(bosses[b]);
                WandererObject wanderer = null;
                // Boss levels spawn no skeleton.
                Assert.False(Scene.FindSceneActor<WandererObject>("skeleton", ref wanderer));
                switch (b)
                {
                    case 0:
                        Assert.IsType<DragonObject>(boss);
                        ProjectileObject fire = null;
                        watch = System.Diagnostics.Stopwatch.StartNew();
                        // The dragon has up to 5 seconds of wall time to breathe a
                        // "dragon_fireball".
                        while (watch.ElapsedMilliseconds < 5000 && !Scene.FindSceneActor<ProjectileObject>("dragon_fireball", ref fire))
                            game.Frames(1);
                        Assert.NotNull(fire);
                        break;
                    case 1:
                        Assert.IsType<SnakeObject>(boss);
                        // After two frames, the snake's body part count must equal the player
                        // record's snake_parts.
                        game.Frames(2);
                        Assert.Equal(pr.snake_parts, ((SnakeObject)boss).body_parts.Count);
                        // The snake roams the arena and may lie on the key; it is stilled and made
                        // harmless so the player put onto the key and the door can't die on it.
                        boss.is_dead = true;
                        foreach (uint id in ((SnakeObject)boss).body_parts)
                        {
                            GameSpriteObject part = null;
                            // Body parts are looked up by id; any id with no object is skipped.
                            if (GameObject.FindObject(id, ref part))
                                part.colbox.active = false;
                        }
                        break;
                    case 2:
                        Assert.IsType<WizardObject>(boss);
                        LightningObject bolt = null;
                        watch = System.Diagnostics.Stopwatch.StartNew();
                        // The wizard has up to 5 seconds of wall time to cast lightning, and
                        // player_spawned being false shows the bolt is his.
                        while (watch.ElapsedMilliseconds < 5000 && !Scene.FindSceneActor<LightningObject>("lightning", ref bolt))
                            game.Frames(1);
                        Assert.NotNull(bolt);
                        Assert.False(bolt.player_spawned);
                        break;
                }
                // Key, one frame for the door to open, then the door, the same way as on a normal
                // level.
                game.MovePlayerOnto(GameFixture.Actor<GameSpriteObject>("key"));
                game.Frames(1);
                game.MovePlayerOnto(GameFixture.Actor<DoorObject>("door"));
                Assert.True(Game.switch_level);
                // Waits up to 200 frames for the level to move past the current boss level.
                for (int i = 0; i < 200 && pr.current_level == 5 * (b + 1); i++)
                    game.Frames(1);
            }
            // After the third boss the run reaches level 20, and its type is Dragon again, so the
            // bosses come round in order.
            Assert.Equal(20, pr.current_level);
            Assert.Equal(LevelType.Dragon, pr.level_type);
        }

    }
}
