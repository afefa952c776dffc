/*
 * Covers the admin hammer item: how loading registers a gold clone of the game's hammer together
 * with its recipe and config, the chat and console command that hands it out, who counts as an
 * admin, and the key that opens the panel. Each test loads the plug-in and a world in its own
 * order and then inspects game state directly.
 */
using System.IO;
using System.Linq;
using Elrivia.AdminHammer;
using Jotunn.Managers;
using StandIn;
using UnityEngine;
using Xunit;

namespace AdminHammer.Tests
{
    public class HammerTests : Game
    {
        private static GameObject Hammer => ObjectDB.instance.GetItemPrefab("Elrivia_AdminHammer");
        /// <summary>
        /// Counts inventory items whose drop prefab is the registered clone, so the game's own
        /// hammer is not counted.
        /// </summary>
        private static int Hammers => Player.m_localPlayer.GetInventory().GetAllItems().Count(i => i.m_dropPrefab == Hammer);

        [Fact]
        public void LoadingClonesTheGameHammerIntoBothLookupsAndRegistersTheCommandOnce()
        {
            Start();

            // The same object is registered with both the item database and the network scene.
            Assert.Same(Hammer, ZNetScene.instance.GetPrefab("Elrivia_AdminHammer"));
            var game = ObjectDB.instance.GetItemPrefab("Hammer");
            var shared = Hammer.GetComponent<ItemDrop>().m_itemData.m_shared;
            Assert.Equal("Admin hammer", shared.m_name);
            // The clone carries no build pieces, while the game's hammer keeps its own, as
            // asserted below.
            Assert.Null(shared.m_buildPieces);
            Assert.Equal("render Elrivia_AdminHammer", shared.m_icons.Single().name);
            var gold = Hammer.GetComponentsInChildren<Renderer>(true).Single().sharedMaterials.Single();
            var plain = game.GetComponentsInChildren<Renderer>(true).Single().sharedMaterials.Single();
            // The clone has its own material, so tinting it leaves the game hammer's colour as it
            // was.
            Assert.NotSame(plain, gold);
            Assert.Equal(0.5f * 0.78f, gold.color.g, 3);
            Assert.Equal(0.6f, plain.color.r, 3);
            Assert.NotNull(game.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces);
            var recipe = ObjectDB.instance.m_recipes.Single(r => r.m_item.gameObject == Hammer);
            // The recipe asks for Wood then Stone, in that order.
            Assert.Equal(new[] { "Wood", "Stone" }, recipe.m_resources.Select(r => r.Item.name));
            // Loading writes the config file with its default key.
            Assert.Contains("Key = Insert", File.ReadAllText(Path.Combine(ConfigDir, "elrivia.adminhammer.cfg")));

            // unloaded and loaded again in the same game: still one command
            Object.DestroyImmediate(Plugin.Instance);
            LoadPlugin();
            // Destroying the plug-in and loading it again in the same process still leaves exactly
            // one adminhammer command.
            Assert.Single(CommandManager.Instance.CustomCommands, c => c.Name == "adminhammer");
        }

        [Fact]
        public void LoadedIntoARunningWorldTheHammerGoesInAtOnce()
        {
            // The world is loaded before the plug-in here, yet the hammer and its recipe are
            // registered at once.
            World.Load();
            LoadPlugin();

            Assert.NotNull(Hammer);
            Assert.Same(Hammer, ZNetScene.instance.GetPrefab("Elrivia_AdminHammer"));
            Assert.Single(ObjectDB.instance.m_recipes, r => r.m_item.gameObject == Hammer);
        }

        [Fact]
        public void TheCommandGivesTheHammerToAnAdminOnly()
        {
            Start();

            global::Console.instance.TryRunCommand("adminhammer");
            Chat.instance.SendText("/adminhammer");
            // The console form and the chat form each give one hammer, so there are two.
            Assert.Equal(2, Hammers);

            // Stone is added until AddItem returns null, which leaves the inventory full.
            while (Player.m_localPlayer.GetInventory().AddItem("Stone", 1, 1, 0, 0, "") != null) { }
            Chat.instance.SendText("/adminhammer");
            Assert.Equal("No room in your inventory", Messages.Last().Text);
            Assert.Equal(2, Hammers);

            World.Leave();
            World.Load(client: true);
            Chat.instance.SendText("/adminhammer");
            // A client that is not on the admin list gets a centre message and no hammer.
            Assert.Equal((MessageHud.MessageType.Center, "Admin hammer: you are not an admin on this server"), Messages.Last());
            Assert.Equal(0, Hammers);
        }

        [Fact]
        public void AClientIsAnAdminWhenTheAdminListNamesTheirUserIdInEitherForm()
        {
            Start(client: true);
            // The Steam_-prefixed id and the bare id both count as admin; a different id does not.
            foreach (var (listed, admin) in new[] { ("Steam_76561190000000001", true), ("76561190000000001", true), ("Steam_1", false) })
            {
                ZNet.instance.m_adminList = new() { listed };
                // The inventory is emptied on each pass, so the count reflects only that pass.
                Player.m_localPlayer.GetInventory().m_inventory.Clear();
                Chat.instance.SendText("/adminhammer");
                Assert.Equal(admin ? 1 : 0, Hammers);
            }
        }

        [Fact]
        public void AKeySetInTheConfigFileOpensThePanelInsteadOfInsert()
        {
            // The config file is written before Start, so the plug-in reads F7 instead of writing
            // the default.
            Directory.CreateDirectory(ConfigDir);
            File.WriteAllText(Path.Combine(ConfigDir, "elrivia.adminhammer.cfg"), "[General]\nKey = F7\n");
            Start();

            Host.Key(KeyCode.Insert);
            Assert.False(Panel.Open);
            Host.Key(KeyCode.F7);
            Assert.True(Panel.Open);
            // The panel shows the key that is actually bound.
            Assert.True(Shows("F7"));
            Host.Key(KeyCode.F7);
            Assert.False(Panel.Open);
        }
    }
}
