/*
 * Drives the first player's character through a tile maze. Loop refreshes the player record, stops
 * early for the dying fade and for several global triggers, and counts down the verboten, teleport
 * and frozen timers. It then moves the player with UpdatePos and, on an action press, uses the
 * current power-up. UpdatePos moves along one axis at a time, allows turns only near a tile centre
 * and pulls the player onto the corridor centre line. The power-up methods spawn actors beside the
 * player and mostly clear current_powerup when they succeed.
 */
namespace aldeTor.GameObjects
{
	using System;
	using System.Collections.Generic;
	using aldeTor.Assets;
	using aldeTor.Input;
	using aldeTor.Mathematics;
	using aldeTor.Scenes;
	using GamePlay;

	public class PlayerObject : GameSpriteObject
	{
		/// <summary>
		/// Input for player 0, fetched lazily in Loop after the frozen check. UpdatePos and
		/// UpdatePosArbitrary read it without a null check.
		/// </summary>
		PlayerInputRecord ir;
		public GamePlay.PlayerRecord prec;
		/// <summary>
		/// Saved by PutUpSheild and restored by PutDownSheild.
		/// </summary>
		SpriteImage pre_sheild_image;
		public Dictionary<MoveDir, string> walk_animations;
		public string die_animation;
		public MoveDir face_dir;
		public MovementAxis movement_axis;
		/// <summary>
		/// Set when the axis switched at the cell stored in prev_map_turn_intersection. It blocks a
		/// second switch there until the player leaves that cell, leaves the centre window, or
		/// holds at most one direction.
		/// </summary>
		bool movement_axis_changed;


		/// <summary>
		/// While positive, UpdatePos refuses steps toward verboten_pos on the current axis. Any
		/// step it permits resets this to zero. Loop counts it down by time_delta.
		/// </summary>
		int verboten_timer;
		Vec3 verboten_pos;

		/// <summary>
		/// While positive, Loop returns before reading input, so the player neither moves nor uses
		/// power-ups.
		/// </summary>
		int frozen_timer;


		/// <summary>
		/// Started at 300 by StopTeleporting. When Loop brings it to zero or below, the player is
		/// shown again, collision returns and the power-up is used up.
		/// </summary>
		int teleport_timer;
		bool teleporting;

		/// <summary>
		/// Carried across frames so UpdatePos can accelerate. It drops to 0 whenever no direction
		/// is held.
		/// </summary>
		float current_speed;
		iVec2 prev_map_turn_intersection;


		public PlayerObject()
		{
			pre_sheild_image = new SpriteImage();
			walk_animations = new Dictionary<MoveDir, string>();
			verboten_pos = new Vec3();
			verboten_timer = 0;
			frozen_timer = 0;
			teleporting = false;
			prev_map_turn_intersection = new iVec2();
		}

		/// <summary>
		/// The first step UpdatePos permits clears timeout, so the block lasts only until the
		/// player moves away from pos or the timer runs out.
		/// </summary>
		public void SetVerbotenPos(Vec3 pos, int timeout)
		{
			verboten_pos.Set(pos);
			verboten_timer = timeout;
		}

		/// <summary>
		/// Tests the bottom-left corner of colbox and then the top-left one. A step blocks only if
		/// it crosses into a new tile column whose properties block motion. On a block, mat.x
		/// becomes x0 * sprite_width - colbox.base_rect.left, for example 3 * 16 - (-5) = 53. It
		/// returns whether the full step was taken.
		/// </summary>
		bool MoveLeft(float dist)
		{
			bool can_move = true;

			TileProperties prop = null;

			int x0, y0;
			int x1, y1;

			float err;


			/* find the player's upper or lower left corner... */
			test.Set(center);
			{
				test.x += colbox.base_rect.left;
				test.y += colbox.base_rect.bottom;
				map.GetMapCoords(test, out x0, out y0);
				test2.Set(test);
				test2.x -= dist;
				map.GetMapCoords(test2, out x1, out y1);
				if (x1 != x0)
				{
					map.GetTileProps(x1, y1, out prop);
					if (prop.block_motion)
						can_move = false;
				}
			}
			/* while the player moved within the boundaries of a single
			 tile, we need to make sure that they didn't sneak half way
			 into an adjacent tile, because this room has holes in it... */
			/* find the player's upper or lower left corner... */
			if (can_move)
			{
				test.Set(center);
				{
					test.x += colbox.base_rect.left;
					test.y += colbox.base_rect.top;
					map.GetMapCoords(test, out x0, out y0);
					test2.Set(test);
					test2.x -= dist;
					map.GetMapCoords(test2, out x1, out y1);
					if (x1 != x0)
					{
						map.GetTileProps(x1, y1, out prop);
						if (prop.block_motion)
							can_move = false;
					}
				}
			}
			
			if (can_move)
			{
				mat.x -= dist;
			}
			else
			{
				err = mat.x - x0 * map.spritesheet_asset.sprite_width;
				mat.x -= err;
				mat.x -= colbox.base_rect.left;
			}
			return can_move;
		}

		/// <summary>
		/// Mirrors MoveLeft on the right edge. The snap sets mat.x to x0 * w + (w - 1) - right, for
		/// example 48 + 15 - 5 = 58 with w 16, x0 3 and right 5.
		/// </summary>
		bool MoveRight(float dist)
		{
			bool can_move = true;

			TileProperties prop = null;

			int x0, y0;
			int x1, y1;

			float err;


			/* find the player's upper or lower right corner... */
			test.Set(center);
			{
				test.x += colbox.base_rect.right;
				test.y += colbox.base_rect.bottom;
				map.GetMapCoords(test, out x0, out y0);
				test2.Set(test);
				test2.x += dist;
				map.GetMapCoords(test2, out x1, out y1);
				if (x1 != x0)
				{
					map.GetTileProps(x1, y1, out prop);
					if (prop.block_motion)
						can_move = false;
				}
			}
			/* while the player moved within the boundaries of a single
			 tile, we need to make sure that they didn't sneak half way
			 into an adjacent tile, because this room has holes in it... */
			/* find the player's upper or lower right corner... */
			if (can_move)
			{
				test.Set(center);
				{
					test.x += colbox.base_rect.right;
					test.y += colbox.base_rect.top;
					map.GetMapCoords(test, out x0, out y0);
					test2.Set(test);
					test2.x += dist;
					map.GetMapCoords(test2, out x1, out y1);
					if (x1 != x0)
					{
						map.GetTileProps(x1, y1, out prop);
						if (prop.block_motion)
							can_move = false;
					}
				}
			}
			
			if (can_move)
			{
				mat.x += dist;
			}
			else
			{
				err = mat.x - x0 * map.spritesheet_asset.sprite_width;
				mat.x -= err;
				mat.x += (map.spritesheet_asset.sprite_width-1);
				mat.x -= colbox.base_rect.right;
			}
			return can_move;
		}

		/// <summary>
		/// Tests the bottom edge at its left and right corners, crossing tile rows downward. On a
		/// block it snaps mat.y to y0 * sprite_height - colbox.base_rect.bottom.
		/// </summary>
		bool MoveDown(float dist)
		{
			bool can_move = true;

			TileProperties prop = null;

			int x0, y0;
			int x1, y1;

			float err;


			/* find the player's upper or lower left corner... */
			test.Set(center);
			{
				test.x += colbox.base_rect.left;
				test.y += colbox.base_rect.bottom;
				map.GetMapCoords(test, out x0, out y0);
				test2.Set(test);
				test2.y -= dist;
				map.GetMapCoords(test2, out x1, out y1);
				if (y1 != y0)
				{
					map.GetTileProps(x1, y1, out prop);
					if (prop.block_motion)
						can_move = false;
				}
			}
			/* while the player moved within the boundaries of a single
			 tile, we need to make sure that they didn't sneak half way
			 into an adjacent tile, because this room has holes in it... */
			/* find the player's upper or lower right corner... */
			if (can_move)
			{
				test.Set(center);
				{
					test.x += colbox.base_rect.right;
					test.y += colbox.base_rect.bottom;
					map.GetMapCoords(test, out x0, out y0);
					test2.Set(test);
					test2.y -= dist;
					map.GetMapCoords(test2, out x1, out y1);
					if (y1 != y0)
					{
						map.GetTileProps(x1, y1, out prop);
						if (prop.block_motion)
							can_move = false;
					}
				}
			}
			
			if (can_move)
			{
				mat.y -= dist;
			}
			else
			{
				err = mat.y - y0 * map.spritesheet_asset.sprite_height;
				mat.y -= err;
				mat.y -= colbox.base_rect.bottom;
			}
			return can_move;
		}

		/// <summary>
		/// Tests the top edge at both corners. On a block it snaps mat.y to y0 * h + (h - 1) - top.
		/// </summary>
		bool MoveUp(float dist)
		{
			bool can_move = true;

			TileProperties prop = null;

			int x0, y0;
			int x1, y1;

			float err;


			/* find the player's upper or lower left corner... */
			test.Set(center);
			{
				test.x += colbox.base_rect.left;
				test.y += colbox.base_rect.top;
				map.GetMapCoords(test, out x0, out y0);
				test2.Set(test);
				test2.y += dist;
				map.GetMapCoords(test2, out x1, out y1);
				if (y1 != y0)
				{
					map.GetTileProps(x1, y1, out prop);
					if (prop.block_motion)
						can_move = false;
				}
			}
			/* while the player moved within the boundaries of a single
			 tile, we need to make sure that they didn't sneak half way
			 into an adjacent tile, because this room has holes in it... */
			/* find the player's upper or lower right corner... */
			if (can_move)
			{
				test.Set(center);
				{
					test.x += colbox.base_rect.right;
					test.y += colbox.base_rect.top;
					map.GetMapCoords(test, out x0, out y0);
					test2.Set(test);
					test2.y += dist;
					map.GetMapCoords(test2, out x1, out y1);
					if (y1 != y0)
					{
						map.GetTileProps(x1, y1, out prop);
						if (prop.block_motion)
							can_move = false;
					}
				}
			}
			
			if (can_move)
			{
				mat.y += dist;
			}
			else
			{
				err = mat.y - y0 * map.spritesheet_asset.sprite_height;
				mat.y -= err;
				mat.y += (map.spritesheet_asset.sprite_height-1);
				mat.y -= colbox.base_rect.top;
			}
			return can_move;
		}


		/// <summary>
		/// Free movement at prec.speed_max with no acceleration, handled one axis after the other
		/// through the Move methods. Left wins over right and down wins over up.
		/// </summary>
		void UpdatePosArbitrary(uint time_delta)
		{
			int x, y;

			map.GetMapCoords(center, out x, out y);

			float speed = prec.speed_max;

			float dist = time_delta * speed;
			if (ir.left.held > 0)
			{
				MoveLeft(dist);
			}
			else if (ir.right.held > 0)
			{
				MoveRight(dist);
			}
			if (ir.down.held > 0)
			{
				MoveDown(dist);
			}
			else if (ir.up.held > 0)
			{
				MoveUp(dist);
			}

			UpdateObjMatrix();
		}

		void UpdatePos(uint time_delta)
		{
			int x0, y0;
			// The four can_move flags describe the tiles next to the cell under center.
			map.GetMapCoords(center, out x0, out y0);

			TileProperties p = null;
			/* we can move left, check clear... */
			map.GetTileProps(x0-1, y0, out p);
			bool can_move_left = !p.block_motion;
			
			/* can we go right? */
			map.GetTileProps(x0+1, y0, out p);
			bool can_move_right = !p.block_motion;
			
			/* can we go down? */
			map.GetTileProps(x0, y0-1, out p);
			bool can_move_down = !p.block_motion;

			/* can we go up? */
			map.GetTileProps(x0, y0+1, out p);
			bool can_move_up = !p.block_motion;






			// These act as tolerances for how close to the cell centre counts as an intersection.
			// They are 2 while several directions are held and widen to 7 for one or none. Both
			// axes test against x_corrective_speed.
			float x_corrective_speed = 2;
			float y_corrective_speed = 2;



			int input_count = 0;

			if (ir.left.held > 0)
			{
				input_count++;
			}
			if (ir.right.held > 0)
			{
				input_count++;
			}
			if (ir.up.held > 0)
			{
				input_count++;
			}
			if (ir.down.held > 0)
			{
				input_count++;
			}


			// With at most one direction held, the turn lock is released, so a single key can turn
			// again at the same cell.
			if (input_count <= 1)
			{
				x_corrective_speed = 7;
				y_corrective_speed = 7;




				movement_axis_changed = false;
			}

			if (input_count == 0)
			{
				current_speed = 0;
			}


			// Offsets of mat from the origin of cell (x0, y0). The centre of the cell is at half
			// the sprite width and height.
			float x_off = mat.x - x0 * map.spritesheet_asset.sprite_width;
			float y_off = mat.y - y0 * map.spritesheet_asset.sprite_height;

			float key_slam_padding = 0;

			// A turn is possible only inside the centre window on both axes. For example, with
			// 16-pixel tiles and a tolerance of 7, x_off must lie strictly between 1 and 15.
			if (Math.Abs(x_off - map.spritesheet_asset.half_sprite_width) < x_corrective_speed &&
				Math.Abs(y_off - map.spritesheet_asset.half_sprite_height) < x_corrective_speed)
			{
				if (x0 != prev_map_turn_intersection.x ||
					y0 != prev_map_turn_intersection.y)
				{
					movement_axis_changed = false;
				}

				if (!movement_axis_changed)
				{
					MovementAxis prev_movement_axis;
					prev_movement_axis = movement_axis;

					// A held perpendicular key switches the axis only if the neighbouring tile
					// that way is open. Keys along the current axis are handled by the move below.
					if (movement_axis == MovementAxis.Horz)
					{
						if (ir.down.held > 0)
						{
							if (can_move_down)
							{
								movement_axis = MovementAxis.Vert;
							}
						}
						if (ir.up.held > 0)
						{
							if (can_move_up)
							{
								movement_axis = MovementAxis.Vert;
							}
						}
					}
					else
					{
						if (ir.left.held > 0)
						{
							if (can_move_left)
							{
								movement_axis = MovementAxis.Horz;
							}
						}
						if (ir.right.held > 0)
						{
							if (can_move_right)
							{
								movement_axis = MovementAxis.Horz;
							}
						}
					}

					if (prev_movement_axis != movement_axis)
					{
						movement_axis_changed = true;
						prev_map_turn_intersection.x = x0;
						prev_map_turn_intersection.y = y0;
					}
				}
			}
			else
			{
				// Outside the centre window the lock is released and no turn can happen.
				movement_axis_changed = false;
				Engine.DebugConsoleWriteLine("not an intersection");
			}






			float move_dist;

			float delta = time_delta;

			float time_at_acc;
			float time_at_max;

			float current_acc = prec.speed_acc;

			float current_max = prec.speed_max;
			if (prec.state == PlayerState.Sheilding)
			{
				current_max = prec.speed_max_with_sheild;
			}

			// The frame splits into the time needed to reach max speed, clamped to between 0 and
			// delta, and the rest spent at max speed. For example, with acc 0.001, max 0.1, speed
			// 0.05 and delta 16: time_at_acc = min(50, 16) = 16, move_dist = 0.8 + 0.256 = 1.056,
			// and the speed becomes 0.066.
			time_at_acc = (current_max - current_speed) / current_acc;
			time_at_acc = Math.Min(time_at_acc, delta);
			time_at_acc = Math.Max(time_at_acc, 0);
			time_at_max = delta - time_at_acc;

			// When the shield lowers the max below the current speed, time_at_acc is already
			// clamped to 0. The speed is clamped here, so the whole frame runs at the shield max.
			current_speed = Math.Min(current_speed, current_max);
			move_dist = (current_speed * time_at_acc) + (current_acc * (time_at_acc*time_at_acc));
			current_speed += (time_at_acc * current_acc);
			current_speed = Math.Min(current_speed, current_max);
			move_dist += current_speed * time_at_max;




			// Only the current axis moves, with left over right and down over up. This step does
			// no tile collision; the clamping below keeps the player inside the corridor.
			if (movement_axis == MovementAxis.Horz)
			{
				if (ir.left.held > 0)
				{
					if (verboten_timer <= 0 ||
						verboten_pos.x >= mat.x)
					{
						mat.x -= move_dist;
						verboten_timer = 0;
					}
					movement_axis = MovementAxis.Horz;
				}
				else if (ir.right.held > 0)
				{
					if (verboten_timer <= 0 ||
						verboten_pos.x <= mat.x)
					{
						mat.x += move_dist;
						verboten_timer = 0;
					}
					movement_axis = MovementAxis.Horz;
				}
			}
			else
			{
				if (ir.down.held > 0)
				{
					if (verboten_timer <= 0 ||
						verboten_pos.y >= mat.y)
					{
						mat.y -= move_dist;
						verboten_timer = 0;
					}
					movement_axis = MovementAxis.Vert;
				}
				else if (ir.up.held > 0)
				{
					if (verboten_timer <= 0 ||
						verboten_pos.y <= mat.y)
					{
						mat.y += move_dist;
						verboten_timer = 0;
					}
					movement_axis = MovementAxis.Vert;
				}
			}

			// The offsets are still measured from the old cell (x0, y0). A step into the next cell
			// therefore gives x_off beyond the tile width, and it is clamped only if that side is
			// blocked.
			x_off = mat.x - x0 * map.spritesheet_asset.sprite_width;
			y_off = mat.y - y0 * map.spritesheet_asset.sprite_height;




			// With key_slam_padding at 0, each pad equals the cell centre.
			float x_pad_min = (map.spritesheet_asset.half_sprite_width - key_slam_padding);
			float x_pad_max = (map.spritesheet_asset.half_sprite_width + key_slam_padding);
			float y_pad_min = (map.spritesheet_asset.half_sprite_height - key_slam_padding);
			float y_pad_max = (map.spritesheet_asset.half_sprite_height + key_slam_padding);

			// Treating the cross-axis sides as blocked pulls the player onto the centre line of
			// the cross axis. For example, while moving horizontally, y_off is forced to half the
			// sprite height.
			if (movement_axis == MovementAxis.Vert)
			{
				can_move_left = false;
				can_move_right = false;
			}
			if (movement_axis == MovementAxis.Horz)
			{
				can_move_up = false;
				can_move_down = false;
			}


			// correct for being over bounds...
			float correction = 1.0f;

			// Each correction sets the offset exactly to the pad. For example, x_off 5 with a half
			// width of 8 adds 3 to mat.x.
			if (!can_move_left &&
				x_off < x_pad_min)
			{
				mat.x += correction * (x_pad_min - x_off);
			}
			/* check for going over right boundary... */
			if (!can_move_right &&
				x_off > x_pad_max)
			{
				mat.x += correction * (x_pad_max - x_off);
			}
			/* check top boundary... */
			if (!can_move_down &&
				y_off < y_pad_min)
			{
				mat.y += correction * (y_pad_min - y_off);
			}
			/* check the bottom... */
			if (!can_move_up &&
				y_off > y_pad_max)
			{
				mat.y += correction * (y_pad_max - y_off);
			}






			mat.z = 20;
			UpdateObjMatrix();
			colbox.UpdateRect();

			// Publishes center and its map cell into prec after the matrix and collision box are
			// updated.
			prec.player_pos.Set(center);
			map.GetMapCoords(center, out prec.player_map_pos.vals[0], out prec.player_map_pos.vals[1]);
		}

		/// <summary>
		/// The knife starts at mat. The spawn depends on the tile next to the player's cell in
		/// face_dir; a blocked tile plays the fail sound and keeps the power-up. A face_dir outside
		/// the four directions does nothing.
		/// </summary>
		public void ThrowKnife()
		{
			string name = null;
			int x, y;
			map.GetMapCoords(center, out x, out y);
			switch (face_dir)
			{
				case MoveDir.Left: name = "knife_left"; x--; break;
				case MoveDir.Right: name = "knife_right"; x++; break;
				case MoveDir.Up: name = "knife_up"; y++; break;
				case MoveDir.Down: name = "knife_down"; y--; break;
			}
			if (String.IsNullOrEmpty(name))
			{
				return;
			}
			TileProperties p = null;
			map.GetTileProps(x, y, out p);
			if (p.block_motion)
				{
				Engine.sound.SoundPlay((uint)GameSoundChannels.WeaponSFX, "throw_knife_fail", 0, Game.save_data.sfx_volume);
				return;
				}
			GameObject obj;
			Scene.CreateSceneActor(name, out obj);
			ProjectileObject proj = (ProjectileObject)obj;
			proj.placed = true;
			proj.mat.Trans(mat.x, mat.y, mat.z + 1);
			prec.current_powerup = PowerUpType.None;
			Engine.sound.SoundPlay((uint)GameSoundChannels.WeaponSFX, "throw_knife", 0, Game.save_data.sfx_volume);
		}

		/// <summary>
		/// Checks the tile next to the player's cell in fdir and places the fireball 2 units from
		/// mat that way. It returns false without spawning when that tile blocks or fdir is not one
		/// of the four directions.
		/// </summary>
		public bool CreateFireball(MoveDir fdir)
		{
			string name = null;
			int x, y;
			float px = mat.x;
			float py = mat.y;
			float offset = 2;
			map.GetMapCoords(center, out x, out y);
			switch (fdir)
			{
				case MoveDir.Left: name = "fireball_left"; x--; px -= offset; break;
				case MoveDir.Right: name = "fireball_right"; x++; px += offset; break;
				case MoveDir.Up: name = "fireball_up"; y++; py += offset; break;
				case MoveDir.Down: name = "fireball_down"; y--; py -= offset; break;
			}
			if (String.IsNullOrEmpty(name))
			{
				return false;
			}
			TileProperties p = null;
			map.GetTileProps(x, y, out p);
			if (p.block_motion)
			{
				return false;
			}
			GameObject obj;
			Scene.CreateSceneActor(name, out obj);
			ProjectileObject proj = (ProjectileObject)obj;
			proj.placed = true;
			proj.mat.Trans(px, py, mat.z + 1);
			return true;
		}
		/// <summary>
		/// Fires two fireballs along face_dir's axis, one each way; any other value uses the
		/// horizontal pair. The power-up is spent if at least one spawned, and the fail sound plays
		/// only when neither did.
		/// </summary>
		public void ThrowFireball()
		{
			switch (face_dir)
				{
				case MoveDir.Left: case MoveDir.Right: default:
					{
					bool created_right = CreateFireball(MoveDir.Right);
					bool created_left = CreateFireball(MoveDir.Left);
					if (!created_right && !created_left)
						{
						Engine.sound.SoundPlay((uint)GameSoundChannels.WeaponSFX, "throw_knife_fail", 0, Game.save_data.sfx_volume);
						return; // fail..
						}
					} break;
				case MoveDir.Up: case MoveDir.Down:
					{
					bool created_up = CreateFireball(MoveDir.Up);
					bool created_down = CreateFireball(MoveDir.Down);
					if (!created_up && !created_down)
						{
						Engine.sound.SoundPlay((uint)GameSoundChannels.WeaponSFX, "throw_knife_fail", 0, Game.save_data.sfx_volume);
						return; // fail..
						}
					} break;
				}
			prec.current_powerup = PowerUpType.None;
			Engine.sound.SoundPlay((uint)GameSoundChannels.WeaponSFX, "shoot_fireball", 0, Game.save_data.sfx_volume);
		}

		/// <summary>
		/// Places a bolt 12 units from center in ldir and 10 below the player in z. It gives the
		/// bolt fixed generation, lifetime and growth values, and sets the player's collision box
		/// asset on its CollisionBoxObject child at index 0 when one exists.
		/// </summary>
		public void FireLightning(MoveDir ldir)
		{
			float x = center.x;
			float y = center.y;
			float offset = 12;
			switch (ldir)
			{
				case MoveDir.Left:
					x -= offset; break;
				case MoveDir.Right:
					x += offset; break;
				case MoveDir.Up:
					y += offset; break;
				case MoveDir.Down:
					y -= offset; break;
			}
			GameObject obj = null;
			LightningObject light = null;
			Scene.CreateSceneActor("lightning", out obj);
			light = (LightningObject)obj;
			light.placed = true;
			light.mat.x = x;
			light.mat.y = y;
			light.mat.z = mat.z - 10;
			light.dir = ldir;
			light.generation = 4;
			light.lifetime = 1000;
			light.growth_rate = 50;
			light.player_spawned = true;
			CollisionBoxObject light_colbox = null;
			if (light.FindKid<CollisionBoxObject>(0, ref light_colbox))
				{
				light_colbox.SetFromAsset("player_lightning_colbox");
				}
		}
		/// <summary>
		/// Fires four bolts, then freezes the player for 1000 and stops the animation. Loop returns
		/// early while frozen, so the animation speed stays 0 until the Walking branch sets it
		/// again.
		/// </summary>
		public void ShootLightning()
		{
			FireLightning(MoveDir.Left);
			FireLightning(MoveDir.Right);
			FireLightning(MoveDir.Up);
			FireLightning(MoveDir.Down);
			prec.current_powerup = PowerUpType.None;
			Engine.sound.SoundPlay((uint)GameSoundChannels.PlayerSFX, "wizard_shoot_electricity", 0, Game.save_data.sfx_volume);
			frozen_timer = 1000;
			AnimationObject anim = null;
			FindKid<AnimationObject>(0, ref anim);
			if (anim != null)
				{
				anim.SetSpeed(0.0f);
				}
		}

		/// <summary>
		/// If the torch actor cannot be created, the power-up is kept.
		/// </summary>
		public void LightTorch()
		{
			GameObject obj;
			if (!Scene.CreateSceneActor("lit_torch", out obj))
				{
				return; // oh well..
				}
			SpriteObject torch = (SpriteObject)obj;
			torch.mat.Trans(center);
			torch.mat.z = 10;
			prec.current_powerup = PowerUpType.None;
			Engine.sound.SoundPlay((uint)GameSoundChannels.WeaponSFX, "torch_light", 0, Game.save_data.sfx_volume);
		}

		/// <summary>
		/// Neither shield method clears current_powerup, so the shield can be raised again on the
		/// next press. Clearing verboten_timer lifts any pending block on moves.
		/// </summary>
		public void PutUpSheild()
		{
			pre_sheild_image.Set(image);
			SetAnim("player_sheild_stand", false, true);
			prec.state = PlayerState.Sheilding;
			Engine.sound.SoundPlay((uint)GameSoundChannels.WeaponSFX, "put_up_sheild", 0, Game.save_data.sfx_volume);
			verboten_timer = 0;
		}

		/// <summary>
		/// Loop calls this when action is released while Sheilding. It restores the image saved by
		/// PutUpSheild and clears the animation.
		/// </summary>
		public void PutDownSheild()
		{
			image.Set(pre_sheild_image);

			AnimationObject anim = null;
			FindKid<AnimationObject>(0, ref anim);
			if (anim != null)
				{
				anim.ClearAnimation();
				}

			prec.state = PlayerState.Walking;
			Engine.sound.SoundPlay((uint)GameSoundChannels.WeaponSFX, "put_down_sheild", 0, Game.save_data.sfx_volume);
		}

		/// <summary>
		/// Spawns three clouds at y offsets of -4, 0 and +4 from mat.y, each with a random x jitter
		/// from Rand(-3, 3) and a random flip. It stops at the first failed spawn.
		/// </summary>
		public void SpawnTeleportCloud()
		{
			SpriteObject cloud = null;
			GameObject obj = null;
			for (int i = 0; i < 3; i++)
				{
				Scene.CreateSceneActor("teleport_cloud", out obj);
				if (obj == null)
					{
					break; // oh well...
					}
				cloud = (SpriteObject)obj;
				cloud.mat.Trans(mat.x, mat.y, mat.z + 5);
				cloud.mat.y = mat.y - 4 + i * 4;
				cloud.mat.x += Engine.random.Rand(-3, 3);
				cloud.image.flip_x = Engine.random.CoinFlip();
				}
		}

		/// <summary>
		/// Hides the player, disables collision and freezes them for 500. A later action press with
		/// the Teleport power-up calls StopTeleporting.
		/// </summary>
		public void StartTeleporting()
		{
			Engine.sound.SoundPlay((uint)GameSoundChannels.WeaponSFX, "wizard_appear", 0, Game.save_data.sfx_volume);
			hide = true;
			colbox.active = false;
			teleporting = true;
			SpawnTeleportCloud();
			frozen_timer = 500;
		}

		/// <summary>
		/// Visibility and collision return in Loop when teleport_timer reaches zero.
		/// </summary>
		public void StopTeleporting()
		{
			// Both timers count down together, so at 300 the player reappears and then stays
			// frozen for about 200 more.
			SpawnTeleportCloud();
			teleport_timer = 300;
			frozen_timer = 500;
			Engine.sound.SoundPlay((uint)GameSoundChannels.WeaponSFX, "wizard_appear", 0, Game.save_data.sfx_volume);
		}



		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);

			// Refreshed after base.Loop, so base.Loop never sees a record assigned in this frame.
			prec = Game.GetPlayerRecord(0);

			// dying skullduggery...
			if (prec.state == PlayerState.Dying)
				{
				// While dying, nothing else runs until fade_done is set. The fade triggers then
				// switch to fade_in, and the player respawns at entry_pos facing entry_dir,
				// visible and collidable, and carries on this frame. walk_animations must contain
				// entry_dir, because indexing a missing key throws.
				if (Engine.triggers.CheckTrigger("fade_done"))
					{
					Engine.triggers.ClearTrigger("fade_out");
					Engine.triggers.ClearTrigger("fade_done");
					Engine.triggers.SetTrigger("fade_in");
					prec.state = PlayerState.Walking;
					colbox.active = true;
					mat.Trans(prec.entry_pos);
					UpdateObjMatrix();
					face_dir = prec.entry_dir;
					SetAnim(walk_animations[face_dir]);
					hide = false;
					}
				else
					{
					return;
					}
				}


			// Each of these triggers halts the player for the frame before the timers are counted
			// down.
			if (Engine.triggers.CheckTrigger("player_pause"))
				{
				return;
				}
			if (Engine.triggers.CheckTrigger("fade_out"))
				{
				return;
				}
			if (Engine.triggers.CheckTrigger("paused"))
				{
				return;
				}
			if (Engine.triggers.CheckTrigger("save_error_on"))
				{
				return;
				}

			// timers...
			if (verboten_timer > 0)
				{
				verboten_timer -= (int)time_delta;
				}

			// Ending the teleport here also uses up the power-up.
			if (teleport_timer > 0)
				{
				teleport_timer -= (int)time_delta;
				if (teleport_timer <= 0)
					{
					hide = false;
					colbox.active = true;
					teleporting = false;
					prec.current_powerup = PowerUpType.None;
					teleport_timer = 0;
					}
				}

			if (frozen_timer > 0)
				{
				frozen_timer -= (int)time_delta;
				}



			// frozen!
			if (frozen_timer > 0)
				{
				// Frozen is tested after the decrement. For example, 500 with time_delta 16 leaves
				// 4 after 31 frames, and normal play resumes on the 32nd.
				mat.z = 20;
				UpdateObjMatrix();
				return;
				}

			if (ir == null)
				{
				ir = Engine.input.game_input.player_input[0];
				}

			switch (prec.state)
			{
				case PlayerState.Walking:
					// The animation runs only while a direction is held. face_dir prefers keys on
					// the current axis, falls back to perpendicular keys, and stays unchanged with
					// no input.
					UpdatePos(time_delta);

					AnimationObject a = null;
					FindKid<AnimationObject>(0, ref a);
					if (a != null)
					{
						if (ir.down.held > 0
							|| ir.up.held > 0
							|| ir.left.held > 0
							|| ir.right.held > 0)
						{
							a.SetSpeed(1);
						}
						else
						{
							a.SetSpeed(0);
						}
					}
					if (movement_axis == MovementAxis.Horz)
					{
						if (ir.left.held > 0)
						{
							face_dir = MoveDir.Left;
						}
						else if (ir.right.held > 0)
						{
							face_dir = MoveDir.Right;
						}
						else if (ir.down.held > 0)
						{
							face_dir = MoveDir.Down;
						}
						else if (ir.up.held > 0)
						{
							face_dir = MoveDir.Up;
						}
					}
					else
					{
						if (ir.down.held > 0)
						{
							face_dir = MoveDir.Down;
						}
						else if (ir.up.held > 0)
						{
							face_dir = MoveDir.Up;
						}
						else if (ir.left.held > 0)
						{
							face_dir = MoveDir.Left;
						}
						else if (ir.right.held > 0)
						{
							face_dir = MoveDir.Right;
						}
					}
					// walk_animations needs an entry for every direction face_dir can take.
					SetAnim(walk_animations[face_dir]);
					break;
				case PlayerState.Sheilding:
					// Releasing action drops the shield after this frame's movement.
					UpdatePos(time_delta);
					if (ir.down.held > 0
						|| ir.up.held > 0
						|| ir.left.held > 0
						|| ir.right.held > 0)
					{
						SetAnim("player_sheild_walk", true, false);
						AnimationObject anim = null;
						FindKid<AnimationObject>(0, ref anim);
						if (anim != null)
						{
							anim.SetSpeed(1);
						}
					}
					else
					{
						SetAnim("player_sheild_stand", false, false);
					}
					if (ir.action.held <= 0)
					{
						PutDownSheild();
					}
					break;
			}

			// Power-ups fire after movement. The shield case does nothing if the shield is already
			// up.
			if (ir.action.pressed > 0)
			{
				switch (prec.current_powerup)
				{
					case PowerUpType.None:
						break;
					case PowerUpType.Knife:
						ThrowKnife();
						break;
					case PowerUpType.Sheild:
						if (prec.state != PlayerState.Sheilding)
							{
							PutUpSheild();
							}
						break;
					case PowerUpType.Torch:
						LightTorch();
						break;
					case PowerUpType.Fireball:
						ThrowFireball();
						break;
					case PowerUpType.Lightning:
						ShootLightning();
						break;
					case PowerUpType.Teleport:
						// Each action press toggles between starting and stopping the teleport.
						if (teleporting)
						{
							StopTeleporting();
						}
						else
						{
							StartTeleporting();
						}
						break;
					default:
						break;
				}
			}
		}

	}
}
