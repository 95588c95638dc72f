/*
 * Holds a maze monster's heading, speed, death flag and a direction buffer sized to
 * MoveDir.Dir_Count. Its Loop only sets draw depth after base.Loop: -10 when dead and 20
 * otherwise. TurnAround and TurnAwayFrom are the only methods here that rewrite dir.
 */
namespace aldeTor.GameObjects
{
	using aldeTor.Assets;
	using aldeTor.Input;
	using aldeTor.Mathematics;
	using aldeTor.Scenes;

	public class MonsterObject : GameSpriteObject
	{
		public MoveDir dir;
		public float speed;

		public bool is_dead;

		public MoveDir[] available_dirs;
		public int available_dirs_count;
		public iVec2 last_turn_map_pos;

		public MonsterObject()
			: base()
		{
			available_dirs = new MoveDir[(int)MoveDir.Dir_Count];
			available_dirs_count = 0;
			is_dead = false;
			last_turn_map_pos = new iVec2();
		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);
			if (is_dead)
			{
				mat.z = -10;
			}
			else
			{
				mat.z = 20;
			}
		}

		public void TurnAround()
		{
			switch (dir)
			{
				case MoveDir.Left: dir = MoveDir.Right; break;
				case MoveDir.Right: dir = MoveDir.Left; break;
				case MoveDir.Down: dir = MoveDir.Up; break;
				case MoveDir.Up: dir = MoveDir.Down; break;
			}
		}

		/// <summary>
		/// Reverses only when pos lies ahead on the current heading, with y growing upward. For
		/// example, heading Down with pos.y below center.y turns the monster Up, while a pos behind
		/// or level with it leaves dir unchanged.
		/// </summary>
		public void TurnAwayFrom(Vec3 pos)
		{
			switch (dir)
			{
				case MoveDir.Left:
					if (pos.x < center.x)
					{
						dir = MoveDir.Right;
					}
					break;
				case MoveDir.Right:
					if (pos.x > center.x)
					{
						dir = MoveDir.Left;
					}
					break;
				case MoveDir.Down:
					if (pos.y < center.y)
					{
						dir = MoveDir.Up;
					}
					break;
				case MoveDir.Up:
					if (pos.y > center.y)
					{
						dir = MoveDir.Down;
					}
					break;
			}
		}

	}
}
