using System.Collections.Generic;
using aldeTor.Assets;
using aldeTor.GameObjects;
using aldeTor.Mathematics;
using OpenTK;
using OpenTK.Input;
using OpenTK.Graphics.OpenGL;

namespace aldeTor.Render
{
	/// <summary>
	/// Light groups to render with, such as for indoors and outdoors.
	/// Specifics of lightgroup type are set when batch's added, as the 
	/// batch object's area of influence is tested for light inclusion.
	/// </summary>
	public class LightGroup
	{
		/// <summary>
		/// Name of light group, for identification purposes.
		/// </summary>
		public string name;

		/// <summary>
		/// LightGroup nodes.
		/// </summary>
		public List<LightGroupNode> nodes;

		private int total_nodes;
		private int active_nodes;

		// Method used to activate, sort, cull the lights within this group.
		// Lights are assumed to be in world/unit space, thus their world
		// positions are transformed by camera's view matrix to find their camera
		// position.

		private Vec3 ambient;

		/// <summary>
		/// Passes accumulate under additive blending in this order: ambient clear, point lights
		/// without shadows in one batch, shadowed point lights one at a time, spot lights the same
		/// way, then directional lights. Shadowed lights are drawn singly because each one
		/// overwrites the shared shadow map texture.
		/// </summary>
		private void hw_render(aldeTor.GameObjects.CameraObject camera)
		{
			int i;
			LightGroupNode node;
			aldeTor.Render.RenderListNode shadmap_caster;


			RenderOptions_Deferred2d _options;

			_options = Engine.render.active_render_layer.deferred2d_options;

			// Find the 'ambient' total from all light nodes from this group
			// and clear with that color.

			if (ambient == null)
				ambient = new Vec3(0.0f);

			ambient.Set(0.0f, 0.0f, 0.0f);

			// determine sum total of ambient light to clear between
			for (i = 0; i < this.active_nodes; i++)
			{
				node = this.nodes[i];

				if (node.culled)
					continue;

				if (node.type == LightGroupNodeType.Ambient)
				{
					// scale by same factor that diffuse will be multiplied by at end...
					ambient.AddMult(node.ambient, 1.0f / _options.lightscale);
				}
			}


			// Worked example: with lightscale 2, two ambient lights of 0.3 each sum to 0.3 after
			// scaling, and the buffer is cleared to 0.3. Alpha is cleared to 0.
			GL.ClearColor(ambient.r, ambient.g, ambient.b, 0.0f);
			GL.Clear(ClearBufferMask.ColorBufferBit);

			// When a normals target is named, its surface is bound on texture unit 0 for the light
			// shaders, and alpha is replaced rather than added.
			if (string.IsNullOrEmpty(_options.normals_rendertarget) == false)
			{
				int _index = Engine.render.render_targets[_options.normals_rendertarget].GetSurfaceIndex(_options.normals_surface);

				GL.ActiveTexture(TextureUnit.Texture0);
				GL.BindTexture(TextureTarget.Texture2D, Engine.render.render_targets[_options.normals_rendertarget].surfaces[_index].texgen);

				Engine.render.SetBlendMode(BlendMode.AddRGB_ReplaceA);
			}
			else
				Engine.render.SetBlendMode(BlendMode.Add);

			Engine.render.SetShader("light2");
			Engine.render.active_shader.SetCamera(camera);

			Engine.render.light_batch.Clear();
			for (i = 0; i < this.active_nodes; i++)
			{
				node = this.nodes[i];

				if (node.culled)
					continue;

				// Shadow casters are left out here and drawn in the light3 pass.
				if (node.shadcast)
					continue;

				if (node.type != LightGroupNodeType.Point)
					continue;

				Engine.render.light_batch.AddPointLight2D(node);
			}
			Engine.render.light_batch.Draw();


			// for shad-casting, sample all relevant 2d tile map renderlist nodes,
			// and create a temporary baked shadmap texture...

			shadmap_caster = null;
			// Only the first shadow-casting tile map in the "main" list is used, so any other tile
			// maps cast no shadows.
			for (int j = 0; j < Engine.render.active_render_layer.render_lists["main"].active_nodes; j++)
			{
				RenderListNode _node = Engine.render.active_render_layer.render_lists["main"].nodes[j];

				if (_node.render_properties.shadow_cast == false)
					continue;

				if (_node.type != RenderListNodeType.TileMap)
					continue;

				shadmap_caster = _node;
				break;
			}

			Engine.render.SetShader("light3");
			Engine.render.active_shader.SetCamera(camera);

			Engine.render.light_batch.Clear();
			for (i = 0; i < this.active_nodes; i++)
			{
				node = this.nodes[i];

				if (node.culled)
					continue;

				if (node.shadcast == false)
					continue;

				if (node.type != LightGroupNodeType.Point)
					continue;

				// build shadmap
				if (shadmap_caster != null)
				{
					Engine.timers.render_shadmaps.Start(); // << -- running total of shadmap render time
					RenderListNode.BuildPointLightShadMap2d(node, shadmap_caster, Engine.render.shadmap_bytes);

					GL.ActiveTexture(TextureUnit.Texture1);
					GL.BindTexture(TextureTarget.Texture2D, Engine.render.shadmap_tex.texgen);

					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (float)All.Linear);
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (float)All.Linear);
					// The map is a one-row R8 texture whose width is the byte array length, so 512
					// bytes give a 512 x 1 texture. Linear filtering blends neighbouring samples.
					GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.R8, Engine.render.shadmap_bytes.GetLength(0), 1, 0, PixelFormat.Red, PixelType.UnsignedByte, Engine.render.shadmap_bytes);

					Engine.timers.render_shadmaps.Stop();
				}

				Engine.render.light_batch.AddPointLight2D(node);
				// Drawn right away, before the next light replaces the shadow map.
				Engine.render.light_batch.Draw();
			}



			// SPOT LIGHTS
			Engine.render.SetShader("spotlight2");
			Engine.render.active_shader.SetCamera(camera);

			Engine.render.spotlight_batch.Clear();
			for (i = 0; i < this.active_nodes; i++)
			{
				node = this.nodes[i];

				if (node.culled)
					continue;

				if (node.shadcast)
					continue;

				if (node.type != LightGroupNodeType.Spot)
					continue;

				Engine.render.spotlight_batch.AddSpotLight2D(node);
			}
			Engine.render.spotlight_batch.Draw();



			// SPOT / SHAD
			// for shad-casting, sample all relevant 2d tile map renderlist nodes,
			// and create a temporary baked shadmap texture...

			Engine.render.SetShader("spotlight3");
			Engine.render.active_shader.SetCamera(camera);

			Engine.render.spotlight_batch.Clear();
			for (i = 0; i < this.active_nodes; i++)
			{
				node = this.nodes[i];

				if (node.culled)
					continue;

				if (node.shadcast == false)
					continue;

				if (node.type != LightGroupNodeType.Spot)
					continue;

				// build shadmap
				if (shadmap_caster != null)
				{
					Engine.timers.render_shadmaps.Start(); // << -- running total of shadmap render time
					// Spot lights use the same point-light shadow builder.
					RenderListNode.BuildPointLightShadMap2d(node, shadmap_caster, Engine.render.shadmap_bytes);

					GL.ActiveTexture(TextureUnit.Texture1);
					GL.BindTexture(TextureTarget.Texture2D, Engine.render.shadmap_tex.texgen);

					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, (float)All.Linear);
					GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, (float)All.Linear);
					GL.TexImage2D(TextureTarget.Texture2D, 0, PixelInternalFormat.R8, Engine.render.shadmap_bytes.GetLength(0), 1, 0, PixelFormat.Red, PixelType.UnsignedByte, Engine.render.shadmap_bytes);


					Engine.timers.render_shadmaps.Stop();
				}

				Engine.render.spotlight_batch.AddSpotLight2D(node);
				Engine.render.spotlight_batch.Draw();
			}


			// This shader gets no SetCamera call. AddDirLight2D receives the camera instead.
			Engine.render.SetShader("dirlight0");

			Engine.render.light_batch.Clear();
			for (i = 0; i < this.active_nodes; i++)
			{
				node = this.nodes[i];

				if (node.culled)
					continue;

				if (node.type != LightGroupNodeType.Directional)
					continue;

				Engine.render.light_batch.AddDirLight2D(camera, node);
				Engine.render.light_batch.Draw();
			}

			Engine.render.SetBlendMode(BlendMode.None);

			// reset clear color to black, assuming no-one will need a non-black clear color...
			// if that were the case, it'd just be a matter of managing this value within
			// the render object itself...
			GL.ClearColor(0.0f, 0.0f, 0.0f, 0.0f);
		}



		/// <summary>
		/// (CTOR)
		/// </summary>
		public LightGroup()
		{
			name = "";
			nodes = new List<LightGroupNode>();
			total_nodes = 0;
			active_nodes = 0;
		}


		/// <summary>
		/// Clears the render list (does not remove node storage data, just resets tallys, etc)
		/// </summary>
		public void Clear()
		{
			active_nodes = 0;
		}


		/// <summary>
		/// Purges all nodes and purges storage.
		/// </summary>
		public void Purge()
		{
			active_nodes = 0;
			total_nodes = 0;
			nodes.Clear();
		}



		/// <summary>
		/// Sort and cull the nodes within the group.
		/// </summary>
		public void SortAndCull(aldeTor.GameObjects.CameraObject camera)
		{
			LightGroupNode node;

			// cull
			for (int i = 0; i < this.active_nodes; i++)
			{
				node = this.nodes[i];

				// initialize
				node.culled = false;

				// Floor changes the stored position in place.
				if (camera.force_int_trans)
					node.position.Floor();

				camera.view_matrix.Mult(node.position, ref node.cam_pos);

				// Only point lights are culled. Spot, ambient and directional nodes are never
				// culled here.
				if (node.type == LightGroupNodeType.Point)
				{
					node.culled = camera.CullTest(node.cam_pos, node.falloff_radius);
				}
			}
		}


		/// <summary>
		/// Adds a light to the group.
		/// </summary>
		/// <param name="light_object"></param>
		public void Add(LightObject light_object)
		{
			// Nodes are reused like in RenderList, and storage grows only when every node is
			// active.
			if (total_nodes <= active_nodes)
			{
				this.nodes.Add(new LightGroupNode());
				total_nodes++;
			}

			this.nodes[active_nodes].Setup(light_object);
			this.active_nodes++;
		}



		/// <summary>
		/// First, clears the list, then adds lights to the listed current targets,
		/// then flags their location from world space to screen space, then renders 
		/// the lightnodes to the active framebuffer.
		/// </summary>
		/// <param name="camera"></param>
		public void Render(aldeTor.GameObjects.CameraObject camera)
		{
			// assume nothing to do
			if (camera == null)
				return;

			// Culling runs on every render, so the culled flags always match the current camera.
			this.SortAndCull(camera);

			this.hw_render(camera);
		}


	}
}
