/*
 * Drives the creature tab of the admin panel through the test host: opening it with Insert,
 * reading the catalogue it builds, and clicking tiles, count and level buttons and the target
 * menu. It checks the categories in the rail, the search, portraits replacing icons, the placing
 * ghost, and spawning either at the aim or beside another player. Each test calls Start first, so
 * the plug-in and world are loaded and five frames have run before any key is pressed.
 */
using System.Linq;
using System.Reflection;
using Elrivia.AdminHammer;
using StandIn;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace AdminHammer.Tests
{
    public class CreatureTests : Game
    {
        // the first drawn: the rail and the toolbar come before the inspector
        private static Rect At(string text) => Host.Screen().First(s => s.Text == text).Rect;

        // the count beside a category in the rail
        private static string Count(string category) =>
            Host.Screen().Single(s => s.Rect.y == At(category).y && s.Rect.x > At(category).x && char.IsDigit(s.Text[0])).Text;

        [Fact]
        public void TheCatalogueSortsCreaturesByBossFlagSpawnTableNameTableDungeonMaskAndFaction()
        {
            Start();
            Host.Key(KeyCode.Insert);

            // Reads the catalogue directly rather than the screen, so the category is checked even
            // for creatures whose category is not the one on display.
            string Category(string name) => Catalog.Creatures.Single(e => e.Name == name).Category;
            Assert.Equal("Bosses", Category("Eikthyr"));
            Assert.Equal("Meadows", Category("Boar"));
            Assert.Equal("Swamp", Category("Neck"));
            Assert.Equal("Mistlands", Category("Hare"));
            Assert.Equal("Black Forest", Category("Poisoned skeleton"));
            Assert.Equal("Black Forest", Category("Fox"));
            Assert.Equal("Meadows", Category("Hen"));
            Assert.Equal(7, Catalog.Creatures.Count);

            // Meadows counts Boar and Hen, and Black Forest counts Poisoned skeleton and Fox,
            // matching the categories asserted above.
            Assert.Equal("2", Count("Meadows"));
            Assert.Equal("2", Count("Black Forest"));
            // No catalogued creature falls under Plains, so the rail has no entry for it.
            Assert.False(Shows("Plains"));
            // The grid opens on a category that holds Boar but not Neck.
            Assert.True(Shows("Boar") && !Shows("Neck"));

            Click("Search creatures");
            Host.Type("_p");
            Assert.True(Shows("Poisoned skeleton") && !Shows("Boar"));
            // Typed text is appended to the field, so the query becomes "_pzz", which the
            // empty-result message quotes back.
            Host.Type("zz");
            Assert.True(Shows("Nothing matches \"_pzz\". Try a shorter name."));
        }

        [Fact]
        public void PortraitsReplaceTheIconsAndTheGridIsRepainted()
        {
            Start();
            Host.Key(KeyCode.Insert);
            // Hen has no trophy: its tile shows initials until its portrait comes in
            Assert.Contains(Host.Screen(), s => s.Text == "H");

            // Portraits arrive over the next frames. After five, every catalogue entry's icon is
            // named after its prefab's render.
            Host.Frames(5);
            Assert.All(Catalog.Creatures, e => Assert.Equal("render " + e.Prefab, e.Icon.name));
            Assert.DoesNotContain(Host.Screen(), s => s.Text == "H");
            // The grid was repainted with the new sprite as well, not just given a new icon in the
            // catalogue.
            Assert.Contains(Panel.Root.gameObject.GetComponentsInChildren<Image>(false), i => i.sprite && i.sprite.name == "render Hen");
        }

        [Fact]
        public void PlacingFollowsTheAimAndSpawnsTheChosenCountLevelAndTamedState()
        {
            Start();
            Host.Key(KeyCode.Insert);
            Click("Boar");
            // Without the hammer the click only posts this message, and the panel stays open.
            Assert.Equal("Placing creatures needs the Admin hammer in hand: type /adminhammer", Messages.Last().Text);
            Assert.True(Panel.Open);

            Chat.instance.SendText("/adminhammer");
            Click("3");
            // The 2★ button is checked further down as level 3.
            Click("2★");
            // At finds the first [Switch] drawn. Turning it on shows Yes for the tamed state.
            Host.Click(At("[Switch]").center);
            Assert.True(Shows("Yes"));
            Click("Boar");
            Assert.False(Panel.Open);
            Assert.True(Hammer.Equipped);

            World.Aim(3f, 5f);
            Host.Scroll(1f);
            // The ghost is private, so it is read by reflection from Placer's static field.
            var ghost = (GameObject)typeof(Placer).GetField("_ghost", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
            Assert.Equal(3f, ghost.transform.position.x, 3);
            Assert.Equal(5f, ghost.transform.position.z, 3);
            // One scroll step turns the ghost to this yaw.
            Assert.Equal(202.5f, ghost.transform.eulerAngles.y, 2);
            // The ghost is only visual. With no behaviours and no colliders it cannot act or block
            // the spawn under it.
            Assert.Empty(ghost.GetComponentsInChildren<MonoBehaviour>(true));
            Assert.Empty(ghost.GetComponentsInChildren<Collider>(true));

            Host.Click(Host.Crosshair);
            // Spawned boars are found by their clone name among all live characters.
            var boars = Character.s_characters.Where(c => c.name == "Boar(Clone)").ToList();
            Assert.Equal(3, boars.Count);
            Assert.All(boars, b => Assert.True(b.GetLevel() == 3 && b.IsTamed()));
            // Comparing formatted strings avoids an exact float comparison of the spawn position.
            Assert.Equal(new Vector3(3f, 0.2f, 5f).ToString(), boars[0].transform.position.ToString());
            // The placing click spawned creatures without being taken as a player attack.
            Assert.Equal(0, Player.m_localPlayer.m_attacks);

            // A right click ends placing and brings the panel back.
            Host.Click(Host.Crosshair, 1);
            Assert.False(Placer.Active);
            Assert.True(Panel.Open);
        }

        [Fact]
        public void WithATargetCreaturesSpawnNextToThatPlayerFacingThem()
        {
            Start();
            Host.Key(KeyCode.Insert);
            Click("Where I aim  ▾");
            // The target menu lists Astrid and Bjorn but not Sigrid or Ragnar.
            Assert.True(Shows("Astrid") && Shows("Bjorn"));
            Assert.False(Shows("Sigrid") || Shows("Ragnar"));
            Click("Astrid");
            Click("Boar");
            Click("Spawn next to Astrid");

            var astrid = Player.GetAllPlayers().Single(p => p.GetPlayerName() == "Astrid").transform;
            var boar = Character.s_characters.Single(c => c.name == "Boar(Clone)").transform;
            // The boar lands within 2 units of the point 5 units ahead of Astrid and 1 unit up.
            Assert.True((boar.position - (astrid.position + astrid.forward * 5f + Vector3.up)).magnitude <= 2f);
            // Its forward vector is the opposite of hers, so it faces her.
            Assert.True((boar.forward + astrid.forward).magnitude < 0.01f);
            Assert.True(Shows("Spawned 1 × Boar next to Astrid"));

            // she logs off
            Object.DestroyImmediate(astrid.gameObject);
            // She is removed from the network's player list as well as from the scene, so the
            // button now finds her offline.
            ZNet.instance.m_players.RemoveAll(p => p.m_name == "Astrid");
            Click("Spawn next to Astrid");
            Assert.True(Shows("Astrid is not online"));
        }
    }
}
