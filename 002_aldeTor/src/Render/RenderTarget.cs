/*
 * Wraps an OpenGL framebuffer with up to eight colour texture surfaces and an optional depth
 * texture. Initialize fills in the screen size where width or height is zero and clamps the
 * surface count. It then calls hw_initialize, which creates the textures, attaches them to a new
 * framebuffer object and checks that the framebuffer is complete. The Use overloads turn surface
 * names into indices and pick which colour attachments receive drawing. A target that is not
 * offscreen only takes the screen size and binds its fbo value, with no textures. Initialize must
 * run before Use, since draw_buffers is allocated there.
 */
using System;
using System.Collections.Generic;

using OpenTK.Graphics.OpenGL;

using aldeTor.Assets;

namespace aldeTor.Render
{
	public class RenderTarget
	{
		public int rtgen;

		public int fbo;

		private DrawBuffersEnum[] draw_buffers;

		/// <summary>
		/// Sets the size of surface_formats, surface_names and use_surfaces; Initialize lowers
		/// surface_count to this limit.
		/// </summary>
		private const int MaxSurfaces = 8;

		public bool offscreen;

		public string name;

		public int width;

		public int height;

		public int surface_count;

		public RenderTargetFormat[] surface_formats = new RenderTargetFormat[MaxSurfaces];

		public string[] surface_names = new string[MaxSurfaces];

		public bool has_depth;

		public RenderTargetFormat depth_format;

		/// <summary>
		/// Applied to each colour surface only; the depth buffer texture is not given these modes.
		/// </summary>
		public aldeTor.Assets.dornenoTextureFilterMode filter_mode;

		public aldeTor.Assets.dornenoTextureWrapMode wrap_mode;

		public List<TextureAsset> surfaces;

		public TextureAsset depth_buffer;

		/// <summary>
		/// Formats with no case fall back to Rgba; for example Depth24 becomes DepthComponent24 and
		/// Rgb16f becomes Rgb16f.
		/// </summary>
		private PixelInternalFormat RenderTargetFormatToInternalFormat( RenderTargetFormat format )
		{
			PixelInternalFormat result = OpenTK.Graphics.OpenGL.PixelInternalFormat.Rgba;

			switch (format)
			{
				case RenderTargetFormat.R8:
					result = PixelInternalFormat.R8;
					break;

				case RenderTargetFormat.Rg8:
					result = PixelInternalFormat.Rg8;
					break;

				case RenderTargetFormat.Rgb8:
					result = PixelInternalFormat.Rgb8;
					break;

				case RenderTargetFormat.Rgba8:
					result = PixelInternalFormat.Rgba8;
					break;

				case RenderTargetFormat.R16:
					result = PixelInternalFormat.R16;
					break;

				case RenderTargetFormat.Rg16:
					result = PixelInternalFormat.Rg16;
					break;

				case RenderTargetFormat.Rgb16:
					result = PixelInternalFormat.Rgb16;
					break;

				case RenderTargetFormat.Rgba16:
					result = PixelInternalFormat.Rgba16;
					break;

				case RenderTargetFormat.R16f:
					result = PixelInternalFormat.R16f;
					break;

				case RenderTargetFormat.Rg16f:
					result = PixelInternalFormat.Rg16f;
					break;

				case RenderTargetFormat.Rgb16f:
					result = PixelInternalFormat.Rgb16f;
					break;

				case RenderTargetFormat.Rgba16f:
					result = PixelInternalFormat.Rgba16f;
					break;

				case RenderTargetFormat.Depth16:
					result = PixelInternalFormat.DepthComponent16;
					break;

				case RenderTargetFormat.Depth24:
					result = PixelInternalFormat.DepthComponent24;
					break;
			}

			return result;
		}


		// platform dependent initialization
		private void hw_initialize()
		{
			Engine.DebugConsoleWriteLine("");
			Engine.DebugConsoleWriteLine("Initng render target: " + this.name);

			// create the framebuffer and it's texture buffer surfaces...

			if (this.offscreen == false)
			{
				// A screen target always takes the current screen size, replacing any width or
				// height that was set before.
				this.width = Engine.ScreenWidth;
				this.height = Engine.ScreenHeight;

				Engine.DebugConsoleWriteLine("FB Details: Name    = " + this.name);
				Engine.DebugConsoleWriteLine("FB Details: Offscrn = " + this.offscreen.ToString());
				Engine.DebugConsoleWriteLine("FB Details: Size    = " + this.width.ToString() + "x" + this.height.ToString());
				return;
			}


			/// COLOR SURFACES
			surfaces = new List<TextureAsset>();
			int i;
			TextureAsset surface;

			for (i = 0; i < this.surface_count; i++)
			{
				surface = new TextureAsset();

				surface.src_filename = "";
				surface.width = this.width;
				surface.height = this.height;
				surface.filter_mode = this.filter_mode;
				surface.wrap_mode = this.wrap_mode;
				surface.format = RenderTargetFormatToInternalFormat(this.surface_formats[i]);
				// GetSurfaceIndex rebuilds this same pattern to find a surface; target "gbuf" with
				// surface "normals" gives "rt.gbuf.normals".
				surface.name = "rt." + name + "." + this.surface_names[i];

				Engine.DebugConsoleWriteLine("Initng render surface: " + i.ToString() + ", " + surface.name);

				surface.Initialize();

				surfaces.Add(surface);
				// Only the colour surfaces are registered with the engine's assets; the depth
				// buffer is not.
				Engine.assets.Add(surface);
			}

			/// DEPTH BUFFER
			if (has_depth)
			{
				depth_buffer = new TextureAsset();

				depth_buffer.width = this.width;
				depth_buffer.height = this.height;
				depth_buffer.format = RenderTargetFormatToInternalFormat(this.depth_format);
				depth_buffer.src_filename = "";
				depth_buffer.name = "rt." + name + ".depth";

				Engine.DebugConsoleWriteLine("Initng depth buffer: " + depth_buffer.name);

				depth_buffer.Initialize();
			}


			/// FRAMEBUFFER OBJECT
			GL.GenFramebuffers(1, out this.fbo);
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, this.fbo);


			/// ATTACH RESOURCES

			Engine.DebugConsoleWriteLine("FB Details: Name    = " + this.name);
			Engine.DebugConsoleWriteLine("FB Details: Offscrn = " + this.offscreen.ToString());
			Engine.DebugConsoleWriteLine("FB Details: Depth   = " + this.has_depth.ToString());
			Engine.DebugConsoleWriteLine("FB Details: Size    = " + this.width.ToString() + "x" + this.height.ToString());
			Engine.DebugConsoleWriteLine("FB Details: FBO     = " + this.fbo.ToString());

			for (i = 0; i < this.surface_count; i++)
			{
				// Surface i goes to ColorAttachment0 + i, so a list index is also an attachment
				// offset, which hw_use relies on.
				GL.FramebufferTexture2D(
					FramebufferTarget.Framebuffer,
					FramebufferAttachment.ColorAttachment0 + i,
					TextureTarget.Texture2D,
					surfaces[i].texgen,
					0
					);

				Engine.DebugConsoleWriteLine("FB Details: Surf = " + i.ToString() + ", Texgen = " + surfaces[i].texgen.ToString());
			}

			if (has_depth)
			{
				GL.FramebufferTexture2D(
					FramebufferTarget.Framebuffer,
					FramebufferAttachment.DepthAttachment,
					TextureTarget.Texture2D,
					depth_buffer.texgen,
					0
					);

				Engine.DebugConsoleWriteLine("FB Details: Dpth = Texgen = " + depth_buffer.texgen.ToString());
			}

			// If the status is incomplete, the framebuffer is deleted and fbo set to 0, and later
			// Use calls then bind the default framebuffer.
			FramebufferErrorCode status = GL.CheckFramebufferStatus(FramebufferTarget.Framebuffer);

			if (status != FramebufferErrorCode.FramebufferComplete)
			{
				// un-assign the framebuffer
				GL.DeleteFramebuffer(this.fbo);
				// With fbo at 0, later Use calls bind the default framebuffer instead of this
				// target.
				this.fbo = 0;

				Engine.DebugConsoleWriteLine("Error:FB Complete status = " + status.ToString());
			}

			// Unbinds so that GL calls after initialization do not draw into this framebuffer.
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);


			// Sized to surface_count, so the count passed to Use must not exceed the surface
			// count.
			this.draw_buffers = new DrawBuffersEnum[this.surface_count];
		}


		/// <summary>
		/// Scratch array shared by the Use overloads; each call overwrites its leading entries.
		/// </summary>
		private int[] use_surfaces = new int[MaxSurfaces];

		// platform dependent FB activation
		// NOTE: Does NOT clear the buffers, use ClearBuffer method to do that
		//       this way we can choose which buffer(s) to clear...
		private void hw_use(int count, int[] surface_indexes)
		{
			int i;

			// This path binds fbo, which hw_initialize never assigns for a screen target, and it
			// skips DrawBuffers, so the surface indexes are ignored.
			if (this.offscreen == false)
			{
				GL.BindFramebuffer(FramebufferTarget.Framebuffer, fbo);
				GL.Viewport(0, 0, Engine.ScreenWidth, Engine.ScreenHeight);
				return;
			}

			GL.BindFramebuffer(FramebufferTarget.Framebuffer, fbo);
			GL.Viewport(0, 0, this.width, this.height );

			for (i = 0; i < count; i++)
			{
				// For indexes {0, 2} and count 2, drawing goes to ColorAttachment0 and
				// ColorAttachment2.
				this.draw_buffers[i] = DrawBuffersEnum.ColorAttachment0 + surface_indexes[i];
			}

			GL.DrawBuffers(count, this.draw_buffers);
		}


		public void Release()
		{
		}

		/// <summary>
		/// Returns drawing to the default framebuffer with a full-screen viewport.
		/// </summary>
		public static void UseFB()
		{
			GL.BindFramebuffer(FramebufferTarget.Framebuffer, 0);
			GL.Viewport(0, 0, Engine.ScreenWidth, Engine.ScreenHeight);
		}



		public RenderTarget()
		{
			this.surface_count = 0;
			this.filter_mode = TextureAsset.dflt_filter_mode;
			this.wrap_mode = TextureAsset.dflt_wrap_mode;
		}


		/// <summary>
		/// Initializes the frame buffer resource.
		/// </summary>
		public void Initialize()
		{
			// use screen res as the default
			if (width == 0)
				width = Engine.ScreenWidth;

			if (height == 0)
				height = Engine.ScreenHeight;

			if (this.surface_count > MaxSurfaces)
				this.surface_count = MaxSurfaces;

			hw_initialize();
		}


		/// <summary>
		/// Gets the surface index from it's name.
		/// </summary>
		public int GetSurfaceIndex(string name)
		{
			// With one surface or none, index 0 is returned without a name lookup. Empty names and
			// unknown names also give 0, so a mistyped name draws to the first surface.
			if (this.surface_count <= 1)
				return 0;

			if (string.IsNullOrEmpty(name) == true)
				return 0;

			int i;
			string _name = "rt." + this.name + "." + name;

			for (i = 0; i < this.surfaces.Count; i++)
			{
				if (this.surfaces[i].name.Equals(_name))
					return i;
			}

			return 0;
		}


		/// <summary>
		/// Activates the named surface as active for drawing.
		/// </summary>
		public void Use(string surface)
		{
			this.Use(this.GetSurfaceIndex(surface));
		}

		public void Use(int surface)
		{
			use_surfaces[0] = surface;
			this.Use(1, use_surfaces);
		}

		/// <summary>
		/// Every entry of surface_names is written into use_surfaces, so the array may hold at most
		/// MaxSurfaces names; only the first count indices are then drawn to.
		/// </summary>
		public void Use(int count, string[] surface_names)
		{
			for (int i = 0; i < surface_names.GetLength(0); i++)
			{
				this.use_surfaces[i] = this.GetSurfaceIndex(surface_names[i]);
			}

			this.Use(count, this.use_surfaces);
		}

		public void Use(int count, int[] surface_indexes)
		{
			hw_use(count, surface_indexes);
		}




	}
}
