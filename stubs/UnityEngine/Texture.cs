// Stand-in for Unity's UnityEngine (textures and sprites): sizes only; nothing is drawn.
namespace UnityEngine
{
    public enum TextureFormat { RGBA32 }

    public class Texture2D : Object
    {
        public int width { get; internal set; }
        public int height { get; internal set; }

        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain)
        {
            this.width = width;
            this.height = height;
        }
    }

    public class Sprite : Object
    {
        public Texture2D texture { get; private set; }
        public Rect rect { get; private set; }

        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit) =>
            new Sprite { texture = texture, rect = rect };
    }

    public static class ImageConversion
    {
        private static readonly byte[] PngSignature = { 137, 80, 78, 71, 13, 10, 26, 10 };

        // Reads a PNG's size from its header into the texture; anything else is refused.
        public static bool LoadImage(Texture2D tex, byte[] data)
        {
            // Unity decodes JPG as well as PNG and loads the pixels; this stub takes only PNG and
            // keeps only the width and height.
            if (data == null || data.Length < 24) return false;
            for (int i = 0; i < PngSignature.Length; i++)
                if (data[i] != PngSignature[i]) return false;
            tex.width = data[16] << 24 | data[17] << 16 | data[18] << 8 | data[19];
            tex.height = data[20] << 24 | data[21] << 16 | data[22] << 8 | data[23];
            return true;
        }
    }
}
