// Stand-in for the game's own classes (global namespace, and Splatform): items and creatures,
// the object databases, inventory, HUD, menus, console and chat, world keys, the network's
// admin and player lists, the world-modifier options. Only what AdminHammer calls, doing its plain work.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using UnityEngine;

public static class StringExtensionMethods
{
    // stable across runs and processes, unlike string.GetHashCode
    public static int GetStableHashCode(this string s)
    {
        unchecked
        {
            // The mixing here is not the game's own stable hash, so a name hashed here gives a
            // different number than the game gives it; only hashes made by this stub agree with
            // one another.
            var h = (int)2166136261;
            foreach (var c in s) h = (h ^ c) * 16777619;
            return h;
        }
    }
}

public class Recipe : UnityEngine.Object
{
    public ItemDrop m_item;
    public string m_craftingStation;
    public List<(ItemDrop Item, int Amount)> m_resources = new List<(ItemDrop, int)>();
}

public class PieceTable : MonoBehaviour
{
    public List<GameObject> m_pieces = new List<GameObject>();
}

public class ObjectDB : MonoBehaviour
{
    public static ObjectDB instance;
    public List<GameObject> m_items = new List<GameObject>();
    public List<Recipe> m_recipes = new List<Recipe>();
    private readonly Dictionary<int, GameObject> m_itemByHash = new Dictionary<int, GameObject>();

    private void Awake()
    {
        instance = this;
        UpdateRegisters();
    }

    private void UpdateRegisters()
    {
        m_itemByHash.Clear();
        foreach (var item in m_items.Where(i => i)) m_itemByHash[item.name.GetStableHashCode()] = item;
    }

    public GameObject GetItemPrefab(string name) => m_itemByHash.TryGetValue(name.GetStableHashCode(), out var go) ? go : null;
}

public class ZNetScene : MonoBehaviour
{
    public static ZNetScene instance;
    public List<GameObject> m_prefabs = new List<GameObject>();
    private readonly Dictionary<int, GameObject> m_namedPrefabs = new Dictionary<int, GameObject>();

    private void Awake()
    {
        instance = this;
        foreach (var p in m_prefabs) m_namedPrefabs[p.name.GetStableHashCode()] = p;
    }

    public GameObject GetPrefab(string name) => m_namedPrefabs.TryGetValue(name.GetStableHashCode(), out var go) ? go : null;
}

public class ItemDrop : MonoBehaviour
{
    // the stacks lying in the world
    public static readonly List<ItemDrop> s_instances = new List<ItemDrop>();
    public ItemData m_itemData = new ItemData();

    private void Awake() => s_instances.Add(this);
    private void OnDestroy() => s_instances.Remove(this);

    public static ItemDrop DropItem(ItemData item, int amount, Vector3 position, Quaternion rotation)
    {
        var drop = UnityEngine.Object.Instantiate(item.m_dropPrefab, position, rotation).GetComponent<ItemDrop>();
        drop.m_itemData = item.Clone();
        drop.m_itemData.m_stack = amount;
        return drop;
    }

    [Serializable]
    public class ItemData
    {
        public enum ItemType
        {
            None = 0, Material = 1, Consumable = 2, OneHandedWeapon = 3, Bow = 4, Shield = 5, Helmet = 6, Chest = 7,
            Ammo = 9, Customization = 10, Legs = 11, Hands = 12, Trophy = 13, TwoHandedWeapon = 14, Torch = 15,
            Misc = 16, Shoulder = 17, Utility = 18, Tool = 19, Attach_Atgeir = 20, Fish = 21, TwoHandedWeaponLeft = 22,
            AmmoNonEquipable = 23,
        }

        public int m_stack = 1;
        public int m_quality = 1;
        public int m_variant;
        public long m_crafterID;
        public string m_crafterName = "";
        public bool m_equipped;
        public SharedData m_shared = new SharedData();
        [NonSerialized] public GameObject m_dropPrefab;

        public ItemData Clone() => (ItemData)MemberwiseClone();
        public Sprite GetIcon() => m_shared.m_icons != null && m_variant < m_shared.m_icons.Length ? m_shared.m_icons[m_variant] : null;

        [Serializable]
        public class SharedData
        {
            public string m_name = "";
            public string m_description = "";
            public Sprite[] m_icons = new Sprite[0];
            public ItemType m_itemType = ItemType.Misc;
            public int m_maxStackSize = 1;
            public PieceTable m_buildPieces;
        }
    }
}

public class Inventory
{
    public int m_width = 8, m_height = 4;
    public List<ItemDrop.ItemData> m_inventory = new List<ItemDrop.ItemData>();

    // a new stack in an empty slot; null when every slot is taken
    public ItemDrop.ItemData AddItem(string name, int stack, int quality, int variant, long crafterID, string crafterName)
    {
        var prefab = ObjectDB.instance ? ObjectDB.instance.GetItemPrefab(name) : null;
        if (prefab == null || m_inventory.Count >= m_width * m_height) return null;
        var item = prefab.GetComponent<ItemDrop>().m_itemData.Clone();
        item.m_dropPrefab = prefab;
        item.m_stack = Math.Min(stack, item.m_shared.m_maxStackSize);
        item.m_quality = quality;
        item.m_variant = variant;
        item.m_crafterID = crafterID;
        item.m_crafterName = crafterName;
        m_inventory.Add(item);
        return item;
    }

    public List<ItemDrop.ItemData> GetAllItems() => m_inventory;
    public List<ItemDrop.ItemData> GetEquippedItems() => m_inventory.Where(i => i.m_equipped).ToList();
}

public class BaseAI : MonoBehaviour { }

public class Tameable : MonoBehaviour { }

public class CharacterDrop : MonoBehaviour
{
    [Serializable]
    public class Drop
    {
        public GameObject m_prefab;
    }

    public List<Drop> m_drops = new List<Drop>();
}

public class Character : MonoBehaviour
{
    public enum Faction
    {
        Players, AnimalsVeg, ForestMonsters, Undead, Demon, MountainMonsters, SeaMonsters, PlainsMonsters, Boss,
        MistlandsMonsters, Dverger, PlayerSpawned,
    }

    // the characters in the world
    public static readonly List<Character> s_characters = new List<Character>();
    public string m_name = "";
    public bool m_boss;
    public Faction m_faction;
    public int m_level = 1;
    public bool m_tamed;

    protected virtual void Awake() => s_characters.Add(this);
    protected virtual void OnDestroy() => s_characters.Remove(this);

    public void SetLevel(int level) => m_level = level;
    public int GetLevel() => m_level;
    public void SetTamed(bool tamed) => m_tamed = tamed;
    public bool IsTamed() => m_tamed;
}

public class Humanoid : Character
{
    public Inventory m_inventory = new Inventory();
    public int m_attacks;

    public Inventory GetInventory() => m_inventory;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool StartAttack(Character target, bool secondaryAttack)
    {
        // Both arguments are ignored, and every call only counts and returns true, unlike the
        // game, where an attack plays out with the weapon in hand and can be refused with false.
        m_attacks++;
        return true;
    }

    // one item in hand: equipping another puts the first away
    public bool EquipItem(ItemDrop.ItemData item)
    {
        // Every equipped item is put away here, armour included, unlike the game, which only takes
        // off an item that shares the new item's slot and leaves the rest on.
        foreach (var other in m_inventory.GetEquippedItems()) other.m_equipped = false;
        item.m_equipped = true;
        return true;
    }

    public void UnequipItem(ItemDrop.ItemData item) => item.m_equipped = false;
}

public class Player : Humanoid
{
    public static Player m_localPlayer;
    private static readonly List<Player> s_players = new List<Player>();
    public string m_playerName = "";

    protected override void Awake()
    {
        base.Awake();
        s_players.Add(this);
    }

    protected override void OnDestroy()
    {
        base.OnDestroy();
        s_players.Remove(this);
    }

    // a left click attacks with what is in hand, unless a menu or the typing is in the way
    private void Update()
    {
        if (this == m_localPlayer && Input.GetMouseButtonDown(0) && !Menu.IsVisible() && !InventoryGui.IsVisible() && !Chat.instance.HasFocus())
            StartAttack(null, false);
    }

    public static List<Player> GetAllPlayers() => s_players;
    public string GetPlayerName() => m_playerName;

    public void Message(MessageHud.MessageType type, string msg, int amount = 0, Sprite icon = null)
    {
        if (MessageHud.instance) MessageHud.instance.ShowMessage(type, msg, amount, icon);
    }
}

public class Hud : MonoBehaviour
{
    public static Hud instance;
    public GameObject m_rootObject;

    private void Awake() => instance = this;
}

public class MessageHud : MonoBehaviour
{
    public enum MessageType { TopLeft = 1, Center = 2 }

    public static MessageHud instance;
    public readonly List<(MessageType Type, string Text)> m_messages = new List<(MessageType, string)>();

    private void Awake() => instance = this;

    public void ShowMessage(MessageType type, string text, int amount = 0, Sprite icon = null, bool insertFront = false, bool showIfDuplicate = false)
    {
        m_messages.Add((type, text));
        StandIn.Host.Print($"[{type}] {text}");
    }
}

public class Localization
{
    public static Localization instance;
    public readonly Dictionary<string, string> m_words = new Dictionary<string, string>();

    // $token words from the table; an unknown token shows as [$token]
    public string Localize(string text) =>
        Regex.Replace(text ?? "", @"\$\w+", m => m_words.TryGetValue(m.Value.Substring(1), out var w) ? w : "[" + m.Value + "]");
}

public static class ZInput
{
    public static bool GetKeyDown(KeyCode key, bool logWarning = true) => Input.GetKeyDown(key);
}

public static class ZCursor
{
    public static CursorLockMode LockState;
    public static bool Visible;

    public static void Show() => Visible = true;
    public static void Hide() => Visible = false;
}

// the console and the chat both run a registered command from a typed line
public class Terminal : MonoBehaviour
{
    internal static readonly Dictionary<string, Action<string[]>> commands = new Dictionary<string, Action<string[]>>();

    public void TryRunCommand(string line)
    {
        var words = line.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
        if (words.Length == 0) return;
        if (commands.TryGetValue(words[0].ToLowerInvariant(), out var run)) run(words.Skip(1).ToArray());
        else StandIn.Host.Print($"Unknown command: {words[0]}");
    }
}

public class Console : Terminal
{
    public static Console instance;
    public static bool s_visible;

    private void Awake() => instance = this;
    public static bool IsVisible() => s_visible;
}

public class Chat : Terminal
{
    public static Chat instance;
    public bool m_focused;

    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public bool HasFocus() => m_focused;

    // a line sent from the chat box: a /command runs, anything else is said
    public void SendText(string line)
    {
        if (line.StartsWith("/")) TryRunCommand(line.Substring(1));
        else StandIn.Host.Print($"[Chat] {Player.m_localPlayer?.GetPlayerName()}: {line}");
    }
}

public class Menu : MonoBehaviour
{
    private static Menu instance;
    public bool m_open;

    private void Awake() => instance = this;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsVisible() => instance && instance.m_open;

    // escape opens the main menu, or closes it when open
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void Update()
    {
        if (!ZInput.GetKeyDown(KeyCode.Escape, true)) return;
        m_open = !m_open;
        StandIn.Host.Print(m_open ? "[Menu] main menu open" : "[Menu] main menu closed");
    }
}

public static class InventoryGui
{
    public static bool s_visible;
    public static bool IsVisible() => s_visible;
}

public static class Minimap
{
    public static bool s_open;
    public static bool IsOpen() => s_open;
}

public static class TextInput
{
    public static bool s_visible;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public static bool IsVisible() => s_visible;
}

public class GameCamera : MonoBehaviour
{
    public static GameCamera instance;

    private void Awake() => instance = this;
    private void Update() => UpdateMouseCapture();

    // the camera holds the mouse while no menu is up
    [MethodImpl(MethodImplOptions.NoInlining)]
    private void UpdateMouseCapture()
    {
        if (Menu.IsVisible() || InventoryGui.IsVisible() || Minimap.IsOpen() || Console.IsVisible() || TextInput.IsVisible())
        {
            ZCursor.LockState = CursorLockMode.None;
            ZCursor.Show();
        }
        else
        {
            ZCursor.LockState = CursorLockMode.Locked;
            ZCursor.Hide();
        }
    }
}

public static class Heightmap
{
    [Flags]
    public enum Biome
    {
        None = 0, Meadows = 1, Swamp = 2, Mountain = 4, BlackForest = 8, Plains = 16, AshLands = 32, DeepNorth = 64,
        Ocean = 256, Mistlands = 512,
    }
}

[Serializable]
public class SpawnSystemList
{
    public List<SpawnSystem.SpawnData> m_spawners = new List<SpawnSystem.SpawnData>();
}

public class SpawnSystem : MonoBehaviour
{
    [Serializable]
    public class SpawnData
    {
        public bool m_enabled = true;
        public GameObject m_prefab;
        public Heightmap.Biome m_biome;
    }

    public List<SpawnSystemList> m_spawnLists = new List<SpawnSystemList>();
}

public class ZoneSystem : MonoBehaviour
{
    public static ZoneSystem instance;
    public GameObject m_zoneCtrlPrefab;
    public List<string> m_globalKeys = new List<string>();

    private void Awake() => instance = this;

    private static string Name(string key) => key.Split(' ')[0].ToLowerInvariant();

    public List<string> GetGlobalKeys() => new List<string>(m_globalKeys);

    // "name value": a key of the same name is replaced
    public void SetGlobalKey(string key)
    {
        RemoveGlobalKey(Name(key));
        m_globalKeys.Add(key);
    }

    public void RemoveGlobalKey(string name) => m_globalKeys.RemoveAll(k => Name(k) == name.ToLowerInvariant());
}

public class ZNet : MonoBehaviour
{
    public struct PlayerInfo
    {
        public string m_name;
        public bool m_publicPosition;
        public Vector3 m_position;
    }

    public static ZNet instance;
    public bool m_isServer = true;
    public bool m_isAdmin;
    public List<string> m_adminList = new List<string>();
    public List<PlayerInfo> m_players = new List<PlayerInfo>();
    // what this client has sent to the server
    public List<string> m_remoteCommands = new List<string>();

    private void Awake() => instance = this;

    public bool IsServer() => m_isServer;
    public bool LocalPlayerIsAdminOrHost() => m_isServer || m_isAdmin;
    public List<string> GetAdminList() => m_adminList;
    public List<PlayerInfo> GetPlayerList() => m_players;

    public void RemoteCommand(string command)
    {
        m_remoteCommands.Add(command);
        StandIn.Host.Print($"[Net] remote command sent: {command}");
    }
}

public enum WorldModifiers { Default, Combat, DeathPenalty, Resources, Raids, Portals }

public class KeyUI { }

public class KeySlider : KeyUI
{
    public class SliderSetting
    {
        public string m_name;
        public List<string> m_keys = new List<string>();
    }

    public WorldModifiers m_modifier;
    public string m_toolTip;
    public int m_defaultIndex;
    public List<SliderSetting> m_settings = new List<SliderSetting>();
}

public class KeyToggle : KeyUI
{
    public string m_enabledKey;
    public string m_toolTip;
}

public class ServerOptionsGUI : MonoBehaviour
{
    private static KeyUI[] m_modifiers;

    // the host fills the game's list of sliders and toggles
    internal static void SetModifiers(KeyUI[] modifiers) => m_modifiers = modifiers;
}

namespace Splatform
{
    public struct PlatformUserID
    {
        public string m_platform;
        public string m_userID;
        public override string ToString() => m_platform + "_" + m_userID;
    }

    public class UserInfo
    {
        internal static UserInfo s_local = new UserInfo();
        public PlatformUserID UserId;

        public static UserInfo GetLocalUser() => s_local;
    }
}
