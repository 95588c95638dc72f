/*
 * Keeps the screen size, fullscreen and aspect flags and stores them as key-value text in
 * video.conf in the user directory, with Load and Save wrapping the private file methods.
 */
using System.IO;
using System.Collections.Generic;
using aldeTor;
using aldeTor.Helpers;

namespace GamePlay {
	public class VideoSetttings {
		public int screen_width, screen_height;
		public bool fullscreen;
		public bool keep_aspect;

		private void hw_load() {
			string fname = Game.usrdir + "/video.conf";
			Dictionary<string,string> data = new Dictionary<string, string> ();
			if (FileHelpers.LoadKeyValuePairs (fname, "=", ref data )) {
				ObjHelpers.KeyValuePairsToObjFields (data, this);
			} else {
				screen_width = 0;
				screen_height = 0;
				fullscreen = true;
			}
		}
		
		private void hw_save() {
			string fname = Game.usrdir + "/video.conf";
			string strret = "";
			ObjHelpers.ObjFieldsToKeyValuePairs<VideoSetttings> (this, " = ", ref strret);
			try {
				File.WriteAllText (fname, strret);
			} catch {}
		}

		public VideoSetttings() {
			Default ();
		}

		public void Default() {
			screen_width = 0;
			screen_height = 0;
			fullscreen = true;
			keep_aspect = true;
		}

		public void Load() {
			hw_load ();
		}

		public void Save() {
			hw_save ();
		}

		public void Set(VideoSetttings src) {
			fullscreen = src.fullscreen;
			screen_height = src.screen_height;
			screen_width = src.screen_width;
			keep_aspect = src.keep_aspect;
		}
	}
}
