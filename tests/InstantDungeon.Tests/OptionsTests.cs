/*
 * Checks that the title's option menus change what the game runs with. Each test presses keys
 * through the shared GameFixture's frame loop, then reads triggers, save data, files on disk and
 * engine objects. One helper opens a numbered OPTIONS item and waits for that menu's trigger;
 * another starts a practice game after right presses on three setting rows. Tests read save.dat or
 * video.conf back from disk, then reset what they changed, because the program and its save data
 * persist across the "game" collection.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using aldeTor;
using aldeTor.GameObjects;
using aldeTor.Input;
using aldeTor.Render;
using aldeTor.Scenes;
using aldeTor.Sound;
using GamePlay;
using Xunit;

namespace InstantDungeon.Tests
{
    /// <summary>
    /// The title's practice, sound, video and controls menus, driven by keys through the program's own
    /// loop (GameFixture).
    /// </summary>
    [Collection("game")]
    public class OptionsTests
    {
        readonly GameFixture game;

        public OptionsTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// OPTIONS on the title, then the item that many rows down; waits for its menu's input.
        /// </summary>
        void OpenOptionsItem(int downs, string active)
        {
            Game.save_data.continue_data.valid = false;
            game.Title();
            // Down, then Return, on the title picks OPTIONS; each further Down moves one row in
            // its list.
            game.Key(SceptreeKeyCode.Down);
            game.Key(SceptreeKeyCode.Return);
            // Allows up to five frames for the menu to start taking input.
            Assert.True(game.FramesUntil("options_active", 5));
            for (int i = 0; i < downs; i++)
                game.Key(SceptreeKeyCode.Down);
            game.Key(SceptreeKeyCode.Return);
            Assert.True(game.FramesUntil(active, 5));
        }

        /// <summary>
        /// PLAY, the practice mode, then right presses on the size, monsters and lights rows and START.
        /// </summary>
        PlayerRecord StartPractice(int size, int monsters, int lights)
        {
            Game.save_data.continue_data.valid = false;
            // A fresh practice record, so the right presses below count from the default settings.
            Game.GetPlayerRecord(0).practice_info = new PracticeGameInfo();
            game.Title();
            game.Key(SceptreeKeyCode.Return);
            Assert.True(game.FramesUntil("select_active", 5));
            // Five steps right of arcade is the practice mode.
            for (int i = 0; i < 5; i++)
                game.Key(SceptreeKeyCode.Right);
            game.Key(SceptreeKeyCode.Return);
            Assert.True(game.FramesUntil("practice_active", 5));
            // Visits the size, monsters and lights rows in order: that many Rights, then Down to
            // the next row. The last Down leads to START for the Return.
            foreach (int steps in new int[] { size, monsters, lights })
            {
                for (int i = 0; i < steps; i++)
                    game.Key(SceptreeKeyCode.Right);
                game.Key(SceptreeKeyCode.Down);
            }
            game.Key(SceptreeKeyCode.Return);
            game.WaitForState(GameState.PlayingGame);
            game.Frames(2);
            return Game.GetPlayerRecord(0);
        }

        void MovePlayerTo(float x, float y)
        {
            // Places the player directly, then runs one frame so the game reacts to the new spot.
            GameFixture.Actor<PlayerObject>("player").mat.Trans(x, y, 20);
            game.Frames(1);
        }

        [Fact]
        public void PracticeSettingsReachThePracticeLevel()
        {
            // Size 2, monsters 1 and lights 2 give a medium maze at level 13, round 1, with no
            // monster in the dungeon scene and ambient light at 0.25.
            PlayerRecord pr = StartPractice(2, 1, 2);
            Assert.Equal(PlayMode.Practice, pr.play_mode);
            Assert.Equal(PracticeSizes.Medium, pr.practice_info.size);
            Assert.Equal(13, pr.current_level);
            Assert.Equal(1, pr.practice_round);
            Assert.Equal(0.25f, GameFixture.Actor<AmbientLightObject>("ambient").ambient.intensity);
            SceneObject scene = null;
            MonsterObject monster = null;
            Assert.True(Engine.objects.FindKid<SceneObject>("dungeon", ref scene));
            Assert.False(scene.FindKid<MonsterObject>(0, ref monster));

            // the door leads to the next round, of the same size
            GameSpriteObject key = GameFixture.Actor<GameSpriteObject>("key");
            MovePlayerTo(key.center.x, key.center.y);
            // The extra frame lets the key pickup take effect before the player is moved onto the
            // door.
            game.Frames(1);
            DoorObject door = GameFixture.Actor<DoorObject>("door");
            MovePlayerTo(door.center.x, door.center.y);
            // Waits up to 200 frames for the next round. The level stays 13, so practice repeats
            // the size instead of advancing.
            for (int i = 0; i < 200 && pr.practice_round == 1; i++)
                game.Frames(1);
            Assert.Equal(2, pr.practice_round);
            Assert.Equal(13, pr.current_level);
        }

        [Fact]
        public void AVolumeChangeReachesTheSoundSystemAndSaveDat()
        {
            Game.save_data.sfx_volume = 100;
            OpenOptionsItem(1, "volume_active");
            // A looped sound whose channel volume must follow the setting. Channel 0, read through
            // the private channels array, holds this sound.
            uint id = Engine.sound.SoundPlay(1, "menu_move", 0, 100f, 0f, true);
            SoundChannel channel = ((SoundChannel[])typeof(SoundSystem).GetField("channels",
                BindingFlags.NonPublic | BindingFlags.Instance).GetValue(Engine.sound))[0];
            Assert.Equal(id, channel.snd_id);

            // One Left lowers the sfx volume from 100 to 90 at once. The playing channel's volume
            // moves toward it over time, so the loop waits up to 100 frames, 10 ms apart.
            game.Key(SceptreeKeyCode.Left);
            Assert.Equal(90f, Game.save_data.sfx_volume);
            for (int i = 0; i < 100 && channel.volume.current_val != 90f; i++)
            {
                System.Threading.Thread.Sleep(10);
                game.Frames(1);
            }
            Assert.Equal(90f, channel.volume.current_val);
            Engine.sound.SoundStop(id);

            // back (Esc) saves save.dat once and returns to the options menu
            game.Key(SceptreeKeyCode.Escape);
            // Back returns to the options menu and leaves no back trigger standing.
            Assert.True(game.FramesUntil("options_active", 5));
            Assert.False(Engine.triggers.CheckTrigger("back"));
            // A fresh GameSaveData read from disk shows that 90 was written.
            GameSaveData saved = new GameSaveData();
            Assert.True(saved.Load());
            Assert.Equal(90f, saved.sfx_volume);
            // Restored for later tests.
            Game.save_data.sfx_volume = 100;
        }

        [Fact]
        public void ApplyingVideoSettingsWritesVideoConfAndAsksForARestart()
        {
            string conf = Game.usrdir + "/video.conf";
            // Deleted first, so the text checked below can only come from this apply.
            File.Delete(conf);
            OpenOptionsItem(2, "video_active");
            VideoMenuObject menu = GameFixture.Actor<VideoMenuObject>("video_menu");
            TextObject size = null;
            Assert.True(menu.FindKid<TextObject>("resolution_val", ref size));

            // the action on SIZE steps through every display mode and wraps
            game.Key(SceptreeKeyCode.Down);
            game.Key(SceptreeKeyCode.Down);
            // Two Downs reach SIZE. Pressing Return once per display mode must show each mode's
            // text once, so the count of distinct texts equals the mode count.
            List<string> seen = new List<string>();
            for (int i = 0; i < Display.GetNumModes(); i++)
            {
                game.Key(SceptreeKeyCode.Return);
                if (!seen.Contains(size.text))
                    seen.Add(size.text);
            }
            Assert.Equal(Display.GetNumModes(), seen.Count);

            // Two more Downs and a Return apply the settings. video.conf gets the chosen size,
            // restart_on_exit is set, and a quit is raised, seen as a rise in the hardware quit's
            // press count.
            uint quits = Engine.input.hw_input.quit.raw_presses;
            game.Key(SceptreeKeyCode.Down);
            game.Key(SceptreeKeyCode.Down);
            game.Key(SceptreeKeyCode.Return);
            // The shown size reads as width x height; each half must appear in the file.
            string[] wh = size.text.Split('x');
            Assert.Contains("screen_width = " + wh[0], File.ReadAllText(conf));
            Assert.Contains("screen_height = " + wh[1], File.ReadAllText(conf));
            Assert.True(Game.restart_on_exit);
            Assert.True(Engine.input.hw_input.quit.raw_presses > quits);

            // Undone for later tests: no restart, default video settings and no file.
            Game.restart_on_exit = false;
            Game.video_settings.Default();
            File.Delete(conf);
        }

        [Fact]
        public void TheBorderPadMovesTheCamerasClamp()
        {
            Game.save_data.border_pad = 0;
            OpenOptionsItem(3, "controls_active");
            // Up, then two Rights, step border_pad from 0 to 2; Escape leaves the menu and saves,
            // as checked below.
            game.Key(SceptreeKeyCode.Up);
            game.Key(SceptreeKeyCode.Right);
            game.Key(SceptreeKeyCode.Right);
            game.Key(SceptreeKeyCode.Escape);
            Assert.True(game.FramesUntil("options_active", 5));
            Assert.Equal(2f, Game.save_data.border_pad);
            GameSaveData saved = new GameSaveData();
            Assert.True(saved.Load());
            Assert.Equal(2f, saved.border_pad);

            // a medium practice maze is wider than the view; the player at its left edge
            StartPractice(2, 1, 0);
            DungeonMapObject map = GameFixture.Actor<DungeonMapObject>("map");
            VelocityObject camera = null;
            Assert.True(GameFixture.Actor<OrthoCameraObject>("camera_main").FindKid<VelocityObject>(0, ref camera));
            // The player keeps its height and is put 8 units in from the map's left edge.
            float y = GameFixture.Actor<PlayerObject>("player").center.y;
            MovePlayerTo(map.bounding_box.left + 8, y);
            // the pad lets the view go 2 * 16 past the map's edge
            Assert.Equal(map.bounding_box.left + 120 - 32, camera.trans.val.x);

            // Pad 0 takes effect within the running level and also resets the setting for later
            // tests.
            Game.save_data.border_pad = 0;
            MovePlayerTo(map.bounding_box.left + 8, y);
            Assert.Equal(map.bounding_box.left + 120, camera.trans.val.x);
        }
    }
}
