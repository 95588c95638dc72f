/*
 * A sprite that finds its collision-box child and the scene actor "map" on demand. It stays
 * hidden, with its collision box off, until the map places it. Once placed it records its tile
 * coordinates and may spawn a point light. The wall checks test three points along one edge of the
 * collision rect against map tile properties. The snap methods move the sprite so that edge sits
 * one unit away from a tile boundary. SetAnim switches the child animation only when the name
 * differs.
 */
using System;
using GamePlay;
using aldeTor.Scenes;
using aldeTor.Helpers;
using aldeTor.Mathematics;
using aldeTor.Assets;

namespace aldeTor.GameObjects
{
	public class GameSpriteObject : SpriteObject
	{
		public CollisionBoxObject colbox;
		public DungeonMapObject   map;

		public string  light_actor;
		public uint    light_id;

		public string col_trigger;

		public Vec3     prev_pos;

		public bool placed;
		public iVec2 placed_map_pos;

		public int value;

		/// <summary>
		/// Scratch vector that every probe and snap method overwrites.
		/// </summary>
		public Vec3 test;
		public Vec3 test2;

		public Vec3 delta;
		public bool collided;

		public bool active;

		public GameSpriteObject()
		{
			this.placed_map_pos = new iVec2();
			this.test = new Vec3();
			this.test2 = new Vec3();
			this.delta = new Vec3();
			this.prev_pos = new Vec3();

			this.value = 10;
			this.active = true;
			this.collided = false;
		}

		public override void Loop(uint time_delta)
		{
			// Without a collision box the whole loop returns early, including base.Loop, and it
			// retries next frame.
			if (this.colbox == null) this.FindKid<CollisionBoxObject>(0, ref this.colbox);
			if (this.colbox == null) return;
			if (this.map == null) Scene.FindSceneActor<DungeonMapObject>("map", ref this.map);

			// While unplaced, Loop calls Place again every frame until the map accepts the object.
			if (placed == false)
			{
				this.colbox.active = false;
				this.hide = true;

				this.Place();
			}

			base.Loop(time_delta);

			// active returns to true on any loop where collided was not set since the last clear.
			// Because collided is cleared every loop, it must be set again each frame to keep
			// active false.
			if (this.active == false && this.collided == false)
			{
				this.active = true;
			}
			this.collided = false;

			// z is forced to 10 after base.Loop on every loop.
			this.mat.z = 10;
		}

		public void AddLight()
		{
			PlayerRecord pr = Game.GetPlayerRecord(0);

			//don't add light
			if (pr.play_mode == PlayMode.SoulSuccor && (this is LightningObject == false))
			{
				this.light_id = 0;
				return;
			}

			GameObject tmp;
			if (string.IsNullOrEmpty(this.light_actor) == false &&
				Scene.CreateSceneActor(this.light_actor, out tmp) == true)
			{
				// The light's position is copied once from mat when it is created. light_id stays
				// 0 unless a light is made here.
				GamePointLightObject ptlight = (GamePointLightObject)tmp;
				ptlight.game_sprite_id = this.id;

				ptlight.position.x = this.mat.x;
				ptlight.position.y = this.mat.y;
				ptlight.position.z = this.mat.z;
				ptlight.static_position = true;

				this.light_id = ptlight.id;
			}
		}


		public void Place()
		{
			if (this.map == null) return;

			//returns false when there is no where to put us
			if (this.map.PlaceObject(this) == true)
			{
				this.placed = true;
				this.hide = false;
				this.colbox.active = true;

				//MUST set the mat position BEFORE calling this
				this.UpdateObjMatrix();

				//tell the world our bounding rect.
				this.colbox.UpdateRect();

				// This runs after UpdateObjMatrix, so center reflects the placed position. The
				// light is added last so it copies the final mat.
				this.map.GetMapCoords(this.center, out this.placed_map_pos.vals[0], out this.placed_map_pos.vals[1]);

				this.AddLight();
			}
		}


		public bool CheckTopHitWall()
		{
			// Probes one unit past the top edge at center x, then at the left and right edges, and
			// returns true on the first blocking tile. A null tile counts as open.
			this.test.Set(this.center);
			this.test.y += this.colbox.base_rect.top + 1;
			TileProperties tile_prop;
			this.map.PointTest(this.test, out tile_prop);
			if (tile_prop != null && tile_prop.block_motion == true) return true;

			this.test.x = this.center.x + this.colbox.base_rect.left / 1.0f;
			this.map.PointTest(this.test, out tile_prop);
			if (tile_prop != null && tile_prop.block_motion == true) return true;

			this.test.x = this.center.x + this.colbox.base_rect.right / 1.0f;
			this.map.PointTest(this.test, out tile_prop);
			if (tile_prop != null && tile_prop.block_motion == true) return true;

			return false;
		}


		public bool CheckBottomHitWall()
		{
			// Same as the top check but one unit inside the bottom edge.
			this.test.Set(this.center);
			this.test.y += this.colbox.base_rect.bottom - 1;
			TileProperties tile_prop;
			this.map.PointTest(this.test, out tile_prop);
			if (tile_prop != null && tile_prop.block_motion == true) return true;

			this.test.x = this.center.x + this.colbox.base_rect.left / 1.0f;
			this.map.PointTest(this.test, out tile_prop);
			if (tile_prop != null && tile_prop.block_motion == true) return true;

			this.test.x = this.center.x + this.colbox.base_rect.right / 1.0f;
			this.map.PointTest(this.test, out tile_prop);
			if (tile_prop != null && tile_prop.block_motion == true) return true;

			return false;
		}


		public bool CheckLeftHitWall(Vec3 pos)
		{
			// The first probe uses pos moved to the left edge. The next two keep that x and use
			// center.y plus the bottom and then the top offset.
			this.test.Set(pos);
			this.test.x += this.colbox.base_rect.left;
			TileProperties tile_prop;
			this.map.PointTest(this.test, out tile_prop);
			if (tile_prop != null && tile_prop.block_motion == true) return true;

			this.test.y = this.center.y + this.colbox.base_rect.bottom / 1.0f;
			this.map.PointTest(this.test, out tile_prop);
			if (tile_prop != null && tile_prop.block_motion == true) return true;

			this.test.y = this.center.y + this.colbox.base_rect.top / 1.0f;
			this.map.PointTest(this.test, out tile_prop);
			if (tile_prop != null && tile_prop.block_motion == true) return true;

			return false;
		}

		public bool CheckRightHitWall()
		{
			this.test.Set(this.center);
			this.test.x += this.colbox.base_rect.right + 1;
			TileProperties tile_prop = null;
			this.map.PointTest(this.test, out tile_prop);
			if (tile_prop != null && tile_prop.block_motion == true) return true;

			this.test.y = this.center.y + this.colbox.base_rect.bottom / 1.0f;
			this.map.PointTest(this.test, out tile_prop);
			if (tile_prop != null && tile_prop.block_motion == true) return true;

			this.test.y = this.center.y + this.colbox.base_rect.top / 1.0f;
			this.map.PointTest(this.test, out tile_prop);
			if (tile_prop != null && tile_prop.block_motion == true) return true;

			return false;
		}

		/// <summary>
		/// Example with map.center 0, sprite_height 16, top -8 and a top edge in row 3: mat.y = 48
		/// + 8 - 1 = 55, so mat.y plus top is 47, one unit below the row boundary at 48.
		/// </summary>
		public void SnapToTileGrid_Top()
		{
			this.test.Set(this.center);
			this.test.y += this.colbox.base_rect.top;
			int grid_x, grid_y;
			this.map.GetMapCoords(this.test, out grid_x, out grid_y);
			this.mat.y = this.map.spritesheet_asset.sprite_height * grid_y;

			this.mat.y += this.map.center.y;
			this.mat.y -= this.colbox.base_rect.top;
			this.mat.y -= 1;
			this.UpdateObjMatrix();
		}


		/// <summary>
		/// Example with map.center 0, sprite_height 16, bottom 8 and row 3: mat.y = 64 - 8 + 1 =
		/// 57, so mat.y plus bottom is 65, one unit past the boundary at 64.
		/// </summary>
		public void SnapToTileGrid_Bottom()
		{
			this.test.Set(this.center);
			this.test.y += this.colbox.base_rect.bottom;
			int grid_x, grid_y;
			this.map.GetMapCoords(this.test, out grid_x, out grid_y);
			this.mat.y = this.map.spritesheet_asset.sprite_height * (grid_y + 1);

			this.mat.y += this.map.center.y;
			this.mat.y -= this.colbox.base_rect.bottom;
			this.mat.y += 1;
			this.UpdateObjMatrix();
		}


		/// <summary>
		/// Example with map.center 0, sprite_width 16, left -8 and column 2: mat.x = 48 + 8 + 1 =
		/// 57, so mat.x plus left is 49.
		/// </summary>
		public void SnapToTileGrid_Left()
		{
			this.test.Set(this.center);
			this.test.x += this.colbox.base_rect.left;
			int grid_x, grid_y;
			this.map.GetMapCoords(this.test, out grid_x, out grid_y);
			this.mat.x = this.map.spritesheet_asset.sprite_width * (grid_x + 1);

			this.mat.x += this.map.center.x;
			this.mat.x -= this.colbox.base_rect.left;
			this.mat.x += 1;
			this.UpdateObjMatrix();
		}

		/// <summary>
		/// Example with map.center 0, sprite_width 16, right 8 and column 2: mat.x = 32 - 8 - 1 =
		/// 23, so mat.x plus right is 31, one unit before the boundary at 32.
		/// </summary>
		public void SnapToTileGrid_Right()
		{
			this.test.Set(this.center);
			this.test.x += this.colbox.base_rect.right;
			int grid_x, grid_y;
			this.map.GetMapCoords(this.test, out grid_x, out grid_y);
			this.mat.x = this.map.spritesheet_asset.sprite_width * grid_x;

			this.mat.x += this.map.center.x;
			this.mat.x -= this.colbox.base_rect.right;
			this.mat.x -= 1;
			this.UpdateObjMatrix();
		}


		public void SetAnim(string tgt_anim, bool loop = true, bool reset_clock = false)
		{
			if (string.IsNullOrEmpty(tgt_anim)) return;

			AnimationObject anim = null;
			this.FindKid<AnimationObject>(0, ref anim);
			if (anim == null) return;

			// Repeating the current name leaves the running animation alone, and loop and
			// reset_clock are ignored in that case.
			if (string.IsNullOrEmpty(anim.animation) == true ||
				anim.animation.Equals(tgt_anim) == false)
			{
				anim.SetAnimation(tgt_anim, loop, reset_clock);
			}
		}


	}
}
