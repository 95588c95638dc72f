/*
 * Plays a sound from a script instruction at the saved channel volume and moves on at once.
 */
using System;

using aldeTor.Scripting;
using aldeTor;

using GamePlay;

namespace aldeTor.Scripting
{
	public class SoundScriptEngine : GameScriptEngine
	{
		public eScriptReturnCode game_sound_play(ScriptInstructionState instruction_state, ref uint elapsed_time, String[] args)
		{
			// Needs a channel name, a sound argument and a boolean; with fewer, the instruction is
			// skipped.
			if (args.GetLength(0) < 3)
			{
				return eScriptReturnCode.NextInstruction;
			}

			// Enum.Parse throws when args[0] is not a channel name.
			GamePlay.GameSoundChannels channel = (GamePlay.GameSoundChannels)Enum.Parse(typeof(GamePlay.GameSoundChannels), args[0]);

			float volume = 0f;

			// The channel's bits choose the saved SFX or music volume; music wins if both match,
			// and neither leaves 0.
			if (((uint)channel & (uint)GamePlay.GameSoundChannels.SFXChannels) > 0)
			{
				volume = Game.save_data.sfx_volume;
			}
			if (((uint)channel & (uint)GamePlay.GameSoundChannels.MusicChannels) > 0)
			{
				volume = Game.save_data.music_volume;
			}

			Engine.sound.SoundPlay((uint)channel,
				args[1],
				0,
				volume,
				0f,
				Convert.ToBoolean(args[2]));

			return eScriptReturnCode.NextInstruction;
		}
	}
}
