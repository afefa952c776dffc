/*
 * Builds and drives a fixed-size admin panel under the HUD, with a header of tab pills and a
 * target menu, a body and a footer. Indices 0 to 2 of _tab are the built-in Creatures, Items and
 * World tabs, and each higher index selects an add-on tab from AdminHammerApi.Tabs, whose page is
 * built once in the constructor. BuildTab repaints for the current tab: it shows the matching
 * add-on page, repaints the header, then hands the body to the add-on, paints the world modifiers,
 * or lays out the rail, toolbar, grid and inspector. Every Paint method reads the same fields
 * (tab, category, selection, query, spawn options, target, status), and click handlers change
 * those fields and then repaint what depends on them. Act turns the selection into placement
 * through Placer or into spawning and spilling through Spawner, and Tick handles the time-based
 * work: add-on ticks, throttled icon repaints, status expiry and the search key.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TMPro;
using UnityEngine;
using UnityEngine.UI;
using Jotunn.Managers;
using Jotunn.Utils;
using static Elrivia.AdminHammer.AdminHammerUi;

namespace Elrivia.AdminHammer
{
  /// <summary>
  /// The admin panel. The two spawning tabs have a category rail, a grid and
  /// an inspector. Add-on tabs get the whole body and their own footer.
  /// </summary>
  internal sealed class Panel
  {
    /// <summary>
    /// Panel size in pixels. Body works out to 660 - 56 - 44 = 560, the height left between header
    /// and footer.
    /// </summary>
    const float W = 1100f;
    const float H = 660f;
    const float Head = 56f;
    const float Foot = 44f;
    const float Body = H - Head - Foot;

    // Body columns of the spawning tabs.
    const float RailW = 232f;
    const float InsW = 288f;
    /// <summary>
    /// WorkW is 1100 - 232 - 288 = 580, the middle column that holds the toolbar and the tile grid.
    /// </summary>
    const float WorkW = W - RailW - InsW;

    /// <summary>
    /// Only the three built-in tabs have names here. Values of _tab from 3 upward are add-on tabs
    /// and are never cast directly, because Ours clamps them.
    /// </summary>
    enum Tab
    {
      Creatures,
      Items,
      World
    }

    readonly RectTransform _root;
    readonly RectTransform _head;
    readonly RectTransform _body;
    readonly RectTransform _foot;
    /// <summary>
    /// Category chosen on each spawning tab, seeded so the first open already shows a category.
    /// World has no entry, so _cat[Ours] is only read while Ours is Creatures or Items.
    /// </summary>
    readonly Dictionary<Tab, string> _cat = new Dictionary<Tab, string> {
      [Tab.Creatures] = "Meadows",
      [Tab.Items] = "Materials"
    };

    /// <summary>
    /// Selection per tab, kept as a prefab name. Selected looks the name up again in Source, so the
    /// selection still resolves after Catalog.Build replaces the entries.
    /// </summary>
    readonly Dictionary<Tab, string> _sel = new Dictionary<Tab, string>();
    /// <summary>
    /// Trimmed lower-case search text. When it is non-empty, it replaces the category filter in
    /// Visible.
    /// </summary>
    string _query = "";
    /// <summary>
    /// _count is always one of 1, 3, 5 or 10, set from the Count segments. In _amount, 0 stands for
    /// a full stack.
    /// </summary>
    int _count = 1;
    int _amount = 10;
    /// <summary>
    /// Name of the chosen player. Empty means the default: the aim point for creatures, or the
    /// local player for items.
    /// </summary>
    string _target = "";
    /// <summary>
    /// Text shown by Flash. It is cleared in Tick once Time.unscaledTime passes _statusUntil.
    /// </summary>
    string _status = "";
    RectTransform _cats;
    RectTransform _toolbar;
    RectTransform _grid;
    RectTransform _ins;
    RectTransform _popup;
    TMP_InputField _search;
    /// <summary>
    /// One page per add-on tab, in the order of AdminHammerApi.Tabs, so page i belongs to _tab == 3
    /// + i.
    /// </summary>
    readonly List<RectTransform> _ext = new List<RectTransform>();
    int _tab;
    /// <summary>
    /// Segment index 0 to 2, which is also the star count passed to spawning.
    /// </summary>
    int _stars;
    bool _tamed;
    /// <summary>
    /// True when the Items tab is in Place mode and false in Drop mode.
    /// </summary>
    bool _place;
    float _statusUntil;
    /// <summary>
    /// Together with _repaintAt, this throttles grid repaints that are caused by icon changes.
    /// </summary>
    bool _iconsDirty;
    float _repaintAt;
    internal bool Open => _root != null && _root.gameObject.activeSelf;
    internal string Target => _target;
    /// <summary>
    /// Clamps every add-on index to World, which is why checks elsewhere pair Ours with Ext == null
    /// to mean the built-in World tab.
    /// </summary>
    Tab Ours => (Tab)Mathf.Min(_tab, 2);
    /// <summary>
    /// Null on built-in tabs and when the index runs past the add-on list. For example, _tab 4
    /// gives Tabs[1].
    /// </summary>
    AdminHammerApi.Tab Ext => _tab < 3 || _tab - 3 >= AdminHammerApi.Tabs.Count ? null : AdminHammerApi.Tabs[_tab - 3];

    internal Panel(Transform hudroot)
    {
      // Centred on its parent and shifted 30 units from the centre on y, with the full W by H
      // size.
      _root = Node(hudroot, "AdminHammerPanel");
      _root.anchorMin = _root.anchorMax = _root.pivot = new Vector2(0.5f, 0.5f);
      _root.anchoredPosition = new Vector2(0f, 30f);
      _root.sizeDelta = new Vector2(W, H);

      Fill(Box(_root, "Panel", new Color(0.078f, 0.078f, 0.086f, 0.9f), C("glassLine"), 14).rectTransform, 0f);
      // Rows from the top: header 0 to 56, a 1-unit line, body from 57 with height 559, a line at
      // 616, and the footer from 617 with height 43.
      _head = Place(Node(_root, "Head"), 0f, 0f, W, Head);
      Line(_root, 0f, Head, W, 1f);
      _body = Place(Node(_root, "Body"), 0f, Head + 1f, W, Body - 1f);
      Line(_root, 0f, H - Foot, W, 1f);
      _foot = Place(Node(_root, "Foot"), 0f, H - Foot + 1f, W, Foot - 1f);

      // One full-panel page per add-on tab.
      foreach (var tab in AdminHammerApi.Tabs)
      {
        // Each add-on page takes the body's rect. An exception thrown by the add-on's Build is
        // logged, so the remaining tabs are still built.
        var page = Place(Node(_root, "Ext " + tab.Name), 0f, Head + 1f, W, Body - 1f);
        try { tab.Build?.Invoke(page); }
        catch (Exception e) { Log.Warn($"tab {tab.Name}: {e}"); }
        // Stays hidden until its tab is chosen, because BuildTab toggles the pages.
        page.gameObject.SetActive(false);
        _ext.Add(page);
      }

      _root.gameObject.SetActive(false);
      // Only marks the grid as dirty, and only while the Creatures tab is open. Tick then repaints
      // at most once every 0.5 s.
      Catalog.IconsChanged += () =>
      {
        if (Open && _tab == 0) _iconsDirty = true;
      };
    }

    internal void Toggle()
    {
      if (Open) Close();
      else Show();
    }

    /// <summary>
    /// Opening rebuilds the catalog and reloads the world modifiers.
    /// </summary>
    internal void Show()
    {
      // The catalog and modifiers are reloaded before painting, so the grid and the World tab
      // reflect current game data. SetAsLastSibling draws the panel above its sibling HUD
      // elements.
      Catalog.Build();
      Modifiers.Load();
      _root.gameObject.SetActive(true);
      _root.SetAsLastSibling();
      BuildTab();
    }

    internal void Close()
    {
      // Destroys the target popup, so it is not still open the next time the panel is shown.
      ClosePopup();
      _root.gameObject.SetActive(false);
    }

    internal void Destroy()
    {
      if (_root != null) UnityEngine.Object.Destroy(_root.gameObject);
    }

    internal void Tick()
    {
      if (!Open) return;

      // Add-on Tick exceptions are logged rather than thrown, so the rest of Tick still runs each
      // call.
      if (Ext != null)
      {
        try { Ext.Tick?.Invoke(); }
        catch (Exception e) { Log.Warn($"tab {Ext.Name}: {e}"); }
      }

      // Coalesces bursts of icon changes. If an icon changes at t = 10.0, the grid repaints and
      // waits until 10.5, and changes before then are folded into one later repaint.
      if (_iconsDirty && Time.unscaledTime >= _repaintAt)
      {
        _iconsDirty = false;
        _repaintAt = Time.unscaledTime + 0.5f;
        PaintGrid();
      }

      // The status line clears 2.6 s after the last Flash. The spawning tabs and add-on tabs
      // repaint for this.
      if (_status.Length > 0 && Time.unscaledTime > _statusUntil)
      {
        _status = "";
        // On the spawning tabs the status is drawn in the inspector, and on add-on tabs it is
        // drawn in the footer, so only that part is repainted.
        if (Ext == null && Ours != Tab.World) PaintInspector();
        else if (Ext != null) PaintFoot();
      }

      // The slash key focuses search only on the spawning tabs, because _search is null on World
      // and add-on tabs.
      if (Input.GetKeyDown(KeyCode.Slash) && _search != null && !_search.isFocused && Ext == null)
        _search.ActivateInputField();
    }

    /// <summary>Shows a short status line and repaints where it is shown.</summary>
    internal void Flash(string text)
    {
      _status = text;
      _statusUntil = Time.unscaledTime + 2.6f;
      // Repaints wherever the status is drawn: the inspector on spawning tabs, the whole World
      // view, or the footer for an add-on tab.
      if (Ext == null && Ours != Tab.World) PaintInspector();
      else if (Ours == Tab.World && Ext == null) PaintWorld();
      // An add-on tab shows it in the footer.
      else PaintFoot();
    }

    internal Transform Root => _root;
    void PaintHead()
    {
      Clear(_head);
      ClosePopup();
      // Each step is null-conditional, so a missing ObjectDB, prefab or ItemDrop just leaves the
      // header without an icon.
      var hammer = ObjectDB.instance?.GetItemPrefab(Hammer.Prefab)?.GetComponent<ItemDrop>()?.m_itemData;
      var icon = hammer?.GetIcon();
      if (icon != null)
      {
        var brand = ElriviaLook.Img(_head, icon, Color.white, "Brand");
        brand.preserveAspect = true;
        Place(brand.rectTransform, 18f, 14f, 28f, 28f);
      }

      var title = Text(_head, "AdminHammer", "title", 22f, Color.white, icon != null ? 54f : 18f, 0f, 200f, Head, TextAlignmentOptions.MidlineLeft);
      // Tab pills start 24 units after the title, which itself starts at 54 with an icon or at 18
      // without one.
      float x = (icon != null ? 54f : 18f) + Width(title) + 24f;

      // Built-in tabs come first and add-ons follow in API order, so each list index equals the
      // _tab value it selects.
      var tabs = new List<(string text, bool addon)>
      {
        ("Creatures", false), ("Items", false), ("World", false)
      };
      tabs.AddRange(AdminHammerApi.Tabs.Select(t => (t.Name, true)));

      for (int i = 0; i < tabs.Count; i++)
      {
        int index = i; // Capture per iteration rather than the loop variable.
        bool on = i == _tab;
        var pill = Box(_head, "Tab", NoColor, NoColor, 1);
        var tt = Text(pill.transform, tabs[i].text, "medium", 14f, on ? Color.white : C("dim"), 12f, 0f, 200f, Head, TextAlignmentOptions.MidlineLeft);
        // The pill is the measured text plus 12 units of padding on each side.
        float w = 12f + Width(tt) + 12f;
        if (tabs[i].addon)
        {
          // Marked as an add-on's own panel rather than a built-in tab.
          var add = Box(pill.transform, "Addon", NoColor, C("glassLine"), 4);
          add.raycastTarget = false;
          var label = Text(add.transform, "add-on", "mono", 10f, C("mute"), 0f, 0f, 60f, 16f, TextAlignmentOptions.Center);
          float tagw = Width(label) + 8f;
          Place(add.rectTransform, w - 4f, 20f, tagw, 16f);
          Fill(label.rectTransform, 0f);
          // The add-on tag sits at w - 4, and the pill grows by the tag width plus 8.
          w += tagw + 8f;
        }
        Place(pill.rectTransform, x, 0f, w, Head);
        if (on)
        {
          var under = Box(pill.transform, "On", C("accent"), NoColor, 1);
          under.raycastTarget = false;
          Place(under.rectTransform, 12f, Head - 2f, w - 24f, 2f);
        }
        // Switching tab clears the search but keeps each tab's category and selection, then
        // rebuilds everything.
        On(pill, () => { _tab = index; _query = ""; BuildTab(); });
        x += w + 4f;
      }

      float right = W - 16f;
      var close = Box(_head, "Close", NoColor, C("glassLine"), 8);
      var clabel = Text(close.transform, "Close", "medium", 13f, C("dim"), 12f, 0f, 60f, 32f, TextAlignmentOptions.MidlineLeft);
      float cw = 12f + Width(clabel) + 8f;
      // The Esc chip is drawn after the label, and the button width is taken from the position Key
      // returns, less 10.
      float kw = Key(close.transform, "Esc", null, cw, 32f);
      Place(close.rectTransform, right - (kw - 10f), 12f, kw - 10f, 32f);
      On(close, Close);
      // Moves the right edge left past the close button plus a 10-unit gap, so the target menu
      // lines up against it.
      right -= kw - 10f + 10f;

      // The creature and item tabs, and add-ons that ask for it, get the
      // target menu.
      if (Ours != Tab.World || Ext != null)
      {
        // The target menu is the last thing in the header, so returning here only leaves it out
        // for add-ons that don't set Targets.
        if (Ext != null && !Ext.Targets) return;
        string tgt = _target.Length > 0 ? _target : Ours == Tab.Creatures && Ext == null ? "Where I aim" : "Me";
        var seg = Box(_head, "Target", C("raised"), C("glassLine"), 8);
        var segtxt = Text(seg.transform, "Target", "medium", 13f, C("dim"), 12f, 0f, 60f, 32f, TextAlignmentOptions.MidlineLeft);
        float segw = 12f + Width(segtxt) + 8f;
        var val = Box(seg.transform, "Value", C("raised2"), NoColor, 6);
        var vt = Text(val.transform, tgt + "  ▾", "medium", 13f, Color.white, 10f, 0f, 160f, 26f, TextAlignmentOptions.MidlineLeft);
        float vw = 10f + Width(vt) + 12f;
        Place(val.rectTransform, segw, 3f, vw, 26f);
        float tw = segw + vw + 4f;
        Place(seg.rectTransform, right - tw, 12f, tw, 32f);
        // Opens the list just under the value box, at y 48.
        On(val, () => Popup(right - tw + segw, 48f));
      }
    }

    void Popup(float x, float y)
    {
      // A second click on the value box closes the open list instead of opening another.
      if (_popup != null) { ClosePopup(); return; }

      // The empty name comes first and stands for the default target.
      var names = new List<string> { "" };
      names.AddRange(Spawner.Players().Select(p => p.name));
      var pop = Box(_root, "TargetList", new Color(0.094f, 0.094f, 0.106f, 0.98f), C("glassLine"), 8);
      _popup = pop.rectTransform;
      float w = 180f;
      float yy = 4f;
      foreach (var name in names)
      {
        var n = name;
        var on = name == _target;
        var row = Box(pop.transform, "Opt", on ? C("raised2") : NoColor, NoColor, 6);
        Place(row.rectTransform, 4f, yy, w - 8f, 30f);
        Text(row.transform, name.Length == 0 ? (Ours == Tab.Creatures && Ext == null ? "Where I aim" : "Me") : name,
          "medium", 13f, on ? Color.white : C("dim"), 10f, 0f, w - 28f, 30f, TextAlignmentOptions.MidlineLeft);
        // Notifies add-ons through TargetChanged and then rebuilds, so the header, inspector and
        // footer all show the new target.
        On(row, () => { _target = n; ClosePopup(); AdminHammerApi.TargetChanged?.Invoke(); BuildTab(); });
        yy += 32f;
      }
      // Keeps the list inside the panel. For example, x = 1000 becomes min(1000, 1100 - 180 - 8) =
      // 912. The height is 4 + 32 per row + 2.
      Place(_popup, Mathf.Min(x, W - w - 8f), y, w, yy + 2f);
    }

    void ClosePopup()
    {
      if (_popup != null) UnityEngine.Object.Destroy(_popup.gameObject);
      _popup = null;
    }
    /// <summary>
    /// The panel's full repaint for the current tab. The region fields are nulled first, so each
    /// Paint method returns early on a tab that has no such region.
    /// </summary>
    void BuildTab()
    {
      // Shows only the page whose index is _tab - 3, so every page is hidden on built-in tabs.
      for (int i = 0; i < _ext.Count; i++) _ext[i].gameObject.SetActive(_tab - 3 == i);

      PaintHead();
      Clear(_body);
      _search = null;
      _cats = _toolbar = _grid = _ins = null;
      _body.gameObject.SetActive(Ext == null); // Each external page fills the whole space itself.

      if (Ext != null)
      {
        try { Ext.Show?.Invoke(); }
        catch (Exception e) { Log.Warn($"tab {Ext.Name}: {e}"); }
        PaintFoot();
        return;
      }
      if (Ours == Tab.World)
      {
        PaintWorld();
        PaintFoot();
        return;
      }
      Line(_body, RailW, 0f, 1f, Body - 1f);
      // Every keystroke normalises the query and repaints the rail, toolbar and grid. The
      // inspector keeps its selection.
      _search = Search(_body, "Search " + (Ours == Tab.Creatures ? "creatures" : "items"), 12f, 14f, 208f,
        q => { _query = (q ?? "").Trim().ToLowerInvariant(); PaintCats(); PaintToolbar(); PaintGrid(); });
      // The category rail runs from y 60 with height 560 - 74 = 486.
      _cats = Scroll(_body, "Cats", 12f, 48f + 12f, 208f, Body - 48f - 12f - 14f);
      _toolbar = Place(Node(_body, "Toolbar"), RailW + 1f, 0f, WorkW - 1f, 58f);
      var tline = Box(_body, "ToolbarLine", LineSoft, NoColor, 1);
      tline.raycastTarget = false;
      Place(tline.rectTransform, RailW + 1f, 58f, WorkW - 1f, 1f);
      // The grid starts under the toolbar's line at 59 and is 500 tall.
      _grid = Scroll(_body, "Grid", RailW + 1f, 59f, WorkW - 1f, Body - 60f);
      Line(_body, W - InsW, 0f, 1f, Body - 1f);
      _ins = Place(Node(_body, "Inspector"), W - InsW + 1f, 0f, InsW - 1f, Body - 1f);

      PaintCats();
      PaintToolbar();
      PaintGrid();
      PaintInspector();
      PaintFoot();
    }
    List<Catalog.Entry> Source => Ours == Tab.Creatures ? Catalog.Creatures : Catalog.Items;
    string[] Categories => Ours == Tab.Creatures ? Catalog.CreatureCategories : Catalog.ItemCategories;

    /// <summary>
    /// A search matches the display name or the prefab across all categories. Without a search,
    /// only the current category is shown. For example, "boar" finds any entry whose name or prefab
    /// contains it.
    /// </summary>
    List<Catalog.Entry> Visible()
    {
      return (_query.Length > 0
        ? Source.Where(e => e.Name.ToLowerInvariant().Contains(_query) || e.Prefab.ToLowerInvariant().Contains(_query))
        : Source.Where(e => e.Category == _cat[Ours])).ToList();
    }

    /// <summary>
    /// Null when this tab has no selection, or when the stored prefab is no longer in Source.
    /// </summary>
    Catalog.Entry Selected => _sel.TryGetValue(Ours, out var p) ? Source.FirstOrDefault(e => e.Prefab == p) : null;
    /// <summary>
    /// Categories with no entries are skipped. A category is highlighted only while no search is
    /// active, and its count ignores the query.
    /// </summary>
    void PaintCats()
    {
      if (_cats == null) return;

      Clear(_cats);
      float y = 0f;
      foreach (var cat in Categories)
      {
        int count = Source.Count(e => e.Category == cat);
        if (count == 0) continue;

        string captured = cat;
        CatRow(_cats, cat, count, _query.Length == 0 && cat == _cat[Ours], y, 208f, () =>
        {
          // Picking a category ends any search, so the grid shows that category again.
          _cat[Ours] = captured;
          _query = "";
          if (_search != null) _search.text = "";
          PaintCats();
          PaintToolbar();
          PaintGrid();
        });
        y += 38f;
      }
      // The scroll content height is 38 units per category shown.
      _cats.sizeDelta = new Vector2(0f, y);
    }

    /// <summary>
    /// Controls are laid out right to left. Each segment group is placed at x after its width is
    /// subtracted, and Label returns the next left edge.
    /// </summary>
    void PaintToolbar()
    {
      if (_toolbar == null) return;

      Clear(_toolbar);
      var list = Visible();

      // Right to left from the toolbar's edge, eighteen between a label and
      // the next control.
      float x = WorkW - 17f;

      if (Ours == Tab.Creatures)
      {
        x -= SegW("1", "3", "5", "10");
        // Array.IndexOf turns the stored count into the highlighted segment. It is index 0 for the
        // initial 1.
        Seg(_toolbar, x, 14f, new[] { "1", "3", "5", "10" }, Array.IndexOf(new[] { 1, 3, 5, 10 }, _count),
          i => { _count = new[] { 1, 3, 5, 10 }[i]; PaintToolbar(); PaintInspector(); });
        x = Label(_toolbar, "Count", x) - 18f;
        x -= SegW("0★", "1★", "2★");
        Seg(_toolbar, x, 14f, new[] { "0★", "1★", "2★" }, _stars,
          i => { _stars = i; PaintToolbar(); PaintInspector(); });
        // The extra 38 units leave room for the switch, which is 38 wide elsewhere in this class.
        x = Label(_toolbar, "Stars", x) - 18f - 38f;
        Switch(_toolbar, x, 18f, _tamed, on => { _tamed = on; PaintToolbar(); PaintInspector(); });
        x = Label(_toolbar, "Tamed", x);
      }
      else
      {
        string[] labels = { "1", "10", "50", "Stack" };
        // "Stack" maps to 0, the full-stack value. The initial _amount of 10 highlights index 1.
        int[] values = { 1, 10, 50, 0 };
        x -= SegW(labels);
        Seg(_toolbar, x, 14f, labels, Array.IndexOf(values, _amount),
          i => { _amount = values[i]; PaintToolbar(); PaintInspector(); });
        x = Label(_toolbar, "Amount", x) - 18f;
        // Only offered for items.
        string[] mode = { "Drop", "Place" };
        x -= SegW(mode);
        // The footer hints depend on _place, so a mode change repaints the footer too.
        Seg(_toolbar, x, 14f, mode, _place ? 1 : 0, i => { _place = i == 1; PaintToolbar(); PaintInspector(); PaintFoot(); });
        x = Label(_toolbar, "Mode", x);
      }

      var count = Text(_toolbar, list.Count.ToString(), "mono", 12f, C("mute"), 0f, 1f, 40f, 58f, TextAlignmentOptions.MidlineLeft);
      float cw = Width(count);

      // Clipped to the room left of the controls, so a long title doesn't
      // run under them.
      var title = Text(_toolbar, _query.Length > 0 ? "Results" : _cat[Ours], "bold", 15f, Color.white, 16f, 0f, 200f, 58f, TextAlignmentOptions.MidlineLeft);
      // The title may use what is left of the controls after padding, gaps and the count's width,
      // but never less than 20.
      float tw = Mathf.Min(Width(title), x - 16f - 14f - 6f - cw - 16f);
      title.rectTransform.sizeDelta = new Vector2(Mathf.Max(20f, tw), 58f);
      // The count sits 6 units after the title's clamped width.
      Place(count.rectTransform, 16f + Mathf.Max(20f, tw) + 6f, 1f, cw + 2f, 58f);
    }

    /// <summary>
    /// Places the label so it ends 8 units left of x, and returns its left edge so the caller can
    /// keep moving left.
    /// </summary>
    float Label(Transform parent, string text, float x)
    {
      var l = Text(parent, text, "medium", 12f, C("mute"), 0f, 0f, 80f, 58f, TextAlignmentOptions.MidlineLeft);
      float w = Width(l);
      Place(l.rectTransform, x - 8f - w, 0f, w + 2f, 58f);
      return x - 8f - w;
    }
    /// <summary>
    /// Measures each label with a temporary text object that is destroyed at once. Each segment is
    /// at least 32 wide plus 20 of padding, with 2 between segments. If all four labels are under
    /// 12 wide, the total is 2 + 4 × 34 = 138.
    /// </summary>
    static float SegW(params string[] labels)
    {
      float w = 2f;
      foreach (var l in labels)
      {
        var t = ElriviaLook.Text(null, l, "medium", 13f, Color.white, TextAlignmentOptions.MidlineLeft);
        w += Mathf.Max(32f, Width(t) + 20f) + 2f;
        UnityEngine.Object.Destroy(t.gameObject);
      }
      return w;
    }
    void PaintGrid()
    {
      if (_grid == null) return;

      Clear(_grid);
      var list = Visible();
      var sel = Selected;
      // Tile width is (580 - 1 - 16 - 16 - 8 - 8) / 3 = 177, for three columns.
      const float w = (WorkW - 1f - 16f - 16f - 8f - 8f) / 3f;

      for (int i = 0; i < list.Count; i++)
      {
        var e = list[i];
        // Tile i goes in column i % 3 and row i / 3, with rows 68 apart. For example, i = 4 lands
        // at x 16 + 185 = 201 and y 82.
        var t = Tile(_grid, e.Icon, e.Name, sel == e, 16f + (i % 3) * (w + 8f), 14f + (i / 3) * 68f, w,
          // A click selects, and for a creature or a placed item with no
          // target starts placing straight away. A double click acts at once.
          () =>
          {
            _sel[Ours] = e.Prefab;
            _status = "";
            // Act may close the panel, so the grid is only repainted on the path that leaves it
            // open.
            if ((Ours == Tab.Creatures || _place) && _target.Length == 0) Act();
            else { PaintGrid(); PaintInspector(); }
          },
          () => { _sel[Ours] = e.Prefab; Act(); });
        if (Ours == Tab.Creatures && e.Boss) Tag(t, "BOSS", "boss");
      }

      if (list.Count == 0)
        Text(_grid, "Nothing matches \"" + _query + "\". Try a shorter name.", "medium", 14f, C("mute"),
          20f, 24f, WorkW - 40f, 24f, TextAlignmentOptions.MidlineLeft);

      // Content height for 7 matches is 14 + ceil(7 / 3) × 68 + 10 = 228.
      _grid.sizeDelta = new Vector2(0f, 14f + Mathf.CeilToInt(list.Count / 3f) * 68f + 10f);
    }
    /// <summary>
    /// The inspector always repaints from scratch. Its text column is 288 - 1 - 36 = 251 wide, the
    /// main button sits at y 469 and the status line sits at 519.
    /// </summary>
    void PaintInspector()
    {
      if (_ins == null) return;

      Clear(_ins);
      float w = InsW - 1f - 36f;
      float x = 18f;
      var e = Selected;
      if (e == null)
      {
        Para(_ins, Ours == Tab.Creatures ? "Pick a creature to place it where you aim or next to a player." : "Pick an item to drop it in front of you or a player.",
          14f, C("mute"), x, 18f, w, 80f);
        Status(x, w);
        return;
      }

      IconBox(_ins, e.Icon, e.Name, x, 18f, 56f, 12);
      var name = Text(_ins, e.Name, "bold", 18f, Color.white, x + 68f, 20f, w - 68f, 28f, TextAlignmentOptions.MidlineLeft);
      name.overflowMode = TextOverflowModes.Ellipsis;
      Text(_ins, e.Prefab, "mono", 12f, C("mute"), x + 68f, 48f, w - 68f, 18f, TextAlignmentOptions.MidlineLeft);

      float y = 92f;
      if (Ours == Tab.Creatures)
      {
        // Meta returns the height its rows used, and 14 units of spacing are added before the
        // paragraph.
        y += Meta(_ins, x, y, w,
          (e.Category == "Bosses" ? "Type" : "Biome", e.Category == "Bosses" ? "Boss" : e.Category),
          ("Stars", _stars > 0 ? new string('★', _stars) : "None"),
          ("Count", _count.ToString()),
          ("Tamed", !e.Tameable ? "Can't be tamed" : _tamed ? "Yes" : "No"),
          ("Target", _target.Length > 0 ? _target : "Where I aim"))
          + 14f;
        Para(_ins, _target.Length > 0
          ? $"Spawns {_count} next to {_target}, facing them."
          : "Clicking a creature closes the panel and a ghost follows your aim. Left click places, the wheel turns it, right click comes back here.",
          12.5f, C("mute"), x, y, w, 70f);
        Primary(_ins, _target.Length > 0 ? "Spawn next to " + _target : "Place where I aim", x, 469f, w, 42f, Act);
      }
      else
      {
        // The full-stack choice resolves to the entry's MaxStack. For example, a stack size of 50
        // turns the button into "Drop 50".
        int real = _amount == 0 ? e.MaxStack : _amount;
        y += Meta(_ins, x, y, w,
          ("Category", e.Category),
          ("Stack size", e.MaxStack.ToString()),
          ("Amount", _amount == 0 ? $"Full stack ({e.MaxStack})" : _amount.ToString()),
          ("For", _target.Length > 0 ? _target : "Me"))
          + 14f;
        // A chosen target always means dropping for that player, even in Place mode.
        bool placing = _place && _target.Length == 0;
        Para(_ins, placing
          ? "Clicking an item closes the panel and it follows your aim. Left click puts the stacks down there, right click comes back here."
          : "Spills out like a broken chest. Double click a tile to drop straight away.",
          12.5f, C("mute"), x, y, w, 60f);
        Primary(_ins, placing ? $"Place {real} where I aim" : $"Drop {real}", x, 469f, w, 42f, Act);
      }
      Status(x, w);
    }

    void Status(float x, float w)
    {
      Text(_ins, _status, "medium", 12f, C("accent"), x, 469f + 50f, w, 20f, TextAlignmentOptions.MidlineLeft);
    }
    /// <summary>
    /// Clears the whole body and rebuilds the World tab inside a scroll view, giving each slider
    /// and switch a 72-unit step.
    /// </summary>
    void PaintWorld()
    {
      Clear(_body);
      var view = Scroll(_body, "World", 0f, 0f, W, Body - 1f);

      float y = 14f;
      const float x = 18f;
      const float w = W - 36f;

      // Makes clear these changes only use the game's own settings and don't
      // flag the world as cheated.
      var banner = Box(view, "Banner", C("accentSoft"), NoColor, 10);
      banner.raycastTarget = false;
      Place(banner.rectTransform, x, y, w, 40f);
      Text(banner.transform, "Only the game's own world-modifier settings are used, so the world is never flagged as cheated. Changes apply live on the server.",
        "medium", 13f, C("accent"), 14f, 0f, w - 28f, 40f, TextAlignmentOptions.MidlineLeft);
      y += 48f;

      // Reads the world once, here, rather than per switch.
      var active = Modifiers.Current();

      Section(view, "Difficulty", x + 2f, y + 6f, 300f);
      y += 30f;
      foreach (var g in Modifiers.Sliders)
      {
        var row = WorldRow(view, g.Name, g.Tip, x, y, w);
        var labels = g.Settings.Select(t => t.Name).ToArray();
        float sw = SegW(labels);
        var slider = g;
        // Flash repaints the view at once, and Later repaints it again after 0.6 s of real time so
        // the segments read Modifiers.Current() again.
        Seg(row, w - 14f - sw, 17f, labels, Modifiers.Active(g, active), i =>
        {
          Modifiers.Apply(slider, i);
          Flash(slider.Name + ": " + slider.Settings[i].Name);
          Later(PaintWorld);
        }, true);
        y += 72f;
      }

      Section(view, "Rules", x + 2f, y + 6f, 300f);
      y += 30f;
      foreach (var g in Modifiers.Toggles)
      {
        var row = WorldRow(view, g.Name, g.Tip, x, y, w);
        var toggle = g;
        // Each switch shows on when its key appears in the modifier list read once above.
        Switch(row, w - 14f - 38f, 21f, active.Contains(g.Key), on =>
        {
          Modifiers.Set(toggle, on);
          Flash(toggle.Name + ": " + (on ? "on" : "off"));
          Later(PaintWorld);
        });
        y += 72f;
      }

      if (_status.Length > 0) Text(view, _status, "medium", 12f, C("accent"), x + 2f, y, w, 20f, TextAlignmentOptions.MidlineLeft);
      view.sizeDelta = new Vector2(0f, y + 30f);
    }

    /// <summary>
    /// Each row is 64 tall inside a 72 step, which leaves an 8-unit gap. A long tip is cut short
    /// with an ellipsis.
    /// </summary>
    static RectTransform WorldRow(Transform parent, string name, string tip, float x, float y, float w)
    {
      var row = Box(parent, "Row", C("raised"), LineSoft, 10);
      row.raycastTarget = false;
      Place(row.rectTransform, x, y, w, 64f);
      Text(row.transform, name, "bold", 14f, Color.white, 14f, 10f, 520f, 22f, TextAlignmentOptions.MidlineLeft);
      if (!string.IsNullOrEmpty(tip)) Text(row.transform, tip, "medium", 12.5f, C("mute"), 14f, 32f, 520f, 22f, TextAlignmentOptions.MidlineLeft).overflowMode = TextOverflowModes.Ellipsis;
      return row.rectTransform;
    }
    /// <summary>
    /// Footer hints depend on the tab, the mode and whether a target is set. The "Host or server
    /// admin only" note is always drawn at the right.
    /// </summary>
    void PaintFoot()
    {
      Clear(_foot);
      float x = 16f;
      const float h = Foot - 1f;

      if (Ext != null)
      {
        try { Ext.Footer?.Invoke(_foot); }
        catch (Exception e) { Log.Warn($"tab {Ext.Name}: {e}"); }
        // The add-on's hints start at the left, so the status line sits right, before the note.
        if (_status.Length > 0) Text(_foot, _status, "medium", 12f, C("accent"), W - 632f, 0f, 300f, h, TextAlignmentOptions.MidlineRight);
      }
      else if (Ours == Tab.Creatures)
      {
        // Without a target a click starts placing, and with one it only selects.
        x = Key(_foot, "Click", _target.Length == 0 ? "place in the world" : "select", x, h);
        x = Key(_foot, "Right click", "close", x, h);
        Key(_foot, Plugin.KeyName, "open or close", x, h);
      }
      else if (Ours == Tab.Items && _place && _target.Length == 0)
      {
        x = Key(_foot, "Click", "place in the world", x, h);
        x = Key(_foot, "Right click", "close", x, h);
        Key(_foot, "/", "search", x, h);
      }
      else if (Ours == Tab.Items)
      {
        x = Key(_foot, "Click", "select", x, h);
        x = Key(_foot, "Double click", "drop", x, h);
        x = Key(_foot, "Right click", "close", x, h);
        Key(_foot, "/", "search", x, h);
      }
      else
        Key(_foot, Plugin.KeyName, "open or close", x, h);

      var ver = Text(_foot, "Host or server admin only", "medium", 12.5f, C("mute"), 0f, 0f, 300f, h, TextAlignmentOptions.MidlineRight);
      Place(ver.rectTransform, W - 316f, 0f, 300f, h);
    }

    /// <summary>
    /// Does nothing without a selection. Placement starts only if Placer accepts it, and the panel
    /// closes only then.
    /// </summary>
    void Act()
    {
      var e = Selected;
      if (e == null) return;

      if (Ours == Tab.Creatures)
      {
        if (_target.Length == 0)
        {
          if (Placer.Begin(e.Prefab, _stars, _count, _tamed)) Close();
          return;
        }

        var p = Spawner.Players().FirstOrDefault(x => x.name == _target);
        // A player missing from the list gives the default value, whose name is null, so it is
        // reported as offline.
        if (p.name == null) { Flash(_target + " is not online"); return; }

        // Each creature spawns 5 units in front of the player and 1 unit up, scattered within a
        // 2-unit sphere, and faces back toward the player.
        for (int i = 0; i < _count; i++)
          Spawner.Creature(e.Prefab, p.pos + p.forward * 5f + Vector3.up + UnityEngine.Random.insideUnitSphere * 2f, Quaternion.LookRotation(-p.forward), _stars, _tamed);

        // "tamed" is mentioned only when the creature can actually be tamed.
        Flash($"Spawned {_count} × {e.Name}{(_stars > 0 ? " " + new string('★', _stars) : "")}{(_tamed && e.Tameable ? ", tamed," : "")} next to {_target}");
      }
      else
      {
        int amount = _amount == 0 ? e.MaxStack : _amount;
        if (_place && _target.Length == 0)
        {
          if (Placer.BeginItem(e.Prefab, amount)) Close();
          return;
        }
        // Spilled on the ground rather than added to an inventory.
        if (_target.Length == 0)
        {
          var me = Player.m_localPlayer;
          // Nothing happens without a local player, and no status is shown.
          if (me == null) return;
          Spawner.Spill(e.Prefab, amount, me.transform.position, me.transform.forward);
          Flash($"Dropped {amount} × {e.Name} in front of you");
        }
        else
        {
          var p = Spawner.Players().FirstOrDefault(x => x.name == _target);
          if (p.name == null) { Flash(_target + " is not online"); return; }
          Spawner.Spill(e.Prefab, amount, p.pos, p.forward);
          Flash($"Dropped {amount} × {e.Name} for {_target}");
        }
      }
    }

    static void Line(Transform parent, float x, float y, float w, float h = 1f)
    {
      var l = Box(parent, "Line", C("glassLine"), NoColor, 1);
      l.raycastTarget = false;
      Place(l.rectTransform, x, y, w, h);
    }

    /// <summary>Runs an action after a short delay, if the panel is still open on the same tab.</summary>
    void Later(Action a)
    {
      // The panel is no MonoBehaviour, so the plugin hosts the coroutine. Real time, as the
      // status line's, so the wait ends while the game's time scale is zero.
      Plugin.Instance.StartCoroutine(After(0.6f, a));
    }

    /// <summary>
    /// Remembers the tab before the wait, so the action only runs if that same tab is still open.
    /// </summary>
    IEnumerator After(float s, Action a)
    {
      int tab = _tab;
      // Counts real time, so the wait also ends while the game's time scale is zero.
      yield return new WaitForSecondsRealtime(s);
      // Skipped if the panel was closed or another tab opened during the wait.
      if (Open && _tab == tab) a();
    }
  }
}
