/*
 * Holds the player's progress and settings and stores them in save.dat in the user directory. Save
 * flattens the object into "name = value" text lines through PrepData, then either XORs the text
 * with a key or prefixes a CRC, and writes the bytes. Load reads the bytes, ReadData reverses the
 * same step and assigns the values back onto this object's fields. Both directions choose the step
 * from one flag, which the constructor sets by platform.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Reflection;
using aldeTor;
using aldeTor.Helpers;

namespace GamePlay {
	public class GameSaveData {
		public continue_data continue_data;
		public Dictionary<PlayMode,int> pbests;
		public Dictionary<PlayMode,int> deepest_levels;
		public float sfx_volume; //0-100
		public float music_volume; //0-100
		public float border_pad;
		/// <summary>
		/// False only on PSM; when true, saving and loading use XOR encoding instead of a CRC
		/// prefix.
		/// </summary>
		private bool xor_save_data;
		private string save_error;
		private string load_error;
		private const string key = "SAVEDATA_KEY_PLACEHOLDER";
		public string network_id;

		/// <summary>
		/// Any read failure, such as a missing file, leaves data null and sets error, which Load
		/// checks before parsing.
		/// </summary>
		private void hw_load(ref byte [] data, ref string error) {
			string fname = Game.usrdir + "/save.dat";
			try {
				data = File.ReadAllBytes (fname);
			} catch {
				data = null;
				error = "Load failed.";
			}
		}

		private void hw_save(byte [] data, ref string error) {
			string fname = Game.usrdir + "/save.dat";
			try {
				File.WriteAllBytes(fname, data);
			} catch {
				error = "Save failed.";
			}
		}

		public GameSaveData() {
			//Default settings
			continue_data = new continue_data ();

			pbests = new Dictionary<PlayMode,int> ();
			save_error = "";
			load_error = "";
			music_volume = 70;
			sfx_volume = 100;
			network_id = "networkid";
			border_pad = 0;

			deepest_levels = new Dictionary<PlayMode,int>();

			if (Engine.platform.Equals("PSM")) {
				xor_save_data = false;
			}							
			else {
				xor_save_data = true;
			}						
		}

		/// <summary>
		/// Reflection writes only public fields of primitive, string or enum type, so the
		/// dictionaries and the continue_data object are written out separately below.
		/// </summary>
		private void PrepData(out byte [] data) {
				string text_data = "";
				Type itype = typeof(GameSaveData);
				FieldInfo[] fields = itype.GetFields ();
				object val;
				foreach (FieldInfo fi in fields) {
					if (fi.IsPublic) {
						Type t = fi.FieldType;
						if (t.IsPrimitive || (t == typeof(string)) || t.IsEnum) {
							val = fi.GetValue (this);
							if (val != null)
								text_data += fi.Name + " = " + val.ToString () + "\n";
						}
					}
				}

				itype = typeof(continue_data);
				fields = itype.GetFields ();
				foreach (FieldInfo fi in fields) {
					if (fi.IsPublic) {
						Type t = fi.FieldType;
						if (t.IsPrimitive || (t == typeof(string)) || t.IsEnum) {
							val = fi.GetValue (continue_data);
							text_data += "continue_data." + fi.Name + " = " + val.ToString () + "\n";
						}
					}
				}

				foreach (KeyValuePair<PlayMode,int> kvp in pbests) {
					// Each entry becomes a line such as pbests[Key] = 5, with the enum key written
					// by name.
					text_data += "pbests[" + kvp.Key + "] = " + kvp.Value.ToString () + "\n";
				}

				foreach (KeyValuePair<PlayMode,int> kvp in deepest_levels) {
					text_data += "deepest_levels[" + kvp.Key + "] = " + kvp.Value.ToString () + "\n";
				}

			if (xor_save_data)
				EncryptionHelpers.XorBytes(key, text_data, out data, true, false);
			else
				DataHelpers.prepend_crc(text_data, out data);
		}


		public bool Save() {
			bool ret = false;
			Engine.DebugConsoleWriteLine ("Prepping game save data\n");
			byte [] savedata;

			PrepData (out savedata);

			// Cleared before each write so an error left from an earlier call does not mark this
			// one as failed.
			save_error = "";
			Engine.DebugConsoleWriteLine ("Saving game save data.\n");
			hw_save (savedata, ref save_error);
			if (string.IsNullOrEmpty (save_error)) {
				ret = true;
			}
			Engine.DebugConsoleWriteLine ("Saved game save data.\n");
			return ret;
		}

		/// <summary>
		/// Undoes PrepData's last step using the same flag and returns false if that helper reports
		/// failure; otherwise hands the recovered text to the field parser.
		/// </summary>
		private bool ReadData(byte [] data) {
			string text_out;
			if (xor_save_data) {
				if (!EncryptionHelpers.XorBytes (key, data, out text_out, false, true))
					return false;
			}
			else {
				if (!DataHelpers.unprepend_crc (ref data, out text_out))
					return false;
			}
			return ObjHelpers.KeyValuePairsToObjFields(text_out, "=", this);
		}

		public bool Load() {
			bool ret = false;
			byte [] indata = null;
			load_error = "";
			Engine.DebugConsoleWriteLine ("Loading game save data.\n");
			hw_load (ref indata, ref load_error);
			Engine.DebugConsoleWriteLine ("Parsing game save data.\n");
			// When the read failed, parsing is skipped, fields keep their current values and false
			// is returned.
			if (string.IsNullOrEmpty (load_error)) {
				ret = ReadData (indata);
			}
			Engine.DebugConsoleWriteLine ("Loaded game save data.\n");	

			int highest_level;
			// Runs even after a failed load, giving every PlayMode without an entry a depth of 0;
			// a file holding one mode's depth keeps that value and the others get 0.
			foreach (PlayMode m in (PlayMode [])Enum.GetValues(typeof(PlayMode))) {
				if (!deepest_levels.TryGetValue (m, out highest_level)) {
					deepest_levels [m] = 0;
				}
			}

			return ret;
		}
	}
}
