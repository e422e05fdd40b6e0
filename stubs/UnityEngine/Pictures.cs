/*
 * Stand-in for the engine's textures, sprites and the user interface's Image. Nothing is drawn:
 * a texture knows its size, a sprite its texture, and an image what it would show.
 */
namespace UnityEngine
{
    public sealed class Texture2D : Object
    {
        public Texture2D(int width, int height) { this.width = width; this.height = height; }

        public int width { get; internal set; }
        public int height { get; internal set; }
    }

    public sealed class Sprite : Object
    {
        public Texture2D texture { get; private set; }

        /// <summary>A sprite showing a texture; nothing is drawn, so the part and pivot are not kept.</summary>
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot)
        {
            return new Sprite { texture = texture };
        }
    }
}

namespace UnityEngine.UI
{
    /// <summary>A picture on the user interface.</summary>
    public sealed class Image : Behaviour
    {
        public Sprite sprite { get; set; }
        public bool preserveAspect { get; set; }
        public bool raycastTarget { get; set; } = true;
    }
}
