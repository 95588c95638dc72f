using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace aldeTor.TileMaps
{
	public enum eEdgeMode
	{
		TileZero,
		Repeat,
		Clamp,
		input_tile,
		MirrorFromTopLeft
	}

	//
	//Tile map class
	//Holds map data that can be loaded and saved from game directory.
	//
	public class TileMap
	{
		public int width;
		int width_minus_one;

		public int height;
		int height_minus_one;

		public byte[] map;

		public eEdgeMode edge_mode;

		public bool render_tile_zero;

		public TileMap(string filename)
		{
			Load(filename);
		}

		public TileMap(int width, int height, eEdgeMode mode)
		{
			this.width  = width;  this.width_minus_one = width - 1;
			this.height = height; this.height_minus_one = height - 1;

			this.map = new byte[width * height];

			this.edge_mode = mode; //defines what to do when the reader goes outside [0, width) or [0, height)
		}

		/// <summary>
		/// Off-map reads follow edge_mode; each axis is resolved independently, so TileZero and
		/// input_tile return 0 when either coordinate is outside.
		/// </summary>
		public byte GetTile(int x, int y)
		{
			//if we're going offmap in the x
			if (x < 0 || x > width_minus_one)
			{
				switch (edge_mode)
				{
					case eEdgeMode.TileZero:
						return 0;
					case eEdgeMode.Repeat:
						// C# remainder keeps the sign, so -1 % 10 gives -1 and is shifted to 9.
						x = x % width;
						if (x < 0)
							x = width + x;
						break;
					case eEdgeMode.Clamp:
						if (x > width_minus_one)
							x = width_minus_one;
						else if (x < 0)
							x = 0;
						break;
					// The map is reflected at its edges: -1 reads 0, width reads width - 1.
					case eEdgeMode.MirrorFromTopLeft:
						x = x < 0 ? -x - 1 : 2 * width - x - 1;
						break;
					default:
						return 0;
				}
			}

			if (y < 0 || y > height_minus_one)
			{
				switch (edge_mode)
				{
					case eEdgeMode.TileZero:
						return 0;
					case eEdgeMode.Repeat:
						y = y % height;
						if (y < 0)
							y = height + y;
						break;
					case eEdgeMode.Clamp:
						if (y > height_minus_one)
							y = height_minus_one;
						else if (y < 0)
							y = 0;
						break;
					case eEdgeMode.MirrorFromTopLeft:
						y = y < 0 ? -y - 1 : 2 * height - y - 1;
						break;
					default:
						return 0;
				}
			}

			return this.map[width * y + x];
		}

		public byte SetTile(int x, int y, byte tile)
		{
			// Writes outside the map are silently ignored and report 0.
			if (x < 0 || x >= width) return 0;
			if (y < 0 || y >= height) return 0;

			this.map[width * y + x] = tile;

			return tile;
		}

		//Save the tilemap to the indicated output file.  If the
		//file doesn't exist, we'll create a new one.
		public bool Save(string filename)
		{
			using (FileStream f = System.IO.File.OpenWrite(filename))
			{
				if (f == null) return false;

				byte[] iobuf;

				// The file layout is a 4 byte width, a 4 byte height in machine byte order, then
				// width*height tile bytes row by row.
				iobuf = BitConverter.GetBytes(width);
				f.Write(iobuf, 0, iobuf.GetLength(0));
				iobuf = BitConverter.GetBytes(height);
				f.Write(iobuf, 0, iobuf.GetLength(0));

				f.Write(map, 0, map.GetLength(0));

				f.Close();
			}

			return true;
		}

		//Load the tilemap in the indicated input file.
		public bool Load(string filename)
		{
			using (FileStream f = System.IO.File.OpenRead(filename))
			{
				if (f == null) return false;

				byte[] iobuf;

				iobuf = new byte[4];
				f.Read(iobuf, 0, 4);
				this.width = BitConverter.ToInt32(iobuf, 0);
				f.Read(iobuf, 0, 4);
				this.height = BitConverter.ToInt32(iobuf, 0);

				width_minus_one = width - 1;
				height_minus_one = height - 1;

				// The buffer is sized from the header, so a header bigger than the file leaves the
				// remaining tiles at 0.
				this.map = new byte[width * height];

				f.Read(map, 0, map.GetLength(0));

				f.Close();
			}

			return true;
		}

		public TileMap Clone()
		{
			TileMap clone = new TileMap(width, height, edge_mode);
			CopyTiles(clone, 0, 0, 0, 0, width, height);
			return clone;
		}

		//Copy tilemap content to destination tilemap
		public void CopyTiles(TileMap dst, int dst_x, int dst_y, int start_x, int start_y, int width, int height)
		{
			byte tile;
			int src_x, src_y, dst_x2, dst_y2;

			src_y = start_y;
			dst_y2 = dst_y;
			while (src_y < start_y + height)
			{
				src_x = start_x;
				dst_x2 = dst_x;
				while (src_x < start_x + width)
				{
					// Source reads go through GetTile, so regions partly off this map pick up
					// tiles by edge_mode, while writes off dst are dropped.
					tile = GetTile(src_x, src_y);
					dst.SetTile(dst_x2, dst_y2, tile);
					src_x++;
					dst_x2++;
				}
				src_y++;
				dst_y2++;
			}
		}

		//Clears the map (sets all the tiles to clear_tile)
		public void Clear(byte clear_tile)
		{
			Clear(0, 0, width, height, clear_tile);
		}

		public void Clear(int start_x, int start_y, int w, int h, byte clear_tile)
		{
			int x, y;
			int max_x = start_x + w;
			int max_y = start_y + h;

			for (y = start_y; y < max_y; y++)
			{
				for (x = start_x; x < max_x; x++)
				{
					SetTile(x, y, clear_tile);
				}
			}
		}

		//floodfill implementation http://www.codeproject.com/KB/cs/QuickBitmapFloodFill.aspx
		private class tile_test
		{
			public int x, y;

			public tile_test(int x, int y)
			{
				this.x = x;
				this.y = y;
			}
		}


		/// <summary>
		/// Uses an explicit list instead of recursion so large regions cannot overflow the call
		/// stack; neighbours are pushed at the front, making it depth first.
		/// </summary>
		void Fill(int x, int y, byte match_tile, byte fill_tile)
		{
			tile_test test;
			List<tile_test> tests = new List<tile_test>();

			if (x < 0 || x >= width) return;
			if (y < 0 || y >= height) return;

			tests.Add(new tile_test(x, y));
			while (tests.Count > 0)
			{
				test = tests[0];
				tests.Remove(test);

				x = test.x;
				y = test.y;

				test = null;  //null to make room for more tests

				if (x >= 0 && x < width)
				{
					if (y >= 0 && y < height)
					{
						byte tile = GetTile(x, y);

						//if it's a matching tile
						if (tile == match_tile)
						{
							//fill the tile
							SetTile(x, y, fill_tile);

							//fill the 4 points around the tile too
							tests.Insert(0, new tile_test(x, y - 1));
							tests.Insert(0, new tile_test(x, y + 1));
							tests.Insert(0, new tile_test(x - 1, y));
							tests.Insert(0, new tile_test(x + 1, y));
						}
					}
				}
			}
		}

		//Flood fill of a tile.
		//https://en.wikipedia.org/wiki/Flood_fill
		public void FillTile(int start_x, int start_y, byte tile)
		{
			byte match_tile = GetTile(start_x, start_y);

			// Returning when the tile already matches is required: otherwise refilled tiles still
			// match and the fill never ends.
			if (match_tile == tile) return;

			Fill(start_x, start_y, match_tile, tile);
		}

		//Corner differentiator
		//http://www.gamedev.net/page/resources/_/technical/game-programming/how-to-tile-based-maps-with-smooth-terrain-nr-2-r2927
		public void CornerCorrect(byte match_tile)
		{
			int x, y;
			byte flags, match_test;

			// Tiles are grouped in blocks of 16; the low four bits hold neighbour flags, so
			// match_tile should be a multiple of 16. For example 32 with matches below and to the
			// right becomes 32+1+8 = 41.
			match_test = (byte)(match_tile / 16); //realign to multiple of 16 so we don't care about the dominent edge and can match it at anytime.

			for (y = 0; y < height; y++)
			{
				for (x = 0; x < width; x++)
				{
					if (GetTile(x, y) / 16 == match_test)
					{
						flags = 0;

						// Neighbour reads use GetTile, so edge_mode decides whether border tiles
						// count as connected.
						if (GetTile(x, y + 1) / 16 == match_test) flags |= 1;
						if (GetTile(x, y - 1) / 16 == match_test) flags |= 2;
						if (GetTile(x - 1, y) / 16 == match_test) flags |= 4;
						if (GetTile(x + 1, y) / 16 == match_test) flags |= 8;

						SetTile(x, y, (byte)(match_tile + flags));
					}
				}
			}
		}
	}
}
