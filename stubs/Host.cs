// The host side of the stand-in: starts a fresh game process, loads plug-ins, steps frames, feeds
// the keyboard and mouse one frame at a time and reads the screen. The example and the tests drive
// the game through it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using BepInEx;
using BepInEx.Bootstrap;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace StandIn
{
    public static class Host
    {
        public static TextWriter Out = System.Console.Out;
        public static readonly List<string> Printed = new List<string>();
        // where a click on the world goes: the middle of the screen, under the crosshair
        public static readonly Vector2 Crosshair = new Vector2(960f, 540f);

        public static void Print(string line)
        {
            Printed.Add(line);
            Out.WriteLine(line);
        }

        // a fresh game process: no objects, plug-ins, patches, items or commands from before
        public static void Start(string configPath)
        {
            foreach (var go in Engine.Objects.Where(o => o.transform.parent == null).ToArray()) UnityEngine.Object.DestroyImmediate(go);
            Engine.Behaviours.Clear();
            Engine.Routines.Clear();
            Engine.Doomed.Clear();
            UnityEngine.Object.Assets.Clear();
            Input.Clear();
            UnityEngine.Random.Source = new System.Random(1);
            Chainloader.Reset();
            PrefabManager.Reset();
            ItemManager.Reset();
            CommandManager.Reset();
            Printed.Clear();
            global::Console.s_visible = InventoryGui.s_visible = Minimap.s_open = TextInput.s_visible = false;
            Paths.ConfigPath = configPath;
            TMP_Settings.defaultFontAsset = new TMP_FontAsset("LiberationSans SDF");
            foreach (var font in new[] { "Valheim-AveriaSansLibre", "Valheim-Norsebold", "Valheim-AveriaSerifLibre" }) new TMP_FontAsset(font);
            World.MakePrefabs();
        }

        public static BaseUnityPlugin Load(Type plugin) => Chainloader.LoadPlugin(plugin);

        public static void Frames(int n = 1)
        {
            for (var i = 0; i < n; i++) Engine.Frame();
        }

        public static void Key(KeyCode key)
        {
            Input.Keys.Add(key);
            Frames();
        }

        // the button goes down one frame and up the next, when the UI gets the click
        public static void Click(Vector2 at, int button = 0)
        {
            Input.mousePosition = at;
            Input.Buttons.Add(button);
            Frames(2);
        }

        public static void DoubleClick(Vector2 at)
        {
            Click(at);
            Click(at);
        }

        // clicks the element showing the text; false when none is on screen
        public static bool Click(string text, int button = 0, bool twice = false)
        {
            var at = Find(text);
            if (at == null) return false;
            if (twice) DoubleClick(at.Value);
            else Click(at.Value, button);
            return true;
        }

        public static void Scroll(float notches)
        {
            Input.Scroll = notches * 0.1f;
            Frames();
        }

        // typed into the focused text field
        public static bool Type(string s)
        {
            var selected = EventSystem.current ? EventSystem.current.currentSelectedGameObject : null;
            var field = selected ? selected.GetComponent<TMP_InputField>() : null;
            if (field == null || !field.isFocused) return false;
            field.text += s;
            Frames();
            return true;
        }

        // the texts on screen with where their letters lie, in drawing order; an element that takes
        // clicks but shows no text (a switch) is listed by its name in brackets
        public static List<(string Text, Rect Rect)> Screen() => Graphic.Drawn().Select(g =>
            g is TMP_Text t ? (t.text, t.Inked()) :
            g.gameObject.GetComponents<IPointerClickHandler>().Any() && !g.gameObject.GetComponentsInChildren<TMP_Text>(false).Any(t => t.text.Length > 0)
                ? ("[" + g.name + "]", g.rectTransform.ScreenRect()) : (null, default)).Where(s => !string.IsNullOrEmpty(s.Item1)).ToList();

        // the topmost element showing exactly the text, else one that contains it; one that takes clicks first
        public static Vector2? Find(string text)
        {
            var shown = Screen();
            shown.Reverse();
            var hits = shown.Where(s => s.Text == text).Concat(shown.Where(s => s.Text.Contains(text))).Select(s => s.Rect.center).ToList();
            if (hits.Count == 0) return null;
            return hits.Cast<Vector2?>().FirstOrDefault(at => EventSystem.current && EventSystem.current.Handler(at.Value) != null) ?? hits[0];
        }

        public static bool Equip(string prefab)
        {
            var item = Player.m_localPlayer.GetInventory().GetAllItems().FirstOrDefault(i => i.m_dropPrefab.name == prefab);
            return item != null && Player.m_localPlayer.EquipItem(item);
        }

        public static void Unequip()
        {
            foreach (var item in Player.m_localPlayer.GetInventory().GetEquippedItems()) Player.m_localPlayer.UnequipItem(item);
        }
    }
}
