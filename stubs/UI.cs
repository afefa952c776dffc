// Stand-in for Unity's UI (UnityEngine.UI, UnityEngine.EventSystems, UnityEngine.Events) and
// TextMeshPro (TMPro): graphics laid out by their rect transforms, raycasts and clicks by screen
// position, text fields. Nothing is drawn; the screen is read as a list of texts and their rects.
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Events;
using UnityEngine.UI;

namespace UnityEngine.Events
{
    public delegate void UnityAction();
    public delegate void UnityAction<T0>(T0 arg0);

    public class UnityEvent
    {
        private readonly List<UnityAction> _calls = new List<UnityAction>();
        public void AddListener(UnityAction call) => _calls.Add(call);
        /// <summary>
        /// Listeners can only be added in this stub; Unity's UnityEvent can also remove them, one
        /// at a time or all at once.
        /// </summary>
        public void Invoke() { foreach (var c in _calls.ToArray()) c(); }
    }

    public class UnityEvent<T0>
    {
        private readonly List<UnityAction<T0>> _calls = new List<UnityAction<T0>>();
        public void AddListener(UnityAction<T0> call) => _calls.Add(call);
        public void Invoke(T0 arg) { foreach (var c in _calls.ToArray()) c(arg); }
    }
}

namespace UnityEngine.EventSystems
{
    public interface IEventSystemHandler { }

    public interface IPointerClickHandler : IEventSystemHandler
    {
        void OnPointerClick(PointerEventData eventData);
    }

    public class BaseEventData
    {
        public BaseEventData(EventSystem eventSystem) { }
    }

    public class PointerEventData : BaseEventData
    {
        public enum InputButton { Left, Right, Middle }

        public Vector2 position;
        public InputButton button;
        public int clickCount;
        public PointerEventData(EventSystem eventSystem) : base(eventSystem) { }
    }

    public struct RaycastResult
    {
        public GameObject gameObject;
    }

    public class EventSystem : MonoBehaviour
    {
        public static EventSystem current { get; private set; }
        public GameObject currentSelectedGameObject { get; private set; }

        private GameObject _pressed;
        private int _button;
        private float _lastClick = -1f;
        private Vector2 _lastAt;
        private int _clicks;

        private void Awake() { current = this; }
        private void OnDestroy() { if (current == this) current = null; }

        public void SetSelectedGameObject(GameObject go) { currentSelectedGameObject = go; }

        // the active graphics that take raycasts under the position, topmost first
        public void RaycastAll(PointerEventData data, List<RaycastResult> results)
        {
            results.Clear();
            foreach (var g in Graphic.Drawn().Reverse())
            {
                if (g.raycastTarget && g.rectTransform.ScreenRect().Contains(data.position)) results.Add(new RaycastResult { gameObject = g.gameObject });
            }
        }

        // a press picks its target and drops the selection elsewhere; the click goes out on release,
        // the next frame, when the pointer is still over the same target
        internal void Process()
        {
            var at = (Vector2)Input.mousePosition;
            if (_pressed != null)
            {
                var target = Handler(at);
                if (target != null && target == _pressed)
                {
                    var near = Math.Abs(at.x - _lastAt.x) < 5f && Math.Abs(at.y - _lastAt.y) < 5f;
                    _clicks = near && Time.unscaledTime - _lastClick < 0.3f ? _clicks + 1 : 1;
                    (_lastClick, _lastAt) = (Time.unscaledTime, at);
                    var data = new PointerEventData(this) { position = at, button = (PointerEventData.InputButton)_button, clickCount = _clicks };
                    foreach (var h in target.GetComponents<IPointerClickHandler>()) h.OnPointerClick(data);
                }
                _pressed = null;
            }
            for (var b = 0; b < 3; b++)
            {
                if (!Input.GetMouseButtonDown(b)) continue;
                _pressed = Handler(at);
                _button = b;
                if (_pressed != currentSelectedGameObject) currentSelectedGameObject = null;
                break;
            }
        }

        internal GameObject Handler(Vector2 at)
        {
            var hits = new List<RaycastResult>();
            RaycastAll(new PointerEventData(this) { position = at }, hits);
            if (hits.Count == 0) return null;
            for (var t = hits[0].gameObject.transform; t != null; t = t.parent)
            {
                if (t.gameObject.GetComponents<IPointerClickHandler>().Any()) return t.gameObject;
            }
            return null;
        }
    }

    internal static class Handlers
    {
        internal static IEnumerable<T> GetComponents<T>(this GameObject go) =>
            go._components.OfType<T>().Where(c => !(c is Behaviour b) || b.enabled);
    }
}

namespace UnityEngine.UI
{
    public class Graphic : MonoBehaviour
    {
        // the UI root that is on screen; the world sets it
        internal static Transform Canvas;

        public Color color = Color.white;
        public bool raycastTarget = true;
        public RectTransform rectTransform => (RectTransform)transform;

        // active graphics in drawing order: parents before children, siblings in order
        internal static IEnumerable<Graphic> Drawn()
        {
            if (!Canvas || !Canvas.gameObject.activeInHierarchy) return Enumerable.Empty<Graphic>();
            var list = new List<Graphic>();
            void Walk(Transform t)
            {
                if (!t.gameObject.activeSelf) return;
                list.AddRange(t.gameObject._components.OfType<Graphic>().Where(g => g.enabled));
                foreach (var c in t._children) Walk(c);
            }
            Walk(Canvas);
            return list;
        }
    }

    public class MaskableGraphic : Graphic { }

    public class Image : MaskableGraphic
    {
        public enum Type { Simple, Sliced, Tiled, Filled }

        public Sprite sprite;
        public Type type;
        public bool preserveAspect;
    }

    /// <summary>
    /// RectMask2D does nothing in this stub. In Unity it hides the parts of its children outside
    /// its rect and keeps them from taking raycasts.
    /// </summary>
    public class RectMask2D : MonoBehaviour { }

    /// <summary>
    /// ScrollRect only holds its settings in this stub, so content stays where it is laid out.
    /// Unity's ScrollRect moves its content on drag and on the scroll wheel.
    /// </summary>
    public class ScrollRect : MonoBehaviour
    {
        public enum MovementType { Unrestricted, Elastic, Clamped }

        public RectTransform content;
        public bool horizontal = true;
        public MovementType movementType = MovementType.Elastic;
        public float scrollSensitivity = 1f;
        public bool inertia = true;
    }

    public class Selectable : MonoBehaviour { }

    public struct ColorBlock
    {
        public Color normalColor, highlightedColor, pressedColor, selectedColor;
    }

    public class Button : Selectable, IPointerClickHandler
    {
        public class ButtonClickedEvent : UnityEvent { }

        public Graphic targetGraphic;
        public ColorBlock colors;
        public ButtonClickedEvent onClick = new ButtonClickedEvent();

        public void OnPointerClick(PointerEventData eventData)
        {
            // Only the mouse button is checked here. Unity's Button also ignores clicks while it
            // is inactive or not interactable, and it plays colour transitions, which this stub
            // lacks.
            if (eventData.button == PointerEventData.InputButton.Left) onClick.Invoke();
        }
    }
}

namespace TMPro
{
    public enum TextAlignmentOptions { TopLeft, Top, TopRight, Left, Center, Right, MidlineLeft, Midline, MidlineRight }
    public enum TextWrappingModes { NoWrap, Normal }
    public enum TextOverflowModes { Overflow, Ellipsis, Masking, Truncate }

    public class TMP_FontAsset : UnityEngine.Object
    {
        internal TMP_FontAsset(string name)
        {
            this.name = name;
            Assets.Add(this);
        }
    }

    public static class TMP_Settings
    {
        public static TMP_FontAsset defaultFontAsset { get; internal set; }
    }

    public class TMP_Text : MaskableGraphic
    {
        public string text = "";
        public TMP_FontAsset font;
        public float fontSize = 36f;
        public TextAlignmentOptions alignment;
        public TextWrappingModes textWrappingMode;
        public TextOverflowModes overflowMode;
        public float lineSpacing;
        public int maxVisibleLines = 99999;
        public float characterSpacing;
        public bool richText = true;

        // a plain measure: half the size per character, one line high
        public Vector2 GetPreferredValues(string s) => new Vector2((s ?? "").Length * fontSize * 0.5f, fontSize * 1.2f);

        // where the letters lie within the rect, by the alignment
        internal Rect Inked()
        {
            var r = rectTransform.ScreenRect();
            var w = Math.Min(GetPreferredValues(text).x, r.width);
            var name = alignment.ToString();
            var x = name.EndsWith("Left") ? r.x : name.EndsWith("Right") ? r.x + r.width - w : r.x + (r.width - w) / 2f;
            return new Rect(x, r.y, w, r.height);
        }
    }

    public class TextMeshProUGUI : TMP_Text { }

    public class TMP_InputField : Selectable, IPointerClickHandler
    {
        public class OnChangeEvent : UnityEvent<string> { }

        public RectTransform textViewport;
        public TMP_Text textComponent;
        public Graphic placeholder;
        public TMP_FontAsset fontAsset;
        public float pointSize;
        public bool customCaretColor;
        public Color caretColor;
        public int caretWidth = 1;
        public OnChangeEvent onValueChanged = new OnChangeEvent();
        [NonSerialized] private bool _focused;
        private string _text = "";

        public string text
        {
            get => _text;
            set
            {
                value = value ?? "";
                if (value == _text) return;
                _text = value;
                if (textComponent) textComponent.text = value;
                if (placeholder) placeholder.enabled = value.Length == 0;
                onValueChanged.Invoke(value);
            }
        }

        public bool isFocused => _focused && EventSystem.current && EventSystem.current.currentSelectedGameObject == gameObject;

        public void ActivateInputField()
        {
            if (!EventSystem.current) return;
            EventSystem.current.SetSelectedGameObject(gameObject);
            _focused = true;
        }

        public void OnPointerClick(PointerEventData eventData) => ActivateInputField();
    }
}
