/*
 * Post-effect shader program that scales the image to hold a fixed target aspect. Use computes x
 * and y multipliers from the active render target's size and the keep_aspect video setting, then
 * hw_use uploads them, with z fixed at 1.0, as the uAspectAndBrightness uniform.
 */
using aldeTor.Render;
using aldeTor.Mathematics;
using aldeTor.GameObjects;
using aldeTor.Helpers;


namespace aldeTor.Shader
{
	public class GamePostFxShaderProgram : ShaderProgram
	{
		private	float	x_aspect_mult;
		private	float	y_aspect_mult;

		//--------------------------------------------------------------------------------------------------------------
		private void hw_use()
		{
			uAspectAndBrightness.x = this.x_aspect_mult;
			uAspectAndBrightness.y = this.y_aspect_mult;
			uAspectAndBrightness.z = 1.0f;
			SetUniform("uAspectAndBrightness", uAspectAndBrightness);
		}

		//--------------------------------------------------------------------------------------------------------------
		private Vec3	uAspectAndBrightness = new Vec3();

		//--------------------------------------------------------------------------------------------------------------
		private float	target_aspect = (1.7647059f);

		//--------------------------------------------------------------------------------------------------------------
		public GamePostFxShaderProgram()
		{
		}

		//--------------------------------------------------------------------------------------------------------------
		public override void Use()
		{
			base.Use();

			// Without an active render target the uniform is not uploaded, though base.Use has
			// already run.
			if (Engine.render.active_render_target == null) return;

			RenderTarget	active_target = Engine.render.active_render_target;

			if (GamePlay.Game.video_settings.keep_aspect)
			{
				float	active_aspect = ((float)active_target.width / (float)active_target.height);

				// Wider targets shrink x, narrower ones shrink y. A 1920x1080 target (1.7778)
				// gives x = 1.7647059/1.7778 ≈ 0.993; a 4:3 target (1.3333) gives y ≈ 0.756.
				if (active_aspect > this.target_aspect)
				{
					this.y_aspect_mult = (1.0f);
					this.x_aspect_mult = (this.target_aspect / active_aspect);
				}
				else
				{
					this.x_aspect_mult = (1.0f);
					this.y_aspect_mult = (active_aspect / this.target_aspect);
				}
			}
			else
			{
				// With keep_aspect off both multipliers are left at 1.
				this.x_aspect_mult = (1.0f);
				this.y_aspect_mult = (1.0f);
			}

			hw_use();
		}
	}
}
