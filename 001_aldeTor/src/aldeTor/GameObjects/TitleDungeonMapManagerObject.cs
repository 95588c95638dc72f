using aldeTor;
using aldeTor.Mathematics;
using aldeTor.TileMaps;
using aldeTor.Scenes;
using aldeTor.Assets;

namespace aldeTor.GameObjects
{
	/// <summary>
	/// Use this on your main title screen as the master object to control your scene
	/// </summary>
	public class TitleDungeonMapManagerObject:GameObject
	{
		MazeMaker2 maze_maker;
		VelocityObject velobj;
		DungeonMapObject map1;
		DungeonMapObject map2;
		VelocityObject map1_vel;
		VelocityObject map2_vel;
		bool ok_to_rebuild_map2;

		public TitleDungeonMapManagerObject()
		{
			maze_maker=new MazeMaker2();
			maze_maker.SetFloorAndWall(16,32);
			map1_vel = null;
			map2_vel = null;
		}

		/// <summary>
		/// Carves floor into random odd columns of map2's top and bottom rows, each with the weight
		/// 1000 vs 400, plus one that is always carved, so map2 always has an opening to the maze
		/// next to it.
		/// </summary>
		private void bridge_mazes()
		{
			int map_cols = map2.tilemap_asset.map.width / 2;
			for (int i = 0; i < map_cols; i++)
			{
				if (Engine.random.CoinFlipWeighted(1000,400))
				{
					map2.tilemap_asset.map.SetTile(i*2+1, 0, 16);
				}
				if (Engine.random.CoinFlipWeighted(1000,400))
				{
					map2.tilemap_asset.map.SetTile(i*2+1, map2.tilemap_asset.map.height-1, 16);
				}
			}
			//guarentee
			map2.tilemap_asset.map.SetTile(Engine.random.Rand(0,map_cols)*2+1, 0, 16);
			map2.tilemap_asset.map.SetTile(Engine.random.Rand(0,map_cols)*2+1, map2.tilemap_asset.map.height-1, 16);

		}

		public override void Loop(uint time_delta)
		{

			//update only

			//controling velocity needs to be done only once near the beginning of the loop.
			//so near the end of the loop, we can take the velocity at that time and apply it to our children objects so they know
			//about the velocity, to avoid desync

			int map_height = 15;
			int map_width = 23;


			float map_pixel_height;
			float map_pixel_width;

			// The first update creates both maps and their tile map assets; an asset that already
			// exists is reused without rebuilding.
			if (updates == 0)
			{
				//find the assets, or make them
				GameObject new_actor_obj;
				Scene.CreateSceneActor("map", out new_actor_obj);
				map1 = (DungeonMapObject)new_actor_obj;
				map1.FindKid<VelocityObject>(0, ref map1_vel);
				Scene.CreateSceneActor("map", out new_actor_obj);
				map2 = (DungeonMapObject)new_actor_obj;
				map2.FindKid<VelocityObject>(0, ref map2_vel);

				TileMapAsset tile_map_asset=null;
				string[] names={"title_map1","title_map2"};
				foreach(string tile_map_name in names)
				{
					tile_map_asset=null;
					if (!Engine.assets.Find<TileMapAsset>(tile_map_name, ref tile_map_asset))
					{
						tile_map_asset = new TileMapAsset();
						tile_map_asset.name = tile_map_name;
						tile_map_asset.map = new TileMaps.TileMap(map_width, map_height,TileMaps.eEdgeMode.MirrorFromTopLeft);

						Engine.assets.Add(tile_map_asset);

						//make mazes
						maze_maker.MakeMaze2(tile_map_asset.map, 0, 0, tile_map_asset.map.width, tile_map_asset.map.height, true, 0, 0);
					}
				}

				map1.tilemap="title_map1";
				map2.tilemap="title_map2";

				//simulate for the object to load assets
				map1.Loop(0);
				map2.Loop(0);

				bridge_mazes();

			}

			// Runs after the setup above so the kids created there are in place before the
			// velocity lookup below.
			base.Loop(time_delta);


			//control the velocity so it just goes back and forth nicely
			//the screen moves down in the beginning

			if (velobj==null)
			{
				//look for it
				FindKid<VelocityObject>(0, ref velobj);
			}
			if (velobj==null)
			{
				return;
			}

			if (map1==null || map2==null || map1_vel==null||map2_vel==null)
			{
				return;
			}
			if (map1.tilemap_asset==null || map1.spritesheet_asset==null || map1.tilelookup_sheet_asset==null)
			{
				return;
			}
			if (map2.tilemap_asset==null || map2.spritesheet_asset==null || map2.tilelookup_sheet_asset==null)
			{
				return;
			}



			map_pixel_height = (map1.tilemap_asset.map.height-1) * map1.spritesheet_asset.sprite_height;
			map_pixel_width = map1.tilemap_asset.map.width * map1.spritesheet_asset.sprite_width;

			//right now this means [initial velocity] and then [displacement in y] only
			float upper_screen;
			float lower_screen;

			if (updates==1)
			{
				//set the velocity only once in the beginning
				velobj.trans.val.y = 68-map_pixel_height;//initialize starting position of the map manager
				velobj.trans.vel.y = 0.025f;//the scrolling speed
				velobj.trans.val.z = -200;
				velobj.trans.val.x = -map_pixel_width / 2.0f;//center 
			}

			{
				upper_screen = 68;

				lower_screen = -68;

				// Once the map passes the top, it moves back by two map heights and map1 is
				// rebuilt, so the jump is hidden.
				if (velobj.trans.val.y>upper_screen)
				{
					velobj.trans.val.y-=2*map_pixel_height;//move it down so we dont see gaps
					maze_maker.MakeMaze2(map1.tilemap_asset.map,true,0,0);
					ok_to_rebuild_map2 = true;
				}
				// map2 is rebuilt once per map1 wrap, and only once map1 is within one map height
				// of the top.
				if (velobj.trans.val.y>upper_screen-map_pixel_height && ok_to_rebuild_map2)
				{
					maze_maker.MakeMaze2(map2.tilemap_asset.map,true,0,0);
					bridge_mazes();
					ok_to_rebuild_map2 = false;
				}

				//cascade all other object's velocities
				map1_vel.trans.val.Set(velobj.trans.val);
				map2_vel.trans.val.Set(velobj.trans.val);
				// map2 sits one map height below map1, or above it once map1 has moved lower than
				// -80, so the two always tile the screen.
				if (velobj.trans.val.y>lower_screen-12)
				{
					map2_vel.trans.val.y-=map_pixel_height;
				}
				else
				{
					map2_vel.trans.val.y+=map_pixel_height;
				}
				// map2 draws 20 units further along z than map1.
				map2_vel.trans.val.z+=20;

			}
		}
	}
}
