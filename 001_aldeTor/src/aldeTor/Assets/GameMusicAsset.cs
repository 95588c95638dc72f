/*
 * Stores music track names per level: GameMusicAsset maps an int key to a GameLevelMusic that
 * holds baseline, frill and suspense track arrays and one boss track.
 */
using System.Collections.Generic;
using aldeTor.Scenes;
using aldeTor.Helpers;
using aldeTor.GameObjects;
using GamePlay;

namespace aldeTor.Assets
{
	public class GameLevelMusic
	{
		public string[]  baseline_tracks;
		public string[]  frill_tracks;
		public string[]  suspense_tracks;
		public string    boss_track;

		public GameLevelMusic()
		{
			// The arrays start with null slots: 2 baseline, 5 frill and 2 suspense.
			this.baseline_tracks = new string[2];
			this.frill_tracks = new string[5];
			this.suspense_tracks = new string[2];
		}
	}


	public class GameMusicAsset : Asset
	{
		public Dictionary<int, GameLevelMusic> area_music;

		public GameMusicAsset()
		{
			this.area_music = new Dictionary<int, GameLevelMusic>();
		}


		public override bool Initialize()
		{
			return base.Initialize();
		}
	}

}
