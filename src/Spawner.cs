/*
 * Carries out the game-side actions for the admin tools. Creature and Place are called by Placer;
 * Plugin checks CanAdmin before it opens the panel. Place and Spill both break an item amount into
 * stacks no larger than the item's maximum stack size. Players merges the nearby player objects
 * with the server's player list, and SetKey and RemoveKey change global keys directly on the
 * server or send a command from a client. If the game singletons they need are missing, the
 * methods log a warning or simply return.
 */
using System.Collections.Generic;
using Splatform;
using UnityEngine;

namespace Elrivia.AdminHammer
{
    internal static class Spawner
    {
        /// <summary>
        /// When stars is above zero, the level is stars + 1, so 2 stars gives level 3. The creature
        /// is only tamed when its prefab has a Tameable component.
        /// </summary>
        internal static void Creature(string prefab, Vector3 pos, Quaternion rot, int stars, bool tamed = false)
        {
            var asset = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefab) : null;
            if (asset == null)
            {
                Log.Warn("no prefab " + prefab);
                return;
            }

            var go = UnityEngine.Object.Instantiate(asset, pos, rot);
            var character = go.GetComponent<Character>();
            if (character != null && stars > 0)
            {
                character.SetLevel(stars + 1);
            }
            if (character != null && tamed && go.GetComponent<Tameable>() != null)
            {
                character.SetTamed(true);
            }
        }

        internal static void Place(string prefab, int amount, Vector3 pos, Quaternion rot)
        {
            var asset = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            var drop = asset != null ? asset.GetComponent<ItemDrop>() : null;
            if (drop == null)
            {
                Log.Warn("no item " + prefab);
                return;
            }

            // amounts above the stack size are split into several stacks, each placed a little higher
            var data = drop.m_itemData.Clone();
            data.m_dropPrefab = asset;
            // A maximum stack size of 0 or less counts as 1, so each pass reduces left; an amount
            // of 0 or less drops nothing.
            var max = Mathf.Max(1, data.m_shared.m_maxStackSize);
            var n = 0;
            for (var left = amount; left > 0; n++)
            {
                // Worked example: 120 with a maximum of 50 drops stacks of 50, 50 and 20 at
                // heights 0.15, 0.40 and 0.65.
                ItemDrop.DropItem(data, Mathf.Min(left, max), pos + Vector3.up * (0.15f + 0.25f * n), rot);
                left -= max;
            }
        }

        // drops the stacks above and ahead of the given position, each with a small random push
        internal static void Spill(string prefab, int amount, Vector3 at, Vector3 forward)
        {
            var asset = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            var drop = asset != null ? asset.GetComponent<ItemDrop>() : null;
            if (drop == null)
            {
                Log.Warn("no item " + prefab);
                return;
            }

            var data = drop.m_itemData.Clone();
            data.m_dropPrefab = asset;
            var max = Mathf.Max(1, data.m_shared.m_maxStackSize);
            // Starts 2 units ahead and 3 up; a zero forward vector normalizes to zero, which
            // leaves the origin straight above.
            var origin = at + forward.normalized * 2f + Vector3.up * 3f;
            for (var left = amount; left > 0;)
            {
                // Example: 30 with a maximum of 20 gives stacks of 20 and then 10.
                var n = Mathf.Min(left, max);
                var spawnAt = origin + UnityEngine.Random.insideUnitSphere * 0.4f;
                var instance = ItemDrop.DropItem(data, n, spawnAt, Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f));
                var body = instance != null ? instance.GetComponent<Rigidbody>() : null;
                if (body != null)
                {
                    var direction = UnityEngine.Random.insideUnitSphere;
                    // The vertical part is made non-negative, so the push is never downward.
                    direction.y = Mathf.Abs(direction.y);
                    body.linearVelocity = direction * 2.5f + Vector3.up * 1.5f;
                }
                left -= max;
            }
        }

        /// <summary>
        /// Nearby players keep their real facing. Players found only in the server list get
        /// Vector3.forward, since only their position is known. Entries are matched by name, so a
        /// nearby player is never listed twice.
        /// </summary>
        internal static List<(string name, Vector3 pos, Vector3 forward)> Players()
        {
            var result = new List<(string, Vector3, Vector3)>();
            var names = new HashSet<string>();
            foreach (var player in Player.GetAllPlayers())
            {
                if (player == null || player == Player.m_localPlayer)
                {
                    continue;
                }
                result.Add((player.GetPlayerName(), player.transform.position, player.transform.forward));
                names.Add(player.GetPlayerName());
            }

            // players that are further away are only known from the server's player list, and only
            // when they share their position
            if (ZNet.instance != null)
            {
                foreach (var info in ZNet.instance.GetPlayerList())
                {
                    // If there is no local player, every server-list entry is skipped.
                    if (names.Contains(info.m_name) || !info.m_publicPosition || Player.m_localPlayer == null ||
                        info.m_name == Player.m_localPlayer.GetPlayerName())
                    {
                        continue;
                    }
                    result.Add((info.m_name, info.m_position, Vector3.forward));
                }
            }
            return result;
        }

        // the server sets the key itself; a client sends it as a remote command
        internal static void SetKey(string key)
        {
            // Does nothing when the network or zone system is missing.
            if (ZNet.instance == null || ZoneSystem.instance == null)
            {
                return;
            }
            if (ZNet.instance.IsServer())
            {
                ZoneSystem.instance.SetGlobalKey(key);
            }
            else
            {
                ZNet.instance.RemoteCommand("setkey " + key);
            }
        }

        internal static void RemoveKey(string name)
        {
            if (ZNet.instance == null || ZoneSystem.instance == null)
            {
                return;
            }
            if (ZNet.instance.IsServer())
            {
                ZoneSystem.instance.RemoveGlobalKey(name);
            }
            else
            {
                ZNet.instance.RemoteCommand("removekey " + name);
            }
        }

        /// <summary>
        /// Returns false when there is no network instance, and true for the host or an admin.
        /// Otherwise it searches the admin list for the local user id, written both as the full id
        /// and as its raw m_userID value.
        /// </summary>
        internal static bool CanAdmin
        {
            get
            {
                if (ZNet.instance == null)
                {
                    return false;
                }
                if (ZNet.instance.LocalPlayerIsAdminOrHost())
                {
                    return true;
                }
                var userId = UserInfo.GetLocalUser().UserId;
                var admins = ZNet.instance.GetAdminList();
                return admins != null && (admins.Contains(userId.ToString()) || admins.Contains(userId.m_userID.ToString()));
            }
        }
    }
}
