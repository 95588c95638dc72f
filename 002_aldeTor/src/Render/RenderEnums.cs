/*
 * Declares the loading-progress callback type and the enums the render code uses to name
 * render-thread states and commands, node and light kinds, target formats, depth tests and blend
 * modes; members without a value count up from 0 in declaration order.
 */
namespace aldeTor
{
	public delegate void LoadingProgressCB(float progress, int ticks);
}

namespace aldeTor.Render
{
	public enum RenderThreadState
	{
		/// <summary>
		/// Idle is 0, so a state field that was never assigned reads as Idle.
		/// </summary>
		Idle = 0,
		Wait,
		ThreadStart,
		Initializing,
		InRenderLoop,
		InLoadinProgressCB,
		Exited
	}

	public enum RenderThreadCommandType
	{
		InitializeAsset,
		DoLoadingProgressCB,
		StartRenderLoop,
		StopRenderLoop,
		Purge,
		Exit,
		DisposeAsset
	}

	public enum RenderThreadCommandState
	{
		Idle,
		Submitted
	}

	public enum RenderListNodeType
	{
		/// <summary>
		/// None is 0, so a node whose type was never set reads as None.
		/// </summary>
		None = 0,
		Sprite,
		Text,
		TileMap
	}

	public enum LightGroupNodeType
	{
		/// <summary>
		/// None is 0, so a light node whose type was never set reads as None.
		/// </summary>
		None = 0,
		Point,
		Spot,
		Ambient,
		Directional
	}

	/// <summary>
	/// Read from render target files by name; an unset format is Rgba8.
	/// </summary>
	public enum RenderTargetFormat
	{
		Rgba8 = 0,
		R8,
		Rg8,
		Rgb8,
		R16,
		Rg16,
		Rgb16,
		Rgba16,
		R16f,
		Rg16f,
		Rgb16f,
		Rgba16f,
		Depth16,
		Depth24
	}

	public enum DepthTestMode
	{
		None,
		GreaterThan,
		LessThan,
		LEqual
	}

	public enum BlendMode
	{
		None,
		Default,
		PremultipliedAlpha,
		Additive,
		Multiply,
		Max,
		Add,
		AddRGB_ReplaceA
	}
}
