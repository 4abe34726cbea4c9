// Part of the stand-in for the Unity engine: textures. Texture2D keeps its
// pixels in memory; render textures only keep their size and settings.
namespace UnityEngine
{
    public enum FilterMode
    {
        Point = 0,
        Bilinear = 1,
        Trilinear = 2,
    }

    public enum TextureWrapMode
    {
        Repeat = 0,
        Clamp = 1,
    }

    public enum TextureFormat
    {
        RGBA32 = 4,
        ARGB32 = 5,
    }

    public enum RenderTextureFormat
    {
        ARGB32 = 0,
        Default = 7,
    }

    public class Texture : Object
    {
        protected Texture() { }

        public int anisoLevel { get; set; } = 1;
        public FilterMode filterMode { get; set; } = FilterMode.Bilinear;
        public TextureWrapMode wrapMode { get; set; } = TextureWrapMode.Repeat;
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        // The format and mip chain change nothing here: pixels are kept as Color.
        readonly Color[] pixels;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            if (width < 0) width = 0;
            if (height < 0) height = 0;
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        // Coordinates outside the texture wrap or clamp as the wrap mode says.
        int Index(int x, int y)
        {
            if (width == 0 || height == 0) return -1;
            if (wrapMode == TextureWrapMode.Clamp)
            {
                x = x < 0 ? 0 : (x >= width ? width - 1 : x);
                y = y < 0 ? 0 : (y >= height ? height - 1 : y);
            }
            else
            {
                x %= width; if (x < 0) x += width;
                y %= height; if (y < 0) y += height;
            }
            return y * width + x;
        }

        public void SetPixel(int x, int y, Color color)
        {
            int i = Index(x, y);
            if (i >= 0) pixels[i] = color;
        }

        public Color GetPixel(int x, int y)
        {
            int i = Index(x, y);
            return i >= 0 ? pixels[i] : new Color(0f, 0f, 0f, 0f);
        }

        // Row by row from the bottom-left, as many as fit.
        public void SetPixels(Color[] colors)
        {
            if (colors == null) return;
            int n = colors.Length < pixels.Length ? colors.Length : pixels.Length;
            System.Array.Copy(colors, pixels, n);
        }

        public void SetPixels32(Color32[] colors)
        {
            if (colors == null) return;
            int n = colors.Length < pixels.Length ? colors.Length : pixels.Length;
            for (int i = 0; i < n; i++)
            {
                Color32 c = colors[i];
                pixels[i] = new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
            }
        }

        // Nothing to upload: the pixels are already where GetPixel reads them.
        public void Apply() { }

        static Texture2D white;
        static readonly object whiteLock = new object();

        public static Texture2D whiteTexture
        {
            get
            {
                lock (whiteLock)
                {
                    if (ReferenceEquals(white, null))
                    {
                        var t = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                        for (int i = 0; i < t.pixels.Length; i++) t.pixels[i] = new Color(1f, 1f, 1f, 1f);
                        t.name = "UnityWhite";
                        white = t;
                    }
                    return white;
                }
            }
        }
    }

    public class RenderTexture : Texture
    {
        // Depth bits and format change nothing here: nothing is rendered into it.
        public RenderTexture(int width, int height, int depth, RenderTextureFormat format)
        {
            this.width = width;
            this.height = height;
        }

        public int antiAliasing { get; set; } = 1;

        // Holds no GPU memory, so there is nothing to free.
        public void Release() { }
    }
}
