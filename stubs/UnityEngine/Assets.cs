// Stand-in for Unity's asset types (Unity engine): Sprite, Texture2D, RenderTexture, AudioClip, Material, RuntimeAnimatorController; they hold values, draw nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public enum TextureFormat
    {
        RGB24 = 3
    }

    public class Texture : Object
    {
        public int width { get; protected set; }
        public int height { get; protected set; }
    }

    public class Texture2D : Texture
    {
        public Texture2D(int width, int height)
        {
            this.width = width;
            this.height = height;
        }

        /// <summary>
        /// The format and mip chain flag are ignored; Unity uses them for the texture's pixel
        /// layout and mipmaps.
        /// </summary>
        public Texture2D(int width, int height, TextureFormat textureFormat, bool mipChain) : this(width, height)
        {
        }

        // Nothing is rendered, so there are no pixels to read.
        public void ReadPixels(Rect source, int destX, int destY)
        {
        }

        public void Apply()
        {
        }
    }

    public class RenderTexture : Texture
    {
        /// <summary>
        /// The depth argument is ignored; in Unity it sets the bits of the depth buffer.
        /// </summary>
        public RenderTexture(int width, int height, int depth)
        {
            this.width = width;
            this.height = height;
        }

        public static RenderTexture active { get; set; }
    }

    public class Sprite : Object
    {
        private Texture2D spriteTexture;
        private Rect spriteRect;
        private Vector2 spritePivot;

        // An empty sprite (no texture, a zero rect).
        public Sprite()
        {
        }

        // pivot is given in 0..1 of the rect and kept in pixels, as Unity does.
        public static Sprite Create(Texture2D texture, Rect rect, Vector2 pivot, float pixelsPerUnit = 100f)
        {
            // pixelsPerUnit is ignored; Unity uses it to size the sprite in world units.
            return new Sprite
            {
                spriteTexture = texture,
                spriteRect = rect,
                spritePivot = new Vector2(pivot.x * rect.width, pivot.y * rect.height)
            };
        }

        public Texture2D texture => spriteTexture;
        public Rect rect => spriteRect;
        public Vector2 pivot => spritePivot;
    }

    public class AudioClip : Object
    {
    }

    // Holds the clip each state plays, by state name (the trigger that enters it), as the
    // controller asset would; the host builds it.
    public class RuntimeAnimatorController : Object
    {
        public readonly Dictionary<string, AnimationClip> states = new Dictionary<string, AnimationClip>();
    }

    public class AnimationClip : Object
    {
        public float length;
        public AnimationEvent[] events = new AnimationEvent[0];

        public void AddEvent(AnimationEvent evt)
        {
            var list = new List<AnimationEvent>(events) { evt };
            events = list.ToArray();
        }
    }

    public class AnimationEvent
    {
        public string functionName;
        public float time;
    }

    public class Material : Object
    {
        private Dictionary<string, float> floats = new Dictionary<string, float>();
        private Dictionary<string, Vector2> offsets = new Dictionary<string, Vector2>();
        private Dictionary<string, Vector2> scales = new Dictionary<string, Vector2>();

        public Material()
        {
        }

        public Material(Material source)
        {
            name = source.name;
            floats = new Dictionary<string, float>(source.floats);
            offsets = new Dictionary<string, Vector2>(source.offsets);
            scales = new Dictionary<string, Vector2>(source.scales);
        }

        internal override Object CloneAsset()
        {
            return new Material(this) { name = name + "(Clone)" };
        }

        public void SetFloat(string name, float value)
        {
            floats[name] = value;
        }

        public float GetFloat(string name)
        {
            return floats.TryGetValue(name, out float v) ? v : 0f;
        }

        public void SetTextureOffset(string name, Vector2 value)
        {
            offsets[name] = value;
        }

        public Vector2 GetTextureOffset(string name)
        {
            return offsets.TryGetValue(name, out Vector2 v) ? v : Vector2.zero;
        }

        public void SetTextureScale(string name, Vector2 value)
        {
            scales[name] = value;
        }

        public Vector2 GetTextureScale(string name)
        {
            return scales.TryGetValue(name, out Vector2 v) ? v : Vector2.one;
        }
    }
}
