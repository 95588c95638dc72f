using System;
using aldeTor;

namespace aldeTor.GameObjects
{
    /// <summary>
    /// A sprite that gives powerups to it's overlapping players.
    /// </summary>
    public class PowerUpObject: GameSpriteObject
    {
        // Public variables
        public GamePlay.PowerUpType type;

        /// <summary>
        /// Build a power up object
        /// </summary>
        public PowerUpObject() : base()
        {
            // No type yet; a random one is picked on the first update
            this.type = GamePlay.PowerUpType.None;
        }

        // Loop (Time_Delta)
        public override void Loop(uint time_delta)
        {
            // Setup type and image the first time
            if (updates == 0)
            {
                // Calculate random type (skip none)
                if (type == GamePlay.PowerUpType.None)
                {
                    // Enum.GetValues returns the values sorted by their underlying number, so
                    // starting at index 1 leaves out the lowest one; this only excludes None while
                    // None has the smallest value. A type set before the first update is kept.
                    var all_types = (GamePlay.PowerUpType[])Enum.GetValues(typeof(GamePlay.PowerUpType));
                    int type_number = Engine.random.RandSmall(1, all_types.GetLength(0));
                    type = all_types[type_number];
                }

                // Set it's image based on it's type
                SetPowerUpImage(this, type);
            }

            // Do normal sprite updates
            base.Loop(time_delta);

            // Kill if it has no type
            if (type == GamePlay.PowerUpType.None)
            {
                // Checked on every update, not only the first, so a type set back to None later
                // also removes the sprite, after its normal sprite update has run.
                Kill();
            }
        }

        /// <summary>
        /// Assigns an image to a sprite based on the powerup type it's representing.
        /// </summary>
        public static void SetPowerUpImage(GameObjects.SpriteObject sprite, GamePlay.PowerUpType powerup_type)
        {
            // Set the image based on the type
            switch (powerup_type)
            {
                // Knife
                case GamePlay.PowerUpType.Knife:
                    // Types without a case, including None, leave the sprite's image unchanged.
                    sprite.image.row = 2;
                    sprite.image.colomn = 3;
                    break;

                // Shield
                case GamePlay.PowerUpType.Sheild:
                    sprite.image.row = 2;
                    sprite.image.colomn = 1;
                    break;

                // Torch
                case GamePlay.PowerUpType.Torch:
                    sprite.image.row = 2;
                    sprite.image.colomn = 7;
                    break;

                // Fireball
                case GamePlay.PowerUpType.Fireball:
                    sprite.image.row = 2;
                    sprite.image.colomn = 0;
                    break;

                // Lightning
                case GamePlay.PowerUpType.Lightning:
                    sprite.image.row = 3;
                    sprite.image.colomn = 3;
                    break;

                // Teleport
                case GamePlay.PowerUpType.Teleport:
                    sprite.image.row = 5;
                    sprite.image.colomn = 4;
                    break;
            }
        }
    }
}
