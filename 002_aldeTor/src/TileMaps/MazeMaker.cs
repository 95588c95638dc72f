using System;
using System.Collections.Generic;
using aldeTor.Mathematics;

namespace aldeTor.TileMaps
{
	public class MazeMaker
	{
		protected byte wall;
		protected byte floor;
		protected RandomNumberGenerator rand;

		public MazeMaker()
		{
			rand = new RandomNumberGenerator();
		}

		public void SetFloorAndWall(byte floor, byte wall)
		{
			this.floor = floor;
			this.wall = wall;
		}

		///<summary>
		/// Sets the seed for the maze generator.
		///</summary>
		public void SetSeed(int seed)
		{
			rand.SetSeed(seed);
		}

		public void MakeMaze1(TileMap map, int start_x, int start_y, int width, int height)
		{
			int x, y;
			int stop_y = start_y + height;
			int stop_x = start_x + width;

			//default to wall
			for (y = start_y; y < stop_y; y++)
			{
				for (x = start_x; x < stop_x; x++)
				{
					map.SetTile(x, y, wall);
				}
			}

			//carve the maze (make a grid of walls and randomly connecting cells); the last row and
			//column are border, so carving stops before them
			for (y = start_y + 1; y < stop_y - 1; y += 2)
			{
				for (x = start_x + 1; x < stop_x - 1; x += 2)
				{
					map.SetTile(x, y, floor);
					if (rand.CoinFlip()) map.SetTile(x + 1, y, floor);
					if (rand.CoinFlip()) map.SetTile(x, y + 1, floor);
				}
			}

			//set all outside edge tiles back to walls
			for (y = start_y; y < stop_y; y++)
			{
				map.SetTile(start_x, y, wall);
				map.SetTile(stop_x - 1, y, wall);
			}
			for (x = start_x; x < stop_x; x++)
			{
				map.SetTile(x, start_y, wall);
				map.SetTile(x, stop_y - 1, wall);
			}
		}

		public void MakeMaze1(TileMap map)
		{
			if (map == null) return;
			MakeMaze1(map, 0, 0, map.width, map.height);
		}
	}

	///<summary>
	/// MazeMaker2 is a 'Hunt-and Kill' procedural maze generator.
	///</summary>
	public class MazeMaker2 : MazeMaker
	{
		TileMap map;
		int start_x, start_y;
		int height, width;
		int stop_y, stop_x;

		List<iVec2> unvisited;

		iVec2[] path_break_points; //used to create loops (all path segments longer than max_closed_path_len) can reduce opportunities for disconnected segments.

		public MazeMaker2()
		{
			unvisited = new List<iVec2>();

			path_break_points = Helpers.ArrayHelpers.InitializeArray<iVec2>(2);
		}

		//returns a random unvisited coordinate
		private bool PickRandomUnvisited(out iVec2 coord)
		{
			coord = new iVec2();

			//try width * height * 10 times to find one (should be random enough)
			for (int a = 0; a < width * height * 10; a++)
			{
				//pick a random odd cell (the generator will break through the walls in between later to make sure we visit all the cells)
				coord.x = 1 + (2 * Engine.random.Rand(0, width / 2));
				coord.y = 1 + (2 * Engine.random.Rand(0, height / 2));

				//correct to map coords
				coord.x += start_x;
				coord.y += start_y;

				byte tile = map.GetTile(coord.x, coord.y);
				if (tile == wall)
					return true;
			}

			return false;
		}

		//Picks a random unvisited neighbor to this one, returns true if possible
		//returns false if no neighbors are unvisited
		private bool PickRandomUnvisitedNeighbor(iVec2 start, out iVec2 coord)
		{
			bool found = false;
			coord = start;

			iVec2 test;

			unvisited.Clear();

			//Pick a random adjacent unvisited cell

			//up 2
			test = start.Clone(0, +2);
			// Neighbours are two tiles away so the single tile between them stays a wall until
			// carved.
			if (test.y < stop_y) //bounds check 
			{
				if (map.GetTile(test.x, test.y) == wall) //visited check
					unvisited.Add(test);
			}

			//down 2 
			test = start.Clone(0, -2);
			if (test.y >= start_y) //bounds check 
			{
				if (map.GetTile(test.x, test.y) == wall) //visited check
					unvisited.Add(test);
			}

			//right 2
			test = start.Clone(+2, 0);
			if (test.x < stop_x) //bounds check 
			{
				if (map.GetTile(test.x, test.y) == wall) //visited check
					unvisited.Add(test);
			}

			//left 2
			test = start.Clone(-2, 0);
			if (test.x >= start_x) //bounds check 
			{
				if (map.GetTile(test.x, test.y) == wall) //visited check
					unvisited.Add(test);
			}

			if (unvisited.Count > 1)
			{
				int c = unvisited.Count; //get count of unvisited neighbors
				int n = Engine.random.RandSmall(0, c); //pick one at random
				coord = unvisited[n];
				found = true;
			}
			else if (unvisited.Count == 1)
			{
				coord = unvisited[0];
				found = true;
			}

			unvisited.Clear();
			return found;
		}

		//break a random wall neighboring the start point
		//returns true if we have broken a wall
		private bool BreakRandomNeighborWall(iVec2 start)
		{
			iVec2 coord;
			List<iVec2> test = new List<iVec2>();

			coord = start;

			iVec2 tile;

			//up
			tile = start.Clone(0, +1);
			if (tile.y < stop_y) //bounds check 
			{
				if (map.GetTile(tile.x, tile.y) == wall)
					test.Add(tile);
			}

			//down
			tile = start.Clone(0, -1);
			if (tile.y >= start_y) //bounds check 
			{
				if (map.GetTile(tile.x, tile.y) == wall)
					test.Add(tile);
			}

			//right
			tile = start.Clone(+1, 0);
			if (tile.x < stop_x) //bounds check 
			{
				if (map.GetTile(tile.x, tile.y) == wall)
					test.Add(tile);
			}

			//left
			tile = start.Clone(-1, 0);
			if (tile.x >= start_x) //bounds check 
			{
				if (map.GetTile(tile.x, tile.y) == wall)
					test.Add(tile);
			}

			coord = start;
			if (test.Count > 1)
			{
				int c = test.Count; //get count of unvisited neighbors
				// Scaling by 100 and dividing back gives an index in 0 to c-1 assuming Rand
				// excludes its upper bound.
				int n = (Engine.random.Rand(0, c * 100) / 100); //pick one at random
				coord = test[n];
			}
			else if (test.Count == 1)
			{
				coord = test[0];
			}

			map.SetTile(coord.x, coord.y, floor);

			test.Clear();
			test = null;

			return true;
		}

		private bool BreakDeadEnd(iVec2 start)
		{
			iVec2 coord;
			List<iVec2> test = new List<iVec2>();
			List<iVec2> candidates = new List<iVec2>();

			coord = start;

			iVec2 tile;

			//up + down + left + right
			tile = start.Clone(0, +1);
			if (map.GetTile(tile.x, tile.y) == wall) test.Add(tile);

			tile = start.Clone(0, -1);
			if (map.GetTile(tile.x, tile.y) == wall) test.Add(tile);

			tile = start.Clone(+1, 0);
			if (map.GetTile(tile.x, tile.y) == wall) test.Add(tile);

			tile = start.Clone(-1, 0);
			if (map.GetTile(tile.x, tile.y) == wall) test.Add(tile);

			// A cell is treated as a dead end only when at least three of its four sides are
			// walls.
			if (test.Count < 3)
			{
				test.Clear();
				test = null;
				candidates = null;
				return true;
			}

			//make sure none of the candidates are negative or outside the edge of the map
			foreach (iVec2 possible in test)
			{
				// Only walls strictly inside the border are candidates, because the border is
				// reset to wall at the end anyway.
				if (possible.x < stop_x - 1 && possible.x > start_x 
					&&
					possible.y < stop_y - 1 && possible.y > start_y) candidates.Add(possible);
			}

			coord = start;
			if (candidates.Count > 1)
			{
				//left or right edge
				if (start.x <= 1 || start.x >= (stop_x - 2))
				{
					foreach (iVec2 v in candidates)
					{
						if (v.x != start.x) //make sure to pick a zig zag pattern (not another straight line)
						{
							coord = v;
							break;
						}
					}
				}

				//top or bottom edge
				if (start.y <= 1 || start.y >= (stop_y - 2))
				{
					foreach (iVec2 v in candidates)
					{
						if (v.y != start.y) //make sure to pick a zig zag pattern (not another straight line)
						{
							coord = v;
							break;
						}
					}
				}

				//if no edge rule picked a coord, break one randomly
				if (coord == start)
				{
					int c = (candidates.Count);
					int n = (Engine.random.Rand(0, c * 100) / 100); //pick one at random
					coord = candidates[n];
				}

			}
			else if (candidates.Count == 1)
			{
				coord = candidates[0];
			}

			map.SetTile(coord.x, coord.y, floor);

			test.Clear();
			candidates.Clear();

			test = null;
			candidates = null;

			return true;
		}

		///<summary>
		///
		/// Randomizes the direction the maze traverses the top, bottom, left, or right edges so you always have new edges from which to start on regeneation.
		///</summary>
		public bool SeedEdgeWithInwardPath()
		{
			int axis = Engine.random.RandSmall(0, 4);
			int x, y;

			switch (axis)
			{
				case 0: //left egde (go right)
					y = start_y + 1;
					x = Engine.random.RandSmall(0, width) / 2; //left
					x = start_x + 1 + (x * 2);
					map.SetTile(x, y, floor); map.SetTile(x, y + 1, floor);
					break;
				case 1: //right edge (go left)
					y = stop_y - 2; //right
					x = Engine.random.RandSmall(0, width) / 2;
					x = start_x + 1 + (x * 2);
					map.SetTile(x, y, floor); map.SetTile(x, y - 1, floor);
					break;
				case 2: //top edge (go down)
					x = start_x + 1;
					y = Engine.random.RandSmall(0, height) / 2; //up
					y = start_y + 1 + (y * 2);
					map.SetTile(x, y, floor); map.SetTile(x + 1, y, floor);
					break;
				case 3: //bottom edge (go up)
					x = stop_x - 2; //down
					y = Engine.random.RandSmall(0, height) / 2;
					y = start_y + 1 + (y * 2);
					map.SetTile(x, y, floor); map.SetTile(x - 1, y, floor);
					break;
			}

			return true;
		}

		public void MakeMaze2(TileMap map, byte floor, byte wall, bool remove_dead_ends, int random_wall_removal_chance, int max_closed_path_len)
		{
			SetFloorAndWall(floor, wall);
			MakeMaze2(map, remove_dead_ends, random_wall_removal_chance, max_closed_path_len);
		}

		public void MakeMaze2(TileMap map, bool remove_dead_ends, int random_wall_removal_chance, int max_closed_path_len)
		{
			if (map == null) return;
			MakeMaze2(map, 0, 0, map.width, map.height, remove_dead_ends, random_wall_removal_chance, max_closed_path_len);
		}

		public void MakeMaze2(TileMap map, int start_x, int start_y, int width, int height, bool remove_dead_ends, int random_wall_removal_chance, int max_closed_path_len)
		{
			int x, y;
			iVec2 curr, next, old;

			if (map == null)
				return;

			this.map = map;
			this.width = width;
			this.height = height;
			this.start_x = start_x;
			this.start_y = start_y;
			this.stop_y = start_y + height;
			this.stop_x = start_x + width;

			// The length is halved because each recorded step covers two tiles.
			max_closed_path_len /= 2;

			List<iVec2> maze_path = new List<iVec2>();

			//default to wall
			for (y = start_y; y < stop_y; y++)
			{
				for (x = start_x; x < stop_x; x++)
				{
					map.SetTile(x, y, wall);
				}
			}

			//carve the maze
			PickRandomUnvisited(out curr); //start from a random unvisited point.

			int maze_last = 0;

			while (true)
			{
				//carve the 'here' cell
				map.SetTile(curr.x, curr.y, floor);

				/*
					Hunt-and-Kill algorithm

					1. Make the initial cell the current cell and mark it as visited
					2. While the current cell has any unvisited neighbors
					 2.1 Select one of the unvisited neighbours at random.
					 2.2 Make the current cell and the chosen cell joined in maze
					 2.3 Mark the chosen cell as visited and set it as the current cell.
					3. Also make the current cell joined in the maze
				*/

				//if we can find an unvisited neighbour to this one...
				if (PickRandomUnvisitedNeighbor(curr, out next))
				{
					//carve a path to it (break the wall between the current cell and the unvisited one)

					//if unvisited is to the right...
					if (next.x > curr.x) map.SetTile(curr.x + 1, curr.y, floor);

					//if unvisited is to the left...
					if (next.x < curr.x) map.SetTile(curr.x - 1, curr.y, floor);

					//if unvisited has a greater y...
					if (next.y > curr.y) map.SetTile(curr.x, curr.y + 1, floor);

					if (next.y < curr.y) map.SetTile(curr.x, curr.y - 1, floor);

					maze_path.Add(curr);

					// Once a path grows past the limit since the last break, a side wall is opened
					// to form a loop; old is the previous cell, so the wall opposite the turn is
					// chosen.
					if (max_closed_path_len > 0 
						&& maze_path.Count -  maze_last> max_closed_path_len)
					{
						old = maze_path[maze_path.Count - 2];
						int b = 0;
						if (old.x <= curr.x && next.x <= curr.x && curr.x < stop_x - 2 && curr.y > 1 && curr.y < stop_y - 2)
						{
							path_break_points[b].Set(curr.x + 1, curr.y);
							b++;
						}
						if (old.x >= curr.x && next.x >= curr.x && curr.x >  1        && curr.y > 1 && curr.y < stop_y - 2)
						{
							path_break_points[b].Set(curr.x - 1, curr.y);
							b++;
						}
						if (old.y <= curr.y && next.y <= curr.y && curr.y < stop_y - 2 && curr.x > 1 && curr.x < stop_x - 2)
						{
							path_break_points[b].Set(curr.x, curr.y + 1);
							b++;
						}
						if (old.y >= curr.y && next.y >= curr.y && curr.y >  1        && curr.x > 1 && curr.x < stop_x - 2)
						{
							path_break_points[b].Set(curr.x, curr.y - 1);
							b++;
						}
						if (b > 0)
						{
							maze_last = maze_path.Count;
							// With two candidates one is picked by coin flip; path_break_points
							// holds only two slots.
							if (b == 1 || Engine.random.CoinFlip()) b = 0; else b = 1;
							map.SetTile(path_break_points[b].x, path_break_points[b].y, floor);
						}
					}

					//make the current node the next node
					curr = next;
				}
				else if (maze_path.Count > 0)
				{
					// Backtracking pops the path until a cell with unvisited neighbours is found,
					// which is the hunt step.
					curr = maze_path[maze_path.Count - 1];
					maze_path.Remove(curr);
				}
				else
				{
					//hunt for a new unvisited cell to continue from
					if (!PickRandomUnvisited(out next)) break;

					curr = next;
					maze_last = 0;
				}
			}


			if (remove_dead_ends)
			{
				curr = new iVec2();

				for (y = start_y + 1; y < stop_y; y += 2)
				{
					curr.Set(start_x + 1, y);
					BreakDeadEnd(curr);

					curr.Set(stop_x - 2, y); //right
					BreakDeadEnd(curr);
				}
				for (x = start_x + 3; x < stop_x - 2; x += 2)
				{
					curr.Set(x, start_y + 1);
					BreakDeadEnd(curr);

					curr.Set(x, stop_y - 2); //down
					BreakDeadEnd(curr);
				}

				for (y = start_y + 3; y < stop_y - 2; y += 2)
				{
					for (x = start_x + 3; x < stop_x - 2; x += 2)
					{
						curr.x = x;
						curr.y = y;
						BreakDeadEnd(curr);
					}

				}
			}


			//remove existing walls randomly
			if (random_wall_removal_chance > 0)
			{
				for (y = start_y + 1; y < stop_y; y += 2)
				{
					for (x = start_x + 1; x < stop_x; x += 2)
					{
						// The chance is out of 10000, so 500 opens about 5 percent of walls.
						if (Engine.random.CoinFlipWeighted(10000, random_wall_removal_chance))
							map.SetTile(x + 1, y, floor);

						if (Engine.random.CoinFlipWeighted(10000, random_wall_removal_chance))
							map.SetTile(x, y + 1, floor);
					}
				}
			}

			//set all outside edge tiles back to walls
			for (y = start_y; y < stop_y; y++)
			{
				map.SetTile(start_x, y, wall);
				map.SetTile(stop_x - 1, y, wall);
			}
			for (x = start_x; x < stop_x; x++)
			{
				map.SetTile(x, start_y, wall);
				map.SetTile(x, stop_y - 1, wall);
			}

			// The map reference is dropped so this generator does not keep the map alive.
			this.map = null;
		}
	}
}
