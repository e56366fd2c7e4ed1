// Stand-in for UnityEngine.Texture2D (the engine is not available here): a pixel array written from the game's calls. Images are not decoded: LoadImage reads the size from a PNG or JPEG header, and EncodeToJPG writes a JPEG header with the size only.
namespace UnityEngine
{
    public class Texture2D : Texture
    {
        private Color[] pixels;

        public Texture2D(int width, int height) : this(width, height, TextureFormat.ARGB32, true)
        {
        }

        public Texture2D(int width, int height, TextureFormat format, bool mipmap)
        {
            this.format = format;
            Resize(width, height);
        }

        public TextureFormat format { get; private set; }

        private void Resize(int w, int h)
        {
            width = w;
            height = h;
            pixels = new Color[w * h];
        }

        public Color GetPixel(int x, int y)
        {
            // Out-of-range coordinates are always clamped to the nearest edge pixel here; Unity
            // clamps or repeats them according to the texture's wrap mode.
            return pixels[Mathf.Clamp(y, 0, height - 1) * width + Mathf.Clamp(x, 0, width - 1)];
        }

        public void SetPixel(int x, int y, Color color)
        {
            if (x >= 0 && y >= 0 && x < width && y < height)
            {
                pixels[y * width + x] = color;
            }
        }

        public Color32[] GetPixels32()
        {
            Color32[] result = new Color32[pixels.Length];
            for (int i = 0; i < pixels.Length; i++)
            {
                Color c = pixels[i];
                result[i] = new Color32(ToByte(c.r), ToByte(c.g), ToByte(c.b), ToByte(c.a));
            }
            return result;
        }

        public void SetPixels32(Color32[] colors)
        {
            for (int i = 0; i < pixels.Length; i++)
            {
                Color32 c = colors[i];
                pixels[i] = new Color(c.r / 255f, c.g / 255f, c.b / 255f, c.a / 255f);
            }
        }

        private static byte ToByte(float f)
        {
            return (byte)Mathf.RoundToInt(Mathf.Clamp01(f) * 255f);
        }

        /// <summary>
        /// Empty here, so changes made with SetPixel or SetPixels32 just stay in the array; Unity's
        /// Apply copies them to the GPU.
        /// </summary>
        public void Apply()
        {
        }

        public bool LoadImage(byte[] data)
        {
            int w = 0, h = 0;
            if (data != null && data.Length > 24 && data[0] == 0x89 && data[1] == 'P' && data[2] == 'N' && data[3] == 'G')
            {
                w = BigEndian(data, 16, 4);
                h = BigEndian(data, 20, 4);
            }
            else if (data != null && data.Length > 3 && data[0] == 0xFF && data[1] == 0xD8)
            {
                for (int i = 2; i + 8 < data.Length && data[i] == 0xFF; i += 2 + BigEndian(data, i + 2, 2))
                {
                    if (data[i + 1] >= 0xC0 && data[i + 1] <= 0xC3)
                    {
                        h = BigEndian(data, i + 5, 2);
                        w = BigEndian(data, i + 7, 2);
                        break;
                    }
                }
            }
            if (w <= 0 || h <= 0)
            {
                return false;
            }
            Resize(w, h);
            return true;
        }

        private static int BigEndian(byte[] data, int at, int count)
        {
            int v = 0;
            for (int i = 0; i < count; i++)
            {
                v = (v << 8) | data[at + i];
            }
            return v;
        }

        public byte[] EncodeToJPG()
        {
            return new byte[]
            {
                0xFF, 0xD8, 0xFF, 0xC0, 0, 11, 8, (byte)(height >> 8), (byte)height, (byte)(width >> 8), (byte)width, 1, 1, 0x11, 0,
                0xFF, 0xD9
            };
        }
    }
}
