/*
 * Checks when the admin panel opens and closes, namely by key, by right click with the hammer, by
 * Escape or the Close button, and on leaving the world or unloading the plug-in. It also checks
 * how the game treats the panel while it is open. Each test flips game flags such as chat focus,
 * console or inventory visibility and then sends input through the test host.
 */
using System.Linq;
using Elrivia.AdminHammer;
using StandIn;
using UnityEngine;
using Xunit;

namespace AdminHammer.Tests
{
    public class PanelTests : Game
    {
        private static void GiveAndEquipHammer()
        {
            Chat.instance.SendText("/adminhammer");
            // Host.Equip reports whether the hammer was found and equipped; the assert fails the
            // test if it was not.
            Assert.True(Host.Equip("Elrivia_AdminHammer"));
        }

        [Fact]
        public void TheKeyTogglesThePanelForAnAdminButNotWhileTyping()
        {
            Start();
            Host.Key(KeyCode.Insert);
            Assert.True(Panel.Open);
            Assert.True(Shows("Creatures") && Shows("Items") && Shows("World"));

            // While chat has focus, Insert is ignored and the panel stays open. An open console
            // has the same effect.
            Chat.instance.m_focused = true;
            Host.Key(KeyCode.Insert);
            Assert.True(Panel.Open);
            Chat.instance.m_focused = false;
            global::Console.s_visible = true;
            Host.Key(KeyCode.Insert);
            Assert.True(Panel.Open);
            global::Console.s_visible = false;

            // "/" focuses the search field; while it has focus the game counts it as typing
            Host.Key(KeyCode.Slash);
            // The focused search field makes both the chat focus check and the text-input check
            // report true.
            Assert.True(Chat.instance.HasFocus());
            Assert.True(TextInput.IsVisible());
            Host.Key(KeyCode.Insert);
            Assert.True(Panel.Open);

            // A click at that point takes focus off the field, so Insert closes the panel again.
            Host.Click(new Vector2(1300f, 500f));
            Assert.False(Chat.instance.HasFocus());
            Host.Key(KeyCode.Insert);
            Assert.False(Panel.Open);

            World.Leave();
            World.Load(client: true);
            Host.Frames(2);
            Host.Key(KeyCode.Insert);
            Assert.False(Panel.Open);
            // On a client that is not an admin, Insert gives this message instead of the panel.
            Assert.Equal("Admin panel: you are not an admin on this server", Messages.Last().Text);
        }

        [Fact]
        public void ARightClickWithTheHammerOpensThePanelAndPuttingTheHammerAwayClosesIt()
        {
            Start();
            GiveAndEquipHammer();

            // Each of these screens in turn blocks the right click while it is open.
            foreach (var screen in new System.Action<bool>[] { on => InventoryGui.s_visible = on, on => Minimap.s_open = on, on => global::Console.s_visible = on })
            {
                screen(true);
                Host.Click(Host.Crosshair, 1);
                Assert.False(Panel.Open);
                screen(false);
            }

            Host.Click(Host.Crosshair, 1);
            Assert.True(Panel.Open);
            Host.Unequip();
            // Closing on unequip happens in a frame update, so one frame must run first.
            Host.Frames();
            Assert.False(Panel.Open);

            // a right click on the panel closes it, and the same click does not open it again
            Host.Equip("Elrivia_AdminHammer");
            Host.Click(Host.Crosshair, 1);
            Host.Click(Host.Crosshair, 1);
            Assert.False(Panel.Open);
        }

        [Fact]
        public void EscapeClosesThePanelWithoutTheMainMenuAndOpensTheMenuWhenItIsClosed()
        {
            Start();
            Host.Key(KeyCode.Insert);
            // The first Escape closes the panel and does not open the main menu as well.
            Host.Key(KeyCode.Escape);
            Assert.False(Panel.Open);
            Assert.False(Menu.IsVisible());

            Host.Key(KeyCode.Escape);
            Assert.True(Menu.IsVisible());
            // A third Escape closes the menu again, so Insert can reopen the panel.
            Host.Key(KeyCode.Escape);

            Host.Key(KeyCode.Insert);
            Click("Close");
            Assert.False(Panel.Open);
        }

        [Fact]
        public void WhileOpenTheGameTreatsThePanelAsAMenuAndFreesTheCursor()
        {
            Start();
            Assert.Equal(CursorLockMode.Locked, ZCursor.LockState);

            Host.Key(KeyCode.Insert);
            Host.Frames();
            // While open, the panel makes the game's menu check report true.
            Assert.True(Menu.IsVisible());
            Assert.Equal(CursorLockMode.None, ZCursor.LockState);
            Assert.True(ZCursor.Visible);

            // a left click on the panel is no attack
            Host.Click(new Vector2(1300f, 500f));
            // The click lands on the panel, and the attack counter stays at zero.
            Assert.Equal(0, Player.m_localPlayer.m_attacks);

            Host.Key(KeyCode.Insert);
            Host.Frames();
            Assert.False(Menu.IsVisible());
            Assert.Equal(CursorLockMode.Locked, ZCursor.LockState);
            Assert.False(ZCursor.Visible);
        }

        [Fact]
        public void LeavingTheWorldDropsThePanelAndUnloadingUndoesThePlugin()
        {
            Start();
            Host.Key(KeyCode.Insert);
            var first = Panel;

            World.Leave();
            Host.Frames();
            // Leaving the world drops the panel. Loading again builds a new one, so no state
            // carries over from the old instance.
            Assert.Null(Panel);
            World.Load();
            Host.Frames();
            Assert.NotNull(Panel);
            Assert.NotSame(first, Panel);

            Host.Key(KeyCode.Insert);
            GiveAndEquipHammer();
            Click("Boar");
            Assert.True(Placer.Active);
            var root = Panel.Root;
            // Unloading the plug-in stops placing and destroys the panel's root. It also removes
            // every Harmony patch under the plug-in's id.
            Object.Destroy(Plugin.Instance);
            Host.Frames();
            Assert.False(Placer.Active);
            // A destroyed Unity object compares as false.
            Assert.False(root);
            Assert.False(HarmonyLib.Harmony.HasAnyPatches(Plugin.Guid));
        }
    }
}
