using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Elrivia.AdminHammer;
using StandIn;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace AdminHammer.Tests
{
    // A fresh game for each test: the stand-in host loads the plug-in as BepInEx does, then the world.
    public abstract class Game : IDisposable
    {
        protected readonly string ConfigDir = Path.Combine(Path.GetTempPath(), "adminhammer-" + Guid.NewGuid().ToString("N"));

        protected Game()
        {
            Host.Out = TextWriter.Null;
            Host.Start(ConfigDir);
            // the plug-in's own statics live as long as the game process; each test is a new one
            foreach (var list in new System.Collections.IList[] { Catalog.Creatures, Catalog.Items, Modifiers.Sliders, Modifiers.Toggles, AdminHammerApi.Tabs }) list.Clear();
            typeof(Catalog).GetField("_built", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, false);
            AdminHammerApi.TargetChanged = null;
        }

        protected static Plugin LoadPlugin() => (Plugin)Host.Load(typeof(Plugin));

        protected void Start(bool client = false)
        {
            LoadPlugin();
            World.Load(client);
            Host.Frames(5);
        }

        protected static List<(MessageHud.MessageType Type, string Text)> Messages => MessageHud.instance.m_messages;
        internal static Panel Panel => Plugin.CurrentPanel;
        protected static bool Shows(string text) => Host.Find(text) != null;

        protected static void Click(string text, int button = 0)
        {
            Assert.True(Host.Click(text, button), $"\"{text}\" is not on screen");
            Host.Frames(3);
        }

        public void Dispose()
        {
            // an exception in a frame is printed, as the engine logs it, and fails the test
            Assert.DoesNotContain(Host.Printed, l => l.StartsWith("[Error]"));
            if (Directory.Exists(ConfigDir)) Directory.Delete(ConfigDir, true);
        }
    }
}
