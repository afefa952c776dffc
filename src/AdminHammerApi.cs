using System;
using System.Collections.Generic;
using UnityEngine;

namespace Elrivia.AdminHammer
{
    // other plugins extend AdminHammer with their own tabs. this is the whole surface they are
    // meant to need; the panel internals stay private to avoid later breaking changes.
    public static class AdminHammerApi
    {
        public sealed class Tab
        {
            public string Name;
            public string Icon;
            public string Title;
            public bool Targets;
            public Action<RectTransform> Build;
            public Action Show;
            public Action Tick;
            public Action<RectTransform> Footer;
        }

        internal static readonly List<Tab> Tabs = new List<Tab>();

        public static void AddTab(Tab tab)
        {
            // Name is the only required field; any other member may be left null
            if (tab == null || string.IsNullOrEmpty(tab.Name)) throw new ArgumentException("tab needs a Name");
            // duplicate names are not checked; every added tab is kept in order of registration
            Tabs.Add(tab);
        }

        /// <summary>
        /// returns an empty string, never null, when no panel exists
        /// </summary>
        public static string Target => Plugin.CurrentPanel?.Target ?? "";

        // echo a line into the panel when it is open, otherwise as a gameplay toast
        public static void Status(string text)
        {
            var p = Plugin.CurrentPanel;
            // the message goes into the panel only while it is open; a closed panel falls back to
            // a toast
            if (p != null && p.Open) p.Flash(text);
            else Toast(text);
        }

        public static void Toast(string text)
        {
            // silently does nothing when the game's message HUD is not up yet, such as before a
            // world loads
            if (MessageHud.instance != null)
                MessageHud.instance.ShowMessage(MessageHud.MessageType.TopLeft, text);
        }

        public static Action TargetChanged;
    }
}
