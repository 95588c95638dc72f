/*
 * Loads the sound files of one bank directory into a table keyed by name. Load reads
 * dirname/sounds and then each subdirectory one level down. Each file becomes a SoundData stored
 * under its name, and GetSound looks it up.
 */
namespace aldeTor.Sound {
	using System;
	using System.Collections.Generic;
	using System.IO;
	
	public class SoundBank {
		public string name;
		private Dictionary<string, SoundData> data;
		
		public SoundBank() {
			data = new Dictionary<string, SoundData>();
		}
		
		~SoundBank() {
			data.Clear();
		}
		
		/// <summary>
		/// A file whose Load returns a negative value is skipped. A later file with the same name
		/// replaces the earlier one. Any exception ends the loop with false, and sounds already
		/// stored are kept.
		/// </summary>
		private bool LoadSounds( string dirname ) {
			bool pass = true;
			
			try {
				string[] files = Directory.GetFiles( dirname );
				SoundData sound;
				
				foreach(string file in files) {
					sound = new SoundData();
					if(sound.Load( file ) >= 0) {
						this.data[sound.name] = sound;				// add to the current list
					}
					Engine.UpdateLoadProgress( 0.0f );				// update the loading screen..
				}
			} catch {
				pass = false;
			}
			
			return pass;
		}
		
		public bool Load( string dirname ) {
			bool pass = true;
			
			string sounddir = dirname + "/sounds";
			name = Path.GetFileName(dirname);            // chop off the base name ("soundbank2"..)
			name = name.ToLower();
			
			pass = LoadSounds( sounddir );               // load our sounds-by-name
			
			try {
				string[] dirs = Directory.GetDirectories( sounddir );
				foreach(string dir in dirs) {
					// The result of each subdirectory load is discarded, so only the top-level
					// read or the directory listing can make Load fail.
					LoadSounds( dir );                         // load sub directories
				}
			} catch {
				pass = false;
			}
			
			return pass;
		}
		
		public bool GetSound( string name, out SoundData sound ) {
			return data.TryGetValue( name, out sound );
		}
		
	}
}
