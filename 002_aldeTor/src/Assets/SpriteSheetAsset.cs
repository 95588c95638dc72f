namespace aldeTor.Assets {
    using System;

    /// <summary>
    /// One sprite cell of a sheet, by column and row, with optional flips.
    /// </summary>
    public class SpriteImage {
        public int colomn;
        public int row;
        public bool flip_x;
        public bool flip_y;

        public SpriteImage() { }

        public void Set(SpriteImage src) {
            colomn = src.colomn;
            row = src.row;
            flip_x = src.flip_x;
            flip_y = src.flip_y;
        }

        public void Set(int colomn, int row, bool flip_x, bool flip_y) {
            this.colomn = colomn;
            this.row = row;
            this.flip_x = flip_x;
            this.flip_y = flip_y;
        }
    }

    /// <summary>
    /// A texture cut into equal cells of sprite_width x sprite_height pixels; sprites are drawn one
    /// pixel per world unit. texture and pallete name TextureAssets, which must be loaded before
    /// Initialize.
    /// </summary>
    public class SpriteSheetAsset : Asset {
        public string texture;
        public string pallete;

        public float sprite_width;
        public float sprite_height;

        public TextureAsset texture_asset;
        public uint pallete_id;
        public float half_sprite_width;
        public float half_sprite_height;
        public float uv_spacing_x;
        public float uv_spacing_y;
        public int total_sprites;
        public int sprite_cols_per_row;
        public float cull_radius;

        public SpriteSheetAsset() { }

        /// <summary>
        /// Fails when the texture is missing; the sprite sizes are still derived.
        /// </summary>
        public override bool Initialize() {
            TextureAsset pallete_asset = null;

            half_sprite_width = sprite_width / 2f;
            half_sprite_height = sprite_height / 2f;
            cull_radius = (float)Math.Sqrt(half_sprite_width * half_sprite_width + half_sprite_height * half_sprite_height);

            // 0 means no palette
            pallete_id = 0;
            if (Engine.assets.Find<TextureAsset>(pallete, ref pallete_asset))
                pallete_id = pallete_asset.id;

            if (Engine.assets.Find<TextureAsset>(texture, ref texture_asset) == false)
                return false;

            sprite_cols_per_row = (int)(texture_asset.width / sprite_width);
            total_sprites = sprite_cols_per_row * (int)(texture_asset.height / sprite_height);
            uv_spacing_x = sprite_width / texture_asset.width;
            uv_spacing_y = sprite_height / texture_asset.height;
            return true;
        }

        /// <summary>
        /// Writes xyz of the four corners around the center in the order top-left, bottom-left,
        /// top-right, bottom-right, stride floats apart.
        /// </summary>
        public void GetSpriteVerts(float x, float y, float z, float[] verts, int offset, int stride) {
            float left = x - half_sprite_width;
            float right = x + half_sprite_width;
            float top = y + half_sprite_height;
            float bottom = y - half_sprite_height;

            verts[offset] = left;
            verts[offset + 1] = top;
            verts[offset + 2] = z;
            offset += stride;
            verts[offset] = left;
            verts[offset + 1] = bottom;
            verts[offset + 2] = z;
            offset += stride;
            verts[offset] = right;
            verts[offset + 1] = top;
            verts[offset + 2] = z;
            offset += stride;
            verts[offset] = right;
            verts[offset + 1] = bottom;
            verts[offset + 2] = z;
        }

        /// <summary>
        /// Writes uv of the four corners in the same order as GetSpriteVerts. v = 0 is the top of
        /// the texture; a flip swaps the u or v pair.
        /// </summary>
        public void GetSpriteUVs(int colomn, int row, bool flip_x, bool flip_y, float[] verts, int offset, int stride) {
            float u0 = colomn * uv_spacing_x;
            float u1 = u0 + uv_spacing_x;
            float v0 = row * uv_spacing_y;
            float v1 = v0 + uv_spacing_y;
            float swap;

            if (flip_x) {
                swap = u0; u0 = u1; u1 = swap;
            }
            if (flip_y) {
                swap = v0; v0 = v1; v1 = swap;
            }

            verts[offset] = u0;
            verts[offset + 1] = v0;
            offset += stride;
            verts[offset] = u0;
            verts[offset + 1] = v1;
            offset += stride;
            verts[offset] = u1;
            verts[offset + 1] = v0;
            offset += stride;
            verts[offset] = u1;
            verts[offset + 1] = v1;
        }
    }
}
