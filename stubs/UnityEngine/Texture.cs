// Stand-in for UnityEngine.Texture, Texture2D and Sprite (Unity engine): pixels decoded from PNG with StbImageSharp, no GPU side.
using System.IO;
using StbImageSharp;

namespace UnityEngine
{
    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
        public bool isReadable { get; protected set; }
    }

    public class Texture2D : Texture
    {
        // Rows from the bottom up, as Unity stores them.
        private readonly Color[] pixels;

        internal Texture2D(int width, int height, Color[] pixels)
        {
            this.width = width;
            this.height = height;
            this.pixels = pixels;
            // Every texture here is readable, so GetPixels always returns pixels; in Unity
            // isReadable follows the import setting, and GetPixels on an unreadable texture
            // throws.
            isReadable = true;
        }

        internal static Texture2D FromPng(string file)
        {
            ImageResult image = ImageResult.FromMemory(File.ReadAllBytes(file), ColorComponents.RedGreenBlueAlpha);
            Color[] pixels = new Color[image.Width * image.Height];
            for (int y = 0; y < image.Height; y++)
            {
                // The PNG's top row becomes row height-1.
                int source = (image.Height - 1 - y) * image.Width * 4;
                for (int x = 0; x < image.Width; x++)
                {
                    int i = source + x * 4;
                    pixels[y * image.Width + x] = new Color(image.Data[i] / 255f, image.Data[i + 1] / 255f, image.Data[i + 2] / 255f, image.Data[i + 3] / 255f);
                }
            }
            Texture2D texture = new Texture2D(image.Width, image.Height, pixels);
            texture.name = Path.GetFileNameWithoutExtension(file);
            return texture;
        }

        public Color[] GetPixels()
        {
            return (Color[])pixels.Clone();
        }
    }

    public class Sprite : Object
    {
        private static Sprite blankSprite;

        public Texture2D texture { get; private set; }

        internal Sprite(Texture2D texture)
        {
            this.texture = texture;
            name = texture.name;
        }

        // The shared placeholder for art that is not here.
        internal static Sprite blank
        {
            get
            {
                if (blankSprite == null)
                {
                    Texture2D white = new Texture2D(1, 1, new[] { new Color(1f, 1f, 1f, 1f) });
                    white.name = "Blank";
                    blankSprite = new Sprite(white);
                }
                return blankSprite;
            }
        }
    }
}
