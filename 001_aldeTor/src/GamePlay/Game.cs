/*
 * Runs the game's top-level flow as a static state machine. Loop is called once per frame and
 * hands control to the title, playing, game over, high score entry or quitting handler according
 * to state; those handlers move between states mostly by setting and checking named engine
 * triggers. Initialize registers input maps and collision callbacks, and those callbacks change
 * the single shared PlayerRecord when the player meets doors, keys, treasure, power ups, hides,
 * extra lives or monsters. NextLevel builds each level: it saves progress, advances current_level
 * by play mode, derives the level type, sizes and generates the maze, places the player and sets
 * triggers that fill the map. A door collision sets switch_level and a fade, and PlayingGameLoop
 * calls NextLevel once that fade has finished.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using aldeTor;
using aldeTor.Assets;
using aldeTor.Collision;
using aldeTor.GameObjects;
using aldeTor.Input;
using aldeTor.Mathematics;
using aldeTor.Scenes;
using aldeTor.TileMaps;
using aldeTor.Helpers;
using aldeTor.Triggers;
using Highscores;

namespace GamePlay
{
    /// <summary>
    /// All members are static, so every scene, callback and state handler shares one copy of this
    /// state for the life of the process.
    /// </summary>
    public static class Game
    {
        /// <summary>
        /// Per-user folder path, built once by hw_constructor from the application data folder.
        /// </summary>
        public static string usrdir;

        /// <summary>
        /// Chooses which per-frame handler Loop runs. Initialize and StartTitle set TitleScreen,
        /// StartPlaying and the end of game over set PlayingGame, a fatal monster hit sets
        /// GameOver, and HighScoreEntryStart and QuitGame set their own states.
        /// </summary>
        public static GameState state;
        /// <summary>
        /// Set by the door callback and the debug skip key. PlayingGameLoop calls NextLevel once
        /// this is true and fade_done is set, and NextLevel and NextPracticeLevel clear it again;
        /// if it stayed true, every later fade_done would build another level.
        /// </summary>
        public static bool switch_level;
        /// <summary>
        /// Maze generator shared across levels; NextLevel and NextPracticeLevel give it the floor
        /// and wall tiles of the current material before every MakeMaze2 call, so it keeps the last
        /// material between levels.
        /// </summary>
        public static MazeMaker2 maze_maker;
        /// <summary>
        /// Created in Initialize from the game_tunes asset and null before that, so Initialize has
        /// to run before anything here plays or stops music.
        /// </summary>
        public static GameMusicPlayer music;

        public static VideoSetttings video_settings;
        /// <summary>
        /// When true, hw_final starts a new copy of the program while this one shuts down.
        /// </summary>
        public static bool restart_on_exit;

        /// <summary>
        /// The one record of the current run; every callback and level builder reaches it through
        /// GetPlayerRecord.
        /// </summary>
        public static PlayerRecord player_record;
        /// <summary>
        /// Settings filled by LoadConf and read for starting map size, start levels, maze
        /// materials, the closed path limit and network scoreboard use.
        /// </summary>
        public static GameConf conf = new GameConf();

        /// <summary>
        /// Ticked every frame by Loop, set up by HighScoreInit, and used at game over to rank, add
        /// and save scores.
        /// </summary>
        public static HighscoreManager highscore_mgr = new HighscoreManager();
        
        /// <summary>
        /// Persisted data: sound volume, personal bests, deepest levels and the continue snapshot.
        /// Initialize loads it; SaveContinueData and QuitGame write it.
        /// </summary>
        public static GameSaveData save_data = new GameSaveData();

        /// <summary>
        /// Builds the per-user folder path and tries to create the folder. Any exception from
        /// CreateDirectory is swallowed, so usrdir is set even when the folder could not be made.
        /// </summary>
        private static void hw_constructor()
        {
            usrdir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + "/Instant Dungeon";
            try
            {
                Directory.CreateDirectory(usrdir);
            }
            catch
            {
            }
        }

        private static void hw_init()
        {
        }

        private static void hw_final()
        {
            string[] args;
            string exe_path;
            string exe_name;

            // Nothing is launched unless restart_on_exit was set before Final ran.
            if (restart_on_exit)
            {
                args = Environment.GetCommandLineArgs();
                // The first command line argument is taken as this program's own path; its folder
                // and bare name rebuild the path passed to the new process.
                exe_path = args[0];
                exe_name = Path.GetFileNameWithoutExtension(exe_path);
                exe_name = Path.GetFileNameWithoutExtension(exe_name);
                exe_path = Path.GetDirectoryName(exe_path);
                // The program restarts itself under mono with the "skip_unpack" argument. Taking
                // the name without its extension twice removes a doubled extension before ".exe"
                // is appended.
                Process.Start("mono", "\"" + Path.Combine(exe_path, exe_name + ".exe") + "\" skip_unpack");
            }
        }

        /// <summary>
        /// Handles the player reaching the door. With at least one key it spends the key, turns off
        /// the player's collision box and starts a fade out, and PlayingGameLoop builds the next
        /// level once that fade ends. The early returns leave everything unchanged for other
        /// pairings or an empty key count.
        /// </summary>
        public static void PlayerOnDoorColCB(CollisionData cdata)
        {
            PlayerObject player;
            PlayerRecord pr;

            if (!(cdata.parent_a is PlayerObject))
            {
                return;
            }
            if (!(cdata.parent_b is DoorObject))
            {
                return;
            }

            player = cdata.parent_a as PlayerObject;
            pr = GetPlayerRecord(0);
            // One key is the price of the door; with 0 keys the door stays shut and no state
            // changes.
            if (pr.keys < 1)
            {
                return;
            }

            Engine.sound.SoundPlay((uint)GameSoundChannels.DoorSFX, "enter_door", 0, save_data.sfx_volume);
            // Turning the collision box off stops this callback from firing again on later frames
            // while the fade runs, which would spend more keys and restart the fade.
            player.colbox.active = false;
            pr.keys--;
            switch_level = true;
            // fade_done is cleared before fade_out is set, so a fade_done left over from an
            // earlier fade can't satisfy PlayingGameLoop's check and switch levels before this
            // fade has played.
            Engine.triggers.ClearTrigger("fade_done");
            Engine.triggers.SetTrigger("fade_out");
        }

        /// <summary>
        /// Adds one key to the shared record and removes the key sprite. Any GameSpriteObject in
        /// the key group counts as a key; there is no further type check.
        /// </summary>
        public static void PlayerOnKeyColCB(CollisionData cdata)
        {
            GameSpriteObject key;
            PlayerRecord pr;

            if (!(cdata.parent_a is PlayerObject))
            {
                return;
            }
            if (!(cdata.parent_b is GameSpriteObject))
            {
                return;
            }

            key = cdata.parent_b as GameSpriteObject;
            pr = GetPlayerRecord(0);
            // Keys pile up within a level; the door spends one, and NextLevel sets the count back
            // to 0 when a level is built.
            pr.keys++;
            key.Kill();
            Engine.sound.SoundPlay((uint)GameSoundChannels.PickUpSFX, "pickup_key", 0, save_data.sfx_volume);
        }

        /// <summary>
        /// Resolves the player touching anything harmful: monsters, snakes, lightning and dragon
        /// fireballs all come here. Checked in this order: the player's own lightning is ignored,
        /// an inactive attacker is harmless, a raised shield absorbs the hit, and otherwise a life
        /// is lost, which either leads to a respawn fade or ends the game.
        /// </summary>
        public static void PlayerOnMonsterColCB(CollisionData cdata)
        {
            PlayerObject player;
            GameSpriteObject monster;
            PlayerRecord pr;
            GameObject obj = null;
            SpriteObject sprite;

            if (!(cdata.parent_a is PlayerObject))
            {
                return;
            }
            if (!(cdata.parent_b is GameSpriteObject))
            {
                return;
            }

            player = cdata.parent_a as PlayerObject;
            monster = cdata.parent_b as GameSpriteObject;

            // Lightning cast by the player can't hurt the player
            if ((monster is LightningObject) && (monster as LightningObject).player_spawned)
            {
                return;
            }

            pr = GetPlayerRecord(0);
            // collided is set for every hit that gets past the lightning check, whichever outcome
            // follows below.
            monster.collided = true;
            if (!monster.active)
            {
                if (monster is MonsterObject)
                {
                    (monster as MonsterObject).TurnAwayFrom(player.center);
                }
                // An inactive monster is harmless. It only turns away, and the player is kept out
                // of its spot for 500 ms.
                player.SetVerbotenPos(monster.center, 500);
                return;
            }

            // A shield stops exactly one hit. The attacker is handled by its type, the shield goes
            // down and the held power up is cleared, so the next hit costs a life.
            if (pr.state == PlayerState.Sheilding)
            {
                if (monster is LightningObject)
                {
                    (monster as LightningObject).BreakStream();
                }
                else if (monster is MonsterObject)
                {
                    (monster as MonsterObject).TurnAwayFrom(player.center);
                }
                else if (monster is ProjectileObject)
                {
                    monster.Kill();
                }

                player.PutDownSheild();
                // Deactivating the attacker sends any further overlap with the player into the
                // harmless branch above until something sets it active again.
                monster.active = false;
                pr.current_powerup = PowerUpType.None;
                Engine.sound.SoundPlay((uint)GameSoundChannels.WeaponSFX, "sheild_break", 0, save_data.sfx_volume);

                // The broken shield effect is placed at the player's center at depth -29, the same
                // depth given to the corpse below.
                Scene.CreateSceneActor("broken_sheild", out obj);
                sprite = obj as SpriteObject;
                sprite.mat.Trans(player.center.x, player.center.y, -29f);
                return;
            }

            // Lives are decremented before the check. With lives left (only WeakSauce starts with
            // more than one), the player respawns through a fade. Reaching 0 ends the game.
            pr.lives--;
            if (pr.lives > 0)
            {
                // Dying state, a hidden player and a disabled collision box keep more hits from
                // landing during the death fade. switch_level is left alone, so PlayingGameLoop
                // doesn't build a new level when this fade finishes.
                pr.state = PlayerState.Dying;
                Engine.triggers.ClearTrigger("fade_done");
                Engine.triggers.SetTrigger("fade_out");
                Engine.triggers.SetTrigger("you_died");
                pr.current_powerup = PowerUpType.None;
                player.colbox.active = false;
                player.hide = true;
                // Stopping the effect channels first keeps other sounds from playing over the
                // death fanfare.
                Engine.sound.SoundStopByChannelMask((uint)GameSoundChannels.SFXChannels);
                Engine.sound.SoundPlay((uint)GameSoundChannels.FanfareSFX, "you_died", 0, save_data.sfx_volume);

                // The corpse is only placed when the actor was created; it takes the player's
                // center and depth -29.
                if (Scene.CreateSceneActor("player_corpse", out obj))
                {
                    sprite = obj as SpriteObject;
                    sprite.mat.Trans(player.center);
                    sprite.mat.z = -29f;
                }
                return;
            }

            // Last life gone: the die animation plays, effects and music stop, and state becomes
            // GameOver, so from the next frame Loop hands control to GameOverLoop.
            player.SetAnim("player_die", true, true);
            state = GameState.GameOver;
            Engine.sound.SoundStopByChannelMask((uint)GameSoundChannels.SFXChannels);
            Engine.sound.SoundPlay((uint)GameSoundChannels.FanfareSFX, "gameover", 0, save_data.sfx_volume);
            music.StopMusic();
            player.colbox.active = false;
            pr.state = PlayerState.Dead;
        }

        /// <summary>
        /// Counts a collected monster hide toward the quest. It acts only in AdventureMix while the
        /// first subquest collects hides, and only on a hide whose name equals that subquest's
        /// target; any other hide is left where it lies.
        /// </summary>
        public static void PlayerOnHideColCB(CollisionData cdata)
        {
            GameSpriteObject hide;
            PlayerRecord pr;
            QuestUpdateReturnCode code;

            pr = GetPlayerRecord(0);
            if (pr.play_mode != PlayMode.AdventureMix)
            {
                return;
            }
            if (pr.quest.subquests[0].type != QuestType.CollectMonsterHides)
            {
                return;
            }
            if (!(cdata.parent_a is PlayerObject))
            {
                return;
            }
            if (!(cdata.parent_b is GameSpriteObject))
            {
                return;
            }

            hide = cdata.parent_b as GameSpriteObject;
            if (!pr.quest.subquests[0].target.Equals(hide.name))
            {
                return;
            }

            // Any result other than NoChange gives one quest point and a floating +1. The quest
            // point chime is skipped on completion because the completion fanfare below plays
            // instead.
            code = pr.quest.UpdateProgress(QuestType.CollectMonsterHides, hide.name);
            if (code != QuestUpdateReturnCode.NoChange)
            {
                CreateFloatingScore(1, hide.mat.x, hide.mat.y + 2f);
                pr.quest_points++;
                if (code != QuestUpdateReturnCode.Completed)
                {
                    Engine.sound.SoundPlay((uint)GameSoundChannels.QuestPointSFX, "quest_point", 0, save_data.sfx_volume);
                }
            }

            if (code == QuestUpdateReturnCode.Completed)
            {
                Engine.triggers.SetTrigger("quest_complete");
                Engine.sound.SoundPlay((uint)GameSoundChannels.FanfareSFX, "quest_complete", 0, save_data.sfx_volume);
                pr.quests_completed++;
            }

            // A hide that matched the target is removed whether or not progress changed.
            hide.Kill();
        }

        /// <summary>
        /// Swaps the held power up with one lying on the floor. Nothing happens while the player
        /// shields or when the floor item is the same type the player already holds.
        /// </summary>
        public static void PlayerOnPowerUpColCB(CollisionData cdata)
        {
            PowerUpObject powerup;
            PlayerRecord pr;
            PowerUpType old_powerup;

            if (!(cdata.parent_a is PlayerObject))
            {
                return;
            }
            if (!(cdata.parent_b is GameSpriteObject))
            {
                return;
            }

            // The object is cast directly, so only PowerUpObject instances may be in the powerup
            // group; this cast throws on any other type.
            powerup = (PowerUpObject)cdata.parent_b;
            pr = GetPlayerRecord(0);
            if (pr.state == PlayerState.Sheilding)
            {
                return;
            }

            if (powerup.type == pr.current_powerup)
            {
                return;
            }

            // An empty-handed player can always pick up. A player already holding something needs
            // the floor item to be active, and this callback sets it inactive after each swap, so
            // a dropped item can't be swapped straight back until something sets it active again.
            if (pr.current_powerup == PowerUpType.None)
            {
                powerup.active = true;
            }

            powerup.collided = true;
            if (!powerup.active)
            {
                return;
            }

            // Swap the held power up with the one on the floor
            old_powerup = pr.current_powerup;
            // For example, holding a knife and touching a fireball leaves the player with the
            // fireball and turns the floor item into a knife with a knife image; holding None
            // turns the floor item into type None.
            pr.current_powerup = powerup.type;
            powerup.type = old_powerup;
            PowerUpObject.SetPowerUpImage(powerup, old_powerup);
            powerup.active = false;
            Engine.sound.SoundPlay((uint)GameSoundChannels.PickUpSFX, "pickup_powerup", 0, save_data.sfx_volume);
        }

        /// <summary>
        /// Spawns a points text actor showing +value and places its VelocityObject child, which
        /// carries the position, at (x, y) with z 60. The points actor must be a TextObject with a
        /// VelocityObject child, as both are used without null checks. x moves left 2.5 units per
        /// character after the first to roughly center the text: "+25" has length 3 and starts 5
        /// units left of x.
        /// </summary>
        public static void CreateFloatingScore(int value, float x, float y)
        {
            GameObject obj = null;
            TextObject text = null;
            VelocityObject velocity = null;

            Scene.CreateSceneActor("points", out obj);
            text = obj as TextObject;
            text.text = "+" + value.ToString();
            text.FindKid<VelocityObject>(0, ref velocity);
            velocity.trans.val.Set(x, y, 60f);
            velocity.trans.val.x -= (text.text.Length - 1) * 5f / 2f;
        }

        /// <summary>
        /// Same placement as CreateFloatingScore, with text such as " 1UP"; that has length 4 and
        /// starts 7.5 units left of x.
        /// </summary>
        public static void CreateFloating1Up(int value, float x, float y)
        {
            GameObject obj = null;
            TextObject text = null;
            VelocityObject velocity = null;

            Scene.CreateSceneActor("points", out obj);
            text = obj as TextObject;
            text.text = " " + value.ToString() + "UP";
            text.FindKid<VelocityObject>(0, ref velocity);
            velocity.trans.val.Set(x, y, 60f);
            velocity.trans.val.x -= (text.text.Length - 1) * 5f / 2f;
        }

        /// <summary>
        /// The score always grows by the treasure's value and the grab is recorded. Outside
        /// AdventureMix the floating text shows that value; in AdventureMix it only shows +1, and
        /// only when the grab advances a CollectTreasures quest.
        /// </summary>
        public static void PlayerOnTreasureColCB(CollisionData cdata)
        {
            GameSpriteObject treasure;
            PlayerRecord pr;
            QuestUpdateReturnCode code;

            if (!(cdata.parent_a is PlayerObject))
            {
                return;
            }
            if (!(cdata.parent_b is GameSpriteObject))
            {
                return;
            }

            treasure = cdata.parent_b as GameSpriteObject;
            pr = GetPlayerRecord(0);
            pr.score += treasure.value;
            Engine.sound.SoundPlay((uint)GameSoundChannels.CoinSFX, "pickup_treasure", 0, save_data.sfx_volume);
            pr.RecordTreasureGrab(treasure.name);

            if (pr.play_mode != PlayMode.AdventureMix)
            {
                CreateFloatingScore(treasure.value, treasure.mat.x, treasure.mat.y + 2f);
            }
            else
            {
                // Completion follows the same pattern as the other quest callbacks: one point per
                // change, the chime skipped on completion, and the quest_complete trigger plus
                // fanfare once finished.
                code = pr.quest.UpdateProgress(QuestType.CollectTreasures, treasure.name);
                if (code != QuestUpdateReturnCode.NoChange)
                {
                    CreateFloatingScore(1, treasure.mat.x, treasure.mat.y + 2f);
                    pr.quest_points++;
                    if (code != QuestUpdateReturnCode.Completed)
                    {
                        Engine.sound.SoundPlay((uint)GameSoundChannels.QuestPointSFX, "quest_point", 0, save_data.sfx_volume);
                    }
                }

                if (code == QuestUpdateReturnCode.Completed)
                {
                    Engine.triggers.SetTrigger("quest_complete");
                    Engine.sound.SoundPlay((uint)GameSoundChannels.FanfareSFX, "quest_complete", 0, save_data.sfx_volume);
                    pr.quests_completed++;
                }
            }

            treasure.Kill();
        }

        /// <summary>
        /// Grants extra lives from an item in the extra_lives group.
        /// </summary>
        public static void PlayerOnExtraLifeColCB(CollisionData cdata)
        {
            GameSpriteObject extra_life;
            PlayerRecord pr;

            if (!(cdata.parent_a is PlayerObject))
            {
                return;
            }
            if (!(cdata.parent_b is GameSpriteObject))
            {
                return;
            }

            extra_life = cdata.parent_b as GameSpriteObject;
            pr = GetPlayerRecord(0);
            // lives grows by the item's value rather than by one, and the floating text shows the
            // same number, e.g. value 1 shows " 1UP".
            pr.lives += extra_life.value;
            Engine.sound.SoundPlay((uint)GameSoundChannels.PickUpSFX, "pickup_extra_life", 0, save_data.sfx_volume);
            CreateFloating1Up(extra_life.value, extra_life.mat.x, extra_life.mat.y + 2f);
            extra_life.Kill();
        }

        /// <summary>
        /// Shared by knife and lightning hits on monsters and snakes. Only WandererObject monsters
        /// can die; any other MonsterObject just turns away from the weapon while the die sound
        /// plays. A weapon that is a ProjectileObject leaves a hit effect and is removed in both
        /// cases.
        /// </summary>
        public static void KnifeOnMonsterColCB(CollisionData cdata)
        {
            MonsterObject monster;

            if (!(cdata.parent_b is MonsterObject))
            {
                return;
            }

            monster = cdata.parent_b as MonsterObject;
            if (monster is WandererObject)
            {
                bool drop_treasure = true;
                GameObject obj = null;
                WandererObject wanderer = monster as WandererObject;
                GameSpriteObject treasure = null;
                PlayerRecord pr = GetPlayerRecord(0);
                QuestUpdateReturnCode code;
                string treasure_name;

                if (wanderer.die_sound != null)
                {
                    Engine.sound.SoundPlay((uint)GameSoundChannels.MonsterSounds, wanderer.die_sound, 0, save_data.sfx_volume);
                }

                // A monster with a death animation leaves its body behind: the image becomes
                // die_image and is_dead is set. When the quest wants hides of this monster's name,
                // the body moves to the hide group so PlayerOnHideColCB can collect it, and no
                // treasure drops; otherwise its collision box is switched off.
                if (wanderer.die_animation != null)
                {
                    monster.image.Set(wanderer.die_image);
                    monster.is_dead = true;
                    if ((pr.play_mode == PlayMode.AdventureMix) &&
                        (pr.quest.subquests[0].type == QuestType.CollectMonsterHides) &&
                        pr.quest.subquests[0].target.Equals(monster.name))
                    {
                        // Leave the body behind as a hide to collect
                        monster.colbox.collision_group = "hide";
                        drop_treasure = false;
                    }
                    else
                    {
                        monster.colbox.active = false;
                    }
                }
                else
                {
                    // Without a death animation the monster is removed at once.
                    monster.Kill();
                }

                if (drop_treasure)
                {
                    // The low drop is the default; CoinFlipWeighted(1000, treasure_drop_high_odds)
                    // decides whether the high drop replaces it.
                    treasure_name = wanderer.treasure_drop_low;
                    if (Engine.random.CoinFlipWeighted(1000, wanderer.treasure_drop_high_odds))
                    {
                        treasure_name = wanderer.treasure_drop_high;
                    }

                    Scene.CreateSceneActor(treasure_name, out obj);
                    treasure = obj as GameSpriteObject;
                    treasure.mat.Trans(monster.center);
                    // The drop sits at the monster's center at depth 10; UpdateObjMatrix runs
                    // after the move so the new position is in its matrix, and AddLight gives it a
                    // light.
                    treasure.mat.z = 10f;
                    treasure.placed = true;
                    treasure.UpdateObjMatrix();
                    treasure.AddLight();
                }

                // Every wanderer death is recorded, in any mode; in AdventureMix it may also
                // advance a KillMonsters quest with the usual point, chime and fanfare pattern.
                pr.RecordMonsterKill(monster.name);
                if (pr.play_mode == PlayMode.AdventureMix)
                {
                    code = pr.quest.UpdateProgress(QuestType.KillMonsters, monster.name);
                    if (code != QuestUpdateReturnCode.NoChange)
                    {
                        CreateFloatingScore(1, monster.mat.x, monster.mat.y + 2f);
                        pr.quest_points++;
                        if (code != QuestUpdateReturnCode.Completed)
                        {
                            Engine.sound.SoundPlay((uint)GameSoundChannels.QuestPointSFX, "quest_point", 0, save_data.sfx_volume);
                        }
                    }

                    if (code == QuestUpdateReturnCode.Completed)
                    {
                        Engine.triggers.SetTrigger("quest_complete");
                        Engine.sound.SoundPlay((uint)GameSoundChannels.FanfareSFX, "quest_complete", 0, save_data.sfx_volume);
                        pr.quests_completed++;
                    }
                }
            }
            else
            {
                // parent_a must be a RenderObject here, because the monster turns away from the
                // weapon's center.
                monster.TurnAwayFrom((cdata.parent_a as RenderObject).center);
                Engine.sound.SoundPlay((uint)GameSoundChannels.MonsterSounds, "monster_die", 0, save_data.sfx_volume);
            }

            // A projectile is spent on its first hit: it leaves a hit actor at the monster's
            // center and is killed. Other weapons stay after hitting.
            if (cdata.parent_a is ProjectileObject)
            {
                ProjectileObject projectile = cdata.parent_a as ProjectileObject;
                projectile.MakeHitMonsterActor(monster.center);
                projectile.Kill();
            }
        }

        /// <summary>
        /// Two monsters that touch each turn away from the other's center.
        /// </summary>
        public static void MonsterOnMonsterColCB(CollisionData cdata)
        {
            MonsterObject monster_a;
            MonsterObject monster_b;

            if (!(cdata.parent_a is MonsterObject))
            {
                return;
            }
            if (!(cdata.parent_b is MonsterObject))
            {
                return;
            }

            monster_a = cdata.parent_a as MonsterObject;
            monster_b = cdata.parent_b as MonsterObject;
            monster_a.TurnAwayFrom(monster_b.center);
            monster_b.TurnAwayFrom(monster_a.center);
        }
        
        // Call to set up static DaldaTix (not hardware) resources
        static Game()
        {
            // The static field initializers for conf, highscore_mgr and save_data have already run
            // when this body starts; it creates the remaining shared objects and the user folder
            // before any Game member is first used.
            player_record = new PlayerRecord();
            maze_maker = new MazeMaker2();
            video_settings = new VideoSetttings();
            hw_constructor();
        }

        /// <summary>
        /// player_num is ignored: every caller gets the same single record.
        /// </summary>
        public static PlayerRecord GetPlayerRecord(int player_num)
        {
            return player_record;
        }

        /// <summary>
        /// Copies the run's resumable fields into the continue snapshot, marks it valid or not, and
        /// writes the whole save, returning Save's result. NextLevel passes true when a level
        /// starts; GameOverLoop passes false so a finished run isn't offered for continuing.
        /// Callers set save_error_on when this returns false.
        /// </summary>
        private static bool SaveContinueData(bool is_valid)
        {
            PlayerRecord pr;

            pr = GetPlayerRecord(0);
            
            save_data.continue_data.current_level = pr.current_level;
            save_data.continue_data.current_powerup = pr.current_powerup;
            save_data.continue_data.score = pr.score;
            save_data.continue_data.mode = pr.play_mode;
            save_data.continue_data.lives = pr.lives;
            save_data.continue_data.quests_completed = pr.quests_completed;
            save_data.continue_data.quest_points = pr.quest_points;
            save_data.continue_data.valid = is_valid;

            return save_data.Save();
        }

        /// <summary>
        /// Stores score as the best for mode when there is no best yet or it is strictly higher,
        /// and returns whether it did; best 500 with score 500 keeps 500 and returns false. In
        /// GameOverLoop the SaveContinueData call that follows writes the save.
        /// </summary>
        public static bool UpdatePersonalBests(PlayMode mode, int score)
        {
            int pbest;
            bool retv = false;

            if (!save_data.pbests.TryGetValue(mode, out pbest) || score > pbest)
            {
                save_data.pbests[mode] = score;
                retv = true;
            }

            return retv;
        }

        /// <summary>
        /// Reads key=value pairs from conf.txt in the engine data path, falling back to
        /// /Application/conf.txt when that load fails, then copies matching values into conf.
        /// </summary>
        public static void LoadConf()
        {
            Dictionary<string, string> key_value_pairs;

            key_value_pairs = new Dictionary<string, string>();
            if(!FileHelpers.LoadKeyValuePairs(Engine.data_path + "/conf.txt", "=", ref key_value_pairs))
            {
                FileHelpers.LoadKeyValuePairs("/Application/conf.txt", "=", ref key_value_pairs);
            }

            // Will automatically update ints, floats and boolean values
            ObjHelpers.KeyValuePairsToObjFields(key_value_pairs, conf);
            // The pairs dictionary is dropped once its values are in conf.
            key_value_pairs = null;

            if (Engine.platform.Equals("PSM"))
            {
                // Force network score boards off on portable
                conf.use_network_scoreboards = false;
            }

            if (!Engine.platform.Equals("PSM"))
            {
                // Force network score boards off
                conf.use_network_scoreboards = false;
            }
        }

        /// <summary>
        /// The score manager is initialised before it loads; this is called apart from Initialize.
        /// </summary>
        public static void HighScoreInit()
        {
            highscore_mgr.Init();
            highscore_mgr.Load();
        }

        /// <summary>
        /// Registers the starting map asset, the music player, save data, input maps and collision
        /// callbacks, and sets state to TitleScreen. It has to run once before Start, since
        /// NextLevel and several callbacks use the music player created here.
        /// </summary>
        public static void Initialize()
        {
            // The first map uses the configured start size; SizeDungeon swaps it for a new one
            // whenever a level needs a different size.
            TileMap tilemap = new TileMap(conf.start_map_width, conf.start_map_height, eEdgeMode.input_tile);
            TileMapAsset tilemap_asset = new TileMapAsset();

            tilemap_asset.map = tilemap;
            tilemap_asset.name = "dungeon";
            Engine.assets.Add(tilemap_asset);

            GameMusicAsset music_asset = null;

            // The music player wraps whatever Find returned for game_tunes.
            Engine.assets.Find<GameMusicAsset>("game_tunes", ref music_asset);
            music = new GameMusicPlayer(music_asset);
            
            state = GameState.TitleScreen;
            save_data.Load();
            hw_init();

            // Set up input mapping
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.joysticks[0].dpad[(int)SceptreeJoystickDir.Left], Engine.input.game_input.player_input[0].left));
            // Each InputMap sends one hardware control to a player 0 action, and many controls
            // share an action: the d-pad, arrow keys, WASD and keypad 4, 6, 8 and 2 all give
            // direction.
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.joysticks[0].dpad[(int)SceptreeJoystickDir.Right], Engine.input.game_input.player_input[0].right));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.joysticks[0].dpad[(int)SceptreeJoystickDir.Up], Engine.input.game_input.player_input[0].up));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.joysticks[0].dpad[(int)SceptreeJoystickDir.Down], Engine.input.game_input.player_input[0].down));
            // Analog axes count as a direction only near their ends, 0 to 0.35 and 0.65 to 1; a
            // reading such as 0.5 gives no direction. On axis 1 the low end maps to down and the
            // high end to up; on axis 0 low is left and high is right.
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.joysticks[0].axis[1], Engine.input.game_input.player_input[0].down, InputMapModeEnum.Range, 0.0f, 0.35f));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.joysticks[0].axis[1], Engine.input.game_input.player_input[0].up, InputMapModeEnum.Range, 0.65f, 1.0f));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.joysticks[0].axis[0], Engine.input.game_input.player_input[0].left, InputMapModeEnum.Range, 0.0f, 0.35f));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.joysticks[0].axis[0], Engine.input.game_input.player_input[0].right, InputMapModeEnum.Range, 0.65f, 1.0f));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.Left], Engine.input.game_input.player_input[0].left));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.Right], Engine.input.game_input.player_input[0].right));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.Up], Engine.input.game_input.player_input[0].up));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.Down], Engine.input.game_input.player_input[0].down));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.a], Engine.input.game_input.player_input[0].left));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.d], Engine.input.game_input.player_input[0].right));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.w], Engine.input.game_input.player_input[0].up));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.s], Engine.input.game_input.player_input[0].down));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.KP_4], Engine.input.game_input.player_input[0].left));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.KP_6], Engine.input.game_input.player_input[0].right));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.KP_8], Engine.input.game_input.player_input[0].up));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.KP_2], Engine.input.game_input.player_input[0].down));
            // Joystick buttons 0 to 3, Space, both Ctrl keys and both Enter keys act; Escape, p
            // and joystick buttons 6 and 9 pause.
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.joysticks[0].buttons[0], Engine.input.game_input.player_input[0].action));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.joysticks[0].buttons[1], Engine.input.game_input.player_input[0].action));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.joysticks[0].buttons[2], Engine.input.game_input.player_input[0].action));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.joysticks[0].buttons[3], Engine.input.game_input.player_input[0].action));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.Space], Engine.input.game_input.player_input[0].action));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.LCtrl], Engine.input.game_input.player_input[0].action));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.RCtrl], Engine.input.game_input.player_input[0].action));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.KP_Enter], Engine.input.game_input.player_input[0].action));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.Return], Engine.input.game_input.player_input[0].action));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.Escape], Engine.input.game_input.player_input[0].pause));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.p], Engine.input.game_input.player_input[0].pause));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.joysticks[0].buttons[6], Engine.input.game_input.player_input[0].pause));
            Engine.input.InputMapAdd(new InputMap(Engine.input.hw_input.joysticks[0].buttons[9], Engine.input.game_input.player_input[0].pause));

            // Set up collision trigger functions
            Engine.collision.Add("player", "door", PlayerOnDoorColCB);

            // Each Add ties two collision group names to a callback. Several pairs share one:
            // knife and lightning against monster or snake go to KnifeOnMonsterColCB, and monster,
            // snake, lightning and dragon_fireball against the player go to PlayerOnMonsterColCB.
            // Each callback checks the types of parent_a and parent_b and returns early when they
            // don't fit.
            Engine.collision.Add("player", "key", PlayerOnKeyColCB);

            Engine.collision.Add("player", "treasure", PlayerOnTreasureColCB);

            Engine.collision.Add("player", "powerup", PlayerOnPowerUpColCB);

            Engine.collision.Add("player", "extra_lives", PlayerOnExtraLifeColCB);
            
            Engine.collision.Add("monster", "monster", MonsterOnMonsterColCB);

            Engine.collision.Add("knife", "monster", KnifeOnMonsterColCB);
            
            Engine.collision.Add("knife", "snake", KnifeOnMonsterColCB);
            
            Engine.collision.Add("lightning", "monster", KnifeOnMonsterColCB);
            
            Engine.collision.Add("lightning", "snake", KnifeOnMonsterColCB);

            Engine.collision.Add("player", "monster", PlayerOnMonsterColCB);
            
            Engine.collision.Add("player", "snake", PlayerOnMonsterColCB);
            
            Engine.collision.Add("player", "lightning", PlayerOnMonsterColCB);

            // hide is the group KnifeOnMonsterColCB moves a dead quest-target monster into, so its
            // body can be collected here.
            Engine.collision.Add("player", "hide", PlayerOnHideColCB);
            
            Engine.collision.Add("player", "dragon_fireball", PlayerOnMonsterColCB);
        }

        /// <summary>
        /// Starts a new run in the current play mode: the record is reset, and the door and player
        /// are marked unplaced, so NextLevel uses the default start tile (half the start width, row
        /// 0) instead of the old door.
        /// </summary>
        public static void Restart()
        {
            PlayerRecord pr;
            SceneObject scene = null;
            DoorObject door;
            PlayerObject player;

            pr = GetPlayerRecord(0);
            pr.Reset();

            Engine.objects.FindKid<SceneObject>("dungeon", ref scene);
            if (scene != null)
            {
                door = null;
                scene.FindKid<DoorObject>("door", ref door);
                if (door != null)
                {
                    door.placed = false;
                }
            }

            player = null;
            Scene.FindSceneActor<PlayerObject>("player", ref player);
            // The player is used without a null check, so the scene must contain a player actor.
            player.placed = false;

            NextLevel();
        }

        /// <summary>
        /// Sets the triggers that fill a new level: one door and one key, then weapons, torches,
        /// teleports and extra lives, then treasure. A trigger named new_ plus an item is set once
        /// per copy wanted.
        /// </summary>
        public static void AddKeyTreasureAndDoor()
        {
            PlayerRecord pr;

            Engine.triggers.SetTrigger("new_door");
            Engine.triggers.SetTrigger("new_key");

            pr = GetPlayerRecord(0);

            if (pr.level_type == LevelType.Dungeon)
            {
                int num_sheilds;
                int num_power_ups;
                int num_fireballs;
                int num_lightnings;
                int num_knives;
                int t;
                float f;

                // Dungeon shields: (dungeon_level + 6) / 8, so level 1 gets none, levels 2 to 9
                // one, and levels 10 to 17 two.
                num_sheilds = (pr.dungeon_level + 6) / 8;
                for (int i = 0; i < num_sheilds; i++)
                {
                    Engine.triggers.SetTrigger("new_sheild");
                }

                num_power_ups = 0;
                num_fireballs = 0;
                num_lightnings = 0;
                num_knives = 0;
                // The weapon total is floor(1 + (dungeon_level - 1) * 0.3334), one more about
                // every three levels: level 1 gives 1, level 4 gives 2, level 13 gives 5. Knives
                // take up to 4 of it, then fireballs up to 2, then lightning up to 2.
                f = (pr.dungeon_level - 1) * 0.3334f;
                f++;
                num_power_ups = (int)Math.Floor(f);
                num_knives = Math.Min(num_power_ups, 4);
                num_power_ups -= num_knives;
                num_fireballs = Math.Min(num_power_ups, 2);
                num_power_ups -= num_fireballs;
                num_lightnings = Math.Min(num_power_ups, 2);
                num_power_ups -= num_lightnings;

                // Whatever is left after those caps is shared out: a third to lightning, half of
                // the rest to fireballs and the remainder to knives. Level 31 has 11: 4, 2 and 2
                // leave 3, which becomes lightning 3, fireballs 3 and knives 5.
                t = num_power_ups / 3;
                num_lightnings += t;
                num_power_ups -= t;
                t = num_power_ups / 2;
                num_fireballs += t;
                num_power_ups -= t;
                num_knives += num_power_ups;

                if (pr.play_mode == PlayMode.AdventureMix)
                {
                    if (pr.quest.subquests[0].type == QuestType.KillMonsters ||
                        pr.quest.subquests[0].type == QuestType.CollectMonsterHides)
                    {
                        // Monster quests add floor(1 + knives * 0.25) more knives: 4 knives become
                        // 4 + 2 = 6.
                        f = 1.0f;
                        f += num_knives * 0.25f;
                        num_knives += (int)Math.Floor(f);
                    }
                }

                for (int i = 0; i < num_knives; i++)
                {
                    Engine.triggers.SetTrigger("new_knife");
                }
                            
                for (int i = 0; i < num_fireballs; i++)
                {
                    Engine.triggers.SetTrigger("new_fireball");
                }
                            
                for (int i = 0; i < num_lightnings; i++)
                {
                    Engine.triggers.SetTrigger("new_lightning");
                }

                // Torches start above level 8: one for levels 9 to 12, two for 13 to 16, and so
                // on. SoulSuccor then adds half of t plus one, so 1 becomes 2 and 2 becomes 4.
                if (pr.dungeon_level > 8)
                {
                    t = (pr.dungeon_level - 9) / 4;
                    t++;
                    if (pr.play_mode == PlayMode.SoulSuccor)
                    {
                        t += t / 2;
                        t++;
                    }
                    for (int i = 0; i < t; i++)
                    {
                        Engine.triggers.SetTrigger("new_torch");
                    }
                }

                // One teleport above level 24 outside SoulSuccor and one more above level 48 in
                // every mode, so SoulSuccor gets at most one.
                if (pr.dungeon_level > 24)
                {
                    if (pr.play_mode != PlayMode.SoulSuccor)
                    {
                        Engine.triggers.SetTrigger("new_teleport");
                    }
                }

                if (pr.dungeon_level > 48)
                {
                    Engine.triggers.SetTrigger("new_teleport");
                }
            }
            else
            {
                int num_sheilds;

                // Boss levels get shields and no weapons: (boss_level - 1) / 3 + 1, so boss levels
                // 1 to 3 give one and 4 to 6 give two.
                num_sheilds = (pr.boss_level - 1) / 3;
                num_sheilds++;
                for (int i = 0; i < num_sheilds; i++)
                {
                    Engine.triggers.SetTrigger("new_sheild");
                }
            }


            // Only WeakSauce grants an extra life, and only on boss levels.
            bool new_extra_life = false;
            switch (pr.play_mode)
            {
                case PlayMode.WeakSauce:
                    if (pr.level_type != LevelType.Dungeon)
                    {
                        new_extra_life = true;
                    }
                    break;
            }

            if (new_extra_life)
            {
                Engine.triggers.SetTrigger("new_extra_life");
            }

            if (pr.level_type == LevelType.Dungeon)
            {
                int num_treasure;

                // Dungeon treasure grows with depth: level 8 gives 5 small coins, 2 large coins, 2
                // rubies, 1 ring and no emeralds or citrines.
                num_treasure = pr.dungeon_level / 2;
                num_treasure++;
                for (int i = 0; i < num_treasure; i++)
                {
                    Engine.triggers.SetTrigger("new_small_coin");
                }

                num_treasure = pr.dungeon_level / 3;
                for (int i = 0; i < num_treasure; i++)
                {
                    // In a treasure quest each large coin has an even chance of being replaced by
                    // the quest target, set through the trigger named new_ plus the target.
                    if ((pr.play_mode == PlayMode.AdventureMix) &&
                        (pr.quest.subquests[0].type == QuestType.CollectTreasures) &&
                        (Engine.random.CoinFlip()))
                    {
                        Engine.triggers.SetTrigger("new_" + pr.quest.subquests[0].target);
                    }
                    else
                    {
                        Engine.triggers.SetTrigger("new_large_coin");
                    }
                }

                num_treasure = pr.dungeon_level / 4;
                for (int i = 0; i < num_treasure; i++)
                {
                    Engine.triggers.SetTrigger("new_ruby");
                }

                num_treasure = pr.dungeon_level / 8;
                for (int i = 0; i < num_treasure; i++)
                {
                    Engine.triggers.SetTrigger("new_ring");
                }

                num_treasure = pr.dungeon_level / 16;
                for (int i = 0; i < num_treasure; i++)
                {
                    Engine.triggers.SetTrigger("new_emerald");
                }

                num_treasure = pr.dungeon_level / 24;
                for (int i = 0; i < num_treasure; i++)
                {
                    Engine.triggers.SetTrigger("new_citrine");
                }
            }
            else
            {
                int num_treasure;

                // Boss levels pay more: boss level 2 gives 6 small and 4 large coins, 2 rubies, 1
                // diamond and no emeralds; emeralds start at boss level 4.
                num_treasure = pr.boss_level * 3;
                for (int i = 0; i < num_treasure; i++)
                {
                    Engine.triggers.SetTrigger("new_small_coin");
                }

                num_treasure = pr.boss_level * 2;
                for (int i = 0; i < num_treasure; i++)
                {
                    Engine.triggers.SetTrigger("new_large_coin");
                }

                num_treasure = pr.boss_level;
                for (int i = 0; i < num_treasure; i++)
                {
                    Engine.triggers.SetTrigger("new_ruby");
                }

                num_treasure = pr.boss_level / 6 + 1;
                for (int i = 0; i < num_treasure; i++)
                {
                    Engine.triggers.SetTrigger("new_diamond");
                }

                num_treasure = (pr.boss_level - 1) / 3;
                for (int i = 0; i < num_treasure; i++)
                {
                    Engine.triggers.SetTrigger("new_emerald");
                }
            }

            // A treasure quest always gets one target item here, on top of any that replaced large
            // coins above.
            if (pr.play_mode == PlayMode.AdventureMix)
            {
                if (pr.quest.subquests[0].type == QuestType.CollectTreasures)
                {
                    Engine.triggers.SetTrigger("new_" + pr.quest.subquests[0].target);
                }
            }
        }

        /// <summary>
        /// Ambient light drops by 15% per dungeon level from 1.0: level 5 is 0.85^4, about 0.52. If
        /// no ambient actor is found nothing is changed.
        /// </summary>
        public static void AdjustLighting()
        {
            float alight = 1.0f;
            PlayerRecord pr;

            pr = GetPlayerRecord(0);

            // Wizard levels use half the dungeon level in the exponent and stay brighter: current
            // level 15 is dungeon level 12, exponent 5, about 0.44.
            if (pr.level_type == LevelType.Wizard)
            {
                alight *= (float)Math.Pow(0.85, pr.dungeon_level / 2 - 1);
            }
            else
            {
                alight *= (float)Math.Pow(0.85, pr.dungeon_level - 1);
            }

            // DarkRoast and SoulSuccor are fully dark on every level, whatever the depth.
            if ((pr.play_mode == PlayMode.DarkRoast) ||
                (pr.play_mode == PlayMode.SoulSuccor))
            {
                alight = 0.0f;
            }

            AmbientLightObject ambient = null;
            Scene.FindSceneActor<AmbientLightObject>("ambient", ref ambient);
            if (ambient != null)
            {
                ambient.ambient.intensity = alight;
            }
        }

        /// <summary>
        /// Dungeon level 1 gets no monsters. From level 2 there is always one skeleton, plus
        /// (dungeon_level - 1) / 2 more picked from a repeating cycle of ten slots.
        /// </summary>
        public static void AddDungeonMonsters()
        {
            PlayerRecord pr;
            string monster;
            int monster_pool = 0;

            pr = GetPlayerRecord(0);

            if (pr.dungeon_level < 2)
            {
                return;
            }

            Engine.triggers.SetTrigger("new_skeleton");
            monster_pool = (pr.dungeon_level - 1) / 2;
            for (int i = 0; i < monster_pool; i++)
            {
                // The cycle is skeleton, zombie, zombie, goblin, goblin, weretiger, werewolf,
                // werewolf, vampire, vampire, and default is reached only at slot 0. Level 7 has a
                // pool of 3 (skeleton, zombie, zombie), so with the first skeleton it gets 2
                // skeletons and 2 zombies.
                switch (i % 10)
                {
                    default:
                        monster = "new_skeleton";
                        break;

                    case 1:
                    case 2:
                        monster = "new_zombie";
                        break;

                    case 3:
                    case 4:
                        monster = "new_goblin";
                        break;

                    case 5:
                        monster = "new_weretiger";
                        break;

                    case 6:
                    case 7:
                        monster = "new_werewolf";
                        break;

                    case 8:
                    case 9:
                        monster = "new_vampire";
                        break;
                }

                // In monster quests each pooled monster has an even chance of being replaced by
                // the quest target, and one target is always added after the loop, so every level
                // from dungeon level 2 offers at least one.
                if (pr.play_mode == PlayMode.AdventureMix)
                {
                    if (pr.quest.subquests[0].type == QuestType.KillMonsters ||
                        pr.quest.subquests[0].type == QuestType.CollectMonsterHides)
                    {
                        if (Engine.random.CoinFlip())
                        {
                            monster = "new_" + pr.quest.subquests[0].target;
                        }
                    }
                }

                Engine.triggers.SetTrigger(monster);
            }

            if (pr.play_mode == PlayMode.AdventureMix)
            {
                if (pr.quest.subquests[0].type == QuestType.KillMonsters ||
                    pr.quest.subquests[0].type == QuestType.CollectMonsterHides)
                {
                    monster = "new_" + pr.quest.subquests[0].target;
                    Engine.triggers.SetTrigger(monster);
                }
            }
        }

        /// <summary>
        /// Works out the map size for the current level and replaces the tile map only when that
        /// size differs from the current map. Dungeon levels add 2 columns at each even level and 2
        /// rows at each odd one: level 5 adds 4 and 4, level 6 adds 6 and 4.
        /// </summary>
        public static void SizeDungeon(DungeonMapObject map, iVec2 player_pos)
        {
            PlayerRecord pr;
            int w_size;
            int h_size;
            int w;
            int h;
            int n;

            pr = GetPlayerRecord(0);

            w_size = 0;
            h_size = 0;
            w = conf.start_map_width;
            h = conf.start_map_height;
            n = (pr.boss_level - 1) / 3;

            switch (pr.level_type)
            {
                default:
                case LevelType.Dungeon:
                    w_size = pr.dungeon_level / 2;
                    h_size = (pr.dungeon_level - 1) / 2;
                    w_size *= 2;
                    h_size *= 2;
                    w += w_size;
                    h += h_size;
                    break;

                // Wizard sizes ignore the configured start size and grow in steps of 8: boss level
                // 1 gives n 2 and a 19 by 11 map, boss level 4 gives n 3 and 27 by 19.
                case LevelType.Wizard:
                    n = (pr.boss_level - 1) / 3;
                    n += 2;
                    w = 3 + 8 * n;
                    h = 3 + 8 * (n - 1);
                    break;

                // Dragon and snake rooms start 2 larger than the start size each way and grow by 2
                // columns and 4 rows every three boss levels: boss level 4 adds 4 and 6.
                case LevelType.Dragon:
                case LevelType.Snake:
                    n = (pr.boss_level - 1) / 3;
                    w = conf.start_map_width + n * 2 + 2;
                    h = conf.start_map_height + n * 4 + 2;
                    break;

            }

            if (w != map.tilemap_asset.map.width ||
                h != map.tilemap_asset.map.height)
            {
                // A player position on the old map's last column or row is moved to the new map's
                // last column or row, keeping an edge position on the edge.
                if (player_pos.x >= map.tilemap_asset.map.width - 1)
                {
                    player_pos.x = w - 1;
                }
                if (player_pos.y >= map.tilemap_asset.map.height - 1)
                {
                    player_pos.y = h - 1;
                }
                map.tilemap_asset.map = new TileMap(w, h, eEdgeMode.input_tile);
                // The bounding box is rebuilt because the map's dimensions changed.
                map.BuildBaseBoundingBox();
            }
        }

        /// <summary>
        /// Puts the player at the center of tile player_pos, e.g. tile x 7 with 16-wide sprites
        /// gives x 120, faces it along face_dir and turns its collision box back on after the door
        /// or death callbacks turned it off.
        /// </summary>
        public static void PlacePlayer(SceneObject scene, DungeonMapObject map, iVec2 player_pos, MazeMaterial maze_material, MoveDir face_dir)
        {
            PlayerObject player = null;
            PlayerRecord pr;

            scene.FindKid<PlayerObject>("player", ref player);
            if (player != null)
            {
                player.mat.x = (player_pos.x + 0.5f) * map.spritesheet_asset.sprite_width;
                player.mat.y = (player_pos.y + 0.5f) * map.spritesheet_asset.sprite_height;
                player.placed = true;
                player.UpdateObjMatrix();
                if (player.colbox != null)
                {
                    player.colbox.active = true;
                }
                player.face_dir = face_dir;
                player.SetAnim(player.walk_animations[face_dir], true, false);
            }

            // The entry tile and the tiles one and two steps away in each of the four directions,
            // nine in all, are marked used; the list is cleared first so the previous level's
            // marks go away.
            map.tilemap_asset.map.SetTile(player_pos.x, player_pos.y, maze_material.entrance);
            map.used_spaces.Clear();
            map.used_spaces.Add(player_pos);
            map.used_spaces.Add(player_pos.Clone(-1, 0));
            map.used_spaces.Add(player_pos.Clone(1, 0));
            map.used_spaces.Add(player_pos.Clone(0, -1));
            map.used_spaces.Add(player_pos.Clone(0, 1));
            map.used_spaces.Add(player_pos.Clone(-2, 0));
            map.used_spaces.Add(player_pos.Clone(2, 0));
            map.used_spaces.Add(player_pos.Clone(0, -2));
            map.used_spaces.Add(player_pos.Clone(0, 2));

            GameObject obj;
            SpriteObject door_sprite;

            // An entrance sprite, opened toward face_dir, is drawn at the same tile center at
            // depth 50, and its map position, world position and direction are stored on the
            // record.
            Scene.CreateSceneActor("entrance", out obj);
            door_sprite = obj as SpriteObject;
            door_sprite.SetSpriteSheet(maze_material.door_spritesheet);
            door_sprite.mat.x = (player_pos.x + 0.5f) * map.spritesheet_asset.sprite_width;
            door_sprite.mat.y = (player_pos.y + 0.5f) * map.spritesheet_asset.sprite_height;
            door_sprite.mat.z = 50;
            door_sprite.image.Set(maze_material.open_doors[face_dir]);

            pr = GetPlayerRecord(0);
            pr.entry_map_pos.Set(player_pos.x, player_pos.y);
            pr.entry_pos.Set(door_sprite.mat.x, door_sprite.mat.y, door_sprite.mat.z);
            pr.entry_dir = face_dir;
        }

        /// <summary>
        /// Builds the next level in place in the dungeon scene, in this order: save progress, pick
        /// the maze material, clear the old level's sprites, advance current_level by play mode,
        /// derive the level type, size and generate the map, place the player, set spawn triggers,
        /// start the fade in, set lighting and music. Practice mode branches to NextPracticeLevel
        /// once the old sprites are gone.
        /// </summary>
        public static void NextLevel()
        {
            SceneObject scene = null;
            PlayerRecord pr;
            DungeonMapObject map = null;
            int i = 0;
            MoveDir dir = MoveDir.Dir_Count;
            iVec2 player_pos = new iVec2();

            // Outside quest mode, progress is saved before current_level advances, and a new run
            // with current_level 0 saves nothing. The deepest level stored is current_level + 1,
            // with DarkRoast and SoulSuccor subtracting their start level; leaving level 4 in
            // ActionRecipe stores 5.
            pr = GetPlayerRecord(0);

            // Save continue data
            if ((pr.play_mode != PlayMode.AdventureMix) && (pr.current_level > 0))
            {
                if (pr.play_mode == PlayMode.DarkRoast)
                {
                    save_data.deepest_levels[pr.play_mode] = Math.Max(pr.current_level + 1 - conf.darkroast_start_level, save_data.deepest_levels[pr.play_mode]);
                }
                else if (pr.play_mode == PlayMode.SoulSuccor)
                {
                    save_data.deepest_levels[pr.play_mode] = Math.Max(pr.current_level + 1 - conf.soulsuccor_start_level, save_data.deepest_levels[pr.play_mode]);
                }
                else
                {
                    save_data.deepest_levels[pr.play_mode] = Math.Max(pr.current_level + 1, save_data.deepest_levels[pr.play_mode]);
                }

                if (!SaveContinueData(true))
                {
                    Engine.triggers.SetTrigger("save_error_on");
                }
            }

            // DarkRoast and SoulSuccor begin at their configured start level; the mode switch
            // below adds 1, so the first level played is start level + 1.
            if ((pr.play_mode == PlayMode.DarkRoast) && (pr.current_level == 0))
            {
                pr.current_level = conf.darkroast_start_level;
            }

            if ((pr.play_mode == PlayMode.SoulSuccor) && (pr.current_level == 0))
            {
                pr.current_level = conf.soulsuccor_start_level;
            }

            // The material changes every 15 levels through three, based on current_level before it
            // is advanced below: 0 to 14 stone, 15 to 29 light blue, 30 to 44 purple, 45 back to
            // stone. Practice always uses green.
            int maze_index = (pr.current_level / 15 % 3);
            string maze_material_name;
            switch (maze_index)
            {
                default:
                case 0:
                    maze_material_name = "stone_bricks";
                    break;

                case 1:
                    maze_material_name = "lightblue_bricks";
                    break;

                case 2:
                    maze_material_name = "purple_bricks";
                    break;
            }

            if (pr.play_mode == PlayMode.Practice)
            {
                maze_material_name = "green_bricks";
            }

            MazeMaterial maze_material = conf.maze_materials[maze_material_name];
            pr.maze_material = maze_material;
            Scene.FindSceneActor<DungeonMapObject>("map", ref map);
            map.Loop(0);
            map.SetSpriteSheet(maze_material.spritesheet);
            Engine.sound.SoundStopByChannelMask((uint)GameSoundChannels.MonsterSFX);

            Engine.objects.FindKid<SceneObject>("dungeon", ref scene);
            DoorObject door = null;
            scene.FindKid<DoorObject>("door", ref door);
            // The new level starts where this level's door stood, facing its direction; without a
            // placed door, as in a new run or after Restart, the start is half the start width on
            // row 0, facing up.
            if ((door != null) && door.placed)
            {
                player_pos.Set(door.map_pos);
                dir = door.face_dir;
            }
            else
            {
                player_pos.Set(conf.start_map_width / 2, 0);
                dir = MoveDir.Up;
            }
            
            SpriteObject sprite = null;
            // Clears the old level's sprites: i only moves past the player, and every other sprite
            // found at index i is killed; the loop stops once no sprite is found at i.
            while (scene.FindKid<SpriteObject>(i, ref sprite))
            {
                if (!(sprite is PlayerObject))
                {
                    sprite.Kill();
                }
                else
                {
                    i++;
                }
            }
            
            TextObject text = null;
            // Floating score texts are killed one at a time until none named points is found.
            while (scene.FindKid<TextObject>("points", ref text, 0))
            {
                text.Kill();
            }

            // Keys never carry over into the next level.
            pr.keys = 0;
            switch(pr.play_mode)
            {
                case PlayMode.Practice:
                    NextPracticeLevel(scene, map, maze_material_name, dir, player_pos);
                    return;

                case PlayMode.ActionRecipe:
                    pr.current_level += 1;
                    break;

                case PlayMode.BossBlend:
                    // BossBlend moves five levels at a time, so from a multiple of 5 it stays on
                    // multiples of 5, which are the boss levels.
                    pr.current_level += 5;
                    break;

                case PlayMode.WeakSauce:
                case PlayMode.DarkRoast:
                case PlayMode.SoulSuccor:
                    pr.current_level += 1;
                    break;

                case PlayMode.AdventureMix:
                    pr.quest_mode_extra_life_awarded = false;
                    // Quest mode ties the level to completed quests: 0 gives 3, 1 gives 5 which
                    // becomes 6, 2 gives 7. Multiples of 5 are skipped, so quests never land on
                    // boss levels.
                    pr.current_level = pr.quests_completed * 2 + 3;
                    if ((pr.current_level % 5) == 0)
                    {
                        pr.current_level += 1;
                    }
                    
                    // A new quest starts when the current one is done or none exists yet; its
                    // first subquest asks for quests_completed + 2, so 2 on the first quest, and
                    // the player starts at the default tile facing up.
                    if (pr.quest.completed ||
                        (pr.quest.subquest_count == 0))
                    {
                        pr.NextQuest();
                        pr.quest.subquests[0].count =  pr.quests_completed + 2;
                        player_pos.y = 0;
                        player_pos.Set(conf.start_map_width / 2, 0);
                        dir = MoveDir.Up;

                        // quest_intro is set only on the first quest of a run with at most one
                        // reset; otherwise new_quest is set.
                        if (pr.quests_completed > 0 ||
                            pr.resets > 1)
                        {
                            Engine.triggers.SetTrigger("new_quest");
                        }
                        else
                        {
                            Engine.triggers.SetTrigger("quest_intro");
                        }

                        Engine.sound.SoundPlay((uint)GameSoundChannels.FanfareSFX, "new_quest", 0, save_data.sfx_volume);
                        // Every fifth completed quest, such as the 5th and 10th, flags an extra
                        // life for this level; the flag is cleared at the top of this case on
                        // every level.
                        if (pr.quests_completed > 0 && pr.quests_completed % 5  == 0)
                        {
                            pr.quest_mode_extra_life_awarded = true;
                        }

                        // Quest runs save only after a quest completes, storing the completed
                        // count as their depth, since the save at the top of this method skips
                        // quest mode.
                        if (pr.quests_completed > 0)
                        {
                            save_data.deepest_levels[pr.play_mode] = Math.Max(pr.quests_completed, save_data.deepest_levels[pr.play_mode]);

                            if (!SaveContinueData(true))
                            {
                                Engine.triggers.SetTrigger("save_error_on");
                            }
                        }
                    }
                    break;
            }

            // Every fifth level is a boss level, so dungeon_level counts only the others: level 7
            // is dungeon level 6, after boss level 1 at level 5. Bosses cycle dragon, snake,
            // wizard: level 5 dragon, 10 snake, 15 wizard, 20 dragon.
            pr.dungeon_level = pr.current_level - pr.current_level / 5;
            pr.boss_level = pr.current_level / 5;
            if ((pr.current_level % 5) == 0)
            {
                int a = (pr.boss_level - 1) % 3;
                if (a == 1)
                {
                    pr.level_type = LevelType.Snake;
                }
                else if (a == 2)
                {
                    pr.level_type = LevelType.Wizard;
                }
                else
                {
                    pr.level_type = LevelType.Dragon;
                }
            }
            else
            {
                pr.level_type = LevelType.Dungeon;
            }
            
            // Difficulty stops growing at dungeon level 84 and boss level 20.
            pr.dungeon_level = Math.Min(pr.dungeon_level, 84);
            pr.boss_level = Math.Min(pr.boss_level, 20);

            SizeDungeon(map, player_pos);
            switch(pr.level_type)
            {
                case LevelType.Dungeon:
                    maze_maker.SetFloorAndWall(maze_material.floor, maze_material.wall);
                    maze_maker.MakeMaze2(map.tilemap_asset.map, true, 0, conf.max_closed_path_len);
                    break;

                case LevelType.Dragon:
                    player_pos.y = 0;
                    player_pos.x = map.tilemap_asset.map.width / 2;
                    dir = MoveDir.Up;
                    // Dragon speed grows 10% per boss level from 0.05 and hits the 0.25 cap at
                    // boss level 18; fireballs grow about 4% from 0.06 and hit 0.125 at boss level
                    // 19; the pause shrinks by 50 per boss level from 1000 to its floor of 100 at
                    // boss level 19.
                    pr.dragon_speed = 0.05f;
                    pr.dragon_speed *= (float)Math.Pow(1.1, pr.boss_level - 1);
                    pr.dragon_speed = Math.Min(pr.dragon_speed, 0.25f);
                    pr.fireball_speed = 0.06f;
                    pr.fireball_speed *= (float)Math.Pow(1.0417, pr.boss_level - 1);
                    pr.fireball_speed = Math.Min(pr.fireball_speed, 0.125f);
                    pr.dragon_pause_time = 1000 - (pr.boss_level - 1) * 50;
                    pr.dragon_pause_time = Math.Max(100, pr.dragon_pause_time);
                    map.MakeDragonMaze(maze_material.floor, maze_material.wall);
                    break;

                case LevelType.Snake:
                    player_pos.y = 0;
                    player_pos.x = map.tilemap_asset.map.width / 2;
                    dir = MoveDir.Up;
                    // Snake speed grows 5.5% per boss level from 0.075 and hits the 0.2 cap at
                    // boss level 20; its length is boss level + 7 parts, 8 at boss level 1, up to
                    // 27.
                    pr.snake_speed = 0.075f;
                    pr.snake_speed *= (float)Math.Pow(1.055, pr.boss_level - 1);
                    pr.snake_speed = Math.Min(pr.snake_speed, 0.2f);
                    pr.snake_parts = Math.Min(pr.boss_level + 7, 27);
                    map.MakeSnakeMaze(maze_material.floor, maze_material.wall);
                    break;

                case LevelType.Wizard:
                    // Wizard timing tightens every three boss levels: at boss level 4, n is 1,
                    // giving appear time 550, attack time 1900 and lightning length 4. The player
                    // starts two tiles left of center.
                    int n = (pr.boss_level - 1) / 3;
                    player_pos.y = 0;
                    player_pos.x = map.tilemap_asset.map.width / 2;
                    player_pos.x -= 2;
                    dir = MoveDir.Up;
                    pr.wizard_appear_time = Math.Max(250, 600 - 50 * n);
                    pr.wizard_attack_time = Math.Max(1000, 2000 - 100 * n);
                    pr.wizard_lightning_length = Math.Min(3 + n, 12);
                    map.MakeWizardMaze(maze_material.floor, maze_material.wall);
                    break;
            }

            // When the start is on row 0 at an even column, the tile at row 1 is set to floor so
            // the entrance has an open tile beside it.
            if (((player_pos.x % 2) == 0) && (player_pos.y == 0))
            {
                map.tilemap_asset.map.SetTile(player_pos.x, player_pos.y + 1, maze_material.floor);
            }
            // Edge correction and random wall variants run after all tile changes above, including
            // that opening.
            map.tilelookup_sheet_asset.EdgeCorrect(map.tilemap_asset.map);
            map.tilelookup_sheet_asset.Randomize(map.tilemap_asset.map, "wall");

            PlacePlayer(scene, map, player_pos, maze_material, dir);

            AddKeyTreasureAndDoor();

            switch (pr.level_type)
            {
                case LevelType.Dungeon:
                    AddDungeonMonsters();
                    break;

                case LevelType.Dragon:
                    Engine.triggers.SetTrigger("new_dragon");
                    break;

                case LevelType.Snake:
                    Engine.triggers.SetTrigger("new_snake");
                    break;

                case LevelType.Wizard:
                    Engine.triggers.SetTrigger("new_wizard");
                    break;
            }
            // Quest mode doesn't set new_level; it sets new_quest or quest_intro above when a
            // quest begins.
            if (pr.play_mode != PlayMode.AdventureMix)
            {
                Engine.triggers.SetTrigger("new_level");
            }
            // The fade out that led here is cleared and the fade in started.
            Engine.triggers.ClearTrigger("fade_done");
            Engine.triggers.ClearTrigger("fade_out");
            Engine.triggers.SetTrigger("fade_in");

            AdjustLighting();
            // switch_level is cleared so PlayingGameLoop doesn't call NextLevel again on the next
            // frame.
            switch_level = false;

            // Garbage is collected after the old level's objects were killed above.
            Engine.GarbageCollect();
            switch (pr.level_type)
            {
                default:
                case LevelType.Dungeon:
                    // Music is chosen from current_level after it was advanced.
                    music.PlayDungeonMusic(pr.current_level);
                    break;

                case LevelType.Dragon:
                case LevelType.Snake:
                case LevelType.Wizard:
                    music.PlayBossMusic(pr.current_level);
                    break;
            }
        }

        /// <summary>
        /// Practice light comes from the chosen setting, not depth: 0.85, 0.5, 0.25 or 0; any other
        /// setting keeps full light 1.0.
        /// </summary>
        public static void AdjustPracticeLighting()
        {
            float alight = 1.0f;
            PlayerRecord pr;

            pr = GetPlayerRecord(0);
            switch (pr.practice_info.lights)
            {
                case PracticeLights.Bright:
                    alight = .85f;
                    break;

                case PracticeLights.Dim:
                    alight = .5f;
                    break;

                case PracticeLights.Dark:
                    alight = .25f;
                    break;

                case PracticeLights.Off:
                    alight = 0.0f;
                    break;
            }

            AmbientLightObject ambient = null;
            Scene.FindSceneActor<AmbientLightObject>("ambient", ref ambient);
            if (ambient != null)
            {
                ambient.ambient.intensity = alight;
            }
        }

        /// <summary>
        /// Builds a practice level, which is always a plain dungeon level. Each size maps to a
        /// fixed level number, e.g. Medium uses 13, dungeon level 11, which then sets map size,
        /// weapon, treasure and monster counts through the usual formulas.
        /// </summary>
        public static void NextPracticeLevel(SceneObject scene, DungeonMapObject map, string maze_material_name, MoveDir player_dir, iVec2 player_pos)
        {
            PlayerRecord pr;
            MazeMaterial maze_material;

            pr = GetPlayerRecord(0);
            maze_material = conf.maze_materials[maze_material_name];
            switch (pr.practice_info.size)
            {
                case PracticeSizes.Tiny:
                    pr.current_level = 3;
                    break;

                case PracticeSizes.Small:
                    pr.current_level = 8;
                    break;

                case PracticeSizes.Medium:
                    pr.current_level = 13;
                    break;

                case PracticeSizes.Large:
                    pr.current_level = 18;
                    break;

                case PracticeSizes.Giant:
                    pr.current_level = 28;
                    break;

                case PracticeSizes.Enormous:
                    pr.current_level = 43;
                    break;
            }
            pr.dungeon_level = pr.current_level - pr.current_level / 5;
            pr.boss_level = pr.current_level / 5;

            // practice_round counts levels built in this practice run.
            pr.practice_round++;

            pr.level_type = LevelType.Dungeon;

            SizeDungeon(map, player_pos);

            maze_maker.SetFloorAndWall(maze_material.floor, maze_material.wall);
            maze_maker.MakeMaze2(map.tilemap_asset.map, true, 0, conf.max_closed_path_len);

            // Only the first round opens the tile next to the start; later rounds skip it.
            if (pr.practice_round == 1)
            {
                map.tilemap_asset.map.SetTile(player_pos.x, player_pos.y + 1, maze_material.floor);
            }
            map.tilelookup_sheet_asset.EdgeCorrect(map.tilemap_asset.map);
            map.tilelookup_sheet_asset.Randomize(map.tilemap_asset.map, maze_material_name);

            music.PlayDungeonMusic(pr.current_level);

            PlacePlayer(scene, map, player_pos, maze_material, player_dir);

            AddKeyTreasureAndDoor();

            // Monsters appear only when the practice setting turns them on.
            if(pr.practice_info.monsters == PracticeMonsters.On)
            {
                AddDungeonMonsters();
            }

            Engine.triggers.SetTrigger("new_level");
            Engine.triggers.ClearTrigger("fade_done");
            Engine.triggers.ClearTrigger("fade_out");
            Engine.triggers.SetTrigger("fade_in");

            AdjustPracticeLighting();
            switch_level = false;
        }
        
        /// <summary>
        /// Creates the scenes that stay up for the whole session: post effects and the save error
        /// overlay, plus a debugging scene when Engine.debug is set.
        /// </summary>
        public static void Start()
        {
            SceneObject scene = null;

            Engine.objects.CreateKid<SceneObject>(ref scene, 0);
            scene.SetScene("postfx");
            scene.Play();

            Engine.objects.CreateKid<SceneObject>(ref scene, 0);
            scene.SetScene("save_error");
            scene.Play();
            
            if(Engine.debug)
            {
                Engine.objects.CreateKid<SceneObject>(ref scene, 0);
                scene.SetScene("debugging");
                scene.Play();
            }

            // A configured start_level above 0 goes straight into play and skips the title.
            if (conf.start_level > 0)
            {
                StartPlaying();
            }
            else
            {
                StartTitle();
            }
        }
        
        /// <summary>
        /// Shutdown hook; it only runs the restart check in hw_final.
        /// </summary>
        public static void Final()
        {
            hw_final();
        }

        /// <summary>
        /// Returns to the title from any state: clears every trigger, stops every sound channel
        /// (mask uint.MaxValue), removes the dungeon and pause scenes if present and collects
        /// garbage before the title scene is created.
        /// </summary>
        public static void StartTitle()
        {
            SceneObject scene = null;

            Engine.triggers.ClearAllTriggers();
            Engine.sound.SoundStopByChannelMask(uint.MaxValue);

            if (Engine.objects.FindKid<SceneObject>("dungeon", ref scene, 0))
            {
                scene.Kill();
            }

            if (Engine.objects.FindKid<SceneObject>("pause", ref scene, 0))
            {
                scene.Kill();
            }

            Engine.GarbageCollect();

            Engine.objects.CreateKid<SceneObject>(ref scene, 0);
            scene.SetScene("title");
            scene.Play();

            state = GameState.TitleScreen;
            if (conf.use_network_scoreboards)
            {
                Engine.triggers.SetTrigger("network_scoreboards");
            }
            PlayerRecord pr = GetPlayerRecord(0);
            // The title defaults the next run to ActionRecipe and clears the last rank;
            // StartPlaying replaces the mode when a mode trigger is set.
            pr.play_mode = PlayMode.ActionRecipe;
            pr.last_rank = -1;           
        }

        public static void StartPlaying()
        {
            SceneObject scene = null;
            PlayerRecord pr;

            if (Engine.objects.FindKid<SceneObject>("title", ref scene, 0))
            {
                scene.Kill();
            }

            Engine.sound.SoundStopByChannelMask(uint.MaxValue);

            pr = GetPlayerRecord(0);
            // Mode triggers from the title are checked in turn, so if several are set the last one
            // checked, WeakSauce, wins; with none set the mode stays as StartTitle left it.
            if (Engine.triggers.CheckTrigger("arcade"))
            {
                pr.play_mode = PlayMode.ActionRecipe;
            }
            if (Engine.triggers.CheckTrigger("mquest"))
            {
                pr.play_mode = PlayMode.AdventureMix;
            }
            if (Engine.triggers.CheckTrigger("bossrush"))
            {
                pr.play_mode = PlayMode.BossBlend;
            }
            if (Engine.triggers.CheckTrigger("darkroast"))
            {
                pr.play_mode = PlayMode.DarkRoast;
            }
            if (Engine.triggers.CheckTrigger("soulsuccor"))
            {
                pr.play_mode = PlayMode.SoulSuccor;
            }
            if (Engine.triggers.CheckTrigger("practice"))
            {
                pr.play_mode = PlayMode.Practice;
            }
            if (Engine.triggers.CheckTrigger("weaksauce"))
            {
                pr.play_mode = PlayMode.WeakSauce;
            }

            // resets is zeroed before Reset; NextLevel reads it to choose the quest intro.
            pr.resets = 0;
            pr.Reset();

            // Continue overwrites the reset record with the saved snapshot. It holds current_level
            // from before that level's advance, so NextLevel advances it again: a snapshot taken
            // leaving level 4 in ActionRecipe resumes on level 5.
            if (Engine.triggers.CheckTrigger("continue"))
            {
                pr.play_mode = save_data.continue_data.mode;
                pr.lives = save_data.continue_data.lives; 
                pr.current_level = save_data.continue_data.current_level;
                pr.current_powerup = save_data.continue_data.current_powerup;
                pr.score = save_data.continue_data.score;
                pr.quests_completed = save_data.continue_data.quests_completed;
                pr.quest_points = save_data.continue_data.quest_points;
            }

            // Triggers are cleared only after the mode and continue triggers were read and before
            // the dungeon scene starts, so none of them carry into play.
            Engine.triggers.ClearAllTriggers();
            Engine.objects.CreateKid<SceneObject>(ref scene, 0);
            scene.SetScene("dungeon");
            scene.Play();
            Engine.objects.CreateKid<SceneObject>(ref scene, 0);
            scene.SetScene("pause");
            scene.Play();
            // NextLevel runs before state becomes PlayingGame and needs the dungeon scene created
            // just above.
            NextLevel();

            state = GameState.PlayingGame;
        }

        /// <summary>
        /// title_done starts a run; quit_game presses the engine's quit input.
        /// </summary>
        static void TitleLoop(uint time_delta)
        {
            if (Engine.triggers.CheckTrigger("title_done"))
            {
                StartPlaying();
            }
            if (Engine.triggers.CheckTrigger("quit_game"))
            {
                Engine.input.hw_input.quit.Press();
            }
        }

        /// <summary>
        /// Shows the high score entry scene and switches state; saving_do_save is cleared so an old
        /// request can't save before the new entry.
        /// </summary>
        static void HighScoreEntryStart()
        {
            SceneObject scene = null;

            Engine.objects.CreateKid<SceneObject>(ref scene, 0);
            scene.SetScene("hscore_entry");
            scene.Play();
            state = GameState.HighScoreEntry;
            if (conf.use_network_scoreboards)
            {
                Engine.triggers.SetTrigger("network_scoreboards");
            }
            Engine.triggers.ClearTrigger("saving_do_save");
        }

        /// <summary>
        /// Leaves entry: removes its scene, stops the MusicLevel1 channel and starts a new run in
        /// the same mode through Restart.
        /// </summary>
        static void HighScoreEntryExit()
        {
            SceneObject scene = null;

            if (Engine.objects.FindKid<SceneObject>("hscore_entry", ref scene, 0))
            {
                scene.Kill();
            }
            
            Engine.sound.SoundStopByChannelMask((uint)GameSoundChannels.MusicLevel1);

            Restart();
            state = GameState.PlayingGame;
        }
        
        /// <summary>
        /// Three triggers drive entry, each cleared when handled so it acts once: initials_done
        /// adds the score under the entered name, saving_do_save writes the local table and, with
        /// network boards on and a new network score, the network one, and hscore_entry_done ends
        /// entry.
        /// </summary>
        static void HighScoreEntryLoop(uint time_delta)
        {
            if (Engine.triggers.CheckTrigger("initials_done"))
            {
                Engine.triggers.ClearTrigger("initials_done");
                Engine.triggers.SetTrigger("scores_on");
                // Save high scores after entry...
                PlayerRecord pr;
                pr = GetPlayerRecord(0);
                highscore_mgr.AddScore(pr.play_mode, pr.player_name, pr.score);
            }

            if (Engine.triggers.CheckTrigger("saving_do_save"))
            {
                PlayerRecord pr;
                pr = GetPlayerRecord(0);
                highscore_mgr.SaveHighscoreTable(pr.play_mode, false);
                if (conf.use_network_scoreboards && pr.new_network_score)
                {
                    highscore_mgr.SaveHighscoreTable(pr.play_mode, true);
                }
                pr.new_network_score = false;
                Engine.triggers.ClearTrigger("saving_do_save");
            }

            if (Engine.triggers.CheckTrigger("hscore_entry_done"))
            {
                Engine.triggers.ClearTrigger("hscore_entry_done");
                HighScoreEntryExit();
            }
        }

        /// <summary>
        /// Ends a run in two steps across frames, ranks the score and picks high score entry or an
        /// immediate restart.
        /// </summary>
        static void GameOverLoop(uint time_delta)
        {
            PlayerRecord pr;

            // On the first frame in GameOver the gameover trigger is off, so it is set together
            // with a new fade out; later frames skip this block and wait for gameover_done.
            if (!Engine.triggers.CheckTrigger("gameover"))
            {
                Engine.triggers.ClearTrigger("gameover_done");
                Engine.triggers.ClearTrigger("fade_done");
                Engine.triggers.SetTrigger("gameover");
                Engine.triggers.SetTrigger("fade_out");    
            }

            if (Engine.triggers.CheckTrigger("gameover") &&
                Engine.triggers.CheckTrigger("gameover_done"))
            {
                Engine.triggers.ClearTrigger("gameover");
                Engine.triggers.ClearTrigger("gameover_done");
                pr = GetPlayerRecord(0);
                // Quest mode ranks by quest points, so they replace the score before bests and
                // ranks are checked.
                if (pr.play_mode == PlayMode.AdventureMix)
                {
                    pr.score = pr.quest_points;
                }

                UpdatePersonalBests(pr.play_mode, pr.score);

                // The continue snapshot is saved as invalid, so a finished run can't be continued.
                if (!SaveContinueData(false))
                {
                    Engine.triggers.SetTrigger("save_error_on");
                }

                pr.last_rank = -1;
                
                // Practice never ranks: last_rank stays -1 and play restarts directly. Otherwise a
                // local rank of 0 or more opens high score entry.
                if (pr.play_mode != PlayMode.Practice)
                {
                    if (conf.use_network_scoreboards)
                    {
                        pr.new_network_score = highscore_mgr.SubmitNetworkScore(pr.play_mode, pr.score);
                    }
                    
                    pr.hscore_view_mode = pr.play_mode;
                    pr.last_rank = highscore_mgr.CheckLocalRank(pr.play_mode, pr.score);
                }

                if (pr.last_rank >= 0)
                {
                    HighScoreEntryStart();
                }
                else
                {
                    Restart();
                    state = GameState.PlayingGame;
                }
                
            }
        }

        static void QuitGame()
        {
            // Music stops and a fade out starts; QuitingGameLoop waits for that fade before
            // returning to the title.
            music.StopMusic();
            Engine.triggers.ClearTrigger("fade_done");
            Engine.triggers.SetTrigger("fade_out");
            
            // The continue data of this level's start stays valid, so the title offers continue.
            if (!save_data.Save())
            {
                Engine.triggers.SetTrigger("save_error_on");
            }

            state = GameState.QuitingGame;
        }

        /// <summary>
        /// Returns to the title once the quit fade has finished.
        /// </summary>
        static void QuitingGameLoop(uint time_delta)
        {
            if (Engine.triggers.CheckTrigger("fade_done"))
            {
                StartTitle();
            }
        }

        /// <summary>
        /// Applies save_data.sfx_volume to every effect channel with a 250 transition argument and
        /// lets the music player update its own volume.
        /// </summary>
        public static void UpdateVolumes()
        {
            Engine.sound.SoundSetVolByChannelMask((uint)GameSoundChannels.SFXChannels, save_data.sfx_volume, 250);
            music.UpdateVolume();
        }

        /// <summary>
        /// Handles the debug level skip, pausing and the wait for a level change during play.
        /// </summary>
        static void PlayingGameLoop(uint time_delta)
        {
            PlayerRecord pr;

            pr = GetPlayerRecord(0);

            // JUST GET TO THE NEXT LEVEL
            if (Engine.debug &&
                Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.F1].pressed > 0)
            {
                // F1 in debug mode skips the level: it starts the same fade and switch a door does
                // and marks the quest done, so quest mode also moves to a new quest.
                Engine.triggers.ClearTrigger("fade_done");
                Engine.triggers.SetTrigger("fade_out");
                pr.quest.completed = true;
                switch_level = true;
            }
            // PAUSE CODE 
            if (Engine.triggers.CheckTrigger("paused"))
            {
                // While paused the default clock runs at speed 0. Pressing pause again sets
                // resume; when pause_done arrives the clock runs again, the pause triggers are
                // cleared, and a quit trigger set during the pause leads to QuitGame.
                Engine.clocks.SetSpeed("default", 0.0f);
                if (Engine.input.game_input.player_input[0].pause.pressed > 0)
                {
                    Engine.triggers.SetTrigger("resume");
                }
                if (Engine.triggers.CheckTrigger("pause_done"))
                {
                    Engine.clocks.SetSpeed("default", 1.0f);
                    Engine.triggers.ClearTrigger("pause_done");
                    Engine.triggers.ClearTrigger("pause_start");
                    Engine.triggers.ClearTrigger("paused");
                    if (Engine.triggers.CheckTrigger("quit"))
                    {
                        QuitGame();
                    }
                }
            }
            else if (!Engine.triggers.CheckTrigger("new_quest") && Engine.input.game_input.player_input[0].pause.pressed > 0)
            {
                // Pausing is not possible while new_quest is set.
                Engine.clocks.SetSpeed("default", 0.0f);
                Engine.triggers.SetTrigger("pause_start");
                Engine.triggers.SetTrigger("paused");
            }
            // END PAUSE CODE

            if (switch_level &&
                Engine.triggers.CheckTrigger("fade_done"))
            {
                // A level change needs both switch_level and a finished fade out; the death fade
                // leaves switch_level false and so never builds a level here.
                NextLevel();
            }
        }
        
        /// <summary>
        /// Called once per frame: the score manager is ticked in every state before the state's
        /// handler runs.
        /// </summary>
        public static void Loop(uint time_delta)
        {
            highscore_mgr.Loop(time_delta);
            switch(state)
            {
                case GameState.TitleScreen:
                    TitleLoop(time_delta);
                    break;

                case GameState.GameOver:
                    GameOverLoop(time_delta);
                    break;

                case GameState.QuitingGame:
                    QuitingGameLoop(time_delta);
                    break;

                case GameState.PlayingGame:
                    PlayingGameLoop(time_delta);
                    break;

                case GameState.HighScoreEntry:
                    HighScoreEntryLoop(time_delta);
                    break;
            }

            // Debug only. F5 starts recording frames into a folder named after the current time,
            // with slashes, spaces and colons replaced so the text can be a folder name, and
            // raises the minimum loop delta from 8 to 32; folder creation errors are ignored. F6
            // stops recording and sets 8 again.
            if (Engine.debug)
            {
                if (Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.F5].pressed > 0)
                {
                    string timestamp, frame_dir;

                    timestamp = DateTime.Now.ToString();
                    timestamp = timestamp.Replace('/', '-');
                    timestamp = timestamp.Replace(' ', '_');
                    timestamp = timestamp.Replace(':', '-');
                    frame_dir = "/tmp/frames/" + timestamp;
                    try
                    {
                        Directory.CreateDirectory("/tmp/frames");
                        Directory.CreateDirectory(frame_dir);
                    }
                    catch
                    {
                    }

                    Engine.render.EnableFrameRecording(frame_dir, "frame","final","final");
                    Engine.Setup_SetMinCpuLoopDelta(8*4);
                }

                if (Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.F6].pressed > 0)
                {
                    Engine.render.DisableFrameRecording();
                    Engine.Setup_SetMinCpuLoopDelta(8);
                }
            }
        }
    }
}
