/*
 * Rolls a random song arrangement: baseline track 0 or 1 by coin flip, and a shuffled order of the
 * five frill track indices.
 */
using aldeTor;
using aldeTor.GameObjects;
using aldeTor.Assets;
using aldeTor.Mathematics;
using aldeTor.Render;
using aldeTor.Helpers;

namespace GamePlay
{
	public class DungeonSong
	{
		public int	baseline_track;
		public int []	frill_tracks = new int [] { 0, 1, 2, 3, 4 };

		public DungeonSong()
		{
		}

		public void GenerateNewSong()
		{
			if (Engine.random.CoinFlip())	baseline_track = 0;
			else				baseline_track = 1;

			ArrayHelpers.ShuffleArray(frill_tracks);
		}
	}
}
