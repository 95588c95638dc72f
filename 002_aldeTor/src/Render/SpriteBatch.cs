/*
 * Draws up to max_sprites sprites through one prebuilt QuadBatch. The batch holds one unit quad
 * per slot, with the slot number in z, and is uploaded once at construction. Each added sprite
 * writes an 8-float entry (position, sheet cell and flip flags) into the data array. Draw hands
 * the sprite size and that array to the active shader as uniforms, bounds the quad batch's index
 * count to six per sprite and draws it, so only uniforms change between draws. The text and tile
 * map helpers mirror QuadBatch's and position sprites with a shared scratch cursor.
 */
using System.Collections.Generic;

namespace aldeTor.Render
{
    public class SpriteBatch
    {
        /// <summary>
        /// Each sprite takes 8 floats, which matches one 2x4 float matrix per sprite passed as
        /// uSpriteData.
        /// </summary>
        const int FLOATS_PER_SPRITE = 8;

        /// <summary>
        /// Owned quad batch holding the fixed unit quads; no quads are added to it after hw_init.
        /// </summary>
        QuadBatch quads;

        /// <summary>
        /// [0],[1],[2] - XYZ
        /// [3]         - unused (padding)
        /// [4],[5]     - UV
        /// [6],[7]     - flip data XY
        /// </summary>
        float[] data;

        /// <summary>
        /// Sprite width and height plus the sheet's UV spacing, refreshed from the sheet on each
        /// draw; it keeps its last value when no sheet is set.
        /// </summary>
        Mathematics.Vec4 sprite_size;

        public bool auto_draw;
        public bool auto_clear;

        /// <summary>
        /// Capacity; data and the quad batch are sized once from the constructor argument.
        /// </summary>
        public int max_sprites;
        public int current_sprites;

        // for back-ends that require a single SpriteSheet
        Assets.SpriteSheetAsset sprite_sheet;

        Mathematics.Vec3 scratch;

        /// <summary>
        /// Creates the quad batch with a single 3-float attribute at location 0 and fills it with
        /// one unit quad per sprite slot, with corners at ±0.5. Each quad's z is set to its slot
        /// number i, the only difference between the quads.
        /// </summary>
        void hw_init(int max_sprites)
        {
            int i;
            int[] indices, attr_counts;

            indices = new int[] {
                0, 
            };
            attr_counts = new int[] {
                3,
            };

            quads = new QuadBatch();
            quads.Init(max_sprites, indices, attr_counts);

            this.data = new float[max_sprites * FLOATS_PER_SPRITE];
            this.sprite_size = new Mathematics.Vec4();

            float[] temp = new float[] {
                -0.5f, 0.5f, 0,
                -0.5f, -0.5f, 0,
                0.5f, 0.5f, 0,
                0.5f, -0.5f, 0,
            };
            // Example: slot 3 adds (-0.5, 0.5, 3), (-0.5, -0.5, 3), (0.5, 0.5, 3) and (0.5, -0.5,
            // 3). AddQuad copies the values, so reusing temp across iterations leaves earlier
            // quads unchanged.
            for (i = 0; i < max_sprites; i++)
            {
                temp[2] = temp[5] = temp[8] = temp[11] = i;
                quads.AddQuad(temp);
            }
            // The only upload; later draws reuse it, because no quads are added afterwards.
            quads.CommitData();
        }

        void hw_dispose()
        {
            quads.Dispose();
        }

        /// <summary>
        /// Sends the sprite size and data to the active shader, with current_sprites as the count,
        /// and gives the sheet's texture to the quad batch. It then limits the draw to six indices
        /// per sprite: 10 sprites draw 60 indices from the prebuilt quads.
        /// </summary>
        void hw_draw()
        {
            if (sprite_sheet != null)
            {
                this.sprite_size.Set(
                    sprite_sheet.sprite_width,
                    sprite_sheet.sprite_height,
                    sprite_sheet.uv_spacing_x,
                    sprite_sheet.uv_spacing_y);
            }
            Engine.render.active_shader.SetUniform("uSpriteSize", sprite_size);
            Engine.render.active_shader.SetUniform(
                "uSpriteData",
                OpenTK.Graphics.OpenGL.ActiveUniformType.FloatMat2x4,
                current_sprites,
                data);

            if (sprite_sheet != null)
            {
                quads.SetTexture(sprite_sheet.texture_asset);
            }
            // Setting current_indices directly bypasses QuadBatch's own counters. The quads stay
            // committed, so Draw does not re-upload and only the index count changes.
            quads.current_indices = current_sprites * 6;
            quads.Draw();
        }

        void hw_clear()
        {
            // no-op - just don't add stale state data
        }

        /// <summary>
        /// Writes one entry: position, then column and row as floats (the sheet cell, not UVs),
        /// then -1 for each flipped axis and 0 otherwise. Example: column 2, row 1, flipped in x
        /// gives [x, y, z, -, 2, 1, -1, 0]. Float 3 keeps whatever it held.
        /// </summary>
        void hw_addsprites(int col, int row, bool flip_x, bool flip_y, Mathematics.Vec3 center)
        {
            int start = current_sprites * FLOATS_PER_SPRITE;

            data[start] = center.x;
            data[start + 1] = center.y;
            data[start + 2] = center.z;
            // [start + 3] is unused
            data[start + 4] = col;
            data[start + 5] = row;

            if (flip_x)
                data[start + 6] = -1;
            else
                data[start + 6] = 0;

            if (flip_y)
                data[start + 7] = -1;
            else
                data[start + 7] = 0;
        }

        /// <summary>
        /// Builds the GL objects right away, so a GL context must be current.
        /// </summary>
        public SpriteBatch(int max_sprites)
        {
            this.sprite_sheet = null;

            this.max_sprites = max_sprites;
            this.scratch = new Mathematics.Vec3();

            hw_init(max_sprites);
        }

        public void Clear()
        {
            hw_clear();
            this.current_sprites = 0;
        }

        public void Draw()
        {
            // Without auto_clear, the sprites remain and the next Draw renders them again.
            if (this.current_sprites <= 0)
                return;

            hw_draw();

            if (auto_clear)
                Clear();
        }

        public bool AddSprite(int col, int row, bool flip_x, bool flip_y, Mathematics.Vec3 center)
        {
            // When full with auto_draw set, Draw flushes and only empties the batch if auto_clear
            // is also set; a batch still full refuses the sprite.
            if (this.current_sprites >= this.max_sprites)
            {
                if (auto_draw)
                    Draw();
                if (this.current_sprites >= this.max_sprites)
                    return false;
            }
            this.hw_addsprites(col, row, flip_x, flip_y, center);
            this.current_sprites++;
            return true;
        }

        public void SetSpriteSheet(Assets.SpriteSheetAsset asset)
        {
            // Unlike QuadBatch, no texture is set here; hw_draw reads the current sheet at draw
            // time. Without auto_draw, pending sprites are therefore drawn with the new sheet.
            if (this.sprite_sheet != null)
            {
                if (asset != null)
                    if (sprite_sheet.id == asset.id)
                        return; // no change
                // switching to a different sprite sheet... draw the current batches if we can
                if (this.auto_draw)
                    Draw();
            }
            this.sprite_sheet = asset;
        }

        public bool AddSprite(int col, int row, Mathematics.Vec3 center)
        {
            return AddSprite(col, row, false, false, center);
        }

        public bool AddSprite(Assets.SpriteImage sprite, Mathematics.Vec3 center)
        {
            return AddSprite(sprite.colomn, sprite.row, sprite.flip_x, sprite.flip_y, center);
        }

        /// <summary>
        /// Differs from QuadBatch.AddText in two ways: no justification offset is applied, and
        /// unknown glyphs advance by space_width rather than default_char_width. AddSprite results
        /// are not checked.
        /// </summary>
        public bool AddText(string text, GameObjects.eTextHorzJustify justify, Mathematics.Vec3 center)
        {
            char[] chars;
            int text_count;
            char c;
            int i;

            Assets.FontChar font_char;
            Assets.FontSheetAsset font_sheet = null;

            if (text == null)
                return true;
            // Text needs a font sheet; any other sheet, or none, refuses it.
            if (!(sprite_sheet is Assets.FontSheetAsset))
                return false;

            font_sheet = (Assets.FontSheetAsset)sprite_sheet;

            chars = text.ToCharArray();
            text_count = chars.GetLength(0);

            this.scratch.Set(center);

            for (i = 0; i < text_count; i++)
            {
                c = chars[i];
                if (c == ' ')
                {
                    this.scratch.x += font_sheet.space_width;
                    continue;
                }

                if (c == '\n')
                {
                    this.scratch.y -= font_sheet.char_height;
                    this.scratch.x = center.x;
                    continue;
                }

                font_char = font_sheet.GetSprite(c);

                if (font_char == null || font_char.row < 0 || font_char.colomn < 0)
                {
                    this.scratch.x += font_sheet.space_width;
                    continue;
                }

                AddSprite(font_char.colomn, font_char.row, this.scratch);
                this.scratch.x += font_char.width;
           }
            return true;
        }

        /// <summary>
        /// Uses the same cell walk and tile decoding as QuadBatch.AddTileMap, but writes sprite
        /// entries instead of quads.
        /// </summary>
        public bool AddTileMap(TileMaps.TileMap map, int start_x, int start_y, int count_x, int count_y,  Mathematics.Vec3 center)
        {
            int x, y;
            byte tile;
            int tex_row, tex_col;

            if (this.sprite_sheet == null)
                return false;

            this.scratch.Set(center);
            this.scratch.x += this.sprite_sheet.half_sprite_width;
            this.scratch.y += this.sprite_sheet.half_sprite_height;

            count_x += start_x;
            count_y += start_y;

            for (y = start_y; y < count_y; y++)
            {
                for (x = start_x; x < count_x; x++)
                {
                    tile = map.GetTile(x, y);
                    if (tile != 0 || map.render_tile_zero)
                    {
                        if (tile < this.sprite_sheet.total_sprites)
                        {
                            tex_row = tile / this.sprite_sheet.sprite_cols_per_row;
                            tex_col = tile % this.sprite_sheet.sprite_cols_per_row;

                            AddSprite(tex_col, tex_row, this.scratch);
                        }
                    }
                    this.scratch.x += sprite_sheet.sprite_width;
                }
                this.scratch.x = center.x + this.sprite_sheet.half_sprite_width;
                this.scratch.y += this.sprite_sheet.sprite_height;
            }
            return true;
        }

        /// <summary>
        /// Unlike the QuadBatch version, each cell can yield several images through
        /// GetSpriteImages. They are all added at the same cell position, in list order, and one
        /// list is reused for every cell.
        /// </summary>
        public bool AddTileMap(uint time, TileMaps.TileMap map, Assets.TileLookupSheetAsset lookup, int start_x, int start_y, int count_x, int count_y, Mathematics.Vec3 center)
        {
            int x, y, i;
            List<Assets.SpriteImage> lookup_buffer;

            lookup_buffer = new List<Assets.SpriteImage>();

            if (this.sprite_sheet == null)
                return false;

            this.scratch.Set(center);
            this.scratch.x += this.sprite_sheet.half_sprite_width;
            this.scratch.y += this.sprite_sheet.half_sprite_height;

            count_x += start_x;
            count_y += start_y;

            for (y = start_y; y < count_y; y++)
            {
                for (x = start_x; x < count_x; x++)
                {
                    lookup.GetSpriteImages(map, x, y, time, ref lookup_buffer);
                    for (i = 0; i < lookup_buffer.Count; i++)
                    {
                        AddSprite(lookup_buffer[i], this.scratch);
                    }
                    this.scratch.x += sprite_sheet.sprite_width;
                }
                this.scratch.x = center.x + this.sprite_sheet.half_sprite_width;
                this.scratch.y += this.sprite_sheet.sprite_height;
            }
            lookup_buffer.Clear();
            return true;
        }
    }
}
