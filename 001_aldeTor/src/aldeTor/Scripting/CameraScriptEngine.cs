using System;

using aldeTor;
using aldeTor.GameObjects;
using aldeTor.Scripting;
using aldeTor.Scenes;
using aldeTor.Input;

namespace aldeTor.Scripting
{
	public class CameraScriptEngine : GameScriptEngine
	{
		OrthoCameraObject camera;
		SpriteObject player;
		TileMapObject map;
		VelocityObject velobj;
		PlayerInputRecord ir;

		bool lock_top;

		public eScriptReturnCode follow_player(ScriptInstructionState instruction_state, ref uint elapsed_time, String[] args)
		{
			if (parent_object == null)
			{
				return eScriptReturnCode.Wait;
			}

			// Lookups run on the first loop, and again until the map and the player are found;
			// player and velobj are then reused on later loops.
			if (instruction_state.loops == 0 || map == null || player == null)
			{
				ir = Engine.input.game_input.player_input[0];
				camera = (OrthoCameraObject)parent_object;
				parent_object.FindKid<VelocityObject>(0, ref velobj);

				if (velobj == null)
				{
					return eScriptReturnCode.NextInstruction;
				}

				map = null;
				player = null;
				Scene.FindSceneActor<SpriteObject>("player", ref player);
				Scene.FindSceneActor<TileMapObject>("map", ref map);

				if (map == null)
				{
					return eScriptReturnCode.Wait;
				}

				if (player == null)
				{
					return eScriptReturnCode.Wait;
				}

				if (args.GetLength(0) > 0)
				{
					if (args[0].Equals("lock_top") == true)
					{
						lock_top = true;
					}
					else
					{
						lock_top = false;
					}
				}
			}

			// do a map lookup just in case it isn't ready on startup
			Scene.FindSceneActor<TileMapObject>("map", ref map);

			if (map == null)
			{
				return eScriptReturnCode.Wait;
			}

			float x = (float)Math.Floor(player.center.x);
			float y = (float)Math.Floor(player.center.y);

			velobj.trans.val.x = (float)Math.Floor(velobj.trans.val.x);

			// Keeps the camera within a twentieth of the view width of the player, floored to
			// whole pixels.
			float width = (camera.right - camera.left) / 20f;
			width = (float)Math.Floor(width);
			velobj.trans.val.x = Math.Min(x + width, velobj.trans.val.x);
			velobj.trans.val.x = Math.Max(x - width, velobj.trans.val.x);

			velobj.trans.val.y = (float)Math.Floor(velobj.trans.val.y);

			float height = (camera.top - camera.bottom) / 20f;
			height = (float)Math.Floor(height);

			velobj.trans.val.y = Math.Min(y + height, velobj.trans.val.y);
			velobj.trans.val.y = Math.Max(y - height, velobj.trans.val.y);

			float cam_left = camera.left;
			float cam_right = camera.right;

			// Each padding level narrows the usable view by 16 units per side before the map
			// clamps.
			cam_left += (GamePlay.Game.save_data.border_pad * 16f);
			cam_right -= (GamePlay.Game.save_data.border_pad * 16f);

			float view_width = cam_right - cam_left;
			float map_width = map.bounding_box.right - map.bounding_box.left;
			// A map narrower than the view is centred instead of clamped.
			if (view_width <= map_width)
			{
				// make sure we don't go over/under the map limits sideways
				velobj.trans.val.x = Math.Max(velobj.trans.val.x, map.bounding_box.left - cam_left);

				velobj.trans.val.x = Math.Min(velobj.trans.val.x, map.bounding_box.right - cam_right);
			}
			else
			{
				// center the bounding box
				velobj.trans.val.x = map.bounding_box.left + (map_width / 2f);
			}

			float view_height = camera.top - camera.bottom;
			float map_height = map.bounding_box.top - map.bounding_box.bottom;
			
			float bottom_offset_px = 0f; // no offset
			// let's not have offsets at all for now

			if (view_height <= map_height)
			{
				// make sure we don't go over/under the map limits
				// <offset signals the trigger to exit the screen early>
				velobj.trans.val.y = Math.Max(velobj.trans.val.y, map.bounding_box.bottom - camera.bottom + bottom_offset_px);

				// The top edge is clamped only with the "lock_top" argument; the bottom always is.
				if (lock_top == true)
				{
					velobj.trans.val.y = Math.Min(velobj.trans.val.y, map.bounding_box.top - camera.top - bottom_offset_px);
				}
			}
			else
			{
				// center the bounding box
				velobj.trans.val.y = map.bounding_box.bottom + (map_height / 2f);
			}

			// debug, adjust the camera zoom level
			if (aldeTor.Engine.debug == true)
			{
				if (aldeTor.Engine.input.hw_input.keyboard.keys[(uint)KeyCode.Alpha3].held > 0)
				{
					camera.left *= 1.01f;
					camera.right *= 1.01f;
					camera.top *= 1.01f;
					camera.bottom *= 1.01f;
				}

				if (aldeTor.Engine.input.hw_input.keyboard.keys[(uint)KeyCode.Alpha1].held > 0)
				{
					camera.left *= 0.99f;
					camera.right *= 0.99f;
					camera.top *= 0.99f;
					camera.bottom *= 0.99f;
				}
			}

			return eScriptReturnCode.Wait;
		}
	}
}
