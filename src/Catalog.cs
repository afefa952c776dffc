/*
 * Builds two lists, of items and of creatures, from the game's loaded object database and prefab
 * scene, each sorted by display name. Items are grouped by item type. Each creature gets a biome
 * category from the first source that knows it: the boss flag, the biome most of its enabled spawn
 * entries name, a fixed table keyed by display name, a fallback from the dungeon list and spawn
 * flags, and lastly its faction. Creatures start with their trophy icon. Once the lists are built,
 * a coroutine renders a portrait for each creature in turn, swaps it into the entry and raises
 * IconsChanged. Build must be called once the scene and object database are ready, and it does its
 * work only once.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace Elrivia.AdminHammer
{
    internal static class Catalog
    {
        /// <summary>
        /// Filled by Build. The Entry objects are shared with whoever reads these lists, so later
        /// portrait renders change icons in place.
        /// </summary>
        internal static readonly List<Entry> Creatures = new List<Entry>();
        internal static readonly List<Entry> Items = new List<Entry>();

        /// <summary>
        /// Labels the Category field can hold: every string returned by Category, CreatureCategory
        /// and ItemCategory appears in the matching array.
        /// </summary>
        internal static readonly string[] CreatureCategories = { "Meadows", "Black Forest", "Swamp", "Mountains", "Plains", "Mistlands", "Ashlands", "Deep North", "Ocean", "Bosses", "Other" };
        internal static readonly string[] ItemCategories = { "Materials", "Food", "Weapons", "Ammo", "Armour", "Tools", "Trophies", "Other" };

        // where a creature first shows up, easiest biome first
        private static readonly (Heightmap.Biome Biome, string Label)[] Progression =
        {
            (Heightmap.Biome.Meadows, "Meadows"),
            (Heightmap.Biome.BlackForest, "Black Forest"),
            (Heightmap.Biome.Swamp, "Swamp"),
            (Heightmap.Biome.Mountain, "Mountains"),
            (Heightmap.Biome.Plains, "Plains"),
            (Heightmap.Biome.Mistlands, "Mistlands"),
            (Heightmap.Biome.AshLands, "Ashlands"),
            (Heightmap.Biome.DeepNorth, "Deep North"),
            (Heightmap.Biome.Ocean, "Ocean"),
        };

        // Where the wiki says a creature lives, by display name; used when the spawn
        // tables give the creature no home biome.
        private static readonly Dictionary<string, string> Wiki = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "Eikthyr", "Bosses" }, { "The Elder", "Bosses" }, { "Bonemass", "Bosses" }, { "Moder", "Bosses" },
            { "Yagluth", "Bosses" }, { "The Queen", "Bosses" }, { "Fader", "Bosses" }, { "Kall Fimbulbringer", "Bosses" },
            { "Brenna", "Bosses" }, { "Geirrhafa", "Bosses" }, { "Zil & Thungr", "Bosses" }, { "Lord Reto", "Bosses" },

            { "Boar", "Meadows" }, { "Neck", "Meadows" }, { "Greyling", "Meadows" },
            { "Greydwarf", "Black Forest" }, { "Greydwarf Brute", "Black Forest" }, { "Greydwarf Shaman", "Black Forest" },
            { "Troll", "Black Forest" }, { "Skeleton", "Black Forest" }, { "Rancid Remains", "Black Forest" }, { "Ghost", "Black Forest" },
            { "Root", "Black Forest" }, { "Bear", "Black Forest" },
            { "Serpent", "Ocean" },
            { "Abomination", "Swamp" }, { "Blob", "Swamp" }, { "Oozer", "Swamp" }, { "Draugr", "Swamp" }, { "Draugr Elite", "Swamp" },
            { "Leech", "Swamp" }, { "Surtling", "Swamp" }, { "Wraith", "Swamp" }, { "Writhan", "Swamp" }, { "Kvastur", "Swamp" },

            { "Wolf", "Mountains" }, { "Drake", "Mountains" }, { "Fenring", "Mountains" }, { "Stone Golem", "Mountains" },
            { "Bat", "Mountains" }, { "Ulv", "Mountains" }, { "Cultist", "Mountains" },
            { "Deathsquito", "Plains" }, { "Lox", "Plains" }, { "Fuling", "Plains" }, { "Fuling Berserker", "Plains" }, { "Fuling Shaman", "Plains" },
            { "Growth", "Plains" }, { "Vile", "Plains" },

            { "Seeker", "Mistlands" }, { "Seeker Soldier", "Mistlands" }, { "Seeker Brood", "Mistlands" }, { "Gjall", "Mistlands" },
            { "Tick", "Mistlands" }, { "Dvergr Rogue", "Mistlands" }, { "Dvergr Mage", "Mistlands" },

            { "Bonemaw", "Ashlands" }, { "Lava Blob", "Ashlands" }, { "Fallen Valkyrie", "Ashlands" }, { "Charred Warlock", "Ashlands" },
            { "Charred Warrior", "Ashlands" }, { "Charred Marksman", "Ashlands" }, { "Charred Twitcher", "Ashlands" },
            { "Volture", "Ashlands" }, { "Morgen", "Ashlands" }, { "Asksvin", "Ashlands" }, { "Skugg", "Ashlands" },

            { "Barka", "Deep North" }, { "Elaking", "Deep North" }, { "Eyeless One", "Deep North" }, { "Fallen Warrior", "Deep North" },
            { "Gammeltroll", "Deep North" }, { "Hexen", "Deep North" }, { "Krigen", "Deep North" }, { "Shapeless Pulp", "Deep North" },
            { "Tiny Pulp", "Deep North" }, { "Moose", "Deep North" },

            { "Crow", "Black Forest" }, { "Gull", "Meadows" }, { "Ash Crow", "Ashlands" }, { "Leviathan", "Ocean" },
            { "Deer", "Meadows" }, { "Hare", "Mistlands" }, { "Baby Seal", "Deep North" }, { "Seal", "Deep North" },
        };

        // Dungeon monsters are in no outdoor spawn table; this gives each its biome.
        private static readonly Dictionary<string, string> Dungeon = new Dictionary<string, string>
        {
            { "Skeleton", "Black Forest" }, { "Skeleton_Poison", "Black Forest" }, { "Ghost", "Black Forest" }, { "Troll", "Black Forest" },
            { "Draugr", "Swamp" }, { "Draugr_Elite", "Swamp" }, { "Draugr_Ranged", "Swamp" }, { "BlobElite", "Swamp" }, { "Wraith", "Swamp" },
            { "Dverger", "Mistlands" }, { "DvergerMage", "Mistlands" }, { "DvergerMageFire", "Mistlands" }, { "DvergerMageIce", "Mistlands" },
            { "DvergerMageSupport", "Mistlands" }, { "SeekerBrood", "Mistlands" }, { "SeekerBrute", "Mistlands" },
        };

        /// <summary>
        /// One row of either list. Prefab is the game object name used for lookups and Name is the
        /// localized display name. Boss and Tameable stay false for items.
        /// </summary>
        internal sealed class Entry
        {
            public string Prefab;
            public string Name;
            public string Category;
            public Sprite Icon;
            public bool Boss;
            public bool Tameable;
            /// <summary>
            /// Items take the shared max stack size clamped to at least 1, so 0 or a negative value
            /// becomes 1. Creature entries keep this default.
            /// </summary>
            public int MaxStack = 1;
        }

        private static bool _built;

        // fires when a creature portrait lands, so open panels can swap their placeholders
        internal static event Action IconsChanged;

        internal static void Build()
        {
            if (_built) { return; }
            // Without the scene prefabs and a filled item database there is nothing to scan.
            // Returning before _built is set lets a later call try again.
            if (ZNetScene.instance == null || ObjectDB.instance == null || ObjectDB.instance.m_items.Count == 0) { return; }
            // Set before the scans run, so a repeat call after success returns at once and never
            // fills the lists twice.
            _built = true;

            foreach (var go in ObjectDB.instance.m_items)
            {
                var drop = go != null ? go.GetComponent<ItemDrop>() : null;
                if (drop == null) { continue; }
                var sh = drop.m_itemData.m_shared;
                // Items with no first icon have nothing to show and are left out.
                if (sh.m_icons == null || sh.m_icons.Length == 0 || sh.m_icons[0] == null) { continue; }

                var name = Localization.instance.Localize(sh.m_name);
                if (string.IsNullOrEmpty(name) || name.StartsWith("[")) { continue; }   // [$key] means no translation exists

                Items.Add(new Entry
                {
                    Prefab = go.name,
                    Name = name,
                    Icon = sh.m_icons[0],
                    Category = ItemCategory(sh.m_itemType),
                    MaxStack = Mathf.Max(1, sh.m_maxStackSize),
                });
            }
            // An ordinal sort compares raw character codes, so the order is the same in every
            // culture but capitals come first, e.g. "Zebra" before "apple".
            Items.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));

            // creature tiers come from the world itself: the biome its spawn table sits in
            var (homes, rest) = SpawnBiomes();

            foreach (var go in ZNetScene.instance.m_prefabs)
            {
                var c = go != null ? go.GetComponent<Character>() : null;
                // Only non-player characters that also carry a BaseAI component are listed.
                if (c == null || c is Player || go.GetComponent<BaseAI>() == null) { continue; }

                var name = Localization.instance.Localize(c.m_name);
                if (string.IsNullOrEmpty(name) || name.StartsWith("[")) { continue; }

                Creatures.Add(new Entry
                {
                    Prefab = go.name,
                    Name = name,
                    Icon = TrophyIcon(go),
                    Boss = c.m_boss,
                    Tameable = go.GetComponent<Tameable>() != null,
                    Category = Category(c, go.name, name, homes, rest),
                });
            }
            Creatures.Sort((a, b) => string.CompareOrdinal(a.Name, b.Name));

            // Started only after both sorts, so renders walk the creatures in name order.
            Portraits();

            Log.Info($"Catalog: {Creatures.Count} creatures, {Items.Count} items");
        }

        // each creature's real icon is a 3-D render, made a little at a time
        private static void Portraits() { Plugin.Instance.StartCoroutine(RenderPortraits()); }

        /// <summary>
        /// Runs as a coroutine over a snapshot of Creatures, so the loop cannot break if the list
        /// changes while it waits between frames. A failed or null render leaves the trophy icon in
        /// place.
        /// </summary>
        private static IEnumerator RenderPortraits()
        {
            int n = 0;
            foreach (var entry in Creatures.ToArray())
            {
                // The scene may be gone by a later frame. Such entries are skipped, and because
                // they skip the counter below they do not count toward a pause.
                var asset = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(entry.Prefab) : null;
                if (asset == null) { continue; }

                Sprite icon = null;
                try
                {
                    icon = Jotunn.Managers.RenderManager.Instance.Render(new Jotunn.Managers.RenderManager.RenderRequest(asset)
                    {
                        // three-quarter view, turned to face the camera
                        Rotation = Quaternion.Euler(8f, 155f, 0f),
                        Width = 128,
                        Height = 128,
                        UseCache = true,
                    });
                }
                catch (Exception ex) { Log.Warn($"no portrait for {entry.Prefab}: {ex.Message}"); }

                if (icon != null)
                {
                    entry.Icon = icon;
                    // Raised once per successful portrait, so listeners may refresh many times
                    // during one pass.
                    IconsChanged?.Invoke();
                }

                // With 10 renderable creatures the pass pauses after the 3rd, 6th and 9th,
                // spreading the work over four frames.
                if (++n % 3 == 0) { yield return null; }   // keep the game playable while renders go in
            }
        }

        // The icon of the trophy a creature drops, shown until its portrait is rendered.
        private static Sprite TrophyIcon(GameObject go)
        {
            // Returns the icon of the first trophy-type item in the drop list. It returns null
            // when the creature has no drop component or drops no trophy, and a null Icon stays
            // until a portrait replaces it.
            var drops = go.GetComponent<CharacterDrop>();
            if (drops == null) { return null; }
            foreach (var drop in drops.m_drops)
            {
                if (drop.m_prefab == null) { continue; }
                var item = drop.m_prefab.GetComponent<ItemDrop>();
                if (item != null && item.m_itemData.m_shared.m_itemType == ItemDrop.ItemData.ItemType.Trophy)
                {
                    return item.m_itemData.GetIcon();
                }
            }
            return null;
        }

        /// <summary>
        /// Worked case: a non-boss prefab that is missing from the spawn homes but whose display
        /// name is in Wiki gets the Wiki label, even if the dungeon list also names it, because
        /// Wiki is checked before the fallback map.
        /// </summary>
        private static string Category(Character c, string prefab, string name,
            Dictionary<string, string> homes, Dictionary<string, string> rest)
        {
            if (c.m_boss) { return "Bosses"; }
            if (homes.TryGetValue(prefab, out var home)) { return home; }
            // Matched on the localized name, ignoring case, while the two spawn maps are keyed by
            // exact prefab name.
            if (Wiki.TryGetValue(name, out var biome)) { return biome; }
            if (rest.TryGetValue(prefab, out var fallback)) { return fallback; }
            return CreatureCategory(c.m_faction);
        }

        // For every creature in the enabled spawn tables, the biome they place it in.
        // Home is the single biome named by most of its spawn entries, the later tier
        // winning a tie; Fallback takes the first biome in progression order among all
        // the biome flags its entries carry, and starts from the dungeon list.
        private static (Dictionary<string, string> Home, Dictionary<string, string> Fallback) SpawnBiomes()
        {
            // every spawn entry counts for its tier, not last writer wins
            var votes = new Dictionary<string, Dictionary<int, int>>();
            // Union of every biome flag any entry carries for the prefab, including entries whose
            // biome is not a single progression tier.
            var any = new Dictionary<string, Heightmap.Biome>();

            var zoneCtrl = ZoneSystem.instance != null ? ZoneSystem.instance.m_zoneCtrlPrefab : null;
            if (zoneCtrl != null)
            {
                // Passing true includes inactive children, so spawn systems that are switched off
                // in the prefab are still read.
                foreach (var ctrl in zoneCtrl.GetComponentsInChildren<SpawnSystem>(true))
                {
                    foreach (var list in ctrl.m_spawnLists)
                    {
                        if (list == null) { continue; }
                        foreach (var data in list.m_spawners)
                        {
                            if (data == null || !data.m_enabled || data.m_prefab == null) { continue; }
                            var prefab = data.m_prefab.name;
                            any[prefab] = (any.TryGetValue(prefab, out var a) ? a : 0) | data.m_biome;

                            // Only entries whose biome equals exactly one tier get to vote. A
                            // combined mask such as Meadows|BlackForest matches none, gets -1, and
                            // only feeds the union above.
                            int tier = Array.FindIndex(Progression, x => x.Biome == data.m_biome);
                            if (tier < 0) { continue; }
                            if (!votes.TryGetValue(prefab, out var v)) { votes[prefab] = v = new Dictionary<int, int>(); }
                            // Counts entries per tier index. Three Swamp entries and one Plains
                            // entry give {2:3, 4:1}.
                            v[tier] = (v.TryGetValue(tier, out var n) ? n : 0) + 1;
                        }
                    }
                }
            }

            var home = new Dictionary<string, string>();
            // Starts as a copy of the dungeon list so those prefabs keep their fixed label. The
            // loop below only fills prefabs that are not already present.
            var rest = new Dictionary<string, string>(Dungeon);

            foreach (var kv in any)
            {
                if (votes.TryGetValue(kv.Key, out var v))
                {
                    // Most votes wins, and a tie goes to the higher tier index. With {0:2, 1:2},
                    // tier 1 wins and the home is Black Forest.
                    home[kv.Key] = Progression[v.OrderByDescending(x => x.Value).ThenByDescending(x => x.Key).First().Key].Label;
                }
                else if (!rest.ContainsKey(kv.Key))
                {
                    // The first progression flag present wins, so a mask of Swamp|Plains gives
                    // Swamp. A mask with no progression flag leaves the prefab out, and Category
                    // falls through to the faction.
                    foreach (var step in Progression)
                    {
                        if ((kv.Value & step.Biome) != 0) { rest[kv.Key] = step.Label; break; }
                    }
                }
            }

            Log.Info($"spawn-table homes for {home.Count} creatures");
            return (home, rest);
        }

        /// <summary>
        /// Last resort, by faction. Factions not listed go to Ashlands when their enum name
        /// contains "Ash", and to Other otherwise.
        /// </summary>
        private static string CreatureCategory(Character.Faction f)
        {
            switch (f)
            {
                case Character.Faction.AnimalsVeg: return "Meadows";
                case Character.Faction.ForestMonsters: return "Black Forest";
                case Character.Faction.Undead: return "Swamp";
                case Character.Faction.Demon: return "Swamp";
                case Character.Faction.MountainMonsters: return "Mountains";
                case Character.Faction.PlainsMonsters: return "Plains";
                case Character.Faction.MistlandsMonsters: return "Mistlands";
                case Character.Faction.Dverger: return "Mistlands";
                case Character.Faction.SeaMonsters: return "Ocean";
            }
            return f.ToString().Contains("Ash") ? "Ashlands" : "Other";
        }

        /// <summary>
        /// Torches count as weapons and every consumable as food. Types not listed go to Other.
        /// </summary>
        private static string ItemCategory(ItemDrop.ItemData.ItemType t)
        {
            switch (t)
            {
                case ItemDrop.ItemData.ItemType.Material: return "Materials";
                case ItemDrop.ItemData.ItemType.Consumable: return "Food";
                case ItemDrop.ItemData.ItemType.OneHandedWeapon:
                case ItemDrop.ItemData.ItemType.Bow:
                case ItemDrop.ItemData.ItemType.TwoHandedWeapon:
                case ItemDrop.ItemData.ItemType.Torch:
                case ItemDrop.ItemData.ItemType.TwoHandedWeaponLeft: return "Weapons";
                case ItemDrop.ItemData.ItemType.Ammo:
                case ItemDrop.ItemData.ItemType.AmmoNonEquipable: return "Ammo";
                case ItemDrop.ItemData.ItemType.Shield:
                case ItemDrop.ItemData.ItemType.Helmet:
                case ItemDrop.ItemData.ItemType.Chest:
                case ItemDrop.ItemData.ItemType.Legs:
                case ItemDrop.ItemData.ItemType.Shoulder:
                case ItemDrop.ItemData.ItemType.Utility: return "Armour";
                case ItemDrop.ItemData.ItemType.Tool: return "Tools";
                case ItemDrop.ItemData.ItemType.Trophy: return "Trophies";
            }
            return "Other";
        }
    }
}
