/*
 * Tests the world tab, whose sliders and switches set the server's global keys. It checks which
 * setting each slider shows as chosen for the current keys, how a client sends the changes as
 * remote commands, and where the list of modifiers is read from. Chosen reads the pill colour
 * under a label through a UI raycast at the label's position on screen.
 */
using System.Linq;
using System.Reflection;
using Elrivia.AdminHammer;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Xunit;

namespace AdminHammer.Tests
{
    public class WorldTests : Game
    {
        private static string[] Keys => ZoneSystem.instance.GetGlobalKeys().ToArray();

        private static void OpenWorld()
        {
            StandIn.Host.Key(KeyCode.Insert);
            Click("World");
        }

        // the colour of the pill under a label: the chosen setting is white
        private static bool Chosen(string label)
        {
            var hits = new System.Collections.Generic.List<RaycastResult>();
            // All UI elements at the label's position are gathered.
            EventSystem.current.RaycastAll(new PointerEventData(EventSystem.current) { position = StandIn.Host.Find(label).Value }, hits);
            // The first hit is taken as the pill and its Image colour is compared.
            return hits[0].gameObject.GetComponent<Image>().color.Equals(Color.white);
        }

        [Fact]
        public void ASliderSetsItsKeysAndShowsTheSettingThatFitsTheWorld()
        {
            Start();
            OpenWorld();
            // With no keys set, the death-penalty slider shows Normal.
            Assert.True(Chosen("Normal") && !Chosen("Casual"));

            Click("Casual");
            // Casual sets two keys: one with no value, and one with a value.
            Assert.Equal(new[] { "deathkeepequip", "skillreductionrate 15" }, Keys);
            Assert.True(Shows("Death penalty: Casual"));
            // The chosen pill is repainted after a delay, so frames must run before the check.
            StandIn.Host.Frames(15);
            Assert.True(Chosen("Casual"));

            // only the value changes: the key stays, the other key goes
            Click("Easy");
            Assert.Equal(new[] { "skillreductionrate 50" }, Keys);

            // a key that no setting names: Normal
            ZoneSystem.instance.SetGlobalKey("skillreductionrate 99");
            // Closing and reopening the panel repaints it from the current keys.
            StandIn.Host.Key(KeyCode.Insert);
            StandIn.Host.Key(KeyCode.Insert);
            Assert.True(Chosen("Normal") && !Chosen("Easy"));

            // the first switch is No build cost's
            var toggle = StandIn.Host.Screen().First(s => s.Text == "[Switch]").Rect.center;
            StandIn.Host.Click(toggle);
            Assert.Contains("nobuildcost", Keys);
            Assert.True(Shows("No build cost: on"));
            // Frames run between the two clicks so the delayed repaint finishes before the switch
            // is turned off.
            StandIn.Host.Frames(15);
            StandIn.Host.Click(toggle);
            Assert.DoesNotContain("nobuildcost", Keys);

            // the delayed repaint keeps off a tab opened before it comes
            Click("Creatures");
            StandIn.Host.Frames(15);
            Assert.True(Shows("Boar") && !Shows("Difficulty"));
        }

        [Fact]
        public void AClientSendsTheKeysToTheServerAsRemoteCommands()
        {
            Start(client: true);
            ZNet.instance.m_isAdmin = true;
            OpenWorld();
            Click("Hardcore");

            // On a client nothing changes locally; the keys go to the server as remote commands.
            Assert.Empty(Keys);
            Assert.Equal(new[] { "removekey skillreductionrate", "removekey deathdeleteunequipped", "setkey deathdeleteitems", "setkey deathskillsreset" },
                ZNet.instance.m_remoteCommands.Where(c => c != "removekey deathkeepequip"));
        }

        [Fact]
        public void TheGamesOwnListIsReadInPlaceOfTheBuiltInTable()
        {
            Start();
            OpenWorld();
            // The text and entries shown come from the game's list, which has no Raids entry.
            Assert.True(Shows("What you lose when you die.") && Shows("Passive enemies"));
            Assert.False(Shows("Raids"));

            // a game without the list: the built-in table
            Modifiers.Sliders.Clear();
            Modifiers.Toggles.Clear();
            // The game's static modifier list is set to null by reflection, and the plug-in's
            // lists are emptied, so that reopening rebuilds from the built-in table.
            typeof(ServerOptionsGUI).GetField("m_modifiers", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
            StandIn.Host.Key(KeyCode.Insert);
            StandIn.Host.Key(KeyCode.Insert);
            Assert.True(Shows("Raids") && Shows("Portals") && Shows("No map"));
        }
    }
}
