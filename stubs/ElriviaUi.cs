// Stand-in for the optional look plug-in "elrivia.ui": a plug-in that answers Look's colour, font
// and sprite calls from its own token table. Its sprites are blank placeholders: there is no art.
using System.Collections.Generic;
using BepInEx;
using TMPro;
using UnityEngine;

namespace Elrivia.UI
{
    [BepInPlugin("elrivia.ui", "Elrivia UI", "1.0.0")]
    public class LookPlugin : BaseUnityPlugin { }

    public static class Look
    {
        private static readonly Dictionary<string, string> Tokens = new Dictionary<string, string>
        {
            ["glassLine"] = "#C8E6FF33", ["line2"] = "#C8E6FF3D", ["raised"] = "#1E2A36F2", ["raised2"] = "#24323FE6",
            ["dim"] = "#AFC3D2", ["mute"] = "#7890A0", ["accent"] = "#4FC3F7", ["accentSoft"] = "#4FC3F724",
            ["ember"] = "#FF8A50", ["emberSoft"] = "#FF8A5029",
        };
        private static readonly Dictionary<string, Object> Made = new Dictionary<string, Object>();

        private static T Once<T>(string key, System.Func<T> make) where T : Object
        {
            if (!Made.TryGetValue(key, out var o) || !o) Made[key] = o = make();
            return (T)o;
        }

        // an unknown token gives no colour (alpha 0)
        public static UnityEngine.Color Color(string token) =>
            Tokens.TryGetValue(token, out var hex) && ColorUtility.TryParseHtmlString(hex, out var c) ? c : default;

        public static TMP_FontAsset Font(string kind) => Once("font " + kind, () => new TMP_FontAsset("Elrivia-" + kind));
        public static Sprite Rounded(int radius) => Once("rounded " + radius, () => new Sprite("rounded " + radius));
        public static Sprite Ring(int radius) => Once("ring " + radius, () => new Sprite("ring " + radius));
        public static Sprite Icon(string name) => name == "search" ? Once("icon search", () => new Sprite("icon search")) : null;
    }
}
