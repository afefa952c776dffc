using HarmonyLib;
using Jotunn.Managers;
using TMPro;
using UnityEngine;
using UnityEngine.EventSystems;

namespace Elrivia.AdminHammer
{
    // Menu.Update opens or closes the main menu on escape. The prefix runs first, so it skips the rest
    // when the panel consumed the escape itself (that same escape must not also open the main menu).
    [HarmonyPatch(typeof(Menu), "Update")]
    internal static class EscPatch
    {
        private static bool Prefix()
        {
            // Skips Menu.Update only when escape was pressed and the panel actually closed;
            // otherwise the original runs.
            return !ZInput.GetKeyDown(KeyCode.Escape, true) || !Plugin.EscClose();
        }
    }

    // while the panel is open the game is told a menu is up, so it treats the panel like its own menus
    [HarmonyPatch(typeof(Menu), nameof(Menu.IsVisible))]
    internal static class MenuVisiblePatch
    {
        private static void Postfix(ref bool __result)
        {
            if (Plugin.PanelOpen)
            {
                // Placer.Tick relies on this to ignore clicks while the panel is open.
                __result = true;
            }
        }
    }

    // while the panel is open the cursor stays free and visible; the camera's own mouse capture is skipped
    [HarmonyPatch(typeof(GameCamera), "UpdateMouseCapture")]
    internal static class PanelCursorPatch
    {
        private static bool Prefix()
        {
            if (!Plugin.PanelOpen)
            {
                return true;
            }
            // Returning false skips the camera's capture, which would otherwise lock the cursor
            // again every frame.
            ZCursor.LockState = CursorLockMode.None;
            ZCursor.Show();
            return false;
        }
    }

    // typing in our inputs only: a focused text field inside the open panel
    [HarmonyPatch]
    internal static class TypingPatch
    {
        internal static bool Active
        {
            get
            {
                var selected = EventSystem.current?.currentSelectedGameObject;
                var panel = Plugin.CurrentPanel;
                if (selected == null || panel == null || !panel.Open)
                {
                    return false;
                }

                var input = selected.GetComponent<TMP_InputField>();
                // Only a focused field inside the panel's own hierarchy counts, so other mods'
                // text fields are unaffected.
                return input != null && input.isFocused && selected.transform.IsChildOf(panel.Root);
            }
        }

        // while one of our fields is focused, the stock "is the player typing" checks are widened to
        // cover our text inputs
        [HarmonyPostfix]
        [HarmonyPatch(typeof(Chat), nameof(Chat.HasFocus))]
        private static void ChatFocus(ref bool __result)
        {
            if (!__result && Active)
            {
                __result = true;
            }
        }

        [HarmonyPostfix]
        [HarmonyPatch(typeof(TextInput), nameof(TextInput.IsVisible))]
        private static void TextVisible(ref bool __result)
        {
            if (!__result && Active)
            {
                __result = true;
            }
        }
    }

    // left click would hit with whatever the player holds: while placing, a click only ever places
    [HarmonyPatch(typeof(Humanoid), nameof(Humanoid.StartAttack))]
    internal static class NoAttackWhilePlacingPatch
    {
        private static bool Prefix(Humanoid __instance, ref bool __result)
        {
            // Only the local player is blocked; other humanoids keep attacking as normal.
            if (!Placer.Active || __instance != Player.m_localPlayer)
            {
                return true;
            }
            __result = false;
            return false;
        }
    }
}
