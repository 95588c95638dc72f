namespace aldeTor.Assets {
    using System.Collections.Generic;
    using aldeTor.GameObjects;

    /// <summary>
    /// One glyph: its sheet cell and how far the pen moves after it. A negative cell means no
    /// glyph.
    /// </summary>
    public class FontChar {
        public int colomn;
        public int row;
        public float width;
    }

    /// <summary>
    /// A sprite sheet holding glyphs. The n-th character of charset is sprite n of the sheet (row
    /// n / columns, column n % columns). char_widths is keyed by character code; characters without
    /// an entry are default_char_width wide.
    /// </summary>
    public class FontSheetAsset : SpriteSheetAsset {
        public string charset;
        public Dictionary<int, float> char_widths;
        public float space_width;
        public float char_height;
        public float default_char_width;

        private Dictionary<char, FontChar> chars;

        public FontSheetAsset() {
            char_widths = new Dictionary<int, float>();
            chars = new Dictionary<char, FontChar>();
        }

        public override bool Initialize() {
            FontChar font_char;
            float width;
            int i;

            if (base.Initialize() == false || charset == null)
                return false;

            for (i = 0; i < charset.Length; i++) {
                font_char = new FontChar();
                font_char.colomn = i % sprite_cols_per_row;
                font_char.row = i / sprite_cols_per_row;
                font_char.width = default_char_width;
                if (char_widths.TryGetValue((int)charset[i], out width))
                    font_char.width = width;

                chars[charset[i]] = font_char;
            }
            return true;
        }

        /// <summary>
        /// Null when the character is not in the charset.
        /// </summary>
        public FontChar GetSprite(char c) {
            FontChar font_char;
            chars.TryGetValue(c, out font_char);
            return font_char;
        }

        /// <summary>
        /// Offset that justifies the line starting at start (it ends at '\n' or count): 0 for Left,
        /// minus half the line width for Center, minus the full width otherwise.
        /// </summary>
        public float GetTextLineJustificationOffset(char[] text, int count, int start, eTextHorzJustify justify) {
            FontChar font_char;
            float width = 0;
            int i;

            if (justify == eTextHorzJustify.Left)
                return 0;

            for (i = start; i < count && text[i] != '\n'; i++) {
                if (text[i] == ' ') {
                    width += space_width;
                    continue;
                }

                font_char = GetSprite(text[i]);
                if (font_char == null || font_char.row < 0 || font_char.colomn < 0)
                    width += default_char_width;
                else
                    width += font_char.width;
            }

            if (justify == eTextHorzJustify.Center)
                return -width / 2f;
            return -width;
        }
    }
}
