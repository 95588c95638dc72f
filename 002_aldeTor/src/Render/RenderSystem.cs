/*
 * Runs OpenGL rendering through an SDL window and an OpenTK context. It loads a named pipeline of
 * render targets, per-frame render layers and a render script from the data folder. Each frame it
 * executes that script and swaps buffers. Frames pass between a producer and the renderer through
 * a ring of four RenderFrame objects, whose state moves Idle, InProgress, Complete, Rendering and
 * back to Idle. Work runs either on a dedicated render thread fed by a command queue or inline on
 * the calling thread. Loop only acts on the thread recorded by RenderThreadInitialize. Rendered
 * frames can optionally be saved as PNG images.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using System.Threading;
using System.Collections.Generic;
using OpenTK;
using OpenTK.Graphics;
using OpenTK.Graphics.OpenGL;
using OpenTK.Platform;
using SdlDotNet;
using Video = SdlDotNet.Graphics.Video;

using aldeTor.Collision;
using aldeTor.Helpers;
using aldeTor.Mathematics;
using aldeTor.Shader;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Input;

namespace aldeTor.Render
{
	/// <summary>
	/// The hw_ methods issue the GL calls. Most public methods wrap them or manage frames and
	/// threading.
	/// </summary>
	public class RenderSystem
	{
		/// <summary>
		/// Created in hw_initialize. Before GL calls on a thread, it is made current against wi.
		/// </summary>
		public GraphicsContext graphics;
		public IWindowInfo wi;
		ContextHandle handle;

		/// <summary>
		/// Readback buffers are kept between recorded frames and reallocated only when the captured
		/// size changes.
		/// </summary>
		private Bitmap record_bmp;
		private byte[] record_bytes;

		/// <summary>
		/// Keyed by the lowercased file name without extension, as set in Load.
		/// </summary>
		public Dictionary<string, RenderTarget> render_targets;
		public ShaderCollection shaders;
		/// <summary>
		/// Set only by a successful SetShader and null until then. hw_drawrendertargets,
		/// hw_setprojviewmatrix and DrawRenderList set uniforms on it.
		/// </summary>
		public ShaderProgram active_shader;
		/// <summary>
		/// Looked up in gpu_frame's layers, so it refers to the frame currently being rendered.
		/// </summary>
		public RenderLayer active_render_layer;
		public RenderTarget active_render_target;
		ScriptAsset render_script_asset;
		ScriptObject render_script;
		/// <summary>
		/// Subfolder name under data_path/render_pipelines. It defaults to "basic" and is read by
		/// Load.
		/// </summary>
		string pipeline;
		/// <summary>
		/// Passed as the transform for full-screen quads whose corners are given directly from -1
		/// to 1.
		/// </summary>
		Mat4x4 id_matrix;

		/// <summary>
		/// 64 bytes, matching the 64x1 single-channel shadmap_tex created in hw_initialize.
		/// </summary>
		public byte[] shadmap_bytes;
		public TextureAsset shadmap_tex;

		/// <summary>
		/// counters is cleared at the start of each Loop and copied here at its end, so this holds
		/// the last finished frame's totals.
		/// </summary>
		public RenderCounters counters_last_frame;
		public RenderCounters counters;

		public RenderQueue render_queue;
		public bool use_render_thread;
		public int render_thread_id;
		public RenderThreadCommandQueue render_thread_command_queue;
		public RenderThreadState render_thread_state;
		public Thread render_thread;

		/// <summary>
		/// Toggled by the StartRenderLoop and StopRenderLoop commands. It also ends the wait inside
		/// GetGpuRenderFrame.
		/// </summary>
		bool do_render_loop;
		/// <summary>
		/// Set by the Exit command. It ends RenderThread's loop and GetGpuRenderFrame's wait.
		/// </summary>
		bool render_thread_exit;
		public int render_frame_count;
		/// <summary>
		/// Set last in RenderThreadInitialize. Threaded Initialize spins on it.
		/// </summary>
		public bool render_init_done;
		public RenderFrame[] render_frames;
		public RenderFrame cpu_frame;
		public RenderFrame gpu_frame;
		/// <summary>
		/// Ids of the newest frame handed to the producer and to the renderer. The frame-selection
		/// scans compare against them.
		/// </summary>
		public uint last_cpu_frame_id;
		public uint last_gpu_frame_id;
		public int last_gpu_frame_index;

		/// <summary>
		/// Cleaned after each rendered frame and purged by Purge.
		/// </summary>
		public RenderListNodePersistantDataStore renderlistnode_data_store;

		public QuadBatch sprite_batch;
		public QuadBatch light_batch;
		public QuadBatch spotlight_batch;
		public QuadBatch rt_batch;

		/// <summary>
		/// Asset name drawn behind the loading bar. A null or empty value skips the image.
		/// </summary>
		string BaseLoadingProgressCBTexture;
		/// <summary>
		/// Remembered so hw_clearcolorbuffer can pick the matching depth clear value.
		/// </summary>
		DepthTestMode depth_mode;

		/// <summary>
		/// Recording state set by EnableFrameRecording. A null record_rendertarget means the
		/// window's framebuffer is captured.
		/// </summary>
		bool record_frames;
		string record_frames_path;
		string record_frames_prefix;
		string record_rendertarget;
		string record_surface;
		uint record_frames_count;





		//*********************************************************************
		// Hardware specific rendering functions
		//*********************************************************************

		void hw_setdepthmode(DepthTestMode mode, bool depthwrite)
		{
			// Values outside these four cases leave the GL depth-test state untouched, but are
			// still stored in depth_mode.
			switch (mode)
			{
				case DepthTestMode.None:
					GL.Disable(EnableCap.DepthTest);
					break;

				case DepthTestMode.GreaterThan:
					GL.Enable(EnableCap.DepthTest);
					GL.DepthFunc(DepthFunction.Greater);
					break;

				case DepthTestMode.LessThan:
					GL.Enable(EnableCap.DepthTest);
					GL.DepthFunc(DepthFunction.Less);
					break;

				case DepthTestMode.LEqual:
					GL.Enable(EnableCap.DepthTest);
					GL.DepthFunc(DepthFunction.Lequal);
					break;
			}
			depth_mode = mode;

			// The depth write mask is applied whatever mode was chosen.
			GL.DepthMask(depthwrite);
		}

		void hw_setblend(BlendMode mode)
		{
			// Each case enables or disables GL blending and sets factors and equation. Default is
			// classic alpha blending, PremultipliedAlpha expects colour already scaled by alpha,
			// and Multiply yields source times destination.
			switch (mode)
			{
				case BlendMode.None:
					GL.Disable(EnableCap.Blend);
					break;

				case BlendMode.Default:
					GL.Enable(EnableCap.Blend);
					GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.OneMinusSrcAlpha);
					GL.BlendEquation(BlendEquationMode.FuncAdd);
					break;

				case BlendMode.PremultipliedAlpha:
					GL.Enable(EnableCap.Blend);
					GL.BlendFunc(BlendingFactorSrc.One, BlendingFactorDest.OneMinusSrcAlpha);
					GL.BlendEquation(BlendEquationMode.FuncAdd);
					break;

				case BlendMode.Additive:
					GL.Enable(EnableCap.Blend);
					GL.BlendFunc(BlendingFactorSrc.SrcAlpha, BlendingFactorDest.One);
					GL.BlendEquation(BlendEquationMode.FuncAdd);
					break;

				case BlendMode.Multiply:
					GL.Enable(EnableCap.Blend);
					GL.BlendFunc(BlendingFactorSrc.DstColor, BlendingFactorDest.Zero);
					GL.BlendEquation(BlendEquationMode.FuncAdd);
					break;

				case BlendMode.Max:
					GL.Enable(EnableCap.Blend);
					GL.BlendFuncSeparate(BlendingFactorSrc.One, BlendingFactorDest.One, 
											BlendingFactorSrc.One, BlendingFactorDest.Zero);
					GL.BlendEquation(BlendEquationMode.Max);
					break;

				case BlendMode.Add:
					GL.Enable(EnableCap.Blend);
					GL.BlendFunc(BlendingFactorSrc.One, BlendingFactorDest.One);
					GL.BlendEquation(BlendEquationMode.FuncAdd);
					break;

				// Colour channels are summed, while alpha takes the source value (factors One and
				// Zero).
				case BlendMode.AddRGB_ReplaceA:
					GL.Enable(EnableCap.Blend);
					GL.BlendFuncSeparate(BlendingFactorSrc.One, BlendingFactorDest.One,
											BlendingFactorSrc.One, BlendingFactorDest.Zero);
					GL.BlendEquation(BlendEquationMode.FuncAdd);
					break;
			}
		}

		void hw_initialize()
		{
			Video.WindowCaption = Engine.game_name;

			// A zero width or height means no size was configured. Fullscreen then uses the whole
			// monitor, and windowed uses the working area.
			if (Engine.ScreenWidth == 0 || Engine.ScreenHeight == 0)
			{
				if (Engine.fullscreen)
				{
					Engine.Setup_SetScreenSize(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
				}
				else
				{
					Engine.Setup_SetScreenSize(Screen.PrimaryScreen.WorkingArea.Width, Screen.PrimaryScreen.WorkingArea.Height);
				}
			}

			SdlDotNet.Graphics.Surface primary_win = Video.SetVideoMode(Engine.ScreenWidth, Engine.ScreenHeight,
												24,
												!Engine.fullscreen,
												false,
												Engine.fullscreen,
												false,
												true);

			// First fallback: if fullscreen creation produced no usable surface, it retries at the
			// monitor's full bounds.
			if (primary_win == null || primary_win.Handle == IntPtr.Zero)
			{
				if (Engine.fullscreen)
				{
					if(primary_win != null) primary_win.Dispose();

					Engine.Setup_SetScreenSize(Screen.PrimaryScreen.Bounds.Width, Screen.PrimaryScreen.Bounds.Height);
					primary_win = Video.SetVideoMode(Engine.ScreenWidth, Engine.ScreenHeight,
												24,
												!Engine.fullscreen,
												false,
												Engine.fullscreen,
												false,
												true);
				}
			}

			// Last fallback: an 800x450 window. The engine settings are rewritten so later size
			// reads match the real window.
			if (primary_win == null || primary_win.Handle == IntPtr.Zero)
			{
				if (primary_win != null) primary_win.Dispose();

				primary_win = Video.SetVideoMode(800, 450,
												24,
												true,
												false,
												false,
												false,
												true);

				Engine.Setup_SetFullscreen(false);
				Engine.Setup_SetScreenSize(800, 450);
			}

			Video.WindowCaption = Engine.game_name;
			// The context is bound to SDL's native window handle rather than an OpenTK-created
			// window.
			wi = Utilities.CreateSdl2WindowInfo(Video.WindowHandle);

			handle = new ContextHandle(Video.WindowHandle);

			// 24-bit colour, 16-bit depth buffer, and a 4.2 context request.
			GraphicsMode gm = new GraphicsMode(new ColorFormat(24), 16);
			graphics = new GraphicsContext(gm, wi, 4, 2, GraphicsContextFlags.Default);
			graphics.MakeCurrent(wi);
			// LoadAll needs the context current, so MakeCurrent must come first.
			graphics.LoadAll(); //loads the GL entry points

			GL.Enable(EnableCap.CullFace);
			GL.CullFace(CullFaceMode.Back);

			// The state starts with back-face culling, no blending and no depth test or writes.
			// The render script changes these per pass.
			SetBlendMode(BlendMode.None);
			
			GL.Disable(EnableCap.DepthTest);
			GL.DepthMask(false);
			GL.ColorMask(true, true, true, true);
			

			// With VSync on, SwapBuffers waits for the display refresh.
			graphics.VSync = true; 


			GL.DrawBuffer(DrawBufferMode.Back);

			//create shadow map texture
			shadmap_tex = new TextureAsset();
			shadmap_tex.width = 64;
			shadmap_tex.height = 1;
			shadmap_tex.format = PixelInternalFormat.R8;
			shadmap_tex.Initialize();

			if (Engine.fullscreen)
				Cursor.Hide();
		}

		void hw_setup()
		{
		}

		void hw_loop(uint time_delta)
		{
			// If the context cannot be made current on this thread, the frame is skipped with no
			// draw and no swap.
			try
			{
				graphics.MakeCurrent(wi);
			}
			catch
			{
				return;
			}

			graphics.VSync = true;

			// In threaded mode the render thread created the window, so its input events are
			// polled here.
			if(use_render_thread)
			{
				Engine.input.PollInputEvents();
			}

			// Batches are emptied so nothing queued in a previous frame is drawn again.
			light_batch.Clear();
			rt_batch.Clear();
			sprite_batch.Clear();

			Engine.timers.render_script.Start();

			//render loop
			GL.ClearColor(0, 0, 0, 0);
			GL.Clear(ClearBufferMask.ColorBufferBit);

			// The script is rewound to its first instruction so the whole render script runs once
			// per frame.
			render_script.script_engine.current_instruction = 0;
			render_script.script_engine.LoadCurrentInstruction();

			render_script.Loop(time_delta);

			Engine.timers.render_script.Stop();
			Engine.timers.render_flip.Start();

			// The swap is timed separately from the script. With VSync it includes the wait for
			// refresh.
			graphics.SwapBuffers();

			Engine.timers.render_flip.Stop();
		}

		void hw_clearcolorbuffer(float r, float g, float b, float a)
		{
			GL.ClearColor(r, g, b, a);
			GL.Clear(ClearBufferMask.ColorBufferBit);

			// Depth is cleared to 0 under DepthTestMode.GreaterThan, where larger values are
			// nearer, and to 1 otherwise.
			GL.ClearDepth(depth_mode == DepthTestMode.GreaterThan ? 0.0 : 1.0);
			// Depth is cleared right after colour, so clearing colour always resets depth too.
			GL.Clear(ClearBufferMask.DepthBufferBit);
		}

		void hw_drawrendertargets(string[] args)
		{
			// args holds target-name and surface-name pairs. Pair k is bound to texture unit k, so
			// ["scene","color","light","color"] binds scene to unit 0 and light to unit 1. An odd
			// trailing entry is ignored, and fewer than two entries draws nothing.
			int c = args.GetLength(0);
			if (c < 2) return;

			for (int i = 0; i < c - 1; i += 2)
			{
				int k = i / 2;
				GL.ActiveTexture(TextureUnit.Texture0 + k);
			
				RenderTarget rt = null;
				render_targets.TryGetValue(args[i], out rt);

				// An unknown target name leaves whatever texture was already bound on that unit.
				if (rt != null)
				{
					int surface_index = rt.GetSurfaceIndex(args[i + 1]);
					GL.BindTexture(TextureTarget.Texture2D, rt.surfaces[surface_index].texgen);
				}
			}

			// A single quad covering clip space, from -1 to 1 on both axes, is drawn with the
			// active shader so it samples the bound surfaces.
			active_shader.SetUniform("uModelViewProjMatrix", id_matrix);

			rt_batch.Clear();
			rt_batch.AddQuad(-1, -1, -0.5f, 2, 2, 0, 0, 1, 1);
			rt_batch.Draw();
		}

		void hw_setprojviewmatrix(Mat4x4 mat)
		{
			active_shader.SetUniform("uModelViewProjMatrix", mat);
		}

		void hw_baseloadingprogresscb(float progress, int ticks)
		{
			// The bar spans the full screen width, so bar_x is 0. bar_y is 1% of the height and
			// serves as bar thickness; the bar sits ten thicknesses above the bottom. At 1080
			// pixels high that is 10 pixels thick and 100 up.
			float bar_width = (float)Engine.ScreenWidth / 1;
			int bar_x = (Engine.ScreenWidth - (int)bar_width) / 2;
			int bar_y = Engine.ScreenHeight / 100;
			int bar_border = bar_y * 10;

			int anim_ticks = 10;
			int anim_mod = (anim_ticks * 2 - 2);
			int anim_bar_width = (int)bar_width / anim_ticks;

			// ticks ping-pongs across the ten segments. anim_mod is 18, so ticks 0 to 9 stay, and
			// 10 to 17 become 8 down to 1. The highlight walks 0..9..1 and repeats.
			ticks %= anim_mod;
			if (ticks >= anim_ticks) ticks = anim_mod - ticks;

			graphics.MakeCurrent(wi);
			graphics.VSync = true;

			// Draws straight to the window framebuffer, whatever render target was active.
			RenderTarget.UseFB();

			GL.ClearColor(0, 0, 0, 0);
			GL.Clear(ClearBufferMask.ColorBufferBit);

			if (!string.IsNullOrEmpty(BaseLoadingProgressCBTexture))
			{
				TextureAsset t_loading = null;
				Engine.assets.Find(BaseLoadingProgressCBTexture, ref t_loading);

				if (t_loading != null)
				{
					SetShader("model0");
					active_shader.SetUniform("uModelViewProjMatrix", id_matrix);
					GL.ActiveTexture(TextureUnit.Texture0);
					GL.BindTexture(TextureTarget.Texture2D, t_loading.texgen);

					rt_batch.Clear();
					rt_batch.AddQuad(-1, -1, -0.5f, 2f, 2f, 0f, 1f, 1f, -1f);
					rt_batch.Draw();
				}
			}

			// The rectangles are drawn by scissored clears rather than geometry.
			GL.Enable(EnableCap.ScissorTest);

			GL.Scissor(bar_x, bar_border, (int)bar_width, bar_y);
			GL.ClearColor(0.2f, 0.2f, 0.2f, 0);
			GL.Clear(ClearBufferMask.ColorBufferBit);

			// The filled part is the full width times progress. A zero or negative result is
			// clamped to 1 pixel.
			bar_width *= progress;
			if (bar_width <= 0f) bar_width = 1;

			//draw the bar
			GL.Scissor(bar_x, bar_border, (int)bar_width, bar_y);
			GL.ClearColor(0.4f, 0.8f, 0.2f, 0);
			GL.Clear(ClearBufferMask.ColorBufferBit);

			for(int i=0; i<anim_ticks; ++i)
			{
				int tx = bar_x + anim_bar_width * i;
				// The segment row sits one bar thickness above the progress bar.
				int ty = bar_border + bar_y * 2;

				GL.Scissor(tx, ty, anim_bar_width, bar_y);

				if (i == ticks)
				{
					GL.ClearColor(0.3f, 0.3f, 0.3f, 0);
				}
				else
				{
					GL.ClearColor(0.2f, 0.2f, 0.2f, 0);
				}

				GL.Clear(ClearBufferMask.ColorBufferBit);
			}

			graphics.SwapBuffers();
			// The scissor test is disabled again so later draws are not clipped.
			GL.Disable(EnableCap.ScissorTest);

			//pump messages
			Engine.input.PollInputEvents();
		}

		void alloc_record_bytes(int width, int height)
		{
			// The size is tight because readback uses PackAlignment 1, so rows have no padding.
			// 1920x1080 gives 6,220,800 bytes.
			int size = width * height * 3; //3 bytes per pixel

			if (record_bytes == null || record_bytes.GetLength(0) != size)
				record_bytes = new byte[size];
		}

		void alloc_record_bmp(int width, int height)
		{
			if(record_bmp == null || 
				record_bmp.Width != width || 
				record_bmp.Height != height)
			{
				// The old bitmap is disposed before replacing it, to release its GDI+ memory.
				if (record_bmp != null) record_bmp.Dispose();
				record_bmp = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb);
			}
		}

		void hw_recordframe(string output_filename)
		{
			RenderTarget rt;

			int width;
			int height;
		
			// The window framebuffer is read when no target is named, the name is unknown, or the
			// target is not offscreen. Otherwise level 0 of the named surface texture is read.
			if(record_rendertarget==null || 
				!render_targets.TryGetValue(record_rendertarget, out rt) || 
				rt.offscreen == false)
			{
				alloc_record_bytes(Engine.ScreenWidth, Engine.ScreenHeight);
				// Alignment 1 keeps rows packed exactly as alloc_record_bytes sized them.
				GL.PixelStore(PixelStoreParameter.PackAlignment, 1);
				GL.ReadPixels(0, 0, Engine.ScreenWidth, Engine.ScreenHeight, OpenTK.Graphics.OpenGL.PixelFormat.Bgr, PixelType.UnsignedByte, record_bytes);

				width = Engine.ScreenWidth;
				height = Engine.ScreenHeight;
			}
			else
			{
				int surface_index = rt.GetSurfaceIndex(record_surface);
				TextureAsset t = rt.surfaces[surface_index];

				alloc_record_bytes(t.width, t.height);

				GL.BindTexture(TextureTarget.Texture2D, t.texgen);
				GL.PixelStore(PixelStoreParameter.PackAlignment, 1);
				GL.GetTexImage(TextureTarget.Texture2D, 0, OpenTK.Graphics.OpenGL.PixelFormat.Bgr, PixelType.UnsignedByte, record_bytes);

				width = t.width;
				height = t.height;
			}

			alloc_record_bmp(width, height);

			// GL returns rows bottom-up in BGR order. Row i goes to bitmap row height-1-i, and
			// byte index+2 is red. For width 4, pixel (1,2) starts at byte (1+8)*3=27.
			for(int i=0; i<height; ++i)
			{
				for(int j=0; j<width; ++j)
				{
					int index = (j + i * width) * 3;

					byte r = record_bytes[index + 2];
					byte g = record_bytes[index + 1];
					byte b = record_bytes[index + 0];

					record_bmp.SetPixel(j, height - 1 - i, Color.FromArgb(255, r, g, b));
				}
			}

			// The ".png" extension is appended to the prefix-and-counter name built by
			// RecordFrame.
			record_bmp.Save(output_filename+".png");
		}

		//*********************************************************************
		// Hardware agnostic rendering functions
		//*********************************************************************

		public RenderSystem()
		{
			// Four frames let producer and renderer work on different frames at once.
			render_frames = ArrayHelpers.InitializeArray<RenderFrame>(4);
			render_frame_count = render_frames.GetLength(0);

			gpu_frame = null;
			cpu_frame = null;

			render_targets = new Dictionary<string, RenderTarget>();
			shaders = new ShaderCollection();

			// A placeholder until Load replaces it with the pipeline's script.
			render_script = new ScriptObject();
			pipeline = "basic";

			id_matrix = new Mat4x4();

			render_queue = new RenderQueue();
			render_thread_command_queue = new RenderThreadCommandQueue();

			renderlistnode_data_store = new RenderListNodePersistantDataStore();

			// -1 matches no managed thread id, so Loop does nothing until RenderThreadInitialize
			// records the real thread.
			render_thread_id = -1;
			use_render_thread = false;

			counters = new RenderCounters();
			counters_last_frame = new RenderCounters();
		}

		public void Load()
		{	
			Engine.UpdateLoadProgress(0);

			//render target files
			string path = Engine.data_path + "/render_pipelines/" + pipeline;
			string path_rt = path + "/render_targets";
			string path_rl = path + "/render_layers";

			string[] files;
			try
			{
				// Any exception while listing or parsing silently stops the remaining target
				// files. Targets already added stay.
				files = System.IO.Directory.GetFiles(path_rt);



				foreach (string file in files)
				{
					if (FileHelpers.IsDir(file)) continue;

					RenderTarget rt = new RenderTarget();
					FileHelpers.LoadKeyValuePairs(file, "=", rt);
					// Later files whose lowercased names collide replace earlier targets.
					rt.name = System.IO.Path.GetFileNameWithoutExtension(file).ToLower();
					rt.Initialize();

					render_targets[rt.name] = rt;

					Engine.UpdateLoadProgress(0);
				}
			}
			catch { }

			//render layer files
			path = Engine.data_path + "/render_pipelines/" + pipeline;
			path_rl = path + "/render_layers";

			try
			{
				files = System.IO.Directory.GetFiles(path_rl);

				Dictionary<string, string> dict;
				RenderLayer rl;

				foreach (string file in files)
				{
					if (FileHelpers.IsDir(file)) continue;

					dict = new Dictionary<string, string>();
					FileHelpers.LoadKeyValuePairs(file, "=", ref dict);

					// Each layer file is built once per render frame, so every frame gets its own
					// RenderLayer object with the same settings.
					foreach(RenderFrame frame in render_frames)
					{
						rl = new RenderLayer();
						ObjHelpers.KeyValuePairsToObjFields(dict, rl);
						rl.name = System.IO.Path.GetFileNameWithoutExtension(file).ToLower();

						frame.render_layers[rl.name] = rl;
					}
					
					Engine.UpdateLoadProgress(0);
				}
			}
			catch { }

			// The script path does not depend on whether the folders above loaded.
			render_script_asset = new ScriptAsset();
			render_script_asset.src_filename = path + "/render_script.txt";
			render_script_asset.Initialize();

			render_script = new ScriptObject();
			render_script.SetScript(render_script_asset);

			Engine.UpdateLoadProgress(0);
		}

		public void Setup_SetRenderPipeline(string pipeline)
		{
			// This must run before Load, which RenderThreadInitialize calls.
			this.pipeline = pipeline;
		}

		/// <summary>
		/// Sets a static default shared by every TextureAsset.
		/// </summary>
		public void Setup_SetDfltTextureFilterMode(dornenoTextureFilterMode mode)
		{
			TextureAsset.dflt_filter_mode = mode;
		}

		public void Setup_SetDfltTextureWrapMode(dornenoTextureWrapMode mode)
		{
			TextureAsset.dflt_wrap_mode = mode;
		}

		public int Setup()
		{
			hw_setup();
			return 0;
		}

		public void UpdateScreenSize()
		{
			foreach(KeyValuePair<string, RenderTarget> pair in render_targets)
			{
				RenderTarget rt = pair.Value;
				// Only the width and height fields change here. Offscreen targets keep their own
				// size.
				if(rt.offscreen == false)
				{
					rt.width = Engine.ScreenWidth;
					rt.height = Engine.ScreenHeight;
				}
			}
		}

		public int Initialize()
		{
			// In threaded mode this only flags ThreadStart and sleeps in 1 ms steps until the
			// render thread finishes RenderThreadInitialize. Otherwise the calling thread
			// initializes and becomes the render thread.
			if (use_render_thread)
			{
				render_thread_state = RenderThreadState.ThreadStart;
				while (render_init_done == false) Thread.Sleep(1);
			}
			else RenderThreadInitialize();

			return 0;
		}

		void Purge()
		{
			render_queue.Purge();
			renderlistnode_data_store.Purge();

			foreach (RenderFrame frame in render_frames)
				frame.Purge();
		}

		public void GarbageCollect()
		{
			if (use_render_thread)
			{
				uint command_id;

				// The loop is stopped and each command awaited before purging, so Purge never
				// overlaps a frame. The loop is then restarted even if it was stopped before.
				render_thread_command_queue.AddCommand(out command_id, true, true, RenderThreadCommandType.StopRenderLoop);
				render_thread_command_queue.WaitForCommand(command_id);

				render_thread_command_queue.AddCommand(out command_id, true, true, RenderThreadCommandType.Purge);
				render_thread_command_queue.WaitForCommand(command_id);

				render_thread_command_queue.AddCommand(out command_id, true, true, RenderThreadCommandType.StartRenderLoop);
				render_thread_command_queue.WaitForCommand(command_id);
			}
			else
			{
				Purge();
			}
		}

		public void Loop(uint time_delta)
		{
			// Calls from any thread other than the render thread return immediately.
			if (Thread.CurrentThread.ManagedThreadId != render_thread_id)
				return;

			if(use_render_thread==false)
			{
				// In threaded mode RenderThread advances the clocks itself.
				Engine.render_clocks.Loop();
			}

			Engine.timers.render.Start();

			counters.Clear();

			Engine.timers.render_frame_wait.Start();
			// This may block until a Complete frame exists. If the loop is stopped it returns with
			// gpu_frame null, and the frame is skipped while counters are still copied.
			GetGpuRenderFrame();
			Engine.timers.render_frame_wait.Stop();

			if (gpu_frame != null)
			{
				hw_loop(time_delta);
				renderlistnode_data_store.Clean();
			}

			Engine.timers.render_frame_release.Start();
			ReleaseGpuRenderFrame();
			Engine.timers.render_frame_release.Stop();

			// Recording happens after the swap and frame release.
			if (record_frames)
				RecordFrame();

			Engine.timers.render.Stop();

			counters.Copy(counters_last_frame);
		}

		public void DoRenderThreadCommand(RenderThreadCommand command)
		{
			switch(command.type)
			{
				case RenderThreadCommandType.InitializeAsset:
					command.asset.Initialize();
					break;

				case RenderThreadCommandType.DoLoadingProgressCB:

					// The callback runs on the render thread, which owns the GL context.
					// Afterwards the state returns to InRenderLoop or Idle according to
					// do_render_loop.
					render_thread_state = RenderThreadState.InLoadinProgressCB;

					command.progress_cb(command.progress, command.ticks);

					if(do_render_loop)
						render_thread_state = RenderThreadState.InRenderLoop;
					else
						render_thread_state = RenderThreadState.Idle;

					break;

				case RenderThreadCommandType.StartRenderLoop:
					do_render_loop = true;
					render_thread_state = RenderThreadState.InRenderLoop;
					break;

				case RenderThreadCommandType.StopRenderLoop:
					do_render_loop = false;
					render_thread_state = RenderThreadState.Idle;
					break;

				case RenderThreadCommandType.Purge:
					Purge();
					break;

				case RenderThreadCommandType.Exit:
					render_thread_exit = true;
					break;

				case RenderThreadCommandType.DisposeAsset:
					break;
			};
		}

		public void RenderThreadInitialize()
		{
			Display.EnumerateModes();
			// The thread id is recorded first so Loop accepts calls from this thread.
			// hw_initialize must precede the batches and shader loading because they need a
			// current context.
			render_thread_id = Thread.CurrentThread.ManagedThreadId;
			render_thread_state = RenderThreadState.Initializing;

			hw_initialize();

			sprite_batch = new QuadBatch();
			// Light quads carry two 4-component attributes, and spotlight quads carry three.
			sprite_batch.InitForSprites(16);
			sprite_batch.auto_draw = true;
			sprite_batch.auto_clear = true;

			int[] light_attr_indices = {0,1};
			int[] light_attr_counts = {4,4};
			light_batch = new QuadBatch();
			light_batch.Init(8, light_attr_indices, light_attr_counts);
			light_batch.auto_draw = true;
			light_batch.auto_clear = true;

			int[] spotlight_attr_indices = {0,1,2};
			int[] spotlight_attr_counts = {4,4,4};
			spotlight_batch = new QuadBatch();
			spotlight_batch.Init(8, spotlight_attr_indices, spotlight_attr_counts);
			spotlight_batch.auto_draw = true;
			spotlight_batch.auto_clear = true;

			rt_batch = new QuadBatch();
			rt_batch.InitForSprites(4);
			rt_batch.auto_draw = true;
			rt_batch.auto_clear = true;

			Load();
			shaders.Load(Engine.shader_path);

			shadmap_bytes = new byte[64];

			Engine.render_clocks.Start();

			// This flag is set last, releasing the threaded Initialize only after everything is
			// loaded.
			render_init_done = true;
			render_thread_state = RenderThreadState.Idle;
		}

		public void RenderThread()
		{
			RenderThreadInitialize();

			while (render_thread_exit == false)
			{
				//clocks
				Engine.render_clocks.Loop();
				// Each pass reads the clock delta, drains queued commands, and then renders one
				// frame if the loop is enabled.
				uint time_delta = Engine.render_clocks.GetLoopDelta("default");

				Engine.timers.render_command_queue.Start();
				render_thread_command_queue.ProcessCommands(this);
				Engine.timers.render_command_queue.Stop();

				if (do_render_loop)
				{
					Loop(time_delta);
				}
			}

			render_thread_state = RenderThreadState.Exited;
		}

		public void GetCpuRenderFrame()
		{
			// Producer side. last_cpu_frame_id starts at 0, and no unsigned id is below 0, so at
			// first only Idle frames qualify.
			uint last_cpu_id = last_cpu_frame_id;
			RenderFrame sel_frame = null;

			while(true)
			{
				for (int i = 0; i < render_frame_count; ++i)
				{
					// The first Idle frame found wins outright.
					if (render_frames[i].state == RenderFrameState.Idle)
					{
						sel_frame = render_frames[i];
						break;
					}

					// With no Idle frame, the threshold keeps dropping during the scan, so the
					// oldest Complete frame is reused. For ids 5, 6, 7 and threshold 8, frame 5 is
					// picked.
					if (render_frames[i].state == RenderFrameState.Complete &&
						render_frames[i].id < last_cpu_id)
					{
						sel_frame = render_frames[i];
						last_cpu_id = sel_frame.id;
					}
				}

				// The chosen frame gets a new id and is cleared. It is marked InProgress so
				// neither scan takes it. If all frames are busy, the loop retries every 1 ms.
				if (sel_frame != null)
				{
					cpu_frame = sel_frame;
					cpu_frame.state = RenderFrameState.InProgress;
					cpu_frame.AssignId();
					cpu_frame.Clear();

					last_cpu_frame_id = cpu_frame.id;

					return;
				}

				Thread.Sleep(1);
			}
		}

		public void ReleaseCpuRenderFrame()
		{
			// Marking it Complete makes it visible to GetGpuRenderFrame. Call this only after
			// GetCpuRenderFrame.
			cpu_frame.state = RenderFrameState.Complete;
			cpu_frame = null;
		}

		public void GetGpuRenderFrame()
		{
			RenderFrame sel_frame;
			uint last_gpu_id = last_gpu_frame_id;
			int sel_index = 0;

			while (do_render_loop && (render_thread_exit == false))
			{
				sel_frame = null;

				for (int i = 0; i < render_frame_count; ++i)
				{
					if (render_frames[i].state == RenderFrameState.Complete)
					{
						// An id of 0 accepts any Complete frame. Otherwise the threshold rises
						// during the scan, so the highest id newer than the last rendered frame
						// wins. Older Complete frames are skipped and can later be reused by
						// GetCpuRenderFrame.
						if (last_gpu_id == 0 ||
							 render_frames[i].id > last_gpu_id)
						{
							sel_frame = render_frames[i];
							last_gpu_id = sel_frame.id;
							sel_index = i;
						}
					}
				}

				if (sel_frame != null)
				{
					gpu_frame = sel_frame;
					gpu_frame.state = RenderFrameState.Rendering;

					last_gpu_frame_id = gpu_frame.id;
					last_gpu_frame_index = sel_index;
					
					return;
				}

				// Commands are processed while waiting so Stop or Exit can end the wait.
				render_thread_command_queue.ProcessCommands(this);

				Thread.Sleep(1);
			}
		}

		public void ReleaseGpuRenderFrame()
		{
			if(gpu_frame!=null)
			{
				// The rendered frame returns to Idle, emptied, ready for the producer.
				gpu_frame.state = RenderFrameState.Idle;
				gpu_frame.Clear();
				gpu_frame = null;
			}
		}

		public void SetShader(string name)
		{
			ShaderProgram shader;
			shaders.Find(name, out shader);
			// An unknown name leaves the previous shader active.
			if (shader == null) return;

			shader.Use();
			active_shader = shader;
		}

		public void SetRenderTarget(string name, string[] surfaces)
		{
			RenderTarget target;
			render_targets.TryGetValue(name, out target);
			if (target == null) return;

			// A null surface list calls Use(0); otherwise the named surfaces are passed with their
			// count.
			if(surfaces == null)
			{
				target.Use(0);
			}
			else 
			{
				target.Use(surfaces.GetLength(0), surfaces);
			}

			active_render_target = target;
		}

		public void SetRenderTarget(string name)
		{
			SetRenderTarget(name, null);
		}

		public void SetRenderLayer(string name)
		{
			// This needs gpu_frame set. An unknown name sets active_render_layer to null, so later
			// DrawRenderList and DrawLightGroup calls return false.
			gpu_frame.render_layers.TryGetValue(name, out active_render_layer);
		}

		public void SetBlendMode(BlendMode mode)
		{
			hw_setblend(mode);
		}

		public void SetDepthMode(DepthTestMode mode, bool depthwrite)
		{
			hw_setdepthmode(mode, depthwrite);
		}

		public bool DrawRenderTargets(string[] args)
		{
			hw_drawrendertargets(args);
			return true;
		}

		public void ClearColorBuffer(float r, float g, float b, float a)
		{
			hw_clearcolorbuffer(r, g, b, a);
		}

		public bool DrawRenderList(string render_list)
		{
			// Returns false when the shader, layer or list is missing, and true without drawing
			// for an empty list. The camera is applied before sorting and culling.
			if (active_shader == null || active_render_layer == null)
				return false;

			RenderList list = null;
			active_render_layer.render_lists.TryGetValue(render_list, out list);
			if (list == null) return false;

			if(list.nodes.Count <= 0)
				return true;

			active_shader.SetCamera(active_render_layer.camera);

			list.SortAndCull(active_render_layer.camera);
			list.Render();

			return true;
		}

		public bool DrawLightGroup(string light_group)
		{
			// Returns false when no layer or no such group exists, and true without drawing when
			// the group is empty.
			LightGroup group = null;
			if (active_render_layer == null)
				return false;

			active_render_layer.light_groups.TryGetValue(light_group, out group);
			if (group == null) return false;

			if(group.nodes.Count <= 0)
				return true;

			group.Render(active_render_layer.camera);

			return true;
		}

		public void SetBaseLoadingProgressCBTextureAsset(string name)
		{
			BaseLoadingProgressCBTexture = name;
		}

		public void BaseLoadingProgressCB(float progress, int ticks)
		{
			hw_baseloadingprogresscb(progress, ticks);
		}

		public void EnableFrameRecording(string output_path, 
										string output_filename_prefix, 
										string rendertarget, 
										string surface)
		{
			record_frames_path = output_path;
			record_frames_prefix = output_filename_prefix;
			record_frames = true;
			record_rendertarget = rendertarget;
			record_surface = surface;
			// The counter restarts at zero, so file numbering restarts with each enable.
			record_frames_count = 0;
		}

		public void DisableFrameRecording()
		{
			record_frames = false;
		}

		private void RecordFrame()
		{
			// Produces names such as path/prefix_00042. Counts above 99999 simply get longer.
			string output_filename = record_frames_path + "/" +
									record_frames_prefix + "_" +
									record_frames_count.ToString().PadLeft(5, '0');

			hw_recordframe(output_filename);

			++record_frames_count;
		}
	}
}
