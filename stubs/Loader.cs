// Stand-in for the mod loader BepInEx (plug-ins, config files, logs), the Jotunn modding library
// (custom items, console commands, rendered icons) and HarmonyX's one extra member. Jotunn's renderer
// is not rebuilt: a render is a blank sprite.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using Jotunn.Configs;
using Jotunn.Entities;
using UnityEngine;

namespace HarmonyLib
{
    // BepInEx ships HarmonyX, whose Harmony has UnpatchSelf
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }

        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public string DependencyGUID { get; }
        public DependencyFlags Flags { get; }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency)
        {
            this.DependencyGUID = DependencyGUID;
            this.Flags = Flags;
        }
    }

    public static class Paths
    {
        public static string ConfigPath { get; set; } = Path.Combine("BepInEx", "config");
    }

    public class PluginInfo
    {
        public BepInPlugin Metadata { get; internal set; }
        public BaseUnityPlugin Instance { get; internal set; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public PluginInfo Info { get; }
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var meta = GetType().GetCustomAttribute<BepInPlugin>();
            Info = new PluginInfo { Metadata = meta, Instance = this };
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), true);
            Logger = new ManualLogSource(meta.Name);
        }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        public static Dictionary<string, PluginInfo> PluginInfos { get; } = new Dictionary<string, PluginInfo>();
        private static GameObject _manager;

        // as BepInEx does: the plug-in is a component on the loader's own object, then listed by guid
        public static BaseUnityPlugin LoadPlugin(Type type)
        {
            if (!_manager) _manager = new GameObject("BepInEx_Manager") { _keep = true };
            var plugin = (BaseUnityPlugin)_manager.AddComponent(type);
            PluginInfos[plugin.Info.Metadata.GUID] = plugin.Info;
            return plugin;
        }

        internal static void Reset()
        {
            PluginInfos.Clear();
            _manager = null;
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        /// <summary>
        /// Setting Value here writes nothing to the file, unlike BepInEx, whose entry saves its
        /// config file on each change while SaveOnConfigSet is on.
        /// </summary>
        public T Value { get; set; }
    }

    // "Key = Value" lines under "[Section]"; a key the file lacks is written with its default
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<(string, string), string> _values = new Dictionary<(string, string), string>();

        public ConfigFile(string path, bool saveOnInit)
        {
            _path = path;
            // The saveOnInit argument is ignored, so a missing file stays missing until a Bind
            // writes it, whereas BepInEx saves a new file at once when saveOnInit is true.
            if (!File.Exists(path)) return;
            var section = "";
            foreach (var raw in File.ReadAllLines(path))
            {
                var line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (line.Contains("=") && !line.StartsWith("#"))
                {
                    var at = line.IndexOf('=');
                    _values[(section, line.Substring(0, at).Trim())] = line.Substring(at + 1).Trim();
                }
            }
        }

        /// <summary>
        /// Each call makes a new entry, so two binds of one section and key give separate entries
        /// whose values are not shared, unlike BepInEx, which hands back the entry already bound
        /// for that key.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Value = defaultValue };
            if (_values.TryGetValue((section, key), out var text))
            {
                try { entry.Value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true) : (T)Convert.ChangeType(text, typeof(T)); }
                catch (Exception) { StandIn.Host.Print($"[Warning:   BepInEx] {key} = {text} is no {typeof(T).Name}; using {defaultValue}"); }
                return entry;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
            var lines = File.Exists(_path) ? File.ReadAllLines(_path).ToList() : new List<string>();
            var at = lines.FindIndex(l => l.Trim() == "[" + section + "]");
            if (at < 0)
            {
                lines.AddRange(new[] { "", "[" + section + "]" });
                at = lines.Count - 1;
            }
            lines.InsertRange(at + 1, new[] { "", "## " + description, "# Default value: " + defaultValue, key + " = " + defaultValue });
            File.WriteAllLines(_path, lines);
            _values[(section, key)] = defaultValue.ToString();
            return entry;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _name;
        public ManualLogSource(string sourceName) { _name = sourceName; }
        public void LogInfo(object data) => StandIn.Host.Print($"[Info   :{_name}] {data}");
        public void LogWarning(object data) => StandIn.Host.Print($"[Warning:{_name}] {data}");
    }
}

namespace Jotunn
{
    public class Main
    {
        public const string ModGuid = "com.jotunn.jotunn";
    }
}

namespace Jotunn.Utils
{
    public enum CompatibilityLevel { NotEnforced, VersionCheckOnly, EveryoneMustHaveMod }
    public enum VersionStrictness { None, Major, Minor, Patch }

    [AttributeUsage(AttributeTargets.Class)]
    public class NetworkCompatibilityAttribute : Attribute
    {
        public CompatibilityLevel EnforceModOnClients { get; }
        public VersionStrictness EnforceSameVersion { get; }

        public NetworkCompatibilityAttribute(CompatibilityLevel enforceModOnClients, VersionStrictness enforceSameVersion)
        {
            EnforceModOnClients = enforceModOnClients;
            EnforceSameVersion = enforceSameVersion;
        }
    }
}

namespace Jotunn.Configs
{
    public static class CraftingStations
    {
        public const string Workbench = "piece_workbench";
    }

    public class RequirementConfig
    {
        public string Item;
        public int Amount;
        public int AmountPerLevel;
        public bool Recover;

        public RequirementConfig(string item, int amount, int amountPerLevel, bool recover)
        {
            Item = item;
            Amount = amount;
            AmountPerLevel = amountPerLevel;
            Recover = recover;
        }
    }

    public class ItemConfig
    {
        public string Name;
        public string Description;
        public string CraftingStation;
        public RequirementConfig[] Requirements = new RequirementConfig[0];
    }
}

namespace Jotunn.Entities
{
    public abstract class ConsoleCommand
    {
        public abstract string Name { get; }
        public abstract string Help { get; }
        public abstract void Run(string[] args);
    }

    public class CustomRecipe
    {
        public Recipe Recipe;
    }

    // a copy of a game item under a new name, with the config's name, description and recipe
    public class CustomItem
    {
        public GameObject ItemPrefab;
        public ItemDrop ItemDrop;
        public CustomRecipe Recipe;

        public CustomItem(string name, string basePrefabName, ItemConfig itemConfig)
        {
            ItemPrefab = UnityEngine.Object.Instantiate(StandIn.World.Prefab(basePrefabName), StandIn.World.Prefabs);
            ItemPrefab.name = name;
            ItemDrop = ItemPrefab.GetComponent<ItemDrop>();
            ItemDrop.m_itemData.m_shared.m_name = itemConfig.Name;
            ItemDrop.m_itemData.m_shared.m_description = itemConfig.Description;
            var recipe = new Recipe { name = "Recipe_" + name, m_item = ItemDrop, m_craftingStation = itemConfig.CraftingStation };
            foreach (var r in itemConfig.Requirements)
                recipe.m_resources.Add((StandIn.World.Prefab(r.Item)?.GetComponent<ItemDrop>(), r.Amount));
            Recipe = new CustomRecipe { Recipe = recipe };
        }
    }
}

namespace Jotunn.Managers
{
    public static class PrefabManager
    {
        public static event Action OnVanillaPrefabsAvailable;
        private static bool _fired;

        // once, when the game's prefabs first exist
        internal static void VanillaPrefabsReady()
        {
            if (_fired) return;
            _fired = true;
            OnVanillaPrefabsAvailable?.Invoke();
        }

        internal static void Reset()
        {
            _fired = false;
            OnVanillaPrefabsAvailable = null;
        }
    }

    public class ItemManager
    {
        public static ItemManager Instance { get; private set; } = new ItemManager();
        private readonly List<CustomItem> _items = new List<CustomItem>();

        public CustomItem GetItem(string name) => _items.FirstOrDefault(i => i.ItemPrefab.name == name);

        public bool AddItem(CustomItem item)
        {
            if (GetItem(item.ItemPrefab.name) != null) return false;
            _items.Add(item);
            return true;
        }

        // as the game loads its databases, the added items go in with its own
        internal void Register(ObjectDB db)
        {
            foreach (var item in _items)
            {
                db.m_items.Add(item.ItemPrefab);
                if (item.Recipe?.Recipe != null) db.m_recipes.Add(item.Recipe.Recipe);
            }
        }

        internal void Register(ZNetScene zns) => zns.m_prefabs.AddRange(_items.Select(i => i.ItemPrefab));

        internal static void Reset() => Instance = new ItemManager();
    }

    public class CommandManager
    {
        public static CommandManager Instance { get; private set; } = new CommandManager();
        private readonly List<ConsoleCommand> _commands = new List<ConsoleCommand>();

        public IEnumerable<ConsoleCommand> CustomCommands => _commands;

        // the game's console and chat then run it
        public void AddConsoleCommand(ConsoleCommand cmd)
        {
            _commands.Add(cmd);
            Terminal.commands[cmd.Name.ToLowerInvariant()] = cmd.Run;
        }

        internal static void Reset()
        {
            Instance = new CommandManager();
            Terminal.commands.Clear();
        }
    }

    // the renderer is not rebuilt: each render is a blank sprite named after what it shows
    public class RenderManager
    {
        public static readonly Quaternion IsometricRotation = Quaternion.Euler(23f, 51f, 25.8f);
        public static RenderManager Instance { get; } = new RenderManager();
        private readonly Dictionary<string, Sprite> _cache = new Dictionary<string, Sprite>();

        public class RenderRequest
        {
            public GameObject Target;
            public Quaternion Rotation = Quaternion.identity;
            public int Width = 128;
            public int Height = 128;
            public bool UseCache;
            public RenderRequest(GameObject target) { Target = target; }
        }

        public Sprite Render(GameObject target, Quaternion rotation) => Render(new RenderRequest(target) { Rotation = rotation });

        public Sprite Render(RenderRequest request)
        {
            // Rotation, Width and Height play no part here, unlike Jotunn, which draws the target
            // at that angle into an image of that size.
            if (request.UseCache && _cache.TryGetValue(request.Target.name, out var hit)) return hit;
            return _cache[request.Target.name] = new Sprite("render " + request.Target.name);
        }
    }
}
