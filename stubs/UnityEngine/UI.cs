// Stand-in for UnityEngine's UI widgets (engine not available here): they hold what the game sets and draw nothing.

namespace UnityEngine
{
    [RequireComponent(typeof(RectTransform))]
    public class Canvas : Behaviour { }

    public class CanvasGroup : Behaviour
    {
        float _alpha = 1;
        public float alpha { get => _alpha; set => _alpha = Mathf.Clamp01(value); }
        public bool interactable = true;
        public bool blocksRaycasts = true;
    }
}

namespace UnityEngine.UI
{
    [RequireComponent(typeof(RectTransform))]
    public class Graphic : MonoBehaviour
    {
        public Color color = Color.white;
        public RectTransform rectTransform => transform as RectTransform;
    }

    public class Text : Graphic
    {
        string _text = "";
        // The screen's stand-in: each change is printed as `name: text`, on one line (line breaks shown as \n).
        public string text
        {
            get => _text;
            set
            {
                value ??= "";
                if (value == _text) return;
                _text = value;
                Engine.Print(gameObject.name + ": " + value.Replace("\r", "").Replace("\n", "\\n"));
            }
        }
    }

    public class Image : Graphic
    {
        float _fillAmount = 1;
        public Sprite sprite;
        public float fillAmount { get => _fillAmount; set => _fillAmount = Mathf.Clamp01(value); }
    }

    public class Outline : MonoBehaviour
    {
        public Color effectColor = new Color(0, 0, 0, 0.5f);
    }

    public class Toggle : MonoBehaviour
    {
        /// <summary>
        /// A plain field here. Setting it fires no onValueChanged, unlike Unity's Toggle.isOn.
        /// </summary>
        public bool isOn;
    }

    public class InputField : MonoBehaviour
    {
        string _text = "";
        public string text { get => _text; set => _text = value ?? ""; }
    }

    public class Slider : MonoBehaviour
    {
        float _value, _minValue, _maxValue = 1;
        public float minValue { get => _minValue; set { _minValue = value; this.value = _value; } }
        public float maxValue { get => _maxValue; set { _maxValue = value; this.value = _value; } }
        /// <summary>
        /// Clamps like Unity's Slider, but fires no onValueChanged and has no wholeNumbers
        /// rounding.
        /// </summary>
        public float value { get => _value; set => _value = Mathf.Clamp(value, _minValue, _maxValue); }
    }
}
