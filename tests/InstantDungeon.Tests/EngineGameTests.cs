/*
 * Exercises the running program's engine layers one area per test: SDL events pushed beneath the
 * input system, SDL_mixer channels under the sound system, bank textures and font sheets, a
 * rendered frame read back from PNG, tile map bounds and edge modes, analog-to-digital input
 * mapping, and the render thread's command queue and GL state. Every test here shares one
 * GameFixture through the "game" collection, so the program, its banks and its scenes persist
 * between tests. For that reason several tests stop or kill what they start. Work that needs the
 * GL context is queued onto the render thread, and its results are read back after the queued
 * command has run.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using aldeTor;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Input;
using aldeTor.Mathematics;
using aldeTor.Render;
using aldeTor.TileMaps;
using OpenTK.Graphics.OpenGL;
using Xunit;

namespace InstantDungeon.Tests
{
    /// <summary>
    /// The window, input, sound, textures and drawing of the running program.
    /// </summary>
    [Collection("game")]
    public class EngineGameTests
    {
        /// <summary>
        /// The one running program shared by the "game" collection; state a test leaves behind
        /// carries into the next.
        /// </summary>
        readonly GameFixture game;

        /// <summary>
        /// Bound straight to the SDL2 and SDL_mixer shared libraries, beneath the engine.
        /// SDL_PushEvent injects raw events into SDL's queue. Mix_Playing(-1) counts the playing
        /// mixer channels. Mix_Volume with -1 reads a channel's volume without setting it.
        /// </summary>
        [DllImport("libSDL2-2.0.so.0")] static extern int SDL_PushEvent(byte[] sdl_event);
        [DllImport("libSDL2_mixer-2.0.so.0")] static extern int Mix_Playing(int channel);
        [DllImport("libSDL2_mixer-2.0.so.0")] static extern int Mix_Volume(int channel, int volume);

        public EngineGameTests(GameFixture game)
        {
            this.game = game;
        }

        /// <summary>
        /// Builds a raw SDL_Event. The 56 bytes cover the event union, and the event type goes at
        /// offset 0. For a keyboard event, the keysym's sym field sits at offset 20, after the
        /// type, timestamp, window id, state, repeat, padding and scancode. Every other field stays
        /// zero.
        /// </summary>
        static byte[] SdlEvent(uint type, int sym)
        {
            byte[] e = new byte[56];
            BitConverter.GetBytes(type).CopyTo(e, 0);
            BitConverter.GetBytes(sym).CopyTo(e, 20);
            return e;
        }

        [Fact]
        public void KeysAndTheCloseButtonReachTheInputSystem()
        {
            game.Title();
            Digital down = Engine.input.hw_input.keyboard.keys[(int)SceptreeKeyCode.Down];
            // SDL2's key code for the down arrow arrives under SDL 1.2's number
            uint presses = down.raw_presses, releases = down.raw_releases;
            // A key down, then a key up, for the down arrow; each should raise exactly one of the
            // counters read above by one.
            SDL_PushEvent(SdlEvent(0x300, 0x40000051));
            SDL_PushEvent(SdlEvent(0x301, 0x40000051));
            // The counters change only as frames run, so this waits up to 20 frames and stops as
            // soon as the release is counted.
            for (int i = 0; i < 20 && down.raw_releases == releases; i++)
                game.Frames(1);
            Assert.Equal(presses + 1, down.raw_presses);
            Assert.Equal(releases + 1, down.raw_releases);

            // A quit event, as sent by the window's close button, must show up as the game-level
            // quit control being held.
            SDL_PushEvent(SdlEvent(0x100, 0));
            for (int i = 0; i < 20 && Engine.input.game_input.quit.held == 0; i++)
                game.Frames(1);
            Assert.True(Engine.input.game_input.quit.held > 0);
        }

        [Fact]
        public void ABankSoundPlaysOnAMixerChannelUntilStopped()
        {
            // Starts from silence, so the mixer counts below refer only to sounds this test plays.
            Engine.sound.SoundStopByChannelMask(uint.MaxValue);
            Assert.Equal(0, Mix_Playing(-1));
            // Looped play of a bank sound; a non-zero id means it got a mixer channel.
            uint id = Engine.sound.SoundPlay(0x80000000, "music_base1", 0, 100f, 0f, true);
            Assert.NotEqual(0u, id);
            Assert.Equal(1, Mix_Playing(-1));
            Engine.sound.SoundStop(id);
            Assert.Equal(0, Mix_Playing(-1));
            // A name found in no bank yields id 0 and no playback.
            Assert.Equal(0u, Engine.sound.SoundPlay(0x80000000, "no_such_sound", 0, 100f));

            // the master volume scales what is played
            Engine.sound.SetMasterVolume(50);
            // Played while the master volume is 50. Setting the master back to 100 afterwards
            // leaves the level already set on the channel, which reads back as 50.
            id = Engine.sound.SoundPlay(0x1, "music_base1", 0, 100f, 0f, true);
            Engine.sound.SetMasterVolume(100);
            // Takes the first channel SDL_mixer reports as playing, which is the sound just
            // started.
            int channel = 0;
            while (Mix_Playing(channel) == 0)
                channel++;
            Assert.Equal(50, Mix_Volume(channel, -1));
            Engine.sound.SoundStop(id);

            // with both channels busy, the lower priority gives way, though it is the newer sound
            uint high = Engine.sound.SoundPlay(0x2, "music_base1", 5, 100f, 0f, true);
            // Trace: high at priority 5 and low at priority 1 fill both channels. A third sound at
            // priority 5 still gets an id because low gives way, so stopping low's id leaves two
            // channels playing: high and the third.
            uint low = Engine.sound.SoundPlay(0x1, "music_base1", 1, 100f, 0f, true);
            Assert.NotEqual(0u, Engine.sound.SoundPlay(0x3, "music_base1", 5, 100f, 0f, true));
            Engine.sound.SoundStop(low);
            Assert.Equal(2, Mix_Playing(-1));
            Engine.sound.SoundStop(high);
            // Also stops the third sound, whose id was not kept.
            Engine.sound.SoundStopByChannelMask(uint.MaxValue);
        }

        [Fact]
        public void BankTexturesHaveGLNamesAndSheetsTheirCells()
        {
            // The same bank name finds both a texture and a font sheet, depending on the ref type
            // asked for; the sheet holds that very texture object.
            TextureAsset texture = null;
            Assert.True(Engine.assets.Find("font", ref texture));
            Assert.NotEqual(0, texture.texgen);
            Assert.Equal(128, texture.width);
            FontSheetAsset font = null;
            Assert.True(Engine.assets.Find("font", ref font));
            Assert.Same(texture, font.texture_asset);
            Assert.Equal(16, font.sprite_cols_per_row);
            // Sixteen columns of 96 sprites make six full rows.
            Assert.Equal(96, font.total_sprites);
            Assert.Equal(1, font.GetSprite('"').colomn);
            // A character with no cell in the sheet gives null rather than a sprite.
            Assert.Null(font.GetSprite('~'));
        }

        [Fact]
        public void ALitSpriteIsDrawnIntoFinalAndAnUnlitOneStaysDark()
        {
            // Kills every title scene, so the stage built below is what lands in the frame.
            game.Title();
            SceneObject title = null;
            while (Engine.objects.FindKid("title", ref title))
                title.Kill();
            GameObject stage = null;
            Engine.objects.CreateKid(ref stage);
            OrthoCameraObject camera = null;
            stage.CreateKid(ref camera);
            // Drawn through the "screen" camera asset. The lit sprite stays at the origin and the
            // unlit one is moved to (100, 40).
            camera.camera_asset = "screen";
            SpriteObject lit = null, unlit = null;
            stage.CreateKid(ref lit);
            lit.spritesheet = "items";
            stage.CreateKid(ref unlit);
            unlit.spritesheet = "items";
            unlit.mat.Trans(100, 40, 0);
            PointLightObject light = null;
            stage.CreateKid(ref light);
            // A white point light at the origin with falloff 48. The lit sprite sits under it,
            // while the other is about 108 units away, beyond the falloff.
            light.falloff_radius = 48;
            light.diffuse.color.Set(1, 1, 1);

            // A unique temporary folder per run, so no earlier run's frames are read.
            string dir = Path.Combine(Path.GetTempPath(), "idframes_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // past the title's fade in
            game.Frames(80);
            // Records five frames of the "final" target as PNG files in that folder, then stops.
            Engine.render.EnableFrameRecording(dir, "frame", "final", "final");
            game.Frames(5);
            Engine.render.DisableFrameRecording();
            Thread.Sleep(200);
            // The stage is killed and two more frames run, so later tests start without it.
            stage.Kill();
            game.Frames(2);

            string[] frames = Directory.GetFiles(dir, "*.png");
            Assert.NotEmpty(frames);
            using (Bitmap frame = new Bitmap(frames[frames.Length - 1]))
            {
                // 480x272, two pixels a world unit; the lit sprite covers the centre
                Color centre = frame.GetPixel(frame.Width / 2, frame.Height / 2);
                // Trace at two pixels a unit: the unlit sprite at (100, 40) is 200 pixels right
                // and 80 up from the centre, and image rows grow downward, hence the -80. The
                // empty sample is 75 units left and 50 down, clear of both sprites.
                Color unlit_sprite = frame.GetPixel(frame.Width / 2 + 200, frame.Height / 2 - 80);
                Color empty = frame.GetPixel(frame.Width / 2 - 150, frame.Height / 2 + 100);
                // Lit means a channel sum over 150 of a possible 765; dark means under 30.
                Assert.True(centre.R + centre.G + centre.B > 150);
                Assert.True(unlit_sprite.R + unlit_sprite.G + unlit_sprite.B < 30);
                Assert.True(empty.R + empty.G + empty.B < 30);
            }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void ATileMapSpansItsTilesOnceBothAssetsAreFoundAndItsFarEdgeIsOutside()
        {
            // the sheet is found on the first loop, the map only on the next
            TileMapObject obj = new TileMapObject();
            obj.spritesheet = "tiles";
            obj.tilemap = "late_map";
            // The map asset is added only after one loop has run, so the second loop must pick up
            // the late asset.
            obj.Loop(0);
            TileMapAsset asset = new TileMapAsset();
            asset.name = "late_map";
            asset.map = new TileMap(3, 2, eEdgeMode.TileZero);
            Engine.assets.Add(asset);
            obj.Loop(0);
            // Trace: a 3x2 map spans three sprite widths to the right and two sprite heights up.
            float width = 3 * obj.spritesheet_asset.sprite_width, height = 2 * obj.spritesheet_asset.sprite_height;
            Assert.Equal(width, obj.bounding_box.right);
            Assert.Equal(height, obj.bounding_box.top);

            RenderListNode node = new RenderListNode();
            // Set up from the object, the render node turns world points into tile coordinates.
            node.Setup(obj);
            int x, y;
            // A point just inside the far corner falls in tile (2, 1).
            Assert.True(node.GetMapCoords(new Vec3(width - 1, height - 1, 0), out x, out y));
            // The far corner itself is outside. The x and y checked next are what this outside
            // call wrote, so it reports the last tile (2, 1) while returning false.
            Assert.False(node.GetMapCoords(new Vec3(width, height, 0), out x, out y));
            Assert.Equal(2, x);
            Assert.Equal(1, y);
        }

        [Fact]
        public void AStickHeldRightMovesRightForItsTimeAndButtonsReachEveryControl()
        {
            Analog stick = new Analog();
            // With no dead zone, the inputs 0.5 and then 1 leave a delta of 0.5 between the last
            // two loops.
            stick.SetDeadZone(0f);
            stick.SetInputRange(0f, 0.5f, 1f);
            stick.SetOutputRange(0f, 1f);
            stick.Loop(0.5f, 16);
            stick.Loop(1f, 16);
            Assert.Equal(0.5f, stick.delta);

            // as Game maps the stick: right while the axis is over 0.65
            PlayerInputRecord player = new PlayerInputRecord();
            // The stick last read 1, inside the 0.65 to 1 range, so each 16 ms loop holds right.
            // Three loops give 48, so held counts milliseconds.
            InputMap right = new InputMap(stick, player.right, InputMapModeEnum.Range, 0.65f, 1.0f);
            for (int i = 0; i < 3; i++)
                right.Loop(16);
            Assert.Equal(48u, player.right.held);

            Digital key = new Digital();
            key.Press();
            // One press of a digital key maps to exactly one press of the shoot control.
            new InputMap(key, player.shoot).Loop(16);
            Assert.Equal(1u, player.shoot.pressed);
        }

        /// <summary>
        /// Queues work on the render thread, where the GL context lives. Callers read what the work
        /// wrote as soon as this returns.
        /// </summary>
        static void OnRenderThread(LoadingProgressCB work)
        {
            uint id;
            Assert.True(Engine.render.render_thread_command_queue.AddCommand(out id, true, true, work, 0f, 0));
        }

        [Fact]
        public void TheRenderThreadTakesEveryCommandBlendsAsAskedAndUploadsNewQuads()
        {
            // two threads queue at once; each command runs once
            int ran = 0;
            // Only the render thread runs these commands and touches ran; the two queuing tasks
            // never do.
            LoadingProgressCB count = (progress, ticks) => ran++;
            Action queue = () => {
                uint id;
                for (int i = 0; i < 5000; i++)
                    Engine.render.render_thread_command_queue.AddCommand(out id, true, false, count, 0f, 0);
            };
            // Two tasks queue 5000 commands each at the same time. After 20 seconds the queue
            // counts as stalled.
            Assert.True(Task.WaitAll(new[] { Task.Run(queue), Task.Run(queue) }, 20000), "the queue stalled");
            // An empty command queued after all of them. Once it has run, all 10000 must have run,
            // each exactly once.
            OnRenderThread((progress, ticks) => { });
            Assert.Equal(10000, ran);

            Dictionary<BlendMode, int[]> blend = new Dictionary<BlendMode, int[]>();
            int[] sizes = new int[2];
            OnRenderThread((progress, ticks) => {
                foreach (BlendMode mode in new[] { BlendMode.Additive, BlendMode.Max, BlendMode.PremultipliedAlpha })
                {
                    // Reads each mode's effect back from GL state: the RGB blend equation and the
                    // source and destination factors.
                    Engine.render.SetBlendMode(mode);
                    int[] state = new int[3];
                    GL.GetInteger(GetPName.BlendEquationRgb, out state[0]);
                    GL.GetInteger(GetPName.BlendSrcRgb, out state[1]);
                    GL.GetInteger(GetPName.BlendDstRgb, out state[2]);
                    blend[mode] = state;
                }
                // Blending goes back to none, so the modes tried here do not carry into later
                // drawing.
                Engine.render.SetBlendMode(BlendMode.None);

                // a quad added after a draw that kept the batch is uploaded with it
                QuadBatch batch = new QuadBatch();
                // A batch sized for 4 sprites, with the bound array buffer's byte size read after
                // each Draw. Two identical quads take twice the bytes of one, so the quad added
                // after the first draw must have been uploaded.
                batch.InitForSprites(4);
                batch.AddQuad(0, 0, 0, 1, 1, 0, 0, 1, 1);
                batch.Draw();
                GL.GetBufferParameter(BufferTarget.ArrayBuffer, BufferParameterName.BufferSize, out sizes[0]);
                batch.AddQuad(1, 0, 0, 1, 1, 0, 0, 1, 1);
                batch.Draw();
                GL.GetBufferParameter(BufferTarget.ArrayBuffer, BufferParameterName.BufferSize, out sizes[1]);
                // Frees the batch and unbinds the vertex array, leaving the render thread's GL
                // bindings clear.
                batch.Dispose();
                GL.BindVertexArray(0);
            });
            Assert.Equal((int)BlendEquationMode.FuncAdd, blend[BlendMode.Additive][0]);
            Assert.Equal((int)BlendEquationMode.Max, blend[BlendMode.Max][0]);
            Assert.Equal((int)BlendingFactorSrc.One, blend[BlendMode.PremultipliedAlpha][1]);
            Assert.Equal((int)BlendingFactorDest.OneMinusSrcAlpha, blend[BlendMode.PremultipliedAlpha][2]);
            Assert.Equal(2 * sizes[0], sizes[1]);
        }

        [Fact]
        public void TileMapEdgeModesReadOffTheMap()
        {
            // A 3x2 map with 5 at (0, 0) and 7 at (2, 1), read off the map under each edge mode.
            TileMap map = new TileMap(3, 2, eEdgeMode.TileZero);
            map.SetTile(0, 0, 5);
            map.SetTile(2, 1, 7);
            // TileZero: an off-map read gives 0, not the 5 stored at (0, 0).
            Assert.Equal(0, map.GetTile(-1, 0));
            map.edge_mode = eEdgeMode.Repeat;
            // Repeat wraps (-1, -1) round to (2, 1), which holds 7.
            Assert.Equal(7, map.GetTile(-1, -1));
            map.edge_mode = eEdgeMode.input_tile;
            // Under input_tile, both a far-left read and a read past the last row give 0.
            Assert.Equal(0, map.GetTile(-4, 0));
            Assert.Equal(0, map.GetTile(2, 9));
            map.edge_mode = eEdgeMode.MirrorFromTopLeft;
            // MirrorFromTopLeft reflects (-1, -1) onto (0, 0), giving 5, and (3, 2) onto (2, 1),
            // giving 7.
            Assert.Equal(5, map.GetTile(-1, -1));
            Assert.Equal(7, map.GetTile(3, 2));
        }
    }
}
