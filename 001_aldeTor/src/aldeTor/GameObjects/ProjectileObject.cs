/*
 * Moves a projectile in a straight line along one of four directions at speed times time_delta per
 * loop. After each move it checks the next tile in that direction; if that tile blocks motion or
 * is the border, and the projectile has passed the center of its tile, it is clamped to that
 * center and counts as a wall hit. A wall hit plays the optional sound, spawns the optional wall
 * actor on the current tile and kills the projectile. MakeHitMonsterActor spawns the hit actor at
 * a given position or at the projectile's center.
 */
using aldeTor;
using aldeTor.Mathematics;
using aldeTor.TileMaps;
using aldeTor.Scenes;
using aldeTor.Assets;

namespace aldeTor.GameObjects
{
	public class ProjectileObject : GameSpriteObject
	{
		public MoveDir dir;
		public float speed;
		public string hit_wall_sound;
		public string hit_wall_actor;
		public string hit_monster_actor;

		/// <summary>
		/// Added to the base depth of 20 each loop.
		/// </summary>
		public float z_pad;


		public ProjectileObject()
		{
			z_pad = 0.0f;
		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);
			mat.z = 20+z_pad;

			if (map==null)
			{
				return;
			}


			int center_x;
			int center_y;
			// The tile is taken before the move, so the offsets below are measured from the tile
			// the projectile was in at the start of the loop.
			map.GetMapCoords(this.center, out center_x, out center_y);

			float tile_x;
			float tile_y;
			bool hit_wall=false;



			float vel = speed;


			// Down lowers y and Up raises it.
			switch (dir)
			{
				case MoveDir.Left:
					mat.x-=time_delta*vel;
					break;
				case MoveDir.Right:
					mat.x+=time_delta*vel;
					break;
				case MoveDir.Down:
					mat.y-=time_delta*vel;
					break;
				case MoveDir.Up:
					mat.y+=time_delta*vel;
					break;
			}


			// Offset of the moved position from the lower-left corner of that tile.
			tile_x = mat.x - center_x*map.spritesheet_asset.sprite_width;
			tile_y = mat.y - center_y*map.spritesheet_asset.sprite_height;


			//wall bounding for moving projectiles

			float min_tile_x;
			float max_tile_x;
			float min_tile_y;
			float max_tile_y;

			// Min and max are both half a tile, so a clamp lands exactly on the tile center: with
			// 16 pixel tiles, tile x 3 and mat.x 53 moving left, tile_x is 5, below 8, so mat.x
			// becomes 56.
			min_tile_x = map.spritesheet_asset.sprite_width/2.0f - 0.0f;
			max_tile_x = map.spritesheet_asset.sprite_width/2.0f + 0.0f;
			min_tile_y = map.spritesheet_asset.sprite_height/2.0f - 0.0f;
			max_tile_y = map.spritesheet_asset.sprite_height/2.0f + 0.0f;

			TileProperties tile_props=null;

			switch (dir)
			{
				case MoveDir.Left:
					map.GetTileProps(center_x-1, center_y, out tile_props);
					// Stops at a blocking tile, and at column 1 even when the border tile is not
					// blocking.
					if (tile_props.block_motion || center_x<=1)
					{
						//going left
						if (tile_x<min_tile_x)
						{
							//clip to min(change sign to check for positive/center)
							mat.x-=tile_x;
							mat.x+=min_tile_x;
							hit_wall=true;
						}
					}
					break;
				case MoveDir.Right:
					map.GetTileProps(center_x+1, center_y, out tile_props);
					if (tile_props.block_motion || center_x>=map.tilemap_asset.map.width-2)
					{
						//going right
						if (tile_x>max_tile_x)
						{
							//clip to max
							mat.x-=tile_x;
							mat.x+=max_tile_x;
							hit_wall=true;
						}
					}
					break;
				case MoveDir.Down:
					map.GetTileProps(center_x, center_y-1, out tile_props);
					if (tile_props.block_motion || center_y<=1)
					{
						//going down
						if (tile_y<min_tile_y)
						{
							//clip to min
							mat.y-=tile_y;
							mat.y+=min_tile_y;
							hit_wall=true;
						}
					}
					break;
				case MoveDir.Up:
					map.GetTileProps(center_x, center_y+1, out tile_props);
					if (tile_props.block_motion || center_y>=map.tilemap_asset.map.height-2)
					{
						//going up
						if (tile_y>max_tile_y)
						{
							//clip to max
							mat.y-=tile_y;
							mat.y+=max_tile_y;
							hit_wall=true;
						}
					}
					break;
			}

			// Refresh the matrix and the collision rectangle after the move and clamp so
			// collisions use the new position.
			UpdateObjMatrix();
			colbox.UpdateRect();
			if (hit_wall)
			{
				//kill myself
				//death sound
				if (hit_wall_sound!=null)
				{
					Engine.sound.SoundPlay((uint)GamePlay.GameSoundChannels.WeaponSFX, hit_wall_sound, 0, GamePlay.Game.save_data.sfx_volume, 0, false);
				}
				MakeHitWallActor();
				Kill();
			}

		}

		/// <summary>
		/// Spawns hit_wall_actor at the center of the projectile's tile, at depth -29; nothing is
		/// spawned without a map or actor name.
		/// </summary>
		public void MakeHitWallActor()
		{
			if (map==null)
			{
				return;
			}
			if (hit_wall_actor!=null)
			{
				int center_x;
				int center_y;
				map.GetMapCoords(this.center, out center_x, out center_y);
				GameObject new_actor_obj=null;
				Scene.CreateSceneActor(hit_wall_actor, out new_actor_obj);
				if (new_actor_obj!=null)
				{
					SpriteObject spr_obj = (SpriteObject)new_actor_obj;
					spr_obj.mat.x = (center_x+0.5f)*map.spritesheet_asset.sprite_width;
					spr_obj.mat.y = (center_y+0.5f)*map.spritesheet_asset.sprite_height;
					spr_obj.mat.z = -29;
				}
			}
		}

		/// <summary>
		/// Spawns hit_monster_actor at pos, or at the projectile's center when pos is null, one
		/// unit higher in depth.
		/// </summary>
		public void MakeHitMonsterActor(Vec3 pos)
		{
			if (map==null)
			{
				return;
			}
			if (hit_monster_actor!=null)
			{
				int center_x;
				int center_y;
				map.GetMapCoords(this.center, out center_x, out center_y);
				GameObject new_actor_obj=null;
				Scene.CreateSceneActor(hit_monster_actor, out new_actor_obj);
				if (new_actor_obj!=null)
				{
					SpriteObject spr_obj = (SpriteObject)new_actor_obj;
					if (pos!=null)
					{
						spr_obj.mat.Trans(pos);
					}
					else
					{
						spr_obj.mat.Trans(center);
					}
					spr_obj.mat.z += 1.0f;
				}
			}
		}
	}
}
