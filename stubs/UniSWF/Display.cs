// Stand-in for UniSWF's pumpkin.display (SWF player SDK): clips hold their current frame and their (empty) labels; nothing is drawn.
using System.Collections.Generic;
using UnityEngine;

namespace pumpkin.display
{
    public class DisplayObject
    {
        public string name = "";
        public float scaleX = 1f;
        public Color colorTransform = Color.white;

        // Nothing is drawn, so a clip has no size.
        public float width
        {
            get { return 0f; }
        }

        public float height
        {
            get { return 0f; }
        }

        // Clip space and global space coincide: no clip is placed anywhere.
        public Vector2 localToGlobal(Vector2 point)
        {
            return point;
        }
    }

    public class DisplayObjectContainer : DisplayObject
    {
        private readonly List<DisplayObject> children = new List<DisplayObject>();

        public DisplayObject getChildByName(string childName)
        {
            return children.Find(c => c.name == childName);
        }

        public T getChildByName<T>(string childName) where T : DisplayObject
        {
            return getChildByName(childName) as T;
        }
    }

    public class MovieClipInfo
    {
        public Dictionary<string, int> labels = new Dictionary<string, int>();
        public List<object> frames = new List<object>();
    }

    public class MovieClip : DisplayObjectContainer
    {
        public MovieClipInfo movieClipInfo = new MovieClipInfo();
        public int currentFrame = 1;

        public void gotoAndStop(int frame)
        {
            currentFrame = frame;
        }

        // There is no timeline running here.
        public void stop()
        {
        }

        public void playAll()
        {
        }

        public void setColorTransformChildren(Color color)
        {
            colorTransform = color;
        }
    }

    // Holds one clip; the SWF file it would load is not read here.
    public class MovieClipBehaviour : MonoBehaviour
    {
        public MovieClip movieClip = new MovieClip();
        public Vector2 drawScale = Vector2.one;
    }
}
