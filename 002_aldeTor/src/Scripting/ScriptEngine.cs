using System;
using System.Linq;
using System.Reflection;
using System.Collections.Generic;

namespace aldeTor.Scripting
{
	public class ScriptEngine
	{
		public Script script;

		public uint elapsed_time;
		public uint loops;
		public int current_instruction;
		public ScriptInstructionState current_instruction_state;

		public List<LoopInfo> loop_infos = new List<LoopInfo>();

		Type type;
		Object[] args = new Object[3];

		const int MAX_INSTRUCTIONS_PER_LOOP = 100;

		public ScriptEngine()
		{
			script = null;
			current_instruction = -1;

			type = this.GetType();
		}

		//---Script-----------------------------------------------------
		public void SetScript(Script script)
		{
			// The script is cloned, so method_info cached on its instructions stays with this
			// engine's copy.
			this.script = script.Clone();
			current_instruction = 0;

			LoadCurrentInstruction();
		}
		//--------------------------------------------------------------

		//---Instructions-----------------------------------------------
		public void LoadInstruction(ScriptInstruction instruction)
		{
			current_instruction_state.instruction = instruction;
			current_instruction_state.loops = 0;
			current_instruction_state.elapsed_time = 0;
		}

		public void LoadCurrentInstruction()
		{
			// Running past the last instruction sets -1, which Loop treats as finished.
			if (current_instruction < script.instructions.Count)
			{
				ScriptInstruction instruction = script.instructions[current_instruction];
				LoadInstruction(instruction);
			}
			else current_instruction = -1;
		}

		public void NextInstruction()
		{
			current_instruction++;

			LoadCurrentInstruction();
		}

		public void DoTriggerEvents(string trigger_name)
		{
			// A fresh array is used here so that a trigger fired from inside a handler does not
			// overwrite the shared args array that Loop is invoking with.
			Object[] args = new Object[3];

			if (script == null) return;

			for (int i = 0; i < script.trigger_events.Count; i++)
			{
				if (script.trigger_events[i].trigger_name.Equals(trigger_name))
				{
					uint delta_time = 0;

					ScriptInstruction instruction = script.trigger_events[i].instruction;
					ScriptInstructionState instruction_state = new ScriptInstructionState();

					MethodInfo method_info = instruction.method_info;

					if (method_info == null)
					{
						// Handlers are resolved by name on the runtime type, so subclass methods
						// can be found. Names that do not resolve are silently skipped.
						method_info = type.GetMethod(instruction.method);
						instruction.method_info = method_info;
					}

					if (method_info != null)
					{
						instruction_state.elapsed_time = 0;
						instruction_state.instruction = instruction;
						instruction_state.loops = 0;

						delta_time = 0;

						args[0] = instruction_state;
						args[1] = delta_time;
						args[2] = instruction_state.instruction.args;

						method_info.Invoke(this, args);
					}
				}
			}
		}
		//--------------------------------------------------------------

		public void Loop(uint time_delta)
		{
			uint msec = time_delta;

			int i = 0;

			elapsed_time += time_delta;
			loops++;
			
			PreLoop(time_delta);

			// PostLoop runs even when no script is active, so subclasses always get the pre/post
			// pair each frame.
			if (script == null || current_instruction < 0)
			{
				PostLoop(time_delta);
				return;
			}

			bool wait_flag = false;

			eScriptReturnCode return_status;
			while(!wait_flag)
			{
				return_status = eScriptReturnCode.NextInstruction;

				MethodInfo method_info = current_instruction_state.instruction.method_info;

				if (method_info == null)
				{
					method_info = type.GetMethod(current_instruction_state.instruction.method);
					current_instruction_state.instruction.method_info = method_info;
				}

				if (method_info != null)
				{
					// The time is added before the call, so a handler sees elapsed_time already
					// including this frame. A sleep of 100 started this frame wakes when the
					// running total first reaches 100.
					current_instruction_state.elapsed_time += msec;
					args[0] = current_instruction_state;
					args[1] = msec;
					args[2] = current_instruction_state.instruction.args;

					// Invoke copies args[0] and args[1] into the array and does not write them
					// back to these locals. So a handler's changes to a struct state or to the ref
					// elapsed_time reach the engine only through current_instruction_state or
					// fields it sets itself.
					return_status = (eScriptReturnCode)method_info.Invoke(this, args);

					// A jump (Continue) has loaded its target fresh, which starts at loops 0.
					if (return_status != eScriptReturnCode.Continue)
						current_instruction_state.loops++;
				}

				i++;

				// Check for termination/waiting flags
				switch (return_status)
				{
					case eScriptReturnCode.Exit:
						// Once a handler has used a frame's time, msec is set to 0. Any
						// instruction chained later in the same frame then adds nothing to its own
						// elapsed time.
						msec = 0;
						current_instruction = -1;
						break;
					case eScriptReturnCode.Wait:
						msec = 0;
						wait_flag = true;
						break;
					// Continue falls through the switch, so the jump that igoto or mloop already
					// loaded is kept rather than being stepped past.
					case eScriptReturnCode.NextInstruction:
						NextInstruction();
						break;
				}

				if (current_instruction < 0)
				{
					wait_flag = true;
				}

				// This caps chained instructions at 100 per frame. A script that jumps back on
				// itself without waiting resumes on the next frame instead of hanging.
				if (i >= MAX_INSTRUCTIONS_PER_LOOP)
				{
					wait_flag = true;
				}
			}

			PostLoop(time_delta);
		}

		public virtual void PreLoop(uint time_delta)
		{ }

		public virtual void PostLoop(uint time_delta)
		{ }

		uint sleep_wake_time;

		public eScriptReturnCode exit(ScriptInstructionState instruction_state, ref uint elapsed_time, String[] args)
		{
			return eScriptReturnCode.Exit;
		}

		public eScriptReturnCode sloop(ScriptInstructionState instruction_state, ref uint elapsed_time, String[] args)
		{
			// Check if any args were passed
			if (args.GetLength(0) < 1) {
				return eScriptReturnCode.NextInstruction;
			}
			
			uint total_expected_loops = Convert.ToUInt32(args[0]);
			
			// Check if loops is greater than 0, and then if we reached loops
			// If we've reached the total loops amount, move on to the next instruction
			if (total_expected_loops > 0 && instruction_state.loops >= total_expected_loops) {
				return eScriptReturnCode.NextInstruction;
			}
			
			return eScriptReturnCode.Wait;
		}

		public eScriptReturnCode sleep(ScriptInstructionState instruction_state, ref uint elapsed_time, String[] args)
		{
			// Check if this is our initial loop to start the script, to avoid negative elapsed time
			if (instruction_state.loops == 0)
			{
				// Check if any args were passed
				if (args.GetLength(0) < 1)
				{
					return eScriptReturnCode.NextInstruction;
				}

				// Calculate wake time to be the end time of the sleep period
				sleep_wake_time = Convert.ToUInt32(args[0]);
			}

			// Check if wake time is greater than 0 and that we've reached the wait time to wake up
			if (sleep_wake_time > 0 && instruction_state.elapsed_time >= sleep_wake_time)
			{
				// Check if elapsed time is at or past the wait time
				// Otherwise we overshot the wait time, so subtract some time from the elapsed time, so the next script will have proper timing
				uint extra_elapsed_time = current_instruction_state.elapsed_time - sleep_wake_time;
				if (extra_elapsed_time < elapsed_time)
				{
					elapsed_time -= extra_elapsed_time;
				}
				else elapsed_time = 0;

				return eScriptReturnCode.NextInstruction;
			}

			// Do nothing
			return eScriptReturnCode.Wait;
		}

		public eScriptReturnCode sleep_rand(ScriptInstructionState instruction_state, ref uint elapsed_time, String[] args)
		{
			// Check if this is our initial loop to start the script, to avoid negative elapsed time
			if (instruction_state.loops == 0)
			{
				// Check if any args were passed
				if (args.GetLength(0) < 2)
				{
					return eScriptReturnCode.NextInstruction;
				}

				// Calculate wake time to be the end time of the sleep period
				sleep_wake_time = (uint)Engine.random.Rand(Convert.ToInt32(args[0]), Convert.ToInt32(args[1]));
			}

			// Check if wake time is greater than 0 and that we've reached the wait time to wake up
			if (sleep_wake_time > 0 && instruction_state.elapsed_time >= sleep_wake_time)
			{
				// Check if elapsed time is at or past the wait time
				// Otherwise we overshot the wait time, so subtract some time from the elapsed time, so the next script will have proper timing
				uint extra_elapsed_time = current_instruction_state.elapsed_time - sleep_wake_time;
				if (extra_elapsed_time < elapsed_time)
				{
					elapsed_time -= extra_elapsed_time;
				}
				else elapsed_time = 0;

				return eScriptReturnCode.NextInstruction;
			}

			// Do nothing
			return eScriptReturnCode.Wait;
		}

		public eScriptReturnCode label(ScriptInstructionState instruction_state, ref uint elapsed_time, String[] args)
		{
			return eScriptReturnCode.NextInstruction;
		}

		public eScriptReturnCode igoto(String label)
		{
			int line_number;

			// Cant parse, it's the label
			if (!int.TryParse(label, out line_number))
			{
				int label_index = script.FindLabel(label);

				// Didnt find label
				if (label_index < 0)
				{
					return eScriptReturnCode.NextInstruction;
				}

				current_instruction = label_index;
			}
			else current_instruction = line_number;

			LoadCurrentInstruction();

			return eScriptReturnCode.Continue;
		}

		public eScriptReturnCode mgoto(ScriptInstructionState instruction_state, ref uint elapsed_time, String[] args)
		{
			// Check for no arguments
			if (args.GetLength(0) < 1)
			{
				return eScriptReturnCode.NextInstruction;
			}

			return igoto(args[0]);
		}

		public eScriptReturnCode goto_rand(ScriptInstructionState instruction_state, ref uint elapsed_time, String[] args)
		{
			// Check for no arguments
			if (args.GetLength(0) < 1)
			{
				return eScriptReturnCode.NextInstruction;
			}

			// Check for only one argument
			if (args.GetLength(0) < 2)
			{
				return igoto(args[0]);
			}

			// Otherwise choose a random label to goto
			int arg_index = Engine.random.Rand(0, args.GetLength(0));

			return igoto(args[arg_index]);
		}

		public eScriptReturnCode mdo(ScriptInstructionState instruction_state, ref uint elapsed_time, String[] args)
		{
			// Check for no arguments
			if (args.GetLength(0) < 1)
			{
				return eScriptReturnCode.NextInstruction;
			}

			int loops = Convert.ToInt32(args[0]);

			LoopInfo loop_info = new LoopInfo();
			loop_info.count = loops;
			// The loop resumes at the instruction after this mdo, so the mdo itself is not run
			// again and does not push another entry.
			loop_info.return_instruction = current_instruction + 1;

			loop_infos.Add(loop_info);

			return eScriptReturnCode.NextInstruction;
		}

		public eScriptReturnCode do_rand(ScriptInstructionState instruction_state, ref uint elapsed_time, String[] args)
		{
			// Check for no arguments or less than two
			if (args.GetLength(0) < 2)
			{
				return eScriptReturnCode.NextInstruction;
			}

			int min_loops = Convert.ToInt32(args[0]);
			int max_loops = Convert.ToInt32(args[1]);

			int loops = Engine.random.Rand(min_loops, max_loops);

			LoopInfo loop_info = new LoopInfo();
			loop_info.count = loops;
			loop_info.return_instruction = current_instruction + 1;

			loop_infos.Add(loop_info);

			return eScriptReturnCode.NextInstruction;
		}

		public eScriptReturnCode mloop(ScriptInstructionState instruction_state, ref uint elapsed_time, String[] args)
		{
			// Check for any loops
			if (loop_infos.Count <= 0)
			{
				return eScriptReturnCode.NextInstruction;
			}

			// Blocks nest last in, first out, so mloop always closes the most recently opened mdo
			// or do_rand.
			LoopInfo loop_info = loop_infos[loop_infos.Count-1];

			// Check if the loop we popped was null, skip
			if (loop_info == null)
			{
				return eScriptReturnCode.NextInstruction;
			}

			// Decrement the loop count
			loop_info.count--;

			// Check for loop count reached
			if (loop_info.count <= 0)
			{
				// Remove the loop
				loop_infos.Remove(loop_info);

				// Goto next instruction
				return eScriptReturnCode.NextInstruction;
			}
			else
			{
				// Goto the instruction the loop wants us to
				current_instruction = loop_info.return_instruction;
				LoadCurrentInstruction();

				return eScriptReturnCode.Continue;
			}
		}
	}
}
