/*
 * Holds one placement session in static fields. Begin (creatures) or BeginItem (items) first ends
 * any earlier session, requires the Admin hammer, resolves the prefab and builds a ghost copy of
 * it. Tick, called every frame from the plugin's Update, casts a ray from the camera, turns the
 * ghost with the scroll wheel and moves it to the hit point. A left click hands the prefab to
 * Spawner.Creature or Spawner.Place; a right click ends the session and raises MenuRequested,
 * which the plugin reads and clears right after Tick.
 */
using System;
using UnityEngine;

namespace Elrivia.AdminHammer
{
    // "Place" mode: a ghost of whatever is being placed follows the camera ray; the selected object spawns
    // where you click. MenuRequested makes the plugin reopen the panel from the plugin's own Update
    internal static class Placer
    {
        /// <summary>
        /// Set only by Tick on a right click and never cleared here, so it stays true until the
        /// plugin's Update reads it.
        /// </summary>
        internal static bool MenuRequested;

        /// <summary>
        /// Doubles as the session flag: non-null means a session is running, and Stop nulls it to
        /// end one.
        /// </summary>
        private static string _prefab;
        private static int _stars;
        private static int _count;
        private static bool _tamed;
        /// <summary>
        /// Chooses which settings Tick uses: _stars, _count and _tamed for creatures, or _amount
        /// for items.
        /// </summary>
        private static bool _item;
        private static int _amount;
        private static GameObject _ghost;
        /// <summary>
        /// Degrees around the vertical axis; the ghost and every spawned object get this rotation.
        /// </summary>
        private static float _yaw;
        private static Vector3 _point;
        /// <summary>
        /// Last raycast result, refreshed each Tick; while _hit is false the ghost is hidden and
        /// clicks spawn nothing.
        /// </summary>
        private static bool _hit;
        private static int _mask;

        internal static bool Active => _prefab != null;

        internal static string Prefab => _prefab;

        internal static bool Begin(string prefab, int stars, int count, bool tamed = false)
        {
            // Stop runs before the checks, so a failed Begin still ends the previous session.
            Stop();
            if (!Hammer.Equipped && !Hammer.Equip())
            {
                Hint("Placing creatures needs the Admin hammer in hand: type /adminhammer");
                return false;
            }

            var asset = ZNetScene.instance != null ? ZNetScene.instance.GetPrefab(prefab) : null;
            if (asset == null)
            {
                // An unknown prefab returns false without a hint.
                return false;
            }

            _prefab = prefab;
            _stars = stars;
            // A count of 0 or less becomes 1, so a click always spawns at least one creature.
            _count = Mathf.Max(1, count);
            _tamed = tamed;
            _item = false;
            // The extra 180 degrees turns the creature back toward the player: a player facing 90
            // gives a yaw of 270.
            _yaw = Player.m_localPlayer != null ? Player.m_localPlayer.transform.eulerAngles.y + 180f : 0f;
            _mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "vehicle");
            _ghost = Ghost(asset);
            Hint("Placing " + Localization.instance.Localize(asset.GetComponent<Character>()?.m_name ?? prefab) + " - click to place, right click for the menu");
            return true;
        }

        /// <summary>
        /// Items come from ObjectDB rather than ZNetScene, and the ghost keeps the player's own
        /// heading, without the 180-degree turn.
        /// </summary>
        internal static bool BeginItem(string prefab, int amount)
        {
            Stop();
            if (!Hammer.Equipped && !Hammer.Equip())
            {
                Hint("Placing items needs the Admin hammer in hand: type /adminhammer");
                return false;
            }

            var asset = ObjectDB.instance != null ? ObjectDB.instance.GetItemPrefab(prefab) : null;
            if (asset == null)
            {
                return false;
            }

            _prefab = prefab;
            _amount = Mathf.Max(1, amount);
            _item = true;
            _yaw = Player.m_localPlayer != null ? Player.m_localPlayer.transform.eulerAngles.y : 0f;
            _mask = LayerMask.GetMask("Default", "static_solid", "Default_small", "piece", "terrain", "vehicle");
            _ghost = Ghost(asset);
            Hint("Placing " + _amount + " × " + Localization.instance.Localize(asset.GetComponent<ItemDrop>()?.m_itemData.m_shared.m_name ?? prefab) + " - click to place, right click for the menu");
            return true;
        }

        /// <summary>
        /// Can be called with no session running; it then only clears the fields.
        /// </summary>
        internal static void Stop()
        {
            if (_ghost != null)
            {
                UnityEngine.Object.Destroy(_ghost);
            }
            _ghost = null;
            _prefab = null;
        }

        // called every frame while active
        internal static void Tick()
        {
            if (!Active)
            {
                return;
            }
            if (Player.m_localPlayer == null || GameCamera.instance == null)
            {
                Stop();
                return;
            }
            if (!Hammer.Equipped)
            {
                Stop();
                return;
            }

            var transform = GameCamera.instance.transform;
            // Looks up to 60 units along the camera's forward direction, against the layers chosen
            // in Begin or BeginItem.
            _hit = Physics.Raycast(transform.position, transform.forward, out var hit, 60f, _mask);
            _point = hit.point;

            var scroll = Input.GetAxis("Mouse ScrollWheel");
            if (scroll != 0f)
            {
                // Any nonzero scroll turns by a fixed 22.5 degrees, whatever its size, so 16
                // notches make a full turn.
                _yaw += scroll > 0f ? 22.5f : -22.5f;
            }

            if (_ghost != null)
            {
                _ghost.SetActive(_hit);
                _ghost.transform.SetPositionAndRotation(_point, Quaternion.Euler(0f, _yaw, 0f));
            }

            // Right click is handled before the Menu.IsVisible check, so it works even while a
            // menu counts as visible.
            if (Input.GetMouseButtonDown(1))
            {
                Stop();
                MenuRequested = true;
                return;
            }
            // While the panel or a game menu is visible, clicks never spawn anything.
            if (Menu.IsVisible())
            {
                return;
            }

            if (_hit && Input.GetMouseButtonDown(0) && _item)
            {
                // One call carries the whole amount; Spawner.Place splits it into stacks.
                Spawner.Place(_prefab, _amount, _point, Quaternion.Euler(0f, _yaw, 0f));
                return;
            }

            if (_hit && Input.GetMouseButtonDown(0))
            {
                // The first copy lands on the hit point. Each further copy lands 1 to 2.5 units
                // away in a random horizontal direction, and all are raised 0.2 units.
                for (var i = 0; i < _count; i++)
                {
                    var offset = i == 0 ? Vector3.zero :
                        Vector3.ProjectOnPlane(UnityEngine.Random.insideUnitSphere, Vector3.up).normalized * UnityEngine.Random.Range(1f, 2.5f);
                    Spawner.Creature(_prefab, _point + offset + Vector3.up * 0.2f, Quaternion.Euler(0f, _yaw, 0f), _stars, _tamed);
                }
            }
        }

        /// <summary>
        /// Builds a visual-only copy: the child named Visual if there is one, otherwise the whole
        /// prefab. Cloning under an inactive holder keeps the clone's scripts from running before
        /// they are stripped. DestroyImmediate removes the scripts, colliders and rigidbodies at
        /// once, so none of them are enabled when the ghost becomes active.
        /// </summary>
        private static GameObject Ghost(GameObject prefab)
        {
            var holder = new GameObject("AdminHammerGhostHolder");
            holder.SetActive(false);
            var visual = prefab.transform.Find("Visual");
            var ghost = UnityEngine.Object.Instantiate(visual != null ? visual.gameObject : prefab, holder.transform);
            foreach (var behaviour in ghost.GetComponentsInChildren<MonoBehaviour>(true))
            {
                UnityEngine.Object.DestroyImmediate(behaviour);
            }
            foreach (var collider in ghost.GetComponentsInChildren<Collider>(true))
            {
                UnityEngine.Object.DestroyImmediate(collider);
            }
            foreach (var body in ghost.GetComponentsInChildren<Rigidbody>(true))
            {
                UnityEngine.Object.DestroyImmediate(body);
            }
            foreach (var animator in ghost.GetComponentsInChildren<Animator>(true))
            {
                animator.enabled = false;
            }
            // Passing false keeps the local transform values as they are; Tick sets the position
            // and rotation every frame.
            ghost.transform.SetParent(null, false);
            ghost.name = "AdminHammerGhost";
            UnityEngine.Object.Destroy(holder);
            ghost.SetActive(true);
            return ghost;
        }

        private static void Hint(string text)
        {
            MessageHud.instance?.ShowMessage(MessageHud.MessageType.TopLeft, text, 0, null, false, true);
        }
    }
}
