// Stand-in for the game's content and its loaded world: a few items and creatures as prefabs, their
// spawn tables and words, and a world with the local player, a camera, the HUD, another player
// nearby and the server's player list. Small and made up: just enough for every rule to show.
using System.Collections.Generic;
using System.Linq;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;
using Biome = Heightmap.Biome;
using ItemType = ItemDrop.ItemData.ItemType;

namespace StandIn
{
    public static class World
    {
        // the game's prefabs: in the inactive container they are assets, never in the scene
        internal static Transform Prefabs;
        public static bool Loaded => ZNet.instance;

        internal static GameObject Prefab(string name) => Prefabs.Find(name)?.gameObject;

        private static readonly Dictionary<string, string> Words = new Dictionary<string, string>
        {
            ["item_hammer"] = "Hammer", ["item_wood"] = "Wood", ["item_stone"] = "Stone", ["item_boar_meat"] = "Boar meat",
            ["item_boar_meat_cooked"] = "Cooked boar meat", ["item_axe_stone"] = "Stone axe", ["item_arrow_wood"] = "Wooden arrow",
            ["item_shield_wood"] = "Wood shield", ["item_trophy_boar"] = "Boar trophy", ["item_coins"] = "Coins", ["item_tar"] = "Tar",
            ["enemy_boar"] = "Boar", ["enemy_neck"] = "Neck", ["enemy_fox"] = "Fox", ["enemy_eikthyr"] = "Eikthyr",
            ["enemy_skeletonpoison"] = "Poisoned skeleton", ["enemy_hen"] = "Hen", ["enemy_hare"] = "Hare",
            ["menu_combat_tooltip"] = "How hard the enemies hit and how fast they level.",
            ["menu_deathpenalty_tooltip"] = "What you lose when you die.",
            ["menu_veryeasy"] = "Very easy", ["menu_easy"] = "Easy", ["menu_normal"] = "Normal", ["menu_hard"] = "Hard",
            ["menu_veryhard"] = "Very hard", ["menu_casual"] = "Casual", ["menu_hardcore"] = "Hardcore",
            ["menu_nobuildcost"] = "No build cost", ["menu_nobuildcost_tooltip"] = "Building needs no materials.",
            ["menu_passivemobs"] = "Passive enemies", ["menu_passivemobs_tooltip"] = "Enemies only fight back.",
        };

        internal static void MakePrefabs()
        {
            Prefabs = new GameObject("Prefabs") { _keep = true }.transform;
            Prefabs.gameObject.SetActive(false);
            var pieces = Asset("_HammerPieceTable", typeof(PieceTable));

            Item("Hammer", "item_hammer", ItemType.Tool, 1).m_shared.m_buildPieces = pieces.GetComponent<PieceTable>();
            Item("Wood", "item_wood", ItemType.Material, 50);
            Item("Stone", "item_stone", ItemType.Material, 50);
            Item("RawMeat", "item_boar_meat", ItemType.Material, 20);
            Item("CookedMeat", "item_boar_meat_cooked", ItemType.Consumable, 20);
            Item("AxeStone", "item_axe_stone", ItemType.OneHandedWeapon, 1);
            Item("ArrowWood", "item_arrow_wood", ItemType.Ammo, 100);
            Item("ShieldWood", "item_shield_wood", ItemType.Shield, 1);
            Item("TrophyBoar", "item_trophy_boar", ItemType.Trophy, 20);
            Item("Coins", "item_coins", ItemType.Misc, 999);
            // Tar gets an empty icon list here, where the game's Tar has an icon.
            Item("Tar", "item_tar", ItemType.Material, 30).m_shared.m_icons = new Sprite[0];
            Item("Thing", "item_thing", ItemType.Misc, 1);

            Creature("Boar", "enemy_boar", Character.Faction.AnimalsVeg, tameable: true).GetComponent<CharacterDrop>().m_drops.AddRange(new[]
            {
                new CharacterDrop.Drop { m_prefab = Prefab("RawMeat") }, new CharacterDrop.Drop { m_prefab = Prefab("TrophyBoar") },
            });
            Creature("Neck", "enemy_neck", Character.Faction.AnimalsVeg);
            Creature("Fox", "enemy_fox", Character.Faction.AnimalsVeg);
            Creature("Eikthyr", "enemy_eikthyr", Character.Faction.Boss).GetComponent<Character>().m_boss = true;
            Creature("Skeleton_Poison", "enemy_skeletonpoison", Character.Faction.Undead);
            Creature("Hen", "enemy_hen", Character.Faction.AnimalsVeg);
            Creature("Hare", "enemy_hare", Character.Faction.AnimalsVeg);
            Creature("Odin", "enemy_odin", Character.Faction.Boss);
            Asset("Player", typeof(Player), typeof(Collider), typeof(Rigidbody));

            // Boar: two meadows and one forest entry; Neck: a tie; Fox: one entry under a mask; Hen: disabled
            var table = new SpawnSystemList();
            foreach (var (prefab, biome, on) in new[]
            {
                ("Boar", Biome.Meadows, true), ("Boar", Biome.BlackForest, true), ("Boar", Biome.Meadows, true),
                ("Neck", Biome.Meadows, true), ("Neck", Biome.Swamp, true), ("Fox", Biome.Plains | Biome.BlackForest, true),
                ("Hen", Biome.Plains, false),
            })
                table.m_spawners.Add(new SpawnSystem.SpawnData { m_prefab = Prefab(prefab), m_biome = biome, m_enabled = on });
            Asset("_ZoneCtrl", typeof(SpawnSystem)).GetComponent<SpawnSystem>().m_spawnLists.Add(table);
        }

        // put in the container before its components go on, so none of them wakes
        private static GameObject Asset(string name, params System.Type[] components)
        {
            var go = new GameObject(name);
            go.transform.SetParent(Prefabs, false);
            foreach (var t in components) go.AddComponent(t);
            return go;
        }

        private static ItemDrop.ItemData Item(string prefab, string word, ItemType type, int stack)
        {
            var go = Asset(prefab, typeof(ItemDrop), typeof(Collider), typeof(Rigidbody));
            var model = new GameObject("model", typeof(Renderer));
            model.transform.SetParent(go.transform, false);
            model.GetComponent<Renderer>().sharedMaterials = new[] { new Material(prefab + "_mat", new Color(0.6f, 0.5f, 0.4f)) };
            var data = go.GetComponent<ItemDrop>().m_itemData;
            data.m_shared = new ItemDrop.ItemData.SharedData
            {
                m_name = "$" + word, m_description = "$" + word + "_description", m_itemType = type, m_maxStackSize = stack,
                m_icons = new[] { new Sprite("icon " + prefab) },
            };
            return data;
        }

        private static GameObject Creature(string prefab, string word, Character.Faction faction, bool tameable = false)
        {
            var go = Asset(prefab, typeof(Character), typeof(BaseAI), typeof(CharacterDrop), typeof(Collider), typeof(Rigidbody));
            if (tameable) go.AddComponent<Tameable>();
            var c = go.GetComponent<Character>();
            c.m_name = "$" + word;
            c.m_faction = faction;
            var visual = new GameObject("Visual", typeof(Renderer), typeof(Animator));
            visual.transform.SetParent(go.transform, false);
            visual.GetComponent<Renderer>().sharedMaterials = new[] { new Material(prefab + "_mat", new Color(0.5f, 0.5f, 0.5f)) };
            return go;
        }

        // the game's own list of world-modifier sliders and toggles
        private static KeyUI[] Modifiers()
        {
            KeySlider.SliderSetting S(string name, params string[] keys) => new KeySlider.SliderSetting { m_name = name, m_keys = keys.ToList() };
            return new KeyUI[]
            {
                new KeySlider
                {
                    m_modifier = WorldModifiers.Combat, m_toolTip = "$menu_combat_tooltip", m_defaultIndex = 2, m_settings =
                    {
                        S("$menu_veryeasy", "playerdamage 125", "enemydamage 50", "enemyspeedsize 90"),
                        S("$menu_easy", "playerdamage 110", "enemydamage 75", "enemyspeedsize 95"), S("$menu_normal"),
                        S("$menu_hard", "playerdamage 85", "enemydamage 150", "enemyspeedsize 110", "enemyleveluprate 120"),
                        S("$menu_veryhard", "playerdamage 70", "enemydamage 200", "enemyspeedsize 120", "enemyleveluprate 140"),
                    },
                },
                new KeySlider
                {
                    m_modifier = WorldModifiers.DeathPenalty, m_toolTip = "$menu_deathpenalty_tooltip", m_defaultIndex = 3, m_settings =
                    {
                        S("$menu_casual", "deathkeepequip", "SkillReductionRate 15"), S("$menu_veryeasy", "SkillReductionRate 15"),
                        S("$menu_easy", "SkillReductionRate 50"), S("$menu_normal"), S("$menu_hard", "DeathDeleteUnequipped", "SkillReductionRate 150"),
                        S("$menu_hardcore", "deathdeleteitems", "deathskillsreset"),
                    },
                },
                new KeyToggle { m_enabledKey = "nobuildcost", m_toolTip = "$menu_nobuildcost_tooltip" },
                new KeyToggle { m_enabledKey = "passivemobs", m_toolTip = "$menu_passivemobs_tooltip" },
                new KeyToggle { m_enabledKey = "nomap" },
            };
        }

        private static T Make<T>(string name, System.Action<T> setup = null) where T : Component
        {
            var go = new GameObject(name);
            go.SetActive(false);
            var c = go.AddComponent<T>();
            setup?.Invoke(c);
            go.SetActive(true);
            return c;
        }

        // the local player is the host and an admin; as a client they are no admin
        public static void Load(bool client = false)
        {
            Localization.instance = new Localization();
            foreach (var kv in Words) Localization.instance.m_words[kv.Key] = kv.Value;
            ServerOptionsGUI.SetModifiers(Modifiers());
            Splatform.UserInfo.s_local = new Splatform.UserInfo { UserId = new Splatform.PlatformUserID { m_platform = "Steam", m_userID = "76561190000000001" } };

            Make<EventSystem>("EventSystem");
            Make<ZNet>("_ZNet", z =>
            {
                z.m_isServer = !client;
                z.m_players.AddRange(new[]
                {
                    new ZNet.PlayerInfo { m_name = "Ragnar", m_publicPosition = true },
                    new ZNet.PlayerInfo { m_name = "Astrid", m_publicPosition = true, m_position = new Vector3(6f, 0f, 8f) },
                    new ZNet.PlayerInfo { m_name = "Bjorn", m_publicPosition = true, m_position = new Vector3(250f, 0f, -120f) },
                    new ZNet.PlayerInfo { m_name = "Sigrid", m_publicPosition = false, m_position = new Vector3(-80f, 0f, 40f) },
                });
            });
            Make<ZoneSystem>("_ZoneSystem", z => z.m_zoneCtrlPrefab = Prefab("_ZoneCtrl"));
            Make<Menu>("Menu");
            Make<Console>("Console");
            Make<Chat>("Chat");

            var game = Prefabs._children.Select(t => t.gameObject).ToList();
            PrefabManager.VanillaPrefabsReady();
            Make<ObjectDB>("_ObjectDB", db =>
            {
                db.m_items.AddRange(game.Where(g => g.GetComponent<ItemDrop>()));
                ItemManager.Instance.Register(db);
            });
            Make<ZNetScene>("_ZNetScene", zns =>
            {
                zns.m_prefabs.AddRange(game.Where(g => !g.name.StartsWith("_")));
                ItemManager.Instance.Register(zns);
            });

            var hud = Make<Hud>("Hud", h =>
            {
                h.m_rootObject = new GameObject("root", typeof(RectTransform));
                h.m_rootObject.transform.SetParent(h.transform, false);
                var r = (RectTransform)h.m_rootObject.transform;
                r.anchorMin = Vector2.zero;
                r.anchorMax = Vector2.one;
                r.sizeDelta = Vector2.zero;
            });
            hud.gameObject.AddComponent<MessageHud>();
            Graphic.Canvas = hud.m_rootObject.transform;

            Player.m_localPlayer = Spawn("Ragnar", Vector3.zero, 0f);
            Spawn("Astrid", new Vector3(6f, 0f, 8f), 200f);
            Make<GameCamera>("Main Camera");
            Aim(0f, 6f);
        }

        private static Player Spawn(string name, Vector3 at, float yaw)
        {
            var p = Object.Instantiate(Prefab("Player"), at, Quaternion.Euler(0f, yaw, 0f)).GetComponent<Player>();
            p.m_playerName = name;
            p.name = "Player " + name;
            return p;
        }

        // the camera sits behind the local player's head and looks at a point on the ground
        public static void Aim(float x, float z)
        {
            var from = Player.m_localPlayer.transform.position + new Vector3(0f, 4f, -3f);
            GameCamera.instance.transform.SetPositionAndRotation(from, Quaternion.LookRotation(new Vector3(x, 0f, z) - from));
        }

        // leaving the world unloads its scene: everything but what is kept between worlds
        public static void Leave()
        {
            foreach (var go in Engine.Objects.Where(o => o.transform.parent == null && !o._keep).ToArray()) Object.DestroyImmediate(go);
        }

        // the creatures and item stacks in the world, the global keys and the commands sent
        public static IEnumerable<string> Describe()
        {
            foreach (var c in Character.s_characters.Where(c => !(c is Player)))
                yield return $"creature {c.name}: at {c.transform.position}, level {c.GetLevel()}, {(c.IsTamed() ? "tamed" : "wild")}";
            foreach (var d in ItemDrop.s_instances)
                yield return $"items {d.name}: {d.m_itemData.m_stack} at {d.transform.position}";
            yield return "global keys: " + string.Join(", ", ZoneSystem.instance.GetGlobalKeys());
            yield return "remote commands sent: " + string.Join(", ", ZNet.instance.m_remoteCommands);
        }
    }
}
