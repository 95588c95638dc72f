/*
 * Manages one GL 2D texture per asset. Initialize gets a texture name once, binds it and sets one
 * filter for both minify and magnify and one wrap mode for both axes. It then either uploads a
 * decoded image file or allocates empty storage of width x height in format. GetPixelFormat
 * supplies the client format for the empty case only. Release deletes the name and clears texgen,
 * so a later Initialize makes a fresh one.
 */
namespace aldeTor.Assets {
    using System;
    using OpenTK.Graphics.OpenGL;

    public enum dornenoTextureFilterMode {
        dornenoTFM_LINEAR,
        dornenoTFM_NEAREST
    }

    public enum dornenoTextureWrapMode {
        dornenoTWM_CLAMP,
        dornenoTWM_REPEAT
    }

    /// <summary>
    /// A GL texture, loaded from an image file, or allocated empty (for render targets) when
    /// src_filename is null or empty. Initialize and Release make GL calls, so they must run on the
    /// render thread.
    /// </summary>
    public class TextureAsset : Asset {
        /// <summary>
        /// Only the constructor reads these, so changing them affects textures created afterwards,
        /// not existing ones.
        /// </summary>
        public static dornenoTextureFilterMode dflt_filter_mode;
        public static dornenoTextureWrapMode dflt_wrap_mode;

        public string src_filename;
        public int width;
        public int height;
        public PixelInternalFormat format;
        public dornenoTextureFilterMode filter_mode;
        public dornenoTextureWrapMode wrap_mode;
        /// <summary>
        /// GL texture name; 0 means none has been generated yet.
        /// </summary>
        public int texgen;

        public TextureAsset() {
            format = PixelInternalFormat.Rgba;
            filter_mode = dflt_filter_mode;
            wrap_mode = dflt_wrap_mode;
        }

        /// <summary>
        /// Images are uploaded top row first, so v = 0 is the top of the image.
        /// </summary>
        public override bool Initialize() {
            // The same value is set for both the min and mag filter, so NEAREST gives unsmoothed
            // pixels whether the texture is shrunk or enlarged.
            int filter = (int)TextureMinFilter.Linear;
            if (filter_mode == dornenoTextureFilterMode.dornenoTFM_NEAREST)
                filter = (int)TextureMinFilter.Nearest;

            int wrap = (int)TextureWrapMode.ClampToEdge;
            if (wrap_mode == dornenoTextureWrapMode.dornenoTWM_REPEAT)
                wrap = (int)TextureWrapMode.Repeat;

            // Keeping an existing name means a second Initialize overwrites the contents of the
            // same texture rather than creating another.
            if (texgen == 0)
                texgen = GL.GenTexture();

            GL.BindTexture(TextureTarget.Texture2D, texgen);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMinFilter, filter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureMagFilter, filter);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapS, wrap);
            GL.TexParameter(TextureTarget.Texture2D, TextureParameterName.TextureWrapT, wrap);

            // Empty path: width, height and format must already be set, since storage is allocated
            // from them with no pixel data.
            if (String.IsNullOrEmpty(src_filename)) {
                PixelFormat pixel_format;
                PixelType pixel_type;
                GetPixelFormat(format, out pixel_format, out pixel_type);
                GL.TexImage2D(TextureTarget.Texture2D, 0, format, width, height, 0, pixel_format, pixel_type, IntPtr.Zero);
                return true;
            }

            // The image's own size replaces any width and height set before.
            using (System.Drawing.Bitmap bitmap = new System.Drawing.Bitmap(src_filename)) {
                width = bitmap.Width;
                height = bitmap.Height;

                // Format32bppArgb keeps each pixel as the bytes B, G, R, A in memory, whatever the
                // file's format was, which is why the upload passes PixelFormat.Bgra with unsigned
                // bytes.
                System.Drawing.Imaging.BitmapData data = bitmap.LockBits(
                    new System.Drawing.Rectangle(0, 0, width, height),
                    System.Drawing.Imaging.ImageLockMode.ReadOnly,
                    System.Drawing.Imaging.PixelFormat.Format32bppArgb);

                GL.TexImage2D(TextureTarget.Texture2D, 0, format, width, height, 0, PixelFormat.Bgra, PixelType.UnsignedByte, data.Scan0);

                // Unlocked only after TexImage2D has copied the pixels, since Scan0 is valid only
                // while the bits are locked.
                bitmap.UnlockBits(data);
            }
            return true;
        }

        public override void Release() {
            // Zeroing texgen makes a second Release do nothing.
            if (texgen != 0) {
                GL.DeleteTexture(texgen);
                texgen = 0;
            }
        }

        /// <summary>
        /// Client format and type for an empty upload; depth formats need DepthComponent.
        /// </summary>
        private static void GetPixelFormat(PixelInternalFormat format, out PixelFormat pixel_format, out PixelType pixel_type) {
            // Only the depth and float cases change the type; every other format is described as
            // unsigned bytes.
            pixel_type = PixelType.UnsignedByte;
            switch (format) {
                case PixelInternalFormat.DepthComponent16:
                case PixelInternalFormat.DepthComponent24:
                    pixel_format = PixelFormat.DepthComponent;
                    pixel_type = PixelType.Float;
                    break;
                case PixelInternalFormat.R8:
                case PixelInternalFormat.R16:
                    pixel_format = PixelFormat.Red;
                    break;
                case PixelInternalFormat.R16f:
                    pixel_format = PixelFormat.Red;
                    pixel_type = PixelType.Float;
                    break;
                case PixelInternalFormat.Rg8:
                case PixelInternalFormat.Rg16:
                    pixel_format = PixelFormat.Rg;
                    break;
                case PixelInternalFormat.Rg16f:
                    pixel_format = PixelFormat.Rg;
                    pixel_type = PixelType.Float;
                    break;
                case PixelInternalFormat.Rgb8:
                case PixelInternalFormat.Rgb16:
                    pixel_format = PixelFormat.Rgb;
                    break;
                case PixelInternalFormat.Rgb16f:
                    pixel_format = PixelFormat.Rgb;
                    pixel_type = PixelType.Float;
                    break;
                case PixelInternalFormat.Rgba16f:
                    pixel_format = PixelFormat.Rgba;
                    pixel_type = PixelType.Float;
                    break;
                // Any format not listed, including the default Rgba, is described as four
                // channels.
                default:
                    pixel_format = PixelFormat.Rgba;
                    break;
            }
        }
    }
}
