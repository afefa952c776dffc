/*
 * Builds the admin tool's widgets out of ElriviaLook boxes, text and colour tokens, adding only
 * layout and click wiring on top. Most builders create a Box, position it with Place(x, y, w, h),
 * add text children, and hook clicks through On, which attaches a Clicks component that routes
 * left, double and right clicks to caller actions. Pills, tags and key caps first create their
 * text unparented or in place, measure it with Width, size the box to fit, then reparent the text
 * into it. Seg, Meta and Key return a width, height or end position so callers can flow the next
 * element after them.
 */
using System;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace Elrivia.AdminHammer;

/// A thin layer over the shared look: mint as the only accent, hairlines,
/// no shadows, plus the few widgets this tool needs.
public static class AdminHammerUi
{
    public static readonly Color LineSoft = new Color(1f, 1f, 1f, 0.06f);
    public static readonly Color Ink = new Color(0.024f, 0.082f, 0.051f);
    /// <summary>
    /// Fully transparent; used where a box should draw no fill or no outline. A transparent box
    /// still catches clicks once On enables raycasting, which is how an unselected CatRow stays
    /// clickable.
    /// </summary>
    public static readonly Color NoColor = new Color(0, 0, 0, 0);

    // ─── Geometry, fonts, surfaces: all Elrivia's. ────────────
    public static Color C(string token) => ElriviaLook.C(token);
    public static RectTransform Node(Transform parent, string name) => ElriviaLook.Node(parent, name);
    public static RectTransform Place(RectTransform r, float x, float y, float w, float h) => ElriviaLook.Place(r, x, y, w, h);
    public static RectTransform Fill(RectTransform r, float inset = 0) => ElriviaLook.Fill(r, inset);
    public static Image Box(Transform parent, string name, Color fill, Color line, int radius) => ElriviaLook.Box(parent, name, fill, line, radius);
    public static RectTransform Scroll(Transform parent, string name, float x, float y, float w, float h) => ElriviaLook.Scroll(parent, name, x, y, w, h);
    public static TMP_InputField Search(Transform parent, string placeholder, float x, float y, float w, Action<string> changed) => ElriviaLook.Field(parent, placeholder, x, y, w, changed);
    public static void Clear(Transform t) => ElriviaLook.Clear(t);

    public static TextMeshProUGUI Text(Transform parent, string s, string font, float size, Color c, float x, float y, float w, float h, TextAlignmentOptions align = TextAlignmentOptions.Left)
    {
        var t = ElriviaLook.Text(parent, s, font, size, c, align);
        Place(t.rectTransform, x, y, w, h);
        return t;
    }

    /// A wrapping paragraph.
    public static TextMeshProUGUI Para(Transform parent, string s, float size, Color c, float x, float y, float w, float h)
    {
        var t = Text(parent, s, "medium", size, c, x, y, w, h, TextAlignmentOptions.TopLeft);
        t.textWrappingMode = TextWrappingModes.Normal;
        t.overflowMode = TextOverflowModes.Truncate;
        // Negative spacing pulls wrapped lines together, and Truncate cuts off any text that does
        // not fit the given height instead of spilling below it.
        t.lineSpacing = -8;
        return t;
    }

    public static float Width(TMP_Text t) => ElriviaLook.Width(t);

    // ─── Icons ───────────────────────────────────────────────

    /// An icon in its rounded tile. With no icon the name's initials sit in
    /// the tile instead - a blank square would be worse than an honest one.
    public static RectTransform IconBox(Transform parent, Sprite icon, string name, float x, float y, float size, int radius)
    {
        var box = Box(parent, "IconBox", new Color(.078f, .078f, .086f, .9f), C("glassLine"), radius);
        box.raycastTarget = false;
        Place(box.rectTransform, x, y, size, size);
        if (icon != null)
        {
            var img = ElriviaLook.Img(box.transform, icon, Color.white, "Icon");
            img.preserveAspect = true;
            // The icon is inset by 12% of the tile on every side, so a 38-unit tile leaves about
            // 4.56 units of margin.
            Fill(img.rectTransform, size * .12f);
        }
        else
        {
            // Initials are sized to 36% of the tile, so a 38-unit tile gets text of about 13.7
            // points.
            var t = Text(box.transform, Initials(name), "bold", size * .36f, C("dim"), 0, 0, size, size, TextAlignmentOptions.Center);
            Fill(t.rectTransform);
        }
        return box.rectTransform;
    }

    /// <summary>
    /// Takes the first letter of up to two words, skipping words that start with a non-letter and,
    /// in multi-word names, the exact lowercase words "of", "the" and "and". "Sword of the King"
    /// gives "SK", "3 Rings" gives "R", and a lone "of" gives "O". Null, empty or letterless names
    /// fall back to "?".
    /// </summary>
    static string Initials(string name)
    {
        var words = (name ?? "?").Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        var s = "";
        foreach (var w in words)
        {
            if (s.Length >= 2 || !char.IsLetter(w[0])) continue;
            if (words.Length >= 2 && (w == "of" || w == "the" || w == "and")) continue;
            s += char.ToUpperInvariant(w[0]);
        }
        return s.Length > 0 ? s : "?";
    }

    /// Left click / double click / right click on one graphic.
    public static Clicks On(Graphic g, Action left, Action dbl = null, Action right = null)
    {
        // Raycasting is forced on so boxes created with it off still receive clicks. Each call
        // adds another Clicks component, so wiring the same graphic twice makes both sets of
        // actions fire.
        g.raycastTarget = true;
        var c = g.gameObject.AddComponent<Clicks>();
        c.Left = left;
        c.Double = dbl;
        c.Right = right;
        return c;
    }

    /// Which half of the catalog is listed.
    public static void CatRow(Transform parent, string name, int count, bool on, float y, float w, Action pick)
    {
        var row = Box(parent, "Cat", on ? C("raised2") : NoColor, NoColor, 8);
        Place(row.rectTransform, 0, y, w, 36);
        // A 7-unit dot at y 14.5 sits centred in the 36-unit row, since 14.5 + 3.5 = 18.
        var dot = Box(row.transform, "Dot", on ? C("accent") : C("glassLine"), NoColor, 3);
        dot.raycastTarget = false;
        Place(dot.rectTransform, 10, 14.5f, 7, 7);
        // The name gets w - 70 so it stops before the count column, which is right-aligned in the
        // 40 units ending 10 short of the row's right edge.
        Text(row.transform, name, "medium", 14, on ? Color.white : C("dim"), 27, 0, w - 70, 36);
        Text(row.transform, count.ToString(), "mono", 12, C("mute"), w - 50, 0, 40, 36, TextAlignmentOptions.Right);
        On(row, pick);
    }

    /// One item: its icon and its name. Clicked = select,
    /// double-clicked and right-clicked as the caller wires them.
    public static RectTransform Tile(Transform parent, Sprite icon, string name, bool on,
        float x, float y, float w, Action pick, Action dbl = null, Action right = null)
    {
        var tile = Box(parent, "Tile", on ? C("accentSoft") : C("raised"), on ? C("accent") : LineSoft, 10);
        Place(tile.rectTransform, x, y, w, 60);
        // The 38-unit icon at y 11 is centred in the 60-unit tile, and the name starts at 58, just
        // past the icon's right edge at 48.
        IconBox(tile.transform, icon, name, 10, 11, 38, 9);
        var t = Text(tile.transform, name, "medium", 13, Color.white, 58, 6, w - 68, 48);
        t.textWrappingMode = TextWrappingModes.Normal;
        t.lineSpacing = -12;
        t.maxVisibleLines = 2;

        On(tile, pick, dbl, right);
        return tile.rectTransform;
    }

    /// A small pill in a tile's corner.
    public static void Tag(RectTransform tile, string text, string kind)
    {
        // "boss" and "on" get their own colours and anything else is white on raised2. Only "inf"
        // switches to a larger bold face.
        var fg = kind == "boss" ? C("ember") : kind == "on" ? C("accent") : Color.white;
        var bg = kind == "boss" ? C("emberSoft") : kind == "on" ? C("accentSoft") : C("raised2");
        var t = ElriviaLook.Text(tile, text, kind == "inf" ? "bold" : "mono", kind == "inf" ? 12 : 9, fg, TextAlignmentOptions.Center);
        var pad = Width(t) + 8;
        // The ∞ rides lower: its glyph has an empty top half that would
        // otherwise make it read as floating above the pill.
        var y = kind == "inf" ? 39f : 6f;
        var box = Box(tile, "Tag", bg, NoColor, 4);
        box.raycastTarget = false;
        // Right-aligns the pill 7 units in from the tile's edge: on a 200-wide tile with text 20
        // wide, pad is 28 and the pill starts at x 165. This reads tile.sizeDelta, so the tile
        // must already have its size.
        Place(box.rectTransform, tile.sizeDelta.x - 7 - pad, y, pad, 15);
        t.transform.SetParent(box.transform, false);
        Fill(t.rectTransform);
    }

    /// A segmented pick: a row of pills, the chosen one mint (or white when quiet).
    public static float Seg(Transform parent, float x, float y, string[] labels, int on, Action<int> pick, bool quiet = false)
    {
        var track = Box(parent, "Seg", C("raised"), C("glassLine"), 8);
        track.raycastTarget = false;
        var at = 2f;
        for (var i = 0; i < labels.Length; i++)
        {
            // The loop variable is shared across iterations, so each click lambda needs its own
            // copy; without it every pill would report labels.Length.
            var k = i;
            var active = i == on;
            // Created with no parent so it can be measured before its pill exists.
            var lab = ElriviaLook.Text(null, labels[i], "medium", 13,
                active ? (quiet ? new Color(.07f, .07f, .07f) : Ink) : C("dim"), TextAlignmentOptions.Center);
            // Each pill is text width plus 20, at least 32. Labels 10 and 40 wide give pills 32
            // and 60, at runs 2 → 36 → 98, and the track ends up 98 wide.
            var w = Mathf.Max(32, Width(lab) + 20);
            var pill = Box(track.transform, "B", active ? (quiet ? Color.white : C("accent")) : NoColor, NoColor, 6);
            Place(pill.rectTransform, at, 2, w, 26);
            lab.transform.SetParent(pill.transform, false);
            Fill(lab.rectTransform);
            On(pill, () => pick(k));
            at += w + 2;
        }
        // The track is placed only after the loop, because its width is known only once every pill
        // is measured. An on index outside the labels leaves no pill highlighted.
        Place(track.rectTransform, x, y, at, 30);
        return at;
    }

    /// An on/off switch.
    public static void Switch(Transform parent, float x, float y, bool on, Action<bool> set)
    {
        var track = Box(parent, "Switch", on ? C("accent") : C("raised2"), on ? C("accent") : C("glassLine"), 11);
        Place(track.rectTransform, x, y, 38, 22);
        var knob = Box(track.transform, "Knob", on ? Ink : C("dim"), NoColor, 8);
        knob.raycastTarget = false;
        // The 38-wide track with a 16-unit knob leaves 3 units of margin either side: x 3 when
        // off, 19 when on.
        Place(knob.rectTransform, on ? 19 : 3, 3, 16, 16);
        // The click passes the opposite of the state the switch was built with. The switch never
        // redraws itself, so the caller must rebuild it to show the new state.
        On(track, () => set(!on));
    }

    public static Image Primary(Transform parent, string label, float x, float y, float w, float h, Action a, bool enabled = true)
    {
        var img = Box(parent, "Primary", enabled ? C("accent") : C("raised2"), NoColor, 10);
        Place(img.rectTransform, x, y, w, h);
        Fill(Text(img.transform, label, "bold", 14, enabled ? Ink : C("mute"), 0, 0, w, h, TextAlignmentOptions.Center).rectTransform);
        // A disabled button gets no Clicks component, so it never calls the action.
        if (enabled) On(img, a);
        return img;
    }

    public static Image Secondary(Transform parent, string label, float x, float y, float w, float h, Action a, bool enabled = true)
    {
        var img = Box(parent, "Secondary", C("raised"), C("glassLine"), 9);
        Place(img.rectTransform, x, y, w, h);
        Fill(Text(img.transform, label, "medium", 13, enabled ? Color.white : C("mute"), 0, 0, w, h, TextAlignmentOptions.Center).rectTransform);
        if (enabled) On(img, a);
        return img;
    }

    /// The detail list's definition rows.
    public static float Meta(Transform parent, float x, float y, float w, params (string key, string value)[] rows)
    {
        // Keys take the left 45% of the width. Values start at 35% and run right-aligned to the
        // far edge, so long values may overlap the key column. Rows step 25 units: three rows
        // return 75, none return 0.
        var at = y;
        foreach (var (k, v) in rows)
        {
            Text(parent, k, "medium", 13, C("mute"), x, at, w * .45f, 22);
            Text(parent, v, "medium", 13, C("dim"), x + w * .35f, at, w * .65f, 22, TextAlignmentOptions.Right);
            at += 25;
        }
        return at - y;
    }

    /// A small key cap with what it does next to it. Returns where the text
    /// ends, so caps flow into the footer hint.
    public static float Key(Transform parent, string key, string what, float x, float h)
    {
        var k = ElriviaLook.Text(null, key, "mono", 11, C("dim"), TextAlignmentOptions.Center);
        var pad = Width(k) + 12;
        var cap = Box(parent, "Key", C("raised2"), C("glassLine"), 5);
        cap.raycastTarget = false;
        // The 20-unit cap is centred vertically in h: a 40-unit footer gives y 10.
        Place(cap.rectTransform, x, (h - 20) / 2, pad, 20);
        k.transform.SetParent(cap.transform, false);
        Fill(k.rectTransform);
        if (string.IsNullOrEmpty(what)) return x + pad + 18;
        // Laid out 300 wide first so Width can measure it, then shrunk to the measured width plus
        // 2. With key text 8 wide (pad 20) at x 0 and a description 50 wide, this returns 0 + 20 +
        // 7 + 50 + 18 = 95.
        var t = Text(parent, what, "medium", 12.5f, C("mute"), x + pad + 7, 0, 300, h);
        var w = Width(t);
        t.rectTransform.sizeDelta = new Vector2(w + 2, h);
        return x + pad + 7 + w + 18;
    }

    public static void Section(Transform parent, string text, float x, float y, float w)
    {
        // Headings are uppercased and letter-spaced in the mono face.
        Text(parent, text.ToUpperInvariant(), "mono", 11, C("mute"), x, y, w, 18, TextAlignmentOptions.Left).characterSpacing = 8;
    }

    public sealed class Clicks : MonoBehaviour, IPointerClickHandler
    {
        public Action Left, Double, Right;

        public void OnPointerClick(PointerEventData e)
        {
            // Right clicks go to Right, and middle or other buttons are ignored. A left click with
            // clickCount 2 or more goes to Double if it is set, otherwise to Left. The first click
            // of a pair arrives with a count of 1, so Left runs before Double.
            if (e.button == PointerEventData.InputButton.Right) { Right?.Invoke(); return; }
            if (e.button != PointerEventData.InputButton.Left) return;
            if (e.clickCount >= 2 && Double != null) Double();
            else Left?.Invoke();
        }
    }
}
