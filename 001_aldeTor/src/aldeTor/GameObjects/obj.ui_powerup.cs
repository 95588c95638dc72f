/*
 * Shows the first player's current power-up icon each frame through PowerUpObject.SetPowerUpImage,
 * and hides itself when that power-up is None.
 */
namespace aldeTor.GameObjects
{
	using GamePlay;

	public class UiPowerUpObject : SpriteObject
	{
		public UiPowerUpObject()
		{
		}

		public override void Loop(uint time_delta)
		{
			PlayerRecord prec = Game.GetPlayerRecord(0);

			base.Loop(time_delta);
			PowerUpObject.SetPowerUpImage(this, prec.current_powerup);
			if (prec.current_powerup == PowerUpType.None)
			{
				hide = true;
			}
			else
			{
				hide = false;
			}
		}

	}
}
