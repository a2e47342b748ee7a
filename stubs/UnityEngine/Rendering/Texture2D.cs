// Stand-in for the engine's Texture2D: a real buffer of pixels; Apply has no GPU to upload to.
namespace UnityEngine
{
    public sealed class Texture2D : Texture
    {
        static Texture2D white;

        Color[] pixels;

        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
            pixels = new Color[width * height];
        }

        public static Texture2D whiteTexture
        {
            get
            {
                if (white == null)
                {
                    white = new Texture2D(4, 4);
                    white.name = "UnityWhite";
                    for (int i = 0; i < white.pixels.Length; i++)
                    {
                        white.pixels[i] = Color.white;
                    }
                }
                return white;
            }
        }

        // Copies a block of the active render target into the pixels at (destX, destY). Nothing is ever drawn into a
        // render target here, so what is read is its cleared content.
        public void ReadPixels(Rect source, int destX, int destY)
        {
            int w = Mathf.RoundToInt(source.width), h = Mathf.RoundToInt(source.height);
            for (int y = 0; y < h && destY + y < height; y++)
            {
                for (int x = 0; x < w && destX + x < width; x++)
                {
                    if (destX + x >= 0 && destY + y >= 0)
                    {
                        pixels[(destY + y) * width + destX + x] = Color.clear;
                    }
                }
            }
        }

        public Color GetPixel(int x, int y)
        {
            return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        }

        public void Apply()
        {
        }
    }
}
