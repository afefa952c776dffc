using System;
using System.Collections.Generic;
using System.Linq;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Elrivia.AdminHammer
{
    [BepInPlugin(Guid, "AdminHammer", "1.1.0")]
    [BepInDependency("elrivia.ui", BepInDependency.DependencyFlags.SoftDependency)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.NotEnforced, VersionStrictness.None)]
    public class Plugin : BaseUnityPlugin
    {
        public const string Guid = "elrivia.adminhammer";

        internal static Plugin Instance;
        private static ConfigEntry<KeyCode> _key;
        private static Panel _panel;
        private static bool _openedByHammer;
        private Harmony _harmony;

        // escape only closes the panel: if ours closed this frame, Valheim's own escape
        // must not also open the main menu
        internal static bool EscClose()
        {
            if (_panel == null || !_panel.Open)
            {
                return false;
            }
            _panel.Close();
            _closedFrame = Time.frameCount;
            return true;
        }

        // the reopen frame is skipped so the same right click cannot toggle it straight back closed
        private static int _closedFrame = -1;

        // a right click on a panel element with its own right-click action belongs to the panel
        private static readonly List<RaycastResult> _hits = new List<RaycastResult>();
        /// <summary>
        /// Returns true when any UI element under the cursor, or one of its parents, has a
        /// right-click handler.
        /// </summary>
        private static bool OnRightAction()
        {
            var es = EventSystem.current;
            if (es == null)
            {
                return false;
            }
            _hits.Clear();
            // RaycastAll refills the shared list, which is cleared first to avoid per-frame
            // allocation of a new list.
            es.RaycastAll(new PointerEventData(es) { position = Input.mousePosition }, _hits);
            foreach (var hit in _hits)
            {
                var clicks = hit.gameObject.GetComponentInParent<AdminHammerUi.Clicks>();
                if (clicks != null && clicks.Right != null)
                {
                    return true;
                }
            }
            return false;
        }

        internal static bool PanelOpen => _panel != null && _panel.Open;

        internal static Panel CurrentPanel => _panel;

        internal static string KeyName => _key == null ? "Insert" : _key.Value.ToString();

        private void Awake()
        {
            Instance = this;
            Log.Bind(Logger);

            // Insert by default: F9 is "cycle controller layout" in Valheim
            _key = Config.Bind("General", "Key", KeyCode.Insert,
                "Opens and closes the admin panel. Not F9 (Valheim cycles the controller layout).");

            _harmony = new Harmony(Guid);
            _harmony.PatchAll(typeof(Plugin).Assembly);

            Hammer.Register();
            if (!CommandManager.Instance.CustomCommands.Any(c => c.Name == "adminhammer"))
            {
                CommandManager.Instance.AddConsoleCommand(new HammerCommand());
            }
        }

        private void OnDestroy()
        {
            _harmony?.UnpatchSelf();
            Placer.Stop();
            if (_panel != null)
            {
                _panel.Destroy();
            }
            _panel = null;
        }

        private void Update()
        {
            if (Hud.instance == null || Player.m_localPlayer == null)
            {
                // The panel lives under the Hud; once the Hud is destroyed the reference is
                // dropped so a new panel is built on the next Hud.
                if (_panel != null && !Hud.instance)
                {
                    _panel = null;
                }
                return;
            }

            if (_panel == null)
            {
                _panel = new Panel(Hud.instance.m_rootObject.transform);
            }

            // The key is ignored while one of the panel's fields or the console has focus.
            if (Input.GetKeyDown(_key.Value) && !TypingPatch.Active && !global::Console.IsVisible())
            {
                // typing in the chat never opens or closes the panel
                if (Chat.instance == null || !Chat.instance.HasFocus())
                {
                    if (!Spawner.CanAdmin)
                    {
                        MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center,
                            "Admin panel: you are not an admin on this server", 0, null, false, true);
                    }
                    else
                    {
                        // Opening by key ends any placement, so the ghost and the panel are never
                        // active together.
                        Placer.Stop();
                        _panel.Toggle();
                    }
                }
            }

            // right click closes the panel, unless it lands on a panel element with its own right-click action
            if (_panel.Open && Input.GetMouseButtonDown(1) && !TypingPatch.Active && !OnRightAction())
            {
                _panel.Close();
                _closedFrame = Time.frameCount;
            }

            // hammer in hand + right click on the world opens the panel, the same way building opens the
            // build menu. Nothing opens while typing or while another screen is open
            if (Hammer.Equipped && !_panel.Open && Time.frameCount != _closedFrame && !Placer.Active &&
                Input.GetMouseButtonDown(1) && !Menu.IsVisible() && !InventoryGui.IsVisible() &&
                !Minimap.IsOpen() && !global::Console.IsVisible())
            {
                if (Chat.instance == null || !Chat.instance.HasFocus())
                {
                    if (!Spawner.CanAdmin)
                    {
                        MessageHud.instance?.ShowMessage(MessageHud.MessageType.Center,
                            "Admin hammer: you are not an admin on this server", 0, null, false, true);
                    }
                    else
                    {
                        _panel.Show();
                        _openedByHammer = true;
                    }
                }
            }

            // the panel was opened by the hammer: putting the hammer away closes it
            if (_openedByHammer)
            {
                // Covers both a close by other means and unequipping the hammer; the flag is
                // cleared either way.
                if (!_panel.Open || !Hammer.Equipped)
                {
                    if (_panel.Open)
                    {
                        _panel.Close();
                    }
                    _openedByHammer = false;
                }
            }

            _panel.Tick();
            // Placer ticks after the panel so a MenuRequested set this frame is handled at once
            // below.
            Placer.Tick();

            if (Placer.MenuRequested)
            {
                Placer.MenuRequested = false;
                _panel.Show();
                // Only a reopen with the hammer in hand is tied to the hammer staying equipped.
                _openedByHammer = Hammer.Equipped;
            }
        }
    }
}
