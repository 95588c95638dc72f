using aldeTor;
using aldeTor.Mathematics;

namespace aldeTor.GameObjects
{
	/// <summary>
	/// Point light that dies when its associated GameSpriteObject dies
	/// </summary>
	public class GamePointLightObject:PointLightObject
	{
		public uint game_sprite_id;

		public GamePointLightObject()
			: base()
		{
		}

		/// <summary>
		/// Base Loop runs first, then the light kills itself once no object with game_sprite_id
		/// exists.
		/// </summary>
		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);
			GameObject sprite_obj=null;
			if (!GameObject.FindObject<GameObject>(game_sprite_id, ref sprite_obj))
			{
				//our gamespriteobject that we're attached to died
				Kill();
			}
		}
	}
}
