using aldeTor;
using aldeTor.Mathematics;
using aldeTor.Assets;

namespace aldeTor.GameObjects
{
	/// <summary>
	/// Defines a UI page, to scroll through
	/// </summary>
	public class UiTextBoxPage
	{
		public string text;
		public SpriteImage image;
		public UiTextBoxPage()
		{
		}
	}
}
