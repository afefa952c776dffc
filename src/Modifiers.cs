/*
 * Builds in-memory tables of world modifiers, namely sliders whose named presets are lists of
 * global keys plus on/off toggles, and reads and writes the world's global keys through them. Load
 * fills both lists once. It first reflects over the game's private static modifier UI array and
 * falls back to a fixed table when that read throws or finds no sliders. Current gives the world's
 * keys as a lowercase set, Active matches that set against a slider's presets, and Apply and Set
 * change keys through Spawner. Load must run before the lists are read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;

namespace Elrivia.AdminHammer;

// World modifiers. The game's sliders and their presets are built in C# (ServerOptionsGUI),
// not data, so we read them off the game instead of duplicating them here.
internal static class Modifiers
{
    /// <summary>
    /// One slider: each setting pairs a display name with the console keys it sets, and Default is
    /// an index into Settings.
    /// </summary>
    internal sealed class Slider
    {
        public string Name, Tip;
        public int Default;
        public List<(string Name, List<string> Keys)> Settings = new();
    }

    internal sealed class Toggle
    {
        public string Name, Tip, Key;
    }

    internal static readonly List<Slider> Sliders = new();
    internal static readonly List<Toggle> Toggles = new();

    internal static void Load()
    {
        // Returns once any slider exists, so repeat calls do not add duplicate rows.
        if (Sliders.Count > 0) return;
        try { FromGame(); }
        catch (Exception e) { Log.Warn($"modifier read failed, using the built-in table: {e.Message}"); }
        // Runs only when no slider was read, whether the read threw or found none. Sliders read
        // before an exception are kept.
        if (Sliders.Count == 0) Fallback();
    }

    private static void FromGame()
    {
        var field = typeof(ServerOptionsGUI).GetField("m_modifiers", BindingFlags.NonPublic | BindingFlags.Static);
        // If the field is missing or holds something other than a KeyUI array, the method returns
        // quietly and the empty lists lead Load to the fallback.
        if (field?.GetValue(null) is not KeyUI[] all) return;
        foreach (var ui in all)
        {
            // Sliders whose modifier equals the enum's default value are skipped. A toggle is
            // added once per enabled key, even when several UI entries share it.
            if (ui is KeySlider s && s.m_modifier != default(WorldModifiers))
            {
                var row = new Slider { Name = Words(s.m_modifier.ToString()), Tip = Loc(s.m_toolTip), Default = s.m_defaultIndex };
                foreach (var setting in s.m_settings) row.Settings.Add((Loc(setting.m_name), new List<string>(setting.m_keys)));
                Sliders.Add(row);
            }
            else if (ui is KeyToggle t && !Toggles.Any(x => x.Key == t.m_enabledKey))
                Toggles.Add(new Toggle { Key = t.m_enabledKey, Name = ToggleName(t), Tip = Loc(t.m_toolTip) });
        }
    }

    // ResourceRateScale -> "Resource rate scale"
    private static string Words(string s) => Regex.Replace(s, "(?<=[a-z])([A-Z])", m => " " + m.Value.ToLowerInvariant());

    private static string ToggleName(KeyToggle t)
    {
        // Tries the tooltip token without "_tooltip", then "$menu_" plus the key. A result is
        // rejected when it is empty or starts with "[" or "$". If both fail, the key is
        // capitalised, so "nomap" becomes "Nomap".
        foreach (var key in new[] { t.m_toolTip?.Replace("_tooltip", ""), "$menu_" + t.m_enabledKey })
        {
            if (string.IsNullOrEmpty(key)) continue;
            var loc = Loc(key);
            if (!string.IsNullOrEmpty(loc) && !loc.StartsWith("[") && !loc.StartsWith("$")) return loc;
        }
        return char.ToUpperInvariant(t.m_enabledKey[0]) + t.m_enabledKey.Substring(1);
    }

    /// <summary>
    /// Localizes only strings that start with "$" and only while Localization.instance exists.
    /// Anything else, including null, is returned unchanged.
    /// </summary>
    private static string Loc(string s) => Localization.instance == null || s == null || !s.StartsWith("$") ? s : Localization.instance.Localize(s);

    // Fallback, should never be needed: the game's own presets, as console keys.
    private static void Fallback()
    {
        Sliders.Add(MakeSlider("Combat", 2,
            ("Very easy", new[] { "playerdamage 125", "enemydamage 50", "enemyspeedsize 90" }),
            ("Easy", new[] { "playerdamage 110", "enemydamage 75", "enemyspeedsize 95" }),
            ("Normal", Array.Empty<string>()),
            ("Hard", new[] { "playerdamage 85", "enemydamage 150", "enemyspeedsize 110", "enemyleveluprate 120" }),
            ("Very hard", new[] { "playerdamage 70", "enemydamage 200", "enemyspeedsize 120", "enemyleveluprate 140" })));
        Sliders.Add(MakeSlider("Death penalty", 3,
            ("Casual", new[] { "deathkeepequip", "SkillReductionRate 15" }),
            ("Very easy", new[] { "SkillReductionRate 15" }),
            ("Easy", new[] { "SkillReductionRate 50" }),
            ("Normal", Array.Empty<string>()),
            ("Hard", new[] { "DeathDeleteUnequipped", "SkillReductionRate 150" }),
            ("Hardcore", new[] { "deathdeleteitems", "deathskillsreset" })));
        Sliders.Add(MakeSlider("Resources", 2,
            ("x 0.5", new[] { "resourcerate 50" }),
            ("x 0.75", new[] { "resourcerate 75" }),
            ("Normal", Array.Empty<string>()),
            ("x 1.5", new[] { "resourcerate 150" }),
            ("x 2", new[] { "resourcerate 200" }),
            ("x 3", new[] { "resourcerate 300" })));
        Sliders.Add(MakeSlider("Raids", 3,
            ("None", new[] { "eventrate 0" }),
            ("Much less", new[] { "eventrate 200" }),
            ("Less", new[] { "eventrate 150" }),
            ("Normal", Array.Empty<string>()),
            ("More", new[] { "eventrate 60" }),
            ("Much more", new[] { "eventrate 30" })));
        Sliders.Add(MakeSlider("Portals", 1,
            ("Teleport all", new[] { "teleportall" }),
            ("Normal", Array.Empty<string>()),
            ("No boss portals", new[] { "nobossportals" }),
            ("No portals", new[] { "noportals" })));
        foreach (var (key, name) in new[]
        {
            ("nobuildcost", "No build cost"), ("nomap", "No map"), ("passivemobs", "Passive mobs"),
            ("playerevents", "Player-based raids"), ("fire", "Fire hazards"), ("teleportall", "Teleport all"), ("noportals", "No portals"),
        }) Toggles.Add(new Toggle { Key = key, Name = name });
    }

    /// <summary>
    /// The order of xs fixes the setting indices, and d indexes into it. For Combat, d = 2 selects
    /// "Normal".
    /// </summary>
    internal static Slider MakeSlider(string n, int d, params (string, string[])[] xs)
    {
        var s = new Slider { Name = n, Default = d };
        foreach (var (name, keys) in xs) s.Settings.Add((name, keys.ToList()));
        return s;
    }

    // "nomonsters" from "nomonsters 1"
    internal static string KeyName(string key) => key.Split(' ')[0].ToLowerInvariant();

    /// <summary>
    /// Keys are lowercased so that Active can compare them case-insensitively. With no ZoneSystem
    /// the set is empty.
    /// </summary>
    internal static HashSet<string> Current() => new(ZoneSystem.instance != null
        ? ZoneSystem.instance.GetGlobalKeys().Select(k => k.ToLowerInvariant())
        : Enumerable.Empty<string>());

    // Game rule: pick the most specific setting that fits - most keys wins.
    internal static int Active(Slider s, HashSet<string> cur)
    {
        int best = -1, bestCount = -1;
        for (int i = 0; i < s.Settings.Count; i++)
        {
            var keys = s.Settings[i].Keys;
            // A setting matches when all its keys are present, and strict > keeps the earlier one
            // on ties. An empty "Normal" matches any set with count 0. If cur holds "eventrate 0",
            // Raids "None" matches with 1 key and wins with index 0.
            if (keys.All(k => cur.Contains(k.ToLowerInvariant())) && keys.Count > bestCount) { best = i; bestCount = keys.Count; }
        }
        return best;
    }

    internal static void Apply(Slider s, int index)
    {
        // Compares by name without the value. For Death penalty index 4, "deathkeepequip",
        // "deathdeleteitems" and "deathskillsreset" are removed. "skillreductionrate" is not
        // removed because it is wanted, so it is then set as "skillreductionrate 150".
        var wanted = new HashSet<string>(s.Settings[index].Keys.Select(KeyName));
        foreach (var other in s.Settings.SelectMany(x => x.Keys).Select(KeyName).Distinct())
            if (!wanted.Contains(other)) Spawner.RemoveKey(other);
        foreach (var k in s.Settings[index].Keys) Spawner.SetKey(k.ToLowerInvariant());
    }

    internal static void Set(Toggle t, bool on)
    {
        // The toggle key is passed as stored, not lowercased as in Apply.
        if (on) Spawner.SetKey(t.Key);
        else Spawner.RemoveKey(t.Key);
    }
}
