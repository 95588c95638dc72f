/*
 * Point light that grows its falloff radius from 10 to 100 over the first 300 of time_delta, then
 * holds it, while cycling through four intensities held for a few random steps each.
 */
using System;

using aldeTor;
using aldeTor.Mathematics;

namespace aldeTor.GameObjects
{
	public class TorchPointLightObject:PointLightObject
	{
		public static float[] intensities=new float[]{0.9f,0.95f,0.91f,0.94f};
		public static int intensities_count=4;

		float start_radius;
		float end_radius;
		int appear_time;
		int appear_timer;

		int hold_timer;
		int intensity;

		public TorchPointLightObject()
			: base()
		{
			start_radius = 10;
			end_radius = 100;
			appear_time = 300;
			appear_timer = appear_time;
		}

		public override void Loop(uint time_delta)
		{
			base.Loop(time_delta);

			//appear logic
			if (appear_timer>0)
			{
				appear_timer-=(int)time_delta;
				appear_timer=Math.Max(appear_timer,0);
				// Mix falls from 1 to 0 as the timer drains, e.g. 150 left gives 0.5; at 0 the
				// else branch fixes the radius at end_radius.
				float mix = (float)appear_timer/(float)appear_time;
				falloff_radius = Helpers.MathHelpers.LinearInterp(this.end_radius,this.start_radius, mix);
			}
			else
			{
				falloff_radius = end_radius;
			}

			hold_timer -= (int)time_delta;
			if (hold_timer<0)
			{
				// Each intensity is held for 40 to 65 ms; hold_timer starts at 0, so the first
				// frame already steps.
				hold_timer = 40 +5*Engine.random.RandSmall(0, 6);
				//next intensity
				intensity = (intensity + 1) % intensities_count;
				// Intensity wraps around the four-entry table, so the flicker repeats in a fixed
				// order.
				this.diffuse.intensity = intensities[intensity];
				diffuse.bake();
			}
		}
	}
}
