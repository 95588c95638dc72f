using aldeTor;
using aldeTor.Mathematics;

namespace aldeTor.GameObjects
{
	/// <summary>
	/// Point light that dies when its associated GameSpriteObject dies
	/// </summary>
	public class LightningLightObject:GamePointLightObject
	{
		public static float[] intensities=new float[]{0.9f,1.1f,1.0f,1.2f};
		public static int intensities_count=4;
		/// <summary>
		/// Radius and intensity tables are both 4 long and advance together, so they stay paired.
		/// </summary>
		public static int[] radii=new int[]{15,17,14,16};
		public static int radii_count=4;


		int hold_timer;
		int intensity;
		int radius;

		public LightningLightObject()
			: base()
		{
		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);

			hold_timer -= (int)time_delta;
			if (hold_timer<0)
			{
				// Steps slightly faster than the torch, 35 to 60 ms per level.
				hold_timer = 35 +5*Engine.random.RandSmall(0, 6);
				//next intensity
				intensity = (intensity + 1) % intensities_count;
				radius = (radius + 1) % radii_count;
				falloff_radius = radii[radius];
				this.diffuse.intensity = intensities[intensity];
				diffuse.bake();
			}
		}
	}
}
