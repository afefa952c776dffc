/*
 * Lets these plugins use the separately shipped UI plugin registered as "elrivia.ui" for colours,
 * fonts and sprites, through reflection rather than a hard reference, and falls back to the game's
 * own font assets and a local hex table when it is absent. Look resolves and caches the plugin's
 * Look type, Call invokes its static one-argument methods, and C, Color, Font and the sprite
 * helpers each add their own fallback on top. The rest builds uGUI and TextMeshPro pieces: Node
 * makes a child, Place or Fill positions it, and Img, Box and Text are combined into Field, Scroll
 * and Bar.
 */
using System.Collections.Generic;
using System.Reflection;
using BepInEx;
using BepInEx.Bootstrap;
using TMPro;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace Elrivia
{
    internal static class ElriviaLook
    {
        private const string Guid = "elrivia.ui";

        private static System.Type _look;
        private static Assembly _from;
        private static TMP_FontAsset _valheim;

        // reflect instead of a hard dependency: plugins ship separately and Elrivia may be absent or another version
        private static System.Type Look()
        {
            // returns null when the plugin is not loaded or has no live instance, which sends
            // every caller down its fallback path.
            if (!Chainloader.PluginInfos.TryGetValue(Guid, out var info) || info.Instance == null) return null;
            var asm = info.Instance.GetType().Assembly;
            // the type is resolved again only when the plugin's assembly differs from the cached
            // one; if that assembly has no Elrivia.UI.Look, _look stays null and On reads false.
            if (asm != _from) { _from = asm; _look = asm.GetType("Elrivia.UI.Look"); }
            return _look;
        }

        private static object Call(string method, object arg)
        {
            var t = Look();
            if (t == null) return null;
            // the method is found by name alone, and any failure (ambiguous overload, wrong
            // argument type, an exception inside the call) comes back as null.
            try { return t.GetMethod(method)?.Invoke(null, new object[] { arg }); } catch { return null; }
        }

        internal static bool On => Look() != null;

        internal static Color C(string token)
        {
            var o = Call("Color", token);
            // a colour with zero alpha counts as missing, so it falls through to Plain; e.g.
            // "accent" with no plugin gives #22D67E, and a token absent from Plain gives white.
            if (o is Color c && c.a > 0) return c;
            if (Plain.TryGetValue(token, out var hex) && ColorUtility.TryParseHtmlString(hex, out var p)) return p;
            return UnityEngine.Color.white;
        }

        internal static Color Color(string token, Color fallback)
        {
            var o = Call("Color", token);
            // unlike C, this skips the Plain table and goes straight to the caller's fallback.
            return o is Color c && c.a > 0 ? c : fallback;
        }

        internal static TMP_FontAsset Font(string kind)
        {
            // with no plugin font, "title" tries Valheim-Norsebold, "lore" tries
            // Valheim-AveriaSerifLibre, and every other kind uses the cached AveriaSansLibre face.
            if (Call("Font", kind) is TMP_FontAsset a) return a;
            // without Elrivia the only two display faces still ship with the game
            if (kind == "title") return Game("Valheim-Norsebold") ?? Valheim();
            if (kind == "lore") return Game("Valheim-AveriaSerifLibre") ?? Valheim();
            return Valheim();
        }

        private static TMP_FontAsset Game(string name)
        {
            // scans every loaded font asset on each call; nothing is cached here.
            foreach (var a in Resources.FindObjectsOfTypeAll<TMP_FontAsset>()) if (a.name == name) return a;
            return null;
        }

        internal static TMP_FontAsset Font(string kind, TMP_FontAsset fallback)
        {
            // only the plugin or the caller's fallback, never the game fonts.
            return Call("Font", kind) as TMP_FontAsset ?? fallback;
        }

        private static TMP_FontAsset Valheim()
        {
            // cached after the first search; if no AveriaSansLibre asset is loaded, the TMP
            // default font is cached instead.
            if (_valheim != null) return _valheim;
            foreach (var a in Resources.FindObjectsOfTypeAll<TMP_FontAsset>())
                if (a.name.StartsWith("Valheim-AveriaSansLibre")) return _valheim = a;
            return _valheim = TMP_Settings.defaultFontAsset;
        }

        /// <summary>
        /// these return null without the plugin, so callers must cope with a missing sprite.
        /// </summary>
        internal static Sprite Rounded(int radius) { return Call("Rounded", radius) as Sprite; }
        internal static Sprite Ring(int radius) { return Call("Ring", radius) as Sprite; }
        internal static Sprite Icon(string name) { return Call("Icon", name) as Sprite; }

        // primitives. any root can build UI through this without reaching into the host's factory

        internal static RectTransform Node(Transform parent, string name)
        {
            var go = new GameObject(name, typeof(RectTransform));
            // worldPositionStays false keeps the new node's local layout values instead of
            // preserving its world position.
            if (parent != null) go.transform.SetParent(parent, false);
            return (RectTransform)go.transform;
        }

        internal static RectTransform Place(RectTransform r, float x, float y, float w, float h)
        {
            // anchors and pivot sit at the parent's top-left and y is flipped, so Place(r, 10,
            // 8.5, 17, 17) puts r 10 right and 8.5 down from that corner.
            r.anchorMin = r.anchorMax = r.pivot = new Vector2(0f, 1f);
            r.anchoredPosition = new Vector2(x, -y);
            r.sizeDelta = new Vector2(w, h);
            return r;
        }

        internal static RectTransform Fill(RectTransform r, float inset = 0f)
        {
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.one;
            r.pivot = new Vector2(0.5f, 0.5f);
            // stretches over the parent with the same inset on every side; inset 4 in a 100x40
            // parent leaves 92x32.
            r.offsetMin = new Vector2(inset, inset);
            r.offsetMax = new Vector2(-inset, -inset);
            return r;
        }

        internal static Image Img(Transform parent, Sprite s, Color c, string name = "Image")
        {
            var im = Node(parent, name).gameObject.AddComponent<Image>();
            // decorative images do not take raycasts, so they never swallow clicks meant for what
            // lies behind them.
            im.sprite = s; im.color = c; im.raycastTarget = false;
            return im;
        }

        internal static Image Box(Transform parent, string name, Color fill, Color line, int radius)
        {
            var go = Node(parent, name);
            var ring = Ring(radius);
            var bg = go.gameObject.AddComponent<Image>();
            bg.sprite = Rounded(radius);
            bg.type = Image.Type.Sliced;
            bg.color = fill;
            // the background does take raycasts so a box blocks clicks; the outline child is added
            // only when a ring sprite exists.
            bg.raycastTarget = true;
            if (ring != null)
            {
                var l = Img(go, ring, line, "Line");
                l.type = Image.Type.Sliced;
                Fill(l.rectTransform);
            }
            return bg;
        }

        internal static TextMeshProUGUI Text(Transform parent, string s, string font, float size, Color c,
            TextAlignmentOptions align = TextAlignmentOptions.MidlineLeft)
        {
            var t = Node(parent, "Text").gameObject.AddComponent<TextMeshProUGUI>();
            t.font = Font(font);
            t.fontSize = size;
            t.color = c;
            t.text = s;
            t.alignment = align;
            t.raycastTarget = false;
            // text stays on one line and is cut with an ellipsis when too long.
            t.textWrappingMode = TextWrappingModes.NoWrap;
            t.overflowMode = TextOverflowModes.Ellipsis;
            t.richText = true;
            return t;
        }

        internal static float Width(TMP_Text t) { return t.GetPreferredValues(t.text).x; }

        internal static Button Click(Graphic target, System.Action on)
        {
            var b = target.gameObject.AddComponent<Button>();
            b.targetGraphic = target;
            var cs = b.colors;
            // the tint multiplies the graphic's colour, so 1.2 lightens on hover and 0.85 darkens
            // on press, and a white selected colour stops the button staying tinted after a click.
            cs.highlightedColor = new Color(1.2f, 1.2f, 1.2f);
            cs.pressedColor = new Color(0.85f, 0.85f, 0.85f);
            cs.selectedColor = UnityEngine.Color.white;
            b.colors = cs;
            b.onClick.AddListener(() => on());
            return b;
        }

        internal static RectTransform Scroll(Transform parent, string name, float x, float y, float w, float h)
        {
            var view = Place(Node(parent, name), x, y, w, h);
            view.gameObject.AddComponent<RectMask2D>();
            // the clear Image gives the ScrollRect a raycast surface for wheel and drag, and
            // RectMask2D clips the content to the view.
            view.gameObject.AddComponent<Image>().color = new Color(0, 0, 0, 0);

            var content = Node(view, "Content");
            // content is pinned to the top, stretched across and starts at zero height; callers
            // must grow sizeDelta.y for anything to scroll.
            content.anchorMin = new Vector2(0, 1);
            content.anchorMax = Vector2.one;
            content.pivot = new Vector2(0.5f, 1);
            content.anchoredPosition = Vector2.zero;
            content.sizeDelta = Vector2.zero;

            var sr = view.gameObject.AddComponent<ScrollRect>();
            sr.content = content;
            sr.horizontal = false;
            sr.movementType = ScrollRect.MovementType.Clamped;
            sr.scrollSensitivity = 1500f;
            sr.inertia = false;
            return content;
        }

        // click-to-type box. the caret has to live inside the field, and it needs a mask of its own
        internal static TMP_InputField Field(Transform parent, string placeholder, float x, float y, float w,
            System.Action<string> changed)
        {
            var box = Box(parent, "Field", C("raised"), C("line2"), 8);
            Place(box.rectTransform, x, y, w, 34f);

            var glass = Icon("search");
            // text starts 12 in from the left, or 34 when the search icon is placed.
            var indent = 12f;
            if (glass != null)
            {
                var s = Img(box.transform, glass, C("mute"), "Search");
                Place(s.rectTransform, 10, 8.5f, 17, 17);
                indent = 34;
            }

            var area = Node(box.transform, "Area");
            Fill(area);
            // the typing area keeps a right inset of 10 and 4 above and below, and has its own
            // mask so the caret and long text are clipped.
            area.offsetMin = new Vector2(indent, 4);
            area.offsetMax = new Vector2(-10, -4);
            area.gameObject.AddComponent<RectMask2D>();

            var entry = Text(area, "", "medium", 14f, UnityEngine.Color.white);
            Fill(entry.rectTransform);
            var hint = Text(area, placeholder, "medium", 14f, C("mute"));
            Fill(hint.rectTransform);

            var f = box.gameObject.AddComponent<TMP_InputField>();
            f.textViewport = area;
            f.textComponent = entry;
            f.placeholder = hint;
            f.fontAsset = entry.font;
            f.pointSize = 14f;
            f.customCaretColor = true;
            f.caretColor = UnityEngine.Color.white;
            f.caretWidth = 2;
            // disabling and re-enabling runs the field's OnDisable and OnEnable again now that
            // viewport, text and placeholder are assigned.
            f.enabled = false;
            f.enabled = true;
            // the callback gets an empty string rather than null.
            f.onValueChanged.AddListener(s => changed(s ?? ""));
            return f;
        }

        // flat bar, no border
        internal static void Bar(Transform parent, float x, float y, float w, float h, float k, Color fill)
        {
            // the corner radius is half the height but at least 2 (h 6 gives 3, h 3 gives 2); the
            // transparent line colour hides the outline.
            var track = Box(parent, "Bar", new Color(1, 1, 1, 0.08f), new Color(0, 0, 0, 0), (int)Mathf.Max(2, h / 2));
            track.raycastTarget = false;
            Place(track.rectTransform, x, y, w, h);
            // with k at or below zero only the empty track is drawn.
            if (k <= 0) return;
            var bar = Box(track.transform, "Fill", fill, new Color(0, 0, 0, 0), (int)Mathf.Max(2, h / 2));
            bar.raycastTarget = false;
            var r = bar.rectTransform;
            r.anchorMin = Vector2.zero;
            // the fill's width comes from its right anchor: k 0.4 covers the left 40 percent, and
            // k above 1 is clamped to full width.
            r.anchorMax = new Vector2(Mathf.Clamp01(k), 1f);
            r.offsetMin = r.offsetMax = Vector2.zero;
        }

        internal static void Clear(Transform t)
        {
            // Destroy runs at the end of the frame, so childCount still counts these children
            // until then.
            for (var i = t.childCount - 1; i >= 0; i--) Object.Destroy(t.GetChild(i).gameObject);
        }

        // used when Elrivia gives no colour for a token
        private static readonly Dictionary<string, string> Plain = new Dictionary<string, string>
        {
            ["glass"] = "#141416EB", ["glassLine"] = "#FFFFFF26", ["line2"] = "#FFFFFF29",
            ["raised"] = "#2A2B30F2", ["raised2"] = "#2C2C32E6",
            ["text"] = "#ECEEED", ["dim"] = "#B4B4BA", ["mute"] = "#80808A",
            ["accent"] = "#22D67E", ["accentSoft"] = "#22D67E24", ["ember"] = "#F2703A",
            ["emberSoft"] = "#F2703A29", ["health"] = "#E5484D", ["stamina"] = "#F5B942",
            ["eitr"] = "#5AA9FF",
        };
    }
}
