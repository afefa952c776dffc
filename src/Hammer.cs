/*
 * Registers a gold-tinted clone of the game's hammer as a craftable item through Jotunn, and
 * offers ways to check, equip and hand that item to the local player. Register either adds the
 * item at once and pushes it into the already loaded ObjectDB and ZNetScene, or waits for the
 * vanilla prefabs event. A console command gives the item to admins.
 */
using System.Linq;
using HarmonyLib;
using UnityEngine;

namespace Elrivia.AdminHammer
{
    internal static class Hammer
    {
        /// <summary>
        /// Inventory checks match items by their drop prefab's name against this.
        /// </summary>
        internal const string Prefab = "Elrivia_AdminHammer";
        private static readonly Color Gold = new Color(1f, 0.78f, 0.36f);

        internal static void Register()
        {
            // Already registered, e.g. by a second call, so there is nothing to do.
            if (Jotunn.Managers.ItemManager.Instance.GetItem(Prefab) != null) { return; }

            // When the database is already filled, the item is made and inserted by hand.
            // Otherwise Add runs once the vanilla prefabs event fires.
            if (ObjectDB.instance != null && ObjectDB.instance.m_items.Count > 0) { Add(); Live(); }
            else Jotunn.Managers.PrefabManager.OnVanillaPrefabsAvailable += Add;
        }

        // When the hammer is added after the game has already loaded its object
        // database, put it into ObjectDB and ZNetScene directly and let ObjectDB
        // refresh its lookups through UpdateRegisters.
        private static void Live()
        {
            var item = Jotunn.Managers.ItemManager.Instance.GetItem(Prefab);
            var db = ObjectDB.instance;
            // Returns early when the database already holds the prefab, so repeated calls do not
            // add it twice.
            if (item == null || db == null || db.GetItemPrefab(Prefab) != null) { return; }

            db.m_items.Add(item.ItemPrefab);
            if (item.Recipe?.Recipe != null) { db.m_recipes.Add(item.Recipe.Recipe); }
            // Looked up by name through reflection. If the method is not found, the call is
            // skipped.
            AccessTools.Method(typeof(ObjectDB), "UpdateRegisters")?.Invoke(db, null);

            var zns = ZNetScene.instance;
            if (zns != null && !zns.m_prefabs.Contains(item.ItemPrefab))
            {
                zns.m_prefabs.Add(item.ItemPrefab);
                // The scene's name lookup is keyed by the stable hash of the prefab name, so
                // lookups by name can resolve the new item.
                AccessTools.FieldRefAccess<ZNetScene, System.Collections.Generic.Dictionary<int, GameObject>>("m_namedPrefabs")(zns)[Prefab.GetStableHashCode()] = item.ItemPrefab;
            }
        }

        private static void Add()
        {
            // Unhooks itself so the event cannot add the item again. This is harmless when Add was
            // called directly.
            Jotunn.Managers.PrefabManager.OnVanillaPrefabsAvailable -= Add;

            var item = new Jotunn.Entities.CustomItem(Prefab, "Hammer",
                new Jotunn.Configs.ItemConfig
                {
                    Name = "Admin hammer",
                    Description = "Right click: the admin panel. Left click: place the creature picked there.",
                    CraftingStation = Jotunn.Configs.CraftingStations.Workbench,
                    Requirements = new Jotunn.Configs.RequirementConfig[]
                    {
                        new Jotunn.Configs.RequirementConfig("Wood", 1, 0, false),
                        new Jotunn.Configs.RequirementConfig("Stone", 1, 0, false),
                    },
                });

            var sh = item.ItemDrop.m_itemData.m_shared;
            // Clears the build-piece table the clone carries over from the base hammer.
            sh.m_buildPieces = null;
            Tint(item.ItemPrefab);

            // Rendered after tinting, so the icon shows the gold copy. If the render gives null,
            // the base icons stay.
            var icon = Jotunn.Managers.RenderManager.Instance.Render(item.ItemPrefab, Jotunn.Managers.RenderManager.IsometricRotation);
            if (icon != null) { sh.m_icons = new[] { icon }; }

            Jotunn.Managers.ItemManager.Instance.AddItem(item);
        }

        // Gold copies of the mesh's materials: sharedMaterials leaks into the
        // game's own hammer
        private static void Tint(GameObject go)
        {
            foreach (var r in go.GetComponentsInChildren<Renderer>(true))
            {
                r.sharedMaterials = r.sharedMaterials.Select(m =>
                {
                    if (m == null) { return m; }
                    var copy = new Material(m);
                    if (copy.HasProperty("_Color")) { copy.color *= Gold; }
                    return copy;
                }).ToArray();
            }
        }

        /// <summary>
        /// True when any equipped item was dropped from this prefab.
        /// </summary>
        internal static bool Equipped
        {
            get
            {
                var p = Player.m_localPlayer;
                if (p == null) { return false; }
                foreach (var item in p.GetInventory().GetEquippedItems())
                {
                    if (item.m_dropPrefab != null && item.m_dropPrefab.name == Prefab) { return true; }
                }
                return false;
            }
        }

        // put the equipped hammer back; false if none is in the bag
        internal static bool Equip()
        {
            var p = Player.m_localPlayer;
            if (p == null) { return false; }
            foreach (var item in p.GetInventory().GetAllItems())
            {
                if (item.m_dropPrefab != null && item.m_dropPrefab.name == Prefab)
                {
                    // Returns the game's own result, which may be false even though the hammer was
                    // found.
                    return p.EquipItem(item);
                }
            }
            return false;
        }

        internal static void Give()
        {
            var p = Player.m_localPlayer;
            if (p == null) { return; }
            if (!Spawner.CanAdmin)
            {
                p.Message(MessageHud.MessageType.Center, "Admin hammer: you are not an admin on this server");
                return;
            }
            // AddItem returns null when the item could not be placed, and that case is reported as
            // a full inventory.
            if (p.GetInventory().AddItem(Prefab, 1, 1, 0, 0, "") == null)
            {
                p.Message(MessageHud.MessageType.Center, "No room in your inventory");
            }
        }
    }

    /// <summary>
    /// Console command that only forwards to Give, where the admin check happens.
    /// </summary>
    internal sealed class HammerCommand : Jotunn.Entities.ConsoleCommand
    {
        public override string Name => "adminhammer";
        public override string Help => "Gives you the Admin hammer (admins only)";
        public override void Run(string[] args) => Hammer.Give();
    }
}
