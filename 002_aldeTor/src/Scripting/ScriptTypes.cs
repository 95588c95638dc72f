using System;

namespace aldeTor.Scripting
{
	/// <summary>
	/// What a script instruction handler tells ScriptEngine.Loop to do next: a handler that has to
	/// run again each frame (camera follow, HUD text) waits, one that is done goes on.
	/// </summary>
	public enum eScriptReturnCode
	{
		NextInstruction = 0,
		Wait,
		Exit,
		Continue
	}

	/// <summary>
	/// The instruction being run, with how many times it ran and how long it has run.
	/// </summary>
	public struct ScriptInstructionState
	{
		public ScriptInstruction instruction;
		public uint loops;
		public uint elapsed_time;
	}

	/// <summary>
	/// An instruction that runs when its trigger is set (a "trigger_event" line).
	/// </summary>
	public struct ScriptTriggerEvent
	{
		public string trigger_name;
		public bool disabled;
		public ScriptInstruction instruction;
	}
}
