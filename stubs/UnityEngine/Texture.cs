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
        // Pixels are kept as Color, row by row from the bottom-left, whatever the format.
        readonly Color[] pixels;
        static Texture2D white;

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && x < width && y >= 0 && y < height) pixels[y * width + x] = color;
        }

        public void SetPixels(Color[] colors) { System.Array.Copy(colors, pixels, System.Math.Min(colors.Length, pixels.Length)); }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < colors.Length && i < pixels.Length; i++)
                pixels[i] = new Color(colors[i].r / 255f, colors[i].g / 255f, colors[i].b / 255f, colors[i].a / 255f);
        }

        public void Apply() { }

        public static Texture2D whiteTexture
        {
            get
            {
                if (ReferenceEquals(white, null))
                {
                    white = new Texture2D(4, 4, TextureFormat.RGBA32, false);
                    for (int i = 0; i < white.pixels.Length; i++) white.pixels[i] = Color.white;
                }
                return white;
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
