// Stand-in for UnityEngine.UI (Unity engine): widgets hold their values and raise their events; nothing is drawn.
using UnityEngine.Events;
using UnityEngine.EventSystems;

namespace UnityEngine.UI
{
    public class Graphic : UIBehaviour
    {
        public Color color = Color.white;
        public Material material;

        public RectTransform rectTransform
        {
            get { return (RectTransform)transform; }
        }
    }

    public class MaskableGraphic : Graphic
    {
    }

    public class Image : MaskableGraphic
    {
        public Sprite sprite;
        public float fillAmount = 1f;

        // The size of the sprite's rect.
        public void SetNativeSize()
        {
            if (sprite != null)
            {
                rectTransform.sizeDelta = new Vector2(sprite.rect.width, sprite.rect.height);
            }
        }
    }

    public class TextGenerator
    {
        internal string source = "";

        public int lineCount
        {
            // Counts only explicit newlines: "a\nb" gives 2, and "" gives 0. Unity counts the
            // lines produced after wrapping the text to its rect.
            get { return source.Length == 0 ? 0 : source.Split('\n').Length; }
        }
    }

    public class Text : MaskableGraphic
    {
        private string content = "";
        private TextGenerator generator = new TextGenerator();
        public int fontSize = 14;
        public float lineSpacing = 1f;

        public string text
        {
            get { return content; }
            set { content = value ?? ""; }
        }

        public TextGenerator cachedTextGenerator
        {
            get
            {
                generator.source = content;
                return generator;
            }
        }
    }

    public class Selectable : UIBehaviour
    {
        public Animator animator
        {
            get { return GetComponent<Animator>(); }
        }
    }

    public class Button : Selectable
    {
        public class ButtonClickedEvent : UnityEvent
        {
        }

        public ButtonClickedEvent onClick = new ButtonClickedEvent();
    }

    public class Toggle : Selectable
    {
        public class ToggleEvent : UnityEvent<bool>
        {
        }

        private bool on;
        public ToggleEvent onValueChanged = new ToggleEvent();

        // Raises onValueChanged when the value changes.
        public bool isOn
        {
            get { return on; }
            set
            {
                if (on != value)
                {
                    on = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class Slider : Selectable
    {
        public class SliderEvent : UnityEvent<float>
        {
        }

        private float current;
        public SliderEvent onValueChanged = new SliderEvent();

        // Raises onValueChanged when the value changes.
        public float value
        {
            get { return current; }
            set
            {
                // The value is not clamped: setting 2 keeps 2 here. Unity keeps the value between
                // minValue and maxValue (0 and 1 by default), so it would give 1.
                if (current != value)
                {
                    current = value;
                    onValueChanged.Invoke(value);
                }
            }
        }
    }

    public class ScrollRect : UIBehaviour
    {
        public Vector2 normalizedPosition;
    }

    public class LayoutElement : UIBehaviour
    {
        public float preferredWidth = -1f;
    }

    [System.Serializable]
    public class RectOffset
    {
        public int left;
        public int right;
        public int top;
        public int bottom;
    }

    public abstract class LayoutGroup : UIBehaviour
    {
        public RectOffset padding = new RectOffset();
    }

    public abstract class HorizontalOrVerticalLayoutGroup : LayoutGroup
    {
    }

    public class HorizontalLayoutGroup : HorizontalOrVerticalLayoutGroup
    {
    }

    public class Shadow : UIBehaviour
    {
        public Color effectColor = new Color(0f, 0f, 0f, 0.5f);
    }

    public class Outline : Shadow
    {
    }

    public class Mask : UIBehaviour
    {
    }

    public class CanvasScaler : UIBehaviour
    {
    }

    public class GraphicRaycaster : UIBehaviour
    {
    }
}
