using System.Collections.Generic;

using aldeTor;
using aldeTor.Mathematics;
using aldeTor.TileMaps;
using aldeTor.Assets;
using GamePlay;

namespace aldeTor.GameObjects
{
	public class DungeonMapObject:TileMapObject
	{
		/// <summary>
		/// Tiles already taken by placed objects; doors also reserve their four neighbors. It is
		/// never cleared here, so it must be reset between levels.
		/// </summary>
		public List<iVec2> used_spaces;

		public DungeonMapObject()
		{
			used_spaces=new List<iVec2>();			
		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);
		}

		/// <summary>
		/// Tries up to 100 random tiles for the current level type and returns false if all
		/// collide; dragons, snakes and wizards go to one fixed tile and doors go to the border.
		/// </summary>
		public bool PlaceObject(GameSpriteObject obj)
		{
			bool overlap=false;
			bool success=false;
			int tries=0;
			iVec2 sample=new iVec2();

			if (tilemap_asset==null || spritesheet_asset==null)
			{
				return false;
			}

			if (obj is DragonObject)
			{
				return PlaceDragon((MonsterObject)obj);
			}
			else if (obj is SnakeObject)
			{
				return PlaceDragon((MonsterObject)obj);
			}
			else if (obj is WizardObject)
			{
				return PlaceDragon((MonsterObject)obj);
			}
			else if (obj is DoorObject)
			{
				return PlaceDoor((DoorObject)obj);
			}

			PlayerRecord record=Game.GetPlayerRecord(0);

			//find an open spot
			for (tries=0;tries<100;tries++)
			{


				//always assume 1 wall thickness
				switch (record.level_type)
				{
				case LevelType.Dungeon:
				case LevelType.Wizard:
					//2,2 to width-2, height-2
					// we don;t place on the borders,the walls
					sample.x=(tilemap_asset.map.width)/2;
					sample.y=(tilemap_asset.map.height)/2;
					sample.x=Engine.random.Rand(0,sample.x);
					sample.y=Engine.random.Rand(0,sample.y);
					// now multiply by 2
					sample.x=1+sample.x*2;
					sample.y=1+sample.y*2;
					break;
				case LevelType.Dragon:
					sample.x=tilemap_asset.map.width/2;
					sample.x=Engine.random.RandSmall(0, sample.x);
					// Dragon maps have column walls on even x, so x stays odd while y may be any
					// inner row.
					sample.y = Engine.random.RandSmall(2,tilemap_asset.map.height-2);
					sample.x=1+sample.x*2;
					break;
				case LevelType.Snake:
					sample.x=Engine.random.RandSmall(1, tilemap_asset.map.width-1);
					sample.y=tilemap_asset.map.height/2;
					sample.y=Engine.random.RandSmall(0,sample.y);
					// Snake maps have wall rows on even y, so y stays odd while x may be any inner
					// column.
					sample.y=1+sample.y*2;
					break;
				}

				//check for overlap
				overlap=false;
				foreach(iVec2 space in used_spaces)
				{
					if (space.x==sample.x && space.y == sample.y)
					{
						overlap=true;
						break;
					}
				}
				if (overlap==false)
				{
					success=true;
					break;
				}
			}

			//success! reserve the space
			if (success)
			{
				used_spaces.Add(sample);
				obj.mat.x = (sample.x+0.5f)*spritesheet_asset.sprite_width;
				obj.mat.y = (sample.y+0.5f)*spritesheet_asset.sprite_height;
			}
			return success;
		}

		//doors always live on the border of the map, far from a corner 3 blocks
		public bool PlaceDoor(DoorObject door)
		{
			bool overlap=false;
			bool success=false;
			int tries=0;
			iVec2 sample=new iVec2();

			if (tilemap_asset==null || spritesheet_asset==null)
			{
				return false;
			}

			PlayerRecord record=Game.GetPlayerRecord(0);

			//find an open spot
			for (tries=0;tries<100;tries++)
			{

				// Non-dungeon levels only put doors on the top row, facing Down.
				if (record.level_type!=LevelType.Dungeon)
				{
					//top and bottom
					sample.y=tilemap_asset.map.height-1;
					// x = 3 + 2k keeps the door on an odd column at least 3 tiles from the corner.
					sample.x=3+Engine.random.RandSmall(0, tilemap_asset.map.width/2-2)*2;
					door.face_dir=MoveDir.Down;
				}
				else
				{
					if (Engine.random.CoinFlip())
					{
						//top and bottom
						if (Engine.random.CoinFlip())
						{
							sample.y=tilemap_asset.map.height-1;
							door.face_dir=MoveDir.Down;

						}
						else
						{
							sample.y=0;
							door.face_dir=MoveDir.Up;
						}
						sample.x=3+Engine.random.RandSmall(0, tilemap_asset.map.width/2-2)*2;
					}
					else
					{
						//left and right
						if (Engine.random.CoinFlip())
						{
							sample.x=tilemap_asset.map.width-1;
							door.face_dir=MoveDir.Left;
						}
						else
						{
							sample.x=0;
							door.face_dir=MoveDir.Right;
						}
						sample.y=3+Engine.random.RandSmall(0, tilemap_asset.map.height/2-2)*2;
					}
				}

				//check for overlap
				overlap=false;
				foreach(iVec2 space in used_spaces)
				{
					if (space.x==sample.x && space.y == sample.y)
					{
						overlap=true;
						break;
					}
				}
				if (overlap==false)
				{
					success=true;
					break;
				}
			}

			//success! reserve the space
			if (success)
			{
				door.map_pos.Set(sample);
				used_spaces.Add(sample);
				door.mat.x = (sample.x+0.5f)*spritesheet_asset.sprite_width;
				door.mat.y = (sample.y+0.5f)*spritesheet_asset.sprite_height;
				
				//use an extra space horizontally and vertically
				used_spaces.Add(sample.Clone(1, 0));
				used_spaces.Add(sample.Clone(-1, 0));
				used_spaces.Add(sample.Clone(0, 1));
				used_spaces.Add(sample.Clone(0, -1));

			}
			return success;
		}

		/// <summary>
		/// Always puts the monster at tile (2, height-2) and reserves it even if it is already
		/// taken, so two such monsters stack on the same tile.
		/// </summary>
		public bool PlaceDragon(MonsterObject dragon)
		{
			iVec2 sample=new iVec2();

			if (tilemap_asset==null || spritesheet_asset==null)
			{
				return false;
			}

			sample.x=2;
			sample.y=tilemap_asset.map.height-2;
			used_spaces.Add(sample);//reserve the space

			dragon.mat.x = (sample.x+0.5f)*spritesheet_asset.sprite_width;
			dragon.mat.y = (sample.y+0.5f)*spritesheet_asset.sprite_height;

			return true;

		}

		//wont be called for less than 2
		private void SplitDragonWalls(TileMap map, byte floor, int start_x, int stop_x, int start_y, int stop_y, int max_len)
		{
			int x;
			int y;
			//find len
			int len = stop_y - start_y;
			if (len <= max_len)
			{
				return;//we're done
			}
			//so if we have a len of 2, start on one and stop on the other
			//split the len
			int half_len = len / 2;
			int make_y=0;

			//make a gap always in the second spot, rather than split
			if (len % 2 == 0)
			{
				make_y = start_y + half_len-1;
			}
			else
			{
				make_y = start_y + half_len;//the center row works regardless
			}
			
			
			y=make_y;
			
			//do the two section tests
			for (x=start_x;x<stop_x;x++)
			{
				map.SetTile(x,y,floor);
			}
			SplitDragonWalls(map,floor,start_x,stop_x,start_y,make_y,max_len);
			SplitDragonWalls(map,floor,start_x,stop_x,make_y+1,stop_y,max_len);
			return;
			
		}

		//wont be called for less than 2
		private void SplitSnakeWalls(TileMap map, byte floor, int start_x, int stop_x, int start_y, int stop_y, int max_len)
		{
			int x;
			int y;
			//find len
			int len = stop_x - start_x;
			if (len <= max_len)
			{
				return;//we're done
			}
			//so if we have a len of 2, start on one and stop on the other
			//split the len
			int half_len = len / 2;
			int quarter_len = half_len / 2;
			int make_x = 0;


			//make a gap always in the second spot, rather than split
			if (len % 2 == 0)
			{
				make_x = start_x + half_len - 1;
			}
			else
			{
				make_x = start_x + half_len;//the center row works regardless
			}

			x=make_x;

			//do the two section tests
			for (y=start_y;y<stop_y;y+=4)
			{
				map.SetTile(x,y,floor);
				//place quarter connectors on the vs len lines to make connections
				map.SetTile(x - quarter_len, y+2, floor);
				map.SetTile(x + quarter_len, y+2, floor);
			}

			return;

		}

		// we can use this on all sizes of maps
		public void MakeMazeOuterWall(byte floor, byte wall)
		{
			TileMap map= tilemap_asset.map;
			int row;
			int col;

			int start_x;
			int start_y;

			int stop_x;
			int stop_y;

			int width;
			int height;

			//save sizes
			start_x = 0;
			start_y = 0;
			height = map.height;
			width = map.width;
			stop_x = start_x + width;
			stop_y = start_y + height;

			// do 4 cases for the edges
			for (row=start_y;row<stop_y;row++)
			{
				//testing the neighbors

				//check the floor neightbors to my inside to see wall shape
				//left
				if (map.GetTile(start_x + 1,row)==floor)
				{
					map.SetTile(start_x,row,5);
				}
				else
				{
					map.SetTile(start_x,row,4);
				}
				//right
				if (map.GetTile(stop_x - 2,row)==floor)
				{
					map.SetTile(stop_x-1,row,7);
				}
				else
				{
					map.SetTile(stop_x-1,row,8);
				}
			}

			//top and bottom
			for (col=start_x;col<stop_x;col++)
			{
				//bottom
				if (map.GetTile(col,start_y + 1)==floor)
				{
					map.SetTile(col,start_y,10);
				}
				else
				{
					map.SetTile(col,start_y,12);
				}
				//top
				if (map.GetTile(col,stop_y - 2)==floor)
				{
					map.SetTile(col,stop_y-1,2);
				}
				else
				{
					map.SetTile(col,stop_y-1,6);
				}
			}

			//do the 4 corners
			map.SetTile(start_x, start_y,9 );//bottom left 9 is converted to the mix property of 4 and 10 in the tile map load function.so only 9 used 
			map.SetTile(start_x, stop_y-1,1 );//top left
			map.SetTile(stop_x-1, start_y,11 );//bottom right
			map.SetTile(stop_x-1, stop_y-1,3 );//top right

			return;
		}



		// we can use this on all sizes of maps, and add wet paths when we're done, may cut off some routes instead
		public void MakeDragonMaze(byte floor, byte wall)
		{
			TileMap map= tilemap_asset.map;
			int row;
			int col;

			int start_x;
			int start_y;

			int stop_x;
			int stop_y;

			int width;
			int height;

			//save sizes
			start_x = 0;
			start_y = 0;
			height = map.height;
			width = map.width;
			stop_x = start_x + width;
			stop_y = start_y + height;

			// made it easy on ourselves for now
			for (row = start_y; row < stop_y; row++)
			{
				for (col = start_x; col < stop_x; col++)
				{
					map.SetTile(col,row,floor);
				}
			}

			//do a weird inner grid like the original game
			for (row = start_y+2; row < stop_y-2; row++)
			{
				for (col = start_x+2; col < stop_x-1; col+=2)
				{
					//make a column wall
					map.SetTile(col,row,wall);
				}
			}
			//widths are between 2 to 12 when we're done,the larger size the larger the maze we need, 
			//but since they are sparse right away we use a larger division each time, starting at 5, for smaller maps
			//5, 10 20, 30, 50				
			if (map.height<12)
			{
				SplitDragonWalls(map, floor, start_x, stop_x, start_y + 2, stop_y - 2, 4);
			}
			else
			{
				SplitDragonWalls(map, floor, start_x, stop_x, start_y + 2, stop_y - 2, 5);
			}

			//for the outer walls
			for (row = start_y; row < stop_y; row++)
			{
				//column walls
				map.SetTile(start_x,row,wall);
				map.SetTile(stop_x-1,row,wall);
			}
			for (col = start_x; col < stop_x; col++)
			{
				//column walls
				map.SetTile(col,start_y,wall);
				map.SetTile(col,stop_y-1,wall);

			}

			return;
		}

		// we can use this on all sizes of maps, and add wet paths when we're done, may cut off some routes instead
		public void MakeSnakeMaze(byte floor, byte wall)
		{
			TileMap map= tilemap_asset.map;
			int row;
			int col;

			int start_x;
			int start_y;

			int stop_x;
			int stop_y;

			int width;
			int height;

			//save sizes
			start_x = 0;
			start_y = 0;
			height = map.height;
			width = map.width;
			stop_x = start_x + width;
			stop_y = start_y + height;

			// made it easy on ourselves for now
			for (row = start_y; row < stop_y; row++)
			{
				for (col = start_x; col < stop_x; col++)
				{
					map.SetTile(col,row,floor);
				}
			}

			//do a weird inner grid like the original game
			for (row = start_y+2; row < stop_y-2; row+=2)
			{
				for (col = start_x+2; col < stop_x-2; col+=2)
				{
					//make a column wall
					map.SetTile(col,row,wall);
					map.SetTile(col+1,row,wall);
				}
			}

			SplitSnakeWalls(map, floor, start_x + 1, stop_x - 1, start_y + 2, stop_y - 2, 5);

			//for the outer walls
			for (row = start_y+1; row < stop_y-1; row++)
			{
				//column walls
				map.SetTile(start_x+1,row,floor);
				map.SetTile(stop_x-2,row,floor);
			}
			for (col = start_x+1; col < stop_x-1; col++)
			{
				//column walls
				map.SetTile(col,start_y+1,floor);
				map.SetTile(col,stop_y-2,floor);

			}

			for (row = start_y; row < stop_y; row++)
			{
				//column walls
				map.SetTile(start_x,row,wall);
				map.SetTile(stop_x-1,row,wall);
			}
			for (col = start_x; col < stop_x; col++)
			{
				//column walls
				map.SetTile(col,start_y,wall);
				map.SetTile(col,stop_y-1,wall);

			}

			return;
		}



		// we can use this on all sizes of maps, and add wet paths when we're done, may cut off some routes instead
		public void MakeWizardMaze(byte floor, byte wall)
		{
			TileMap map= tilemap_asset.map;
			int row;
			int col;

			int start_x;
			int start_y;

			int stop_x;
			int stop_y;

			int width;
			int height;

			//save sizes
			start_x = 0;
			start_y = 0;
			height = map.height;
			width = map.width;
			stop_x = start_x + width;
			stop_y = start_y + height;

			// made it easy on ourselves for now
			for (row = start_y; row < stop_y; row++)
			{
				for (col = start_x; col < stop_x; col++)
				{
					map.SetTile(col,row,floor);
				}
			}

			//do a weird inner grid like the original game
			int grid_col=0;
			int grid_row=0;

			for (row = start_y+2; row < stop_y-2; row+=2)
			{
				grid_col=0;
				for (col = start_x+2; col < stop_x-2; col+=2)
				{

					//make a full wall
					map.SetTile(col,row,wall);
					//make a column wall
					if (grid_row%4<2)
					{
						if (grid_col%4<2 && grid_row%2==0)
						{
							map.SetTile(col,row+1,wall);
						}
						if (grid_col%4==2)
						{
							map.SetTile(col+1,row,wall);
						}
					}
					else
					{
						if (grid_col%4>1 && grid_row%2==0)
						{
							map.SetTile(col,row+1,wall);
						}
						if (grid_col%4==0)
						{
							map.SetTile(col+1,row,wall);
						}

					}
					grid_col++;
				}
				grid_row++;
			}

			//for the outer walls
			for (row = start_y+1; row < stop_y-1; row++)
			{
				//column walls
				map.SetTile(start_x+1,row,floor);
				map.SetTile(stop_x-2,row,floor);
			}
			for (col = start_x+1; col < stop_x-1; col++)
			{
				//column walls
				map.SetTile(col,start_y+1,floor);
				map.SetTile(col,stop_y-2,floor);

			}

			for (row = start_y; row < stop_y; row++)
			{
				//column walls
				map.SetTile(start_x,row,wall);
				map.SetTile(stop_x-1,row,wall);
			}
			for (col = start_x; col < stop_x; col++)
			{
				//column walls
				map.SetTile(col,start_y,wall);
				map.SetTile(col,stop_y-1,wall);

			}

			for (row = start_y; row < stop_y; row++)
			{
				for (col = start_x; col < stop_x; col++)
				{

					// Overwrites tiles where col and row are both 1 mod 4 with tile 2, border ring
					// included.
					if (col%4==1 && row%4==1)
					{
						map.SetTile(col,row,2);
					}
				}
			}

			return;
		}



	}
}
