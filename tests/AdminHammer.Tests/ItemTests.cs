/*
 * Exercises the items tab: dropping an amount as full stacks in front of the player or a chosen
 * target, placing stacks at the aim with the hammer, and the categories the catalogue gives items.
 * Dropped stacks are located by their clone names among all live item drops and checked for size,
 * position and motion.
 */
using System.Linq;
using Elrivia.AdminHammer;
using StandIn;
using UnityEngine;
using Xunit;

namespace AdminHammer.Tests
{
    public class ItemTests : Game
    {
        /// <summary>
        /// Live drops are named after their prefab with the "(Clone)" suffix.
        /// </summary>
        private static ItemDrop[] Stacks(string prefab) => ItemDrop.s_instances.Where(d => d.name == prefab + "(Clone)").ToArray();

        private static void OpenItems()
        {
            Host.Key(KeyCode.Insert);
            Click("Items");
        }

        [Fact]
        public void DroppingSpillsTheAmountAsStacksInFrontOfYouOrOfTheTarget()
        {
            Start();
            OpenItems();
            Click("50");
            // A double click on a tile drops the chosen amount.
            Assert.True(Host.Click("Boar meat", twice: true));
            Host.Frames(3);

            var stacks = Stacks("RawMeat");
            // The amount of 50 is split into stacks of at most 20, giving 20, 20 and 10.
            Assert.Equal(new[] { 20, 20, 10 }, stacks.Select(s => s.m_itemData.m_stack));
            Assert.All(stacks, s => Assert.True((s.transform.position - new Vector3(0f, 3f, 2f)).magnitude <= 0.4f));
            // Each stack is thrown upward with at least this vertical speed.
            Assert.All(stacks, s => Assert.True(s.GetComponent<Rigidbody>().linearVelocity.y >= 1.5f));
            Assert.True(Shows("Dropped 50 × Boar meat in front of you"));

            // Stack sets the amount to one full stack, so the button reads Drop 20.
            Click("Stack");
            Assert.True(Shows("Drop 20"));
            Click("Me  ▾");
            Click("Astrid");
            Click("Drop 20");
            var astrid = Player.GetAllPlayers().Single(p => p.GetPlayerName() == "Astrid").transform;
            // Except removes the three earlier stacks, leaving only the one given to Astrid.
            var given = Stacks("RawMeat").Except(stacks).Single();
            Assert.Equal(20, given.m_itemData.m_stack);
            // The stack lands near the point 2 units ahead of Astrid and 3 units up.
            Assert.True((given.transform.position - (astrid.position + astrid.forward * 2f + Vector3.up * 3f)).magnitude <= 0.4f);
            Assert.True(Shows("Dropped 20 × Boar meat for Astrid"));
        }

        [Fact]
        public void PlacingPutsTheStacksDownAtTheAimEachALittleHigher()
        {
            Start();
            OpenItems();
            Click("Place");
            Click("50");
            Click("Boar meat");
            // Placing, like spawning creatures, needs the hammer in hand first.
            Assert.Equal("Placing items needs the Admin hammer in hand: type /adminhammer", Messages.Last().Text);

            Chat.instance.SendText("/adminhammer");
            Click("Boar meat");
            Assert.False(Panel.Open);
            World.Aim(3f, 5f);
            Host.Click(Host.Crosshair);

            // Each stack is set 0.25 higher than the one before it, starting at 0.15 above the
            // aim.
            Assert.Equal(new[] { "20 at (3, 0.15, 5)", "20 at (3, 0.4, 5)", "10 at (3, 0.65, 5)" },
                Stacks("RawMeat").Select(s => $"{s.m_itemData.m_stack} at {s.transform.position}"));
            Host.Click(Host.Crosshair, 1);
            Assert.True(Panel.Open);
        }

        [Fact]
        public void ItemsWithAnIconAndAWordAreListedUnderTheirTypesCategory()
        {
            Start();
            OpenItems();

            string Category(string name) => Catalog.Items.Single(e => e.Name == name).Category;
            // Materials come back in name order.
            Assert.Equal(new[] { "Boar meat", "Stone", "Wood" }, Catalog.Items.Where(e => e.Category == "Materials").Select(e => e.Name));
            Assert.Equal("Food", Category("Cooked boar meat"));
            Assert.Equal("Weapons", Category("Stone axe"));
            Assert.Equal("Ammo", Category("Wooden arrow"));
            Assert.Equal("Armour", Category("Wood shield"));
            // The admin hammer clone is catalogued beside the game's own hammer.
            Assert.Equal(new[] { "Admin hammer", "Hammer" }, Catalog.Items.Where(e => e.Category == "Tools").Select(e => e.Name));
            Assert.Equal("Trophies", Category("Boar trophy"));
            Assert.Equal("Other", Category("Coins"));
            // MaxStack is taken from the item, as Coins stack to 999.
            Assert.Equal(999, Catalog.Items.Single(e => e.Name == "Coins").MaxStack);
            Assert.Equal(11, Catalog.Items.Count);
            Assert.True(Shows("Boar meat"));
        }
    }
}
