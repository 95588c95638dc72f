/*
 * Adds a render script routine that draws one frame in deferred 2D passes. Scene models on the
 * main layer go into the diffuse target with depth testing, and the default light group is drawn
 * into the lightbuffer. A post0 pass then draws a list of named targets into final, the ui layer
 * is drawn on top, and post1 draws final to the framebuffer. The debug layer is added last when
 * Engine.debug is set, and the routine returns Exit.
 */
using GamePlay;

using aldeTor.Scripting;
using aldeTor.Render;
using aldeTor;


namespace aldeTor.Scripting
{
	public class GameRenderScriptEngine : RenderScriptEngine
	{
		//------------------------------------------------------------------------------------------------------
		private string [] final = new string []
		{
			"final",
		};

		//------------------------------------------------------------------------------------------------------
		private string [] rndrtgtsa = new string []
		{
			"diffuse",
			"diffuse",
			"lightbuffer",
			"lights",
		};

		//------------------------------------------------------------------------------------------------------
		private string [] rndrtgtsb = new string []
		{
			"final",
			"final",
		};

		//------------------------------------------------------------------------------------------------------
		public eScriptReturnCode deferred2d_sans_normals_loop(ScriptInstructionState instruction_state, ref uint elapsed_time, string [] args)
		{
			 //Set diffuse as the render endpoint
			Engine.render.SetRenderTarget("diffuse", diff);
			Engine.render.SetDepthMode( DepthTestMode.LEqual, true );  //GL_LEQUAL
			Engine.render.ClearColorBuffer(0,0,0,0);
			Engine.render.SetShader("model0");
			Engine.render.SetBlendMode( BlendMode.None );
			Engine.render.SetRenderLayer("main");
			Engine.render.DrawRenderList("main");

			// Depth testing is turned off for every pass after the main scene models.
			Engine.render.SetDepthMode( DepthTestMode.None, false );

			 //Set lightbuffer as the render endpoint
			Engine.render.SetRenderTarget("lightbuffer", null);
			Engine.render.ClearColorBuffer(0,0,0,0);
			Engine.render.DrawLightGroup("default");

			//Set final as the render endpoint
			Engine.render.SetRenderTarget("final", final);
			Engine.render.SetBlendMode( BlendMode.None );
			Engine.render.SetShader("post0");
			// Inputs are passed in list order: diffuse twice, lightbuffer, then lights.
			Engine.render.DrawRenderTargets( rndrtgtsa );

			Engine.render.SetShader("model0");
			Engine.render.SetRenderLayer("ui");
			// The ui layer lands on final after post0 has run, so post0 never sees it but post1
			// does.
			Engine.render.DrawRenderList("main");

			//Set framebuffer as the render endpoint
			Engine.render.SetRenderTarget("framebuffer", null);
			Engine.render.SetShader("post1");
			Engine.render.DrawRenderTargets( rndrtgtsb );

			// Debug draws go straight to the framebuffer after post1, so no post shader touches
			// them.
			if (Engine.debug)
			{
				Engine.render.SetShader("model0");
				Engine.render.SetRenderLayer("debug");
				Engine.render.DrawRenderList("main");
			}

			return eScriptReturnCode.Exit;
		}	
	}
}
