/*
 * Builds lightning as a chain of tile-sized segments, one new segment per step in the direction
 * dir. Each segment waits growth_rate of total_time, then spawns a "lightning" actor on the next
 * tile with one less generation and links to it through parent and kid ids. Growth stops at the
 * map edge or at a tile that blocks motion, where generation is set to -1. BreakStream cuts a
 * chain: it kills this segment and all segments after it, and turns the parent back into a tip
 * that no longer grows. Every segment dies once total_time passes lifetime.
 */
using aldeTor;
using aldeTor.Mathematics;
using aldeTor.TileMaps;
using aldeTor.Scenes;
using aldeTor.Assets;

namespace aldeTor.GameObjects
{
	//lightning object
	public class LightningObject : MonsterObject
	{
		/// <summary>
		/// Set once this segment has spawned its kid; it selects the body sprite instead of the tip
		/// sprite and stops Loop from calling Grow again.
		/// </summary>
		bool grown;
		public uint growth_rate;
		public uint lifetime;
		/// <summary>
		/// Counts how many more segments may follow this one; each kid gets generation-1, and -1
		/// means growth is finished.
		/// </summary>
		public int generation;//int because inherited objects it can expire
		public int flip_timer;//we may flip the image maybe not
		/// <summary>
		/// Parent and kid ids are resolved with FindObject, so a segment that is already gone
		/// simply ends the walk.
		/// </summary>
		public uint lightning_parent_id;
		public uint lightning_kid_id;
		public bool player_spawned;

		public override void Dispose()
		{
			base.Dispose();
		}

		public LightningObject()
		{
			// Both values are compared against total_time in Loop: the kid appears after 250 and
			// the segment dies after 5000.
			lifetime = 5000;
			growth_rate = 250;
			//growth
			grown = false;
		}

		public void BreakStream()
		{
			LightningObject parent=null;
			LightningObject kid = null;
			// The parent becomes the new tip again, and generation -1 keeps it from growing back
			// into the segment being removed.
			if (FindObject<LightningObject>(lightning_parent_id,ref parent))
			{
				parent.grown = false;
				//force parent to break its stream on next loop
				parent.generation=-1;
				parent.SetImage();
			}
			uint kid_id = lightning_kid_id;
			// Follows the kid ids down the chain, reading the next id before each Kill, until an
			// id no longer resolves.
			while (FindObject<LightningObject>(kid_id,ref kid))
			{
				kid_id = kid.lightning_kid_id;
				kid.Kill();
			}
			Kill();
		}

		public void Grow()
		{
			TileProperties tile_props;
			int my_x;
			int my_y;
			map.GetMapCoords(this.center, out my_x, out my_y);

			//my position on the map
			float new_map_x;
			float new_map_y;

			// Player lightning grows from its exact position; other lightning snaps to the center
			// of its tile first, e.g. tile x 4 with 16 pixel sprites gives x 72.
			if (player_spawned)
			{
				new_map_x = mat.x;
				new_map_y = mat.y;
			}
			else
			{
				new_map_x = (my_x + 0.5f)*spritesheet_asset.sprite_width;
				new_map_y = (my_y + 0.5f)*spritesheet_asset.sprite_height;

			}

			// Map y grows upward here: Up adds a sprite height and Down subtracts one.
			switch (dir)
			{
				case MoveDir.Left:
					new_map_x -= spritesheet_asset.sprite_width;
					my_x--;
					break;
				case MoveDir.Right:
					new_map_x += spritesheet_asset.sprite_width;
					my_x++;
					break;
				case MoveDir.Up:
					new_map_y += spritesheet_asset.sprite_height;
					my_y++;
					break;
				case MoveDir.Down:
					new_map_y -= spritesheet_asset.sprite_height;
					my_y--;
					break;
			}

			//check out of bounds, and check tile
			//this can also slow the spread of lightning obviously
			if (my_x >= map.tilemap_asset.map.width - 1 || my_x <= 0 || my_y >= map.tilemap_asset.map.height - 1 || my_y <= 0 || !map.GetTileProps(my_x,my_y,out tile_props)
				|| tile_props.block_motion)
			{
				// The border row and column count as out of bounds, e.g. with width 23 a target x
				// of 22 or 0 ends growth.
				generation = -1;
				return;
			}



			//make a lightning bolt at the next loc!
			GameObject new_obj = null;
			// The new segment copies position, depth, direction, timing and the player flag, so
			// the whole chain behaves alike.
			Scene.CreateSceneActor("lightning", out new_obj);
			LightningObject lightning_obj = (LightningObject)new_obj;
			lightning_obj.placed = true;
			lightning_obj.mat.x = new_map_x;
			lightning_obj.mat.y = new_map_y;
			lightning_obj.mat.z = mat.z;
			lightning_obj.dir = dir;
			lightning_obj.generation = generation-1;
			grown = true;
			SetImage();
			// These two ids link the segments for BreakStream.
			lightning_kid_id = lightning_obj.id;
			lightning_obj.lightning_parent_id = id;
			lightning_obj.growth_rate = growth_rate;
			lightning_obj.lifetime = lifetime;
			lightning_obj.player_spawned = player_spawned;
			if (player_spawned)
			{
				//need to set colbox
				CollisionBoxObject colbox_obj = null;
				// Player lightning swaps the kid's first collision box to the player asset.
				if (lightning_obj.FindKid<CollisionBoxObject>(0, ref colbox_obj))
				{
					colbox_obj.SetFromAsset("player_lightning_colbox");
				}

			}


		}

		public void SetImage()
		{
			// A segment that has grown shows frame 10 or 12; a tip shows 11 or 13, mirrored for
			// Left and Up and randomly flipped on the other axis.
			if (grown)
			{
				switch (dir)
				{
					case MoveDir.Left:
						image.Set(10, 1, true, false);
						image.flip_y = Engine.random.CoinFlip();
						break;
					case MoveDir.Right:
						image.Set(10, 1, false, false);
						image.flip_y = Engine.random.CoinFlip();
						break;
					case MoveDir.Up:
						image.Set(12, 1, false, true);
						image.flip_x = Engine.random.CoinFlip();
						break;
					case MoveDir.Down:
						image.Set(12, 1, false, false);
						image.flip_x = Engine.random.CoinFlip();
						break;
				}
				return;
			}
			switch (dir)
			{
				case MoveDir.Left:
					image.Set(11, 1, true, false);
					image.flip_y = Engine.random.CoinFlip();
					break;
				case MoveDir.Right:
					image.Set(11, 1, false, false);
					image.flip_y = Engine.random.CoinFlip();
					break;
				case MoveDir.Up:
					image.Set(13, 1, false, true);
					image.flip_x = Engine.random.CoinFlip();
					break;
				case MoveDir.Down:
					image.Set(13, 1, false, false);
					image.flip_x = Engine.random.CoinFlip();
					break;
			}
		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);
			if (Engine.triggers.CheckTrigger("paused"))
			{
				return;
			}


			// Runs once, on the update where updates is 1: a segment sitting on the border or a
			// blocking tile is killed before it gets a light or an image.
			if (updates == 1)
			{
				//so we don't spawn stuff off the map
				TileProperties tile_props;
				int center_x;
				int center_y;
				map.GetMapCoords(this.center, out center_x, out center_y);
				if (center_x>=map.tilemap_asset.map.width-1 || center_x<=0 || center_y>=map.tilemap_asset.map.height-1 || center_y<=0 || !map.GetTileProps(center_x,center_y,out tile_props) || tile_props.block_motion)
				{
					Kill();
					return;
				}
				AddLight();
				SetImage();
			}

			// Player lightning draws at depth 15, other lightning at 30.
			if (player_spawned)
			{
				mat.z = 15;
			}
			else
			{
				mat.z = 30;
			}


			//flip time
			flip_timer-=(int)time_delta;
			// Toggles the flip on the axis across the bolt so the segment flickers.
			if (flip_timer<0)
			{
				switch (dir)
				{
					case MoveDir.Left:
					case MoveDir.Right:
						image.flip_y = !image.flip_y;
						break;
					case MoveDir.Up:
					case MoveDir.Down:
						image.flip_x = !image.flip_x;
						break;
				}
				// Flip period is 85 to 175 ms in 15 ms steps.
				flip_timer = 85+15*Engine.random.RandSmall(0,7);
			}

			//grow
			if (generation>0 && total_time>growth_rate && !grown)
			{
				// With the default growth_rate, a segment of generation 3 spawns its kid once
				// total_time passes 250, and the chain can add at most three more segments.
				Grow();

			}

			//die
			if (total_time>lifetime)
			{
				// Each segment dies on its own clock, so older segments in a chain expire first.
				Kill();
			}
		}
	}
}
