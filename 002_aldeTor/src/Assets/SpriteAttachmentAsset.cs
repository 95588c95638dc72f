/*
 * Stores per-frame attachment offsets for sprites, indexed by spritesheet column and then by row.
 * GetAttachmentPoint looks up the sprite's current image, copies the offset into one shared output
 * point and mirrors it for flipped images. A missing entry yields the shared fallback point, which
 * stays at 0,0 unless changed.
 */
namespace aldeTor.Assets {
    using System.Collections.Generic;
    using aldeTor.GameObjects;
    using aldeTor;

    public class SpriteAttachmentPoint {
        public float x, y;

        public void Set(SpriteAttachmentPoint src) {
            x = src.x;
            y = src.y;
        }
    }

    public class SpriteAttachmentPointByRow {
        public Dictionary<int, SpriteAttachmentPoint> row;

        public SpriteAttachmentPointByRow() {
            row = new Dictionary<int, SpriteAttachmentPoint>();
        }
    }

    public class SpriteAttachmentAsset : Asset {
        public Dictionary<int, SpriteAttachmentPointByRow> col;
        SpriteAttachmentPoint fallback;
        SpriteAttachmentPoint output;

        public SpriteAttachmentAsset() {
            col = new Dictionary<int, SpriteAttachmentPointByRow>();
            fallback = new SpriteAttachmentPoint();
            output = new SpriteAttachmentPoint();
        }


        /// <summary>
        /// Both returned points are instances owned by the asset, so the next call overwrites the
        /// result. Callers must copy x and y before calling again and must not modify the fallback.
        /// </summary>
        public bool GetAttachmentPoint(SpriteObject sprite, out SpriteAttachmentPoint point) {
            SpriteAttachmentPointByRow col_item;
            if (col.TryGetValue(sprite.image.colomn, out col_item) == false) {
                point = fallback;
                return false;
            }

            if (col_item.row.TryGetValue(sprite.image.row, out point) == false) {
                point = fallback;
                return false;
            }

            // The stored point is copied first, so the flips below never change the table entry
            // itself.
            output.Set(point);

            // Flipping is applied only when the sprite has a spritesheet asset. Otherwise the
            // stored offset is returned unmirrored.
            if (sprite.spritesheet_asset != null) {
                if (sprite.image.flip_x == true)
                    output.x *= -1.0f;
                if (sprite.image.flip_y == true)
                    output.y *= -1.0f;
            }

            point = output;
            return true;
        }
    }
}
