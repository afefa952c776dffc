/*
 * These xUnit tests drive AdminHammerApi's add-on hooks through the game. Each test registers tabs
 * or widgets, calls Start, opens the panel with the Insert key, and then clicks by visible text.
 * It checks what happens through call counters, the screen's texts, printed lines or hud messages.
 * The tests cover the tab life cycle, status lines, widget clicks, fallback initials and the look
 * taken from an optional plugin.
 */
using System;
using System.Linq;
using Elrivia.AdminHammer;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AdminHammer.Tests
{
    public class AddonTests : Game
    {
        private static void AddPage(string name, Action<RectTransform> build) => AdminHammerApi.AddTab(new AdminHammerApi.Tab { Name = name, Build = build });

        [Fact]
        public void AnAddonTabIsBuiltOnceShownTickedFootedAndFollowsTheTarget()
        {
            // A tab with nothing set is refused with ArgumentException before any tab is added.
            Assert.Throws<ArgumentException>(() => AdminHammerApi.AddTab(new AdminHammerApi.Tab()));
            int built = 0, shown = 0, ticks = 0;
            string seen = null;
            AddPage("Broken", _ => throw new InvalidOperationException("no page"));
            AdminHammerApi.AddTab(new AdminHammerApi.Tab
            {
                Name = "Weather", Targets = true,
                Build = page => { built++; AdminHammerUi.Text(page, "Weather page", "medium", 14f, Color.white, 18f, 18f, 300f, 24f); },
                Show = () => shown++,
                Tick = () => ticks++,
                Footer = foot => AdminHammerUi.Key(foot, "W", "weather keys", 16f, 43f),
            });
            AdminHammerApi.TargetChanged = () => seen = AdminHammerApi.Target;
            Start();
            Host.Key(KeyCode.Insert);

            Assert.Equal(1, built);
            Assert.Contains(Host.Printed, l => l.Contains("tab Broken") && l.Contains("no page"));
            Assert.True(Shows("Broken") && Shows("add-on"));
            Click("Weather");
            Assert.Equal(1, shown);
            Assert.True(Shows("Weather page") && Shows("weather keys"));
            var before = ticks;
            Host.Frames(5);
            // Tick runs once per frame while the tab is shown, so 5 frames give 5 ticks.
            Assert.Equal(before + 5, ticks);

            Click("Me  ▾");
            Click("Astrid");
            Assert.Equal("Astrid", seen);
            // Because the tab has Targets set, picking Astrid calls TargetChanged with Target
            // "Astrid" and shows the tab a second time.
            Assert.Equal(2, shown);

            Host.Key(KeyCode.Insert);
            before = ticks;
            Host.Frames(3);
            // With the panel closed, Tick no longer runs, so 3 frames add nothing.
            Assert.Equal(before, ticks);
            Host.Key(KeyCode.Insert);
            Assert.Equal(1, built);
        }

        [Fact]
        public void StatusGoesIntoTheOpenPanelOrElseIntoAToast()
        {
            AddPage("Weather", null);
            Start();
            Host.Key(KeyCode.Insert);
            AdminHammerApi.Status("Rain for Astrid");
            Assert.True(Shows("Rain for Astrid"));

            // an add-on tab shows the line too, and it goes after 2.6 s
            Click("Weather");
            AdminHammerApi.Status("Rain for me");
            Assert.True(Shows("Rain for me"));
            Host.Frames(54);
            Assert.False(Shows("Rain for me"));

            Host.Key(KeyCode.Insert);
            AdminHammerApi.Status("Rain stopped");
            // With the panel closed, Status goes to the hud as a top-left message.
            Assert.Equal((MessageHud.MessageType.TopLeft, "Rain stopped"), Messages.Last());
        }

        [Fact]
        public void TheWidgetsTakeClicksDoubleClicksAndRightClicksOnAPage()
        {
            var did = "";
            AddPage("Tiles", page => AdminHammerUi.Tile(page, null, "Iron Sword", false, 18f, 90f, 220f, () => did += "L", () => did += "D", () => did += "R"));
            Start();
            Host.Key(KeyCode.Insert);
            Click("Tiles");

            // Button 1 is a right click, which runs only the right-click action and leaves the
            // panel open.
            Host.Click("Iron Sword", 1);
            Assert.Equal("R", did);
            Assert.True(Panel.Open);
            Host.Frames(10);
            Host.Click("Iron Sword");
            Host.Frames(10);
            Host.Click("Iron Sword", twice: true);
            // "RLLD" is traced as follows. The right click gives R and the single click gives L.
            // The double click gives L on its first click and D on its second.
            Assert.Equal("RLLD", did);
        }

        [Fact]
        public void AnIconTileWithNoIconShowsTheNamesInitials()
        {
            var names = new[] { "Iron Sword", "Crown of the King", "of", "Of Mice", "3 Wolves", "" };
            AddPage("Tiles", page =>
            {
                for (var i = 0; i < names.Length; i++) AdminHammerUi.IconBox(page, null, names[i], 18f + 60f * i, 90f, 48f, 8);
            });
            Start();
            Host.Key(KeyCode.Insert);
            Click("Tiles");

            // Only the initials are 48 high and lie between y 500 and y 900, so this picks the six
            // initials in the order they were placed.
            var shown = Host.Screen().Where(s => s.Rect.y < 900f && s.Rect.y > 500f && s.Rect.height == 48f).Select(s => s.Text);
            // "Crown of the King" is expected to give CK, "3 Wolves" to give W and an empty name
            // to give "?".
            Assert.Equal(new[] { "IS", "CK", "O", "OM", "W", "?" }, shown);
        }

        [Theory]
        [InlineData(false, "#22D67E", "Valheim-Norsebold", "Valheim-AveriaSansLibre")]
        [InlineData(true, "#4FC3F7", "Elrivia-title", "Elrivia-medium")]
        public void TheLookComesFromTheLookPluginWhenItIsLoaded(bool loaded, string accent, string titleFont, string textFont)
        {
            // Without the look plugin, the default accent and the game's fonts are used. Loading
            // the plugin changes the accent and fonts, and adds a ring sprite and the search icon.
            if (loaded) Host.Load(typeof(Elrivia.UI.LookPlugin));
            Start();
            Host.Key(KeyCode.Insert);

            Assert.True(ColorUtility.TryParseHtmlString(accent, out var expected));
            Assert.Equal(expected, AdminHammerUi.C("accent"));
            var texts = Panel.Root.gameObject.GetComponentsInChildren<TMPro.TMP_Text>(false);
            Assert.Equal(titleFont, texts.Single(t => t.text == "AdminHammer").font.name);
            Assert.Equal(textFont, texts.Single(t => t.text == "Creatures").font.name);
            var images = Panel.Root.gameObject.GetComponentsInChildren<Image>(false);
            Assert.Equal(loaded, images.Any(i => i.sprite && i.sprite.name.StartsWith("ring")));
            Assert.Equal(loaded, images.Any(i => i.name == "Search" && i.sprite && i.sprite.name == "icon search"));
        }
    }
}
