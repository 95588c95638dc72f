using aldeTor.Assets;

namespace aldeTor.Render
{
    public class RenderThreadCommand
    {
        public uint id;
        public RenderThreadCommandType type;
        public RenderThreadCommandState state;
        // should be a union but that makes dynamic memory allocation a lot
        // harder and it's not worth it atm since the union members here are small
        public Asset asset;
        public LoadingProgressCB progress_cb;
        public float progress;
        public int ticks;

        public RenderThreadCommand()
        {
            state = RenderThreadCommandState.Idle;
        }

        public void Clear()
        {
            id = 0;
            asset = null;
            progress_cb = null;
            state = RenderThreadCommandState.Idle;
        }
    }

    /// <summary>
    /// Fixed ring of 32 command slots shared between submitting threads and the render thread; a
    /// slot is free whenever its state is not Submitted.
    /// </summary>
    public class RenderThreadCommandQueue
    {
        private RenderThreadCommand[] commands;
        private int commands_count;
        private int next_command;
        private int last_command_processed;
        private uint next_id;

        public RenderThreadCommandQueue()
        {
            commands = Helpers.ArrayHelpers.InitializeArray<RenderThreadCommand>(32);
            commands_count = commands.GetLength(0);
            next_command = 0;
            last_command_processed = -1;
            next_id = 0;
        }

        /// <summary>
        /// With wait false, returns false at once if the next slot is still Submitted, meaning the
        /// ring is full.
        /// </summary>
        private bool GetNextCommand(bool wait, out RenderThreadCommand command, out uint id)
        {
            command = null;
            id = 0;
            // Blocks while the ring is full; the render thread must keep calling ProcessCommands
            // or a waiting caller spins forever. The wait lets go of the callers' lock.
            while (commands[next_command].state == RenderThreadCommandState.Submitted)
            {
                if (wait == true)
                {
                    System.Threading.Monitor.Wait(commands, 1);
                }
                else
                {
                    return false;
                }
            }

            command = commands[next_command];
            // Ids start at 1 and grow without reuse, so CheckCommand can tell commands apart after
            // slots are recycled.
            command.id = GetNextID();
            id = command.id;
            return true;
        }

        private void AdvanceNextCommand()
        {
            next_command = (next_command + 1) % commands_count;

            // if the render thread is trying submit a command, process the queue then,
            // so that queue's can't get backed up
            if (System.Threading.Thread.CurrentThread.ManagedThreadId == Engine.render.render_thread_id)
            {
                // A render-thread caller drains the queue itself, since it would otherwise wait on
                // a slot only it can free.
                ProcessCommands(Engine.render);
            }
        }

        private uint GetNextID()
        {
            next_id++;
            return next_id;
        }

        /// <summary>
        /// Spins until the command leaves Submitted; never returns if the render thread stops
        /// processing.
        /// </summary>
        public void WaitForCommand(uint id)
        {
            while (CheckCommand(id) == false)
            {
                System.Threading.Thread.Sleep(1);
            }
        }

        public bool AddCommand(out uint id, bool wait_for_queue, bool wait_for_complete, RenderThreadCommandType type, Asset asset)
        {
            RenderThreadCommand command;

            // One caller at a time takes a slot, fills it and moves on.
            lock (commands)
            {
                if (GetNextCommand(wait_for_queue, out command, out id) == false) return false;

                command.type = type;
                command.asset = asset;

                // State is set last so the render thread never sees a Submitted slot whose fields
                // are still being filled.
                command.state = RenderThreadCommandState.Submitted;
                AdvanceNextCommand();
            }
            if (wait_for_complete == true) WaitForCommand(command.id);

            return true;
        }

        public bool AddCommand(out uint id, bool wait_for_queue, bool wait_for_complete, LoadingProgressCB progress_cb, float progress, int ticks)
        {
            RenderThreadCommand command;

            // One caller at a time takes a slot, fills it and moves on.
            lock (commands)
            {
                if (GetNextCommand(wait_for_queue, out command, out id) == false) return false;

                command.type = RenderThreadCommandType.DoLoadingProgressCB;
                command.progress_cb = progress_cb;
                command.progress = progress;
                command.ticks = ticks;

                command.state = RenderThreadCommandState.Submitted;
                AdvanceNextCommand();
            }
            if (wait_for_complete == true) WaitForCommand(command.id);

            return true;
        }

        public bool AddCommand(out uint id, bool wait_for_queue, bool wait_for_complete, RenderThreadCommandType type)
        {
            RenderThreadCommand command;

            // One caller at a time takes a slot, fills it and moves on.
            lock (commands)
            {
                if (GetNextCommand(wait_for_queue, out command, out id) == false) return false;

                command.type = type;

                command.state = RenderThreadCommandState.Submitted;
                AdvanceNextCommand();
            }
            if (wait_for_complete == true) WaitForCommand(command.id);

            return true;
        }

        /// <summary>
        /// Returns true when the id is found in a non-Submitted slot or not found at all, because
        /// Clear resets a finished slot's id to 0.
        /// </summary>
        public bool CheckCommand(uint id)
        {
            int i;

            for (i = 0; i < commands_count;i++)
            {
                if (commands[i].id == id)
                {
                    if (commands[i].state == RenderThreadCommandState.Submitted)
                        return false;
                    else
                        break;
                }
            }

            return true;
        }

        public void ProcessCommands(RenderSystem render_system)
        {
            int i;
            i = last_command_processed + 1;
            // Walks forward from the slot after the last one processed, running and clearing each
            // Submitted slot in order.
            while (commands[i].state == RenderThreadCommandState.Submitted)
            {
                render_system.DoRenderThreadCommand(commands[i]);
                commands[i].Clear();
                i = (i + 1) % commands_count;

                // prevent endless looping when all the commands have been processed
                if (i == last_command_processed) break;
            }

            // When i has wrapped to 0 this stores -1, which makes the next pass start again at
            // slot 0.
            last_command_processed = i - 1;
        }
    }
}
