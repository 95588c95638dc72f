using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using aldeTor.Assets;
using aldeTor.Render;
using aldeTor.Mathematics;
using aldeTor.GameObjects;
using aldeTor.Input;
using aldeTor.Sound;
using aldeTor.Time;
using aldeTor.Collision;
using aldeTor.Triggers;

namespace aldeTor
{
   public delegate void MainFunc(string[] args);

   /// <summary>
   /// Static hub holding every engine subsystem; the static constructor builds them all before any
   /// Setup_ or Loop call can reach them.
   /// </summary>
   public static class Engine
   {
      public static RandomNumberGenerator random;
      public static InputSystem input;
      public static SoundSystem sound;
      public static AssetBank assets;
      public static RenderSystem render;
      /// <summary>
      /// Root of the game object tree; CpuLoop updates only its children through KidsLoop.
      /// </summary>
      public static GameObject objects;
      public static TriggerAndEventSystem triggers;
      public static CollisionSystem collision;
      public static SystemTimers timers;
      public static string data_path;
      public static string shader_path;
      public static ClockCollection clocks;
      public static ClockCollection render_clocks;
      public static uint total_time;
      public static int ScreenWidth { get; private set; }
      public static int ScreenHeight { get; private set; }
      public static bool fullscreen { get; private set; }
      public static string platform;
      public static string game_name;
      /// <summary>
      /// Lower bound in milliseconds on one CpuLoop pass; CpuLoop sleeps until this much time has
      /// passed.
      /// </summary>
      public static uint min_cpu_loop_delta;
      public static uint max_cpu_loop_delta;
      public static bool debug;
      public static string logfile;
      public static Thread cpu_thread;
      public static List<RenderObject> render_queue;
      public static string [] main_args;
      public static MainFunc main_func;
      static LoadingProgressCB ProgressCB;
      static int load_ticks;
      static float load_progress;

      /// <summary>
      /// Runs once before first use of Engine, so the Setup_ calls below override these defaults
      /// rather than the reverse.
      /// </summary>
      static Engine()
      {
         ProgressCB = null;
         load_ticks = 0;
         load_progress = 0.0f;

         // Set defaults
         data_path = "";
         shader_path = "";
         platform = "generic";
         game_name = "with the love";

         // Initialize systems
         input = new InputSystem();
         sound = new SoundSystem();
         assets = new AssetBank();
         render = new RenderSystem();
         objects = new GameObject();
         collision = new CollisionSystem();
         objects.name = "head";
         triggers = new TriggerAndEventSystem();
         random = new RandomNumberGenerator();

         // Defaults
         ScreenWidth = 640;
         ScreenHeight = 480;

         // Time
         clocks = new ClockCollection();
         render_clocks = new ClockCollection();
         // Timers read raw elapsed time from both clock collections, so the clocks must exist
         // before this line.
         timers = new SystemTimers(clocks.GetRawElapsedTime, render_clocks.GetRawElapsedTime);

         // Object to render queue
         render_queue = new List<RenderObject>();
         
         // Set the loading progress callback to be the render system's base 
         //  loading progress function for use at startup before the asset bank is constructed.
         SetLoadingProgressCB(render.BaseLoadingProgressCB);

         // Set loop durations
         min_cpu_loop_delta = 8; // 16 = 60hz loop time, 8 = 120 hz loop time
         // The max delta is passed to the clocks so one long stall yields a capped delta instead
         // of a huge jump.
         max_cpu_loop_delta = 32;
         clocks.SetMaxLoopDelta(max_cpu_loop_delta);

         // Get the platform name
         hw_get_platform(ref platform);
      }

      public static void GarbageCollect()
      {
         render.GarbageCollect();
         System.GC.Collect();
         DebugConsoleWriteLine("Done garbage collection...");
      }

      public static void DebugConsoleWrite(string text)
      {
         if(debug)
         {
            if(String.IsNullOrEmpty(logfile))
            {
               Console.Write(text);
            }
            else
            {
               // With a logfile set, each write appends and reopens the file, so heavy debug
               // output costs file I/O per call.
               File.AppendAllText(logfile, text);
            }
         }
      }

      public static void DebugConsoleWriteLine(string text)
      {
         // One line takes three separate writes, so the timestamp, text and newline can interleave
         // with other threads' output.
         DebugConsoleWrite(DateTime.Now + ": ");
         DebugConsoleWrite(text);
         DebugConsoleWrite("\n");
      }

      // Engine setup
      public static int Setup_SetLogfile(string filename)
      {
         logfile = filename;
         return 0;
      }

      public static int Setup_SetGameName(string name)
      {
         game_name = name;
         return 0;
      }

      public static int Setup_SetFullscreen(bool on)
      {
         fullscreen = on;
         return 0;
      }

      public static int Setup_SetScreenSize(int width, int height)
      {
         ScreenWidth = width;
         ScreenHeight = height;
         // The render system is told right away, so calling this after Initialize still updates
         // the screen size.
         render.UpdateScreenSize();
         return 0;
      }
   
      public static int Setup_SetPath(string data_path, string shader_path)
      {
         Engine.data_path = data_path;
         Engine.shader_path = shader_path;
         return 0;
      }

      public static int Setup_SetMinCpuLoopDelta(uint msec)
      {
         min_cpu_loop_delta = msec;
         return 0;
      }

      public static int Setup_SetMaxCpuLoopDelta(uint msec)
      {
         max_cpu_loop_delta = msec;
         // Forwarded to the clocks; setting the field alone would not change the cap.
         clocks.SetMaxLoopDelta(max_cpu_loop_delta);
         return 0;
      }

      /// <summary>
      /// Call after the Setup_ calls: empty paths are defaulted here and the data path is then
      /// passed to sound and assets.
      /// </summary>
      public static int Setup()
      {
         hw_setup();
         sound.SetRootPath(data_path);
         Asset.SetRootPath(data_path);
         return 0;
      }

      // Initialization
      public static int Initialize()
      {
         hw_initialize();
         render.Initialize();
         input.Initialize();
         sound.Initialize();
         clocks.Start();
         return 0;
      }

      public static void Final()
      {
         // Tell the render thread to exit
         uint dummy;
         // Queues the Exit command and then waits a fixed half second for the render thread
         // instead of joining it.
         render.render_thread_command_queue.AddCommand(out dummy, true, true, RenderThreadCommandType.Exit);
         
         Thread.Sleep(500);
      }

      // Loop
      public static void Loop()
      {
         // Check for the render thread state
         if(render.render_thread_state != RenderThreadState.InRenderLoop)
         {
            // Call to start the render thread render loop
            uint dummy;
            // Requests the render loop once per call until the render thread reports InRenderLoop.
            render.render_thread_command_queue.AddCommand(out dummy, true, true, RenderThreadCommandType.StartRenderLoop);
         }

         CpuLoop();
      }

      /// <summary>
      /// Fixed order per frame: input, objects, collision, render queue, then sound, all inside the
      /// borrowed CPU render frame.
      /// </summary>
      public static void CpuLoop()
      {
         //-// Clocks update
         clocks.Loop();

         //-// Get delta time
         // Use default time
         uint delta_time = clocks.GetLoopDelta("default");

         // Hardware loop
         hw_loop(delta_time);

         //-// Start CPU timer
         timers.cpu.Start();

         //-// GET RENDER FRAME
         timers.cpu_frame_wait.Start();
         // Waiting for a free CPU render frame is timed separately so stalls on the render thread
         // show as cpfw.
         render.GetCpuRenderFrame();
         timers.cpu_frame_wait.Stop();
         // Cleared only after a frame is taken, so elements queued before this point are dropped.
         render.render_queue.Clear(); // Clear the user render element queue
         //-// GET RENDER FRAME END

         //-// INPUT
         timers.input.Start();
         input.Loop(delta_time);
         timers.input.Stop();
         //-// INPUT END

         //-// OBJECT LOOP
         // Heirarchial game object update
         timers.obj.Start();
         // Counter is reset before the update and copied after it, so the last-frame value is
         // always a whole frame.
         GameObject.dbg_update_calls = 0;
         objects.KidsLoop(delta_time);
         GameObject.dbg_update_calls_last_frame = GameObject.dbg_update_calls;
         timers.obj.Stop();
         //-// OBJECT LOOP END

         //-// COLLISION LOOP
         timers.col.Start();
         // Runs after object updates so it tests positions moved this frame.
         collision.Loop(delta_time);
         timers.col.Stop();
         //-// COLLISION LOOP END

         //-// RENDER QUEUE
         timers.render_queue.Start();
         // Must happen before ReleaseCpuRenderFrame, while the frame is still held by this thread.
         render.render_queue.AddToRenderFrame(render.cpu_frame);
         timers.render_queue.Stop();
         //-// RENDER QUEUE END

         //-// SOUND UPDATE
         timers.sound.Start();
         sound.Loop(delta_time);
         timers.sound.Stop();
         //-// SOUND UPDATE END

         //-// RELEASE RENDER FRAME
         render.ReleaseCpuRenderFrame();
         //-// RELEASE RENDER FRAME END

         //-// GARBAGE COLLECT START
         timers.garbage_collect.Start();
         timers.garbage_collect.Stop();
         //-// GARBAGE COLLECT END

         //-// Update the render system
         render.Loop(delta_time);
         
         // Delay until min loop delta is reached
         while(timers.cpu.GetCurrentElapsedTime() < min_cpu_loop_delta) // Min CPU loop time
         {
            // Sleeps in 1 ms steps, so the loop can run slightly over min_cpu_loop_delta; with 8
            // ms the rate is at most about 120 Hz.
            Thread.Sleep(1);
         }
         // Stop the CPU timer
         timers.cpu.Stop();
      }

      // Threaded code
      public static void CpuThread()
      {
         // Run the main function that should have been set by Go()
         main_func(main_args);
      }

      // Go
      //  This function should be called from the CPU thread after all input/render 
      //   resources have been created.
      //  If you setup your own render thread resources you should not use the 
      //   CreateRenderThreadResourceAsset function as that will hang the calling thread.
      public static void Go(MainFunc main, string [] args, bool use_threaded_rendering)
      {
         // In threaded mode the calling thread becomes the render thread and main runs on a new
         // thread.
         render.use_render_thread = use_threaded_rendering;

         // If render thread mode is enabled then launch a cpu and render thread
         //  otherwise just launch the main func.
         if(render.use_render_thread)
         {
            //-// Threaded mode
            // Set render state to wait so that it doesn't start things too early
            render.render_thread_state = RenderThreadState.Wait;
            // Setup the main_func and args variables so the cpu thread knows
            //  what to launch.
            main_func = main;
            // Both fields are set before the thread starts, since CpuThread reads them on entry.
            main_args = args;
            // Launch the cpu thread
            cpu_thread = new Thread(Engine.CpuThread);
            cpu_thread.Start();
            // Wait until the render thread is ready to go
            while(render.render_thread_state == RenderThreadState.Wait)
            {
               // Spins until the render state leaves Wait; if nothing ever changes it, this thread
               // never starts rendering.
               Thread.Sleep(1);
            }
            // Start the render thread in this thread
            render.RenderThread();
         }
         else
         {
            //-// Non-threaded mode
            main(args);
         }
      }

      /// <summary>
      /// Appends to the given text; a null input is treated as empty.
      /// </summary>
      public static void GetDebugCounters(ref string text)
      {
         if(text == null)
         {
            text = "";
         }

         text += 
            clocks.GetLoopDelta("default").ToString() 
            + "\ncpu  " + timers.cpu.elapsed_time.ToString() 
            + "\ncpfw " + timers.cpu_frame_wait.elapsed_time.ToString() 
            + "\ninp  " + timers.input.elapsed_time.ToString() 
            + "\nsnd  " + timers.sound.elapsed_time.ToString() 
            + "\nobj  " + timers.obj.elapsed_time.ToString()
            + "\ncol  " + timers.col.elapsed_time.ToString()
            + "\nrqu  " + timers.render_queue.elapsed_time.ToString()
            + "\ngc   " + timers.garbage_collect.elapsed_time.ToString()
            + "\nrnd " + timers.render.elapsed_time.ToString()
            + "\nrcom " + timers.render_command_queue.elapsed_time.ToString()
            + "\nrnfw " + timers.render_frame_wait.elapsed_time.ToString()
            + "\nrscr " + timers.render_script.elapsed_time.ToString()
            + "\nflip " + timers.render_flip.elapsed_time.ToString()
            + "\nshad " + timers.render_shadmaps.elapsed_time.ToString()
            + "\nrnfr " + timers.render_frame_release.elapsed_time.ToString()
            + "\nfrms " + render.counters_last_frame.frames.ToString()
            + "\nlfrs " + render.counters_last_frame.long_frames.ToString()
            + "\nFrme   " + render.last_gpu_frame_index.ToString()
            + "\nDraws  " + render.counters_last_frame.draw_calls.ToString()
            + "\nTris   " + render.counters_last_frame.triangles.ToString()
            + "\nSprts  " + render.counters_last_frame.sprites.ToString()
            + "\nTmaps  " + render.counters_last_frame.tilemaps.ToString()
                + " - " + render.counters_last_frame.tilemap_rebuilds.ToString()
            + "\nObjs " + GameObject.dbg_update_calls_last_frame.ToString()
            + "\nMem   " + System.GC.GetTotalMemory(false).ToString();
      }

      // Loading progress callback
      //  Sets function to call to update loading progress
      public static void SetLoadingProgressCB(LoadingProgressCB callback)
      {
         ProgressCB = callback;
      }

      public static void ResetLoadProgress()
      {
         load_progress = 0.0f;
         load_ticks = 0;
      }

      public static void UpdateLoadProgress(float increment)
      {
         // Progress is clamped to 1.0 so increments adding past the end stay at full.
         load_progress += increment;

         if(load_progress > 1.0f)
         {
            load_progress = 1.0f;
         }

         if(ProgressCB != null)
         {
            // This method is usually called by the cpu thread during assets loading
            // To make the race condition safe this is done through the render thread
            // command queue.
            uint index;
            // Progress is sent through the render thread command queue, so the callback runs on
            // the render thread.
            render.render_thread_command_queue.AddCommand(out index, true, false, ProgressCB, load_progress, load_ticks);
         }

         load_ticks++;
         // Tick count wraps to zero after 100000.
         if(load_ticks > 100000)
         {
            load_ticks = 0;
         }
      }

      // Platform specific functions

      //// PC
      private static void hw_get_platform(ref string platform)
      {
         platform = "sdl";
      }

      //// Initialize
      private static void hw_initialize()
      {
      }

      //// Setup
      private static void hw_setup()
      {
         // Check for empty strings
         if(String.IsNullOrEmpty(data_path) && String.IsNullOrEmpty(shader_path))
         {
            // Defaults are applied only when both paths are empty; setting just one keeps the
            // other empty.
            Setup_SetPath("../data", "../shaders");
         }
      }

      //// Loop
      private static void hw_loop(uint time_delta)
      {
      }
   }
}
