// Stand-in for Unity's UnityEngine.Texture, Texture2D, RenderTexture, Sprite and texture enums (not Unity's code).
using System;
using BigGustave;

namespace UnityEngine
{
    public enum TextureFormat { Alpha8 = 1, RGB24 = 3, RGBA32 = 4, ARGB32 = 5, RFloat = 18 }
    public enum TextureWrapMode { Repeat, Clamp, Mirror, MirrorOnce }
    public enum FilterMode { Point, Bilinear, Trilinear }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public TextureWrapMode wrapMode { get; set; }
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
    }

    public class RenderTexture : Texture
    {
        internal float[] red;
        public RenderTexture(int width, int height, int depth) { this.width = width; this.height = height; red = new float[width * height]; }
    }

    public class Texture2D : Texture
    {
        Color32[] pixels;
        public TextureFormat format { get; private set; }
        public Texture2D(int width, int height) : this(width, height, TextureFormat.RGBA32, true) { }
        /// <summary>
        /// mipChain is ignored and no mip levels exist. Unity builds a mip chain when it is true.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width <= 0 || height <= 0) throw new ArgumentException("Texture dimensions must be positive");
            format = textureFormat;
            Resize(width, height);
        }

        bool HasAlpha => format != TextureFormat.RGB24;
        Color32 Store(Color32 c) => HasAlpha ? c : new Color32(c.r, c.g, c.b, 255);

        void Resize(int w, int h)
        {
            width = w; height = h;
            pixels = new Color32[w * h];
            if (!HasAlpha) Array.Fill(pixels, new Color32(0, 0, 0, 255));
        }

        public Color32[] GetPixels32() => (Color32[])pixels.Clone();
        public void SetPixels32(Color32[] colors)
        {
            if (colors == null || colors.Length < pixels.Length) throw new ArgumentException("SetPixels32 called with invalid number of pixels in the array");
            for (int i = 0; i < pixels.Length; i++) pixels[i] = Store(colors[i]);
        }

        // No GPU here: the pixels stay on the CPU side, so there is nothing to upload.
        public void Apply(bool updateMipmaps = true, bool makeNoLongerReadable = false) { }

        public void CopyPixels(Texture src, int srcElement, int srcMip, int srcX, int srcY, int srcWidth, int srcHeight, int dstMip, int dstX, int dstY)
        {
            if (!(src is Texture2D s)) throw new ArgumentException("CopyPixels needs a readable Texture2D source");
            for (int y = 0; y < srcHeight; y++)
                for (int x = 0; x < srcWidth; x++)
                {
                    int sx = srcX + x, sy = srcY + y, dx = dstX + x, dy = dstY + y;
                    if (sx < 0 || sy < 0 || sx >= s.width || sy >= s.height || dx < 0 || dy < 0 || dx >= width || dy >= height) continue;
                    pixels[dy * width + dx] = Store(s.pixels[sy * s.width + sx]);
                }
        }

        /// <summary>
        /// Nothing is read from the screen or a render texture, and source.x and source.y are
        /// ignored. The covered pixels become transparent black, whereas Unity copies them from the
        /// active render target.
        /// </summary>
        public void ReadPixels(Rect source, int destX, int destY, bool recalculateMipMaps = true)
        {
            int w = (int)source.width, h = (int)source.height;
            for (int y = Math.Max(0, destY); y < Math.Min(height, destY + h); y++)
                for (int x = Math.Max(0, destX); x < Math.Min(width, destX + w); x++)
                    pixels[y * width + x] = Store(new Color32(0, 0, 0, 0));
        }

        public byte[] EncodeToPNG()
        {
            // Always with alpha: BigGustave 1.0.6 mis-decodes some filtered RGB rows (seen with 16-pixel rows).
            var png = PngBuilder.Create(width, height, true);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var c = pixels[y * width + x];
                    png.SetPixel(new Pixel(c.r, c.g, c.b, HasAlpha ? c.a : (byte)255, false), x, height - 1 - y);
                }
            return png.Save();
        }

        /// <summary>
        /// Only PNG data loads here. Unity's LoadImage also accepts JPG.
        /// </summary>
        public bool LoadImage(byte[] data, bool markNonReadable = false)
        {
            Png png;
            try { png = Png.Open(data); } catch (Exception) { return false; }
            format = png.HasAlphaChannel ? TextureFormat.RGBA32 : TextureFormat.RGB24;
            Resize(png.Width, png.Height);
            for (int y = 0; y < height; y++)
                for (int x = 0; x < width; x++)
                {
                    var p = png.GetPixel(x, height - 1 - y);
                    pixels[y * width + x] = Store(new Color32(p.R, p.G, p.B, p.A));
                }
            return true;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }
        public Vector2 pivot { get; private set; }
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot) =>
            new Sprite { texture = texture, rect = rect, pivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height) };
    }
}
