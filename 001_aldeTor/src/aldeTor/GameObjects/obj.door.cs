/*
 * Shows a maze door in the first player's maze style and opens it once that player holds at least
 * one key. Opening replaces the map tile at map_pos with a horizontal exit tile when face_dir is
 * Left or Right, or a vertical one when it is Up or Down. Every frame the door's image is picked
 * from the open or closed set according to open.
 */
namespace aldeTor.GameObjects
{
	using GamePlay;
	using aldeTor.Assets;
	using aldeTor.Mathematics;

	public class DoorObject : GameSpriteObject
	{
		public iVec2 map_pos;
		public MoveDir face_dir;
		public bool open;

		public DoorObject()
			: base()
		{
			map_pos = new iVec2();
		}

		public override void Loop(uint time_delta)
		{
			PlayerRecord prec = Game.GetPlayerRecord(0);
			// The spritesheet is set only while updates is zero, and before base.Loop runs.
			if (updates == 0)
			{
				SetSpriteSheet(prec.maze_material.door_spritesheet);
			}
			base.Loop(time_delta);
			if (prec.keys > 0
				&& !open)
			{
				open = true;
				image.Set(prec.maze_material.open_doors[face_dir]);
				switch (face_dir)
				{
					case MoveDir.Left:
					case MoveDir.Right:
						map.tilemap_asset.map.SetTile(map_pos.x, map_pos.y, prec.maze_material.exit_horz);
						break;
					case MoveDir.Up:
					case MoveDir.Down:
						map.tilemap_asset.map.SetTile(map_pos.x, map_pos.y, prec.maze_material.exit_vert);
						break;
				}
			}
			mat.z = 50;
			if (open)
			{
				image.Set(prec.maze_material.open_doors[face_dir]);
			}
			else
			{
				image.Set(prec.maze_material.closed_doors[face_dir]);
			}
		}

	}
}
