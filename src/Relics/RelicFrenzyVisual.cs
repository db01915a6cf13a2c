/*
 * Two self-removing components that attach temporary visuals to a CharacterBody. RelicFrenzyVisual
 * parents a war cry effect to the body and removes it and itself once RelicTimedHooks reports the
 * visual buff gone. RelicAntlerOrbVisual copies the antler orb prefab, strips its gameplay parts
 * while the copy is still inactive, and each LateUpdate holds it below and behind the body with
 * per-body offsets. It removes everything once the body loses the damage buff. Both also destroy
 * their visual in OnDestroy, so the visual does not outlive the component.
 */
using RoR2;
using UnityEngine;

namespace RoR2FirstMod.Relics
{
    internal sealed class RelicFrenzyVisual : MonoBehaviour
    {
        private CharacterBody body;
        private GameObject effect;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            // If no prefab is returned, the component still runs and removes itself when the buff
            // ends, just with nothing shown.
            GameObject prefab = RelicTimedHooks.WarCryEffectPrefab();
            if (prefab)
            {
                // Parenting to the body's transform at zero local offset makes the effect follow
                // the body with no per-frame positioning.
                effect = Object.Instantiate(prefab, transform);
                effect.transform.localPosition = Vector3.zero;
                effect.transform.localRotation = Quaternion.identity;
            }
        }

        private void LateUpdate()
        {
            if (RelicTimedHooks.HasWarCryVisualBuff(body))
            {
                return;
            }
            if (effect)
            {
                Object.Destroy(effect);
            }
            // The component removes itself rather than sitting idle, so it does no work after the
            // buff ends.
            Object.Destroy(this);
        }

        /// <summary>
        /// Covers the component being destroyed by anything other than its own LateUpdate, so the
        /// effect does not stay on the body.
        /// </summary>
        private void OnDestroy()
        {
            if (effect)
            {
                Object.Destroy(effect);
            }
        }
    }

    internal sealed class RelicAntlerOrbVisual : MonoBehaviour
    {
        /// <summary>
        /// Base offsets before per-body adjustments: the orb sits half a unit below the core
        /// position and 0.2 units behind it along the flattened facing.
        /// </summary>
        private const float AntlerOrbHeightOffset = -0.5f;
        private const float AntlerOrbBackOffset = 0.2f;

        private CharacterBody body;
        /// <summary>
        /// Positioned, unrotated parent of the orb copy; it is a child of the body, but LateUpdate
        /// overwrites its world position every frame.
        /// </summary>
        private GameObject hold;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            GameObject prefab = RelicTimedHooks.ElusiveAntlerOrbPrefab();
            if (!prefab)
            {
                Object.Destroy(this);
                return;
            }

            hold = new GameObject("RelicAntlerOrbHold");
            hold.transform.SetParent(transform, false);

            // Instantiating under an inactive parent keeps the copy inactive, so its components do
            // not run Awake or OnEnable before StripAntlerOrbGameplay removes the gameplay ones.
            GameObject hide = new GameObject("RelicAntlerOrbHide");
            hide.SetActive(false);
            GameObject visual = Object.Instantiate(prefab, hide.transform, false);
            StripAntlerOrbGameplay(visual);
            // Moving the stripped copy under the active hold activates what remains; the local
            // reset centres it on hold at unit scale.
            visual.transform.SetParent(hold.transform, false);
            visual.transform.localPosition = Vector3.zero;
            visual.transform.localRotation = Quaternion.identity;
            visual.transform.localScale = Vector3.one;
            // hide is empty by now, so its deferred destruction does not take the copy with it.
            Destroy(hide);
            // Every renderer is forced on and any idle particle system started, so the copy shows
            // regardless of the prefab's own enabled or playing state.
            EnableAntlerOrbVisuals(visual);
        }

        private void LateUpdate()
        {
            // Losing the body, the buff definition or the buff itself ends the visual: hold is
            // destroyed and the component removes itself.
            if (!body || !RelicTimedHooks.DamageBuff || !body.HasBuff(RelicTimedHooks.DamageBuff))
            {
                CleanupNow();
                Destroy(this);
                return;
            }
            // hold is missing only after an outside CleanupNow or destruction of the object; the
            // component then idles until the buff check above removes it.
            if (!hold)
            {
                return;
            }

            Vector3 forward = body.characterDirection
                ? body.characterDirection.forward
                : body.transform.forward;
            // Facing is flattened so the orb stays level behind the body when it looks up or down;
            // a near-vertical facing (squared length at most 0.0001) falls back to the transform's
            // forward, unflattened.
            forward.y = 0f;
            forward = forward.sqrMagnitude > 0.0001f ? forward.normalized : body.transform.forward;
            // Example for a RailgunnerBody: height -0.5 + -0.7 = -1.2 and back 0.2 + 0.2 = 0.4, so
            // the orb sits 1.2 units below the core and 0.4 behind; unmatched bodies get -0.5 and
            // 0.2.
            hold.transform.position = body.corePosition
                + Vector3.up * (AntlerOrbHeightOffset + HeightOffset(body))
                - forward * (AntlerOrbBackOffset + BackOffset(body));
            hold.transform.rotation = Quaternion.identity;
        }

        /// <summary>
        /// Returns the catalog name, the GameObject name when the catalog gives none, and an empty
        /// string for a missing body, which matches none of the prefixes below.
        /// </summary>
        private static string BodyName(CharacterBody body)
        {
            if (!body)
            {
                return string.Empty;
            }
            string name = BodyCatalog.GetBodyName(body.bodyIndex);
            return string.IsNullOrEmpty(name) ? body.name : name;
        }

        /// <summary>
        /// Matched by case-insensitive name prefix; unmatched bodies get 0.
        /// </summary>
        private static float HeightOffset(CharacterBody body)
        {
            string n = BodyName(body);
            if (n.StartsWith("TreebotBody", System.StringComparison.OrdinalIgnoreCase))
            {
                return 1.0f;
            }
            if (n.StartsWith("CrocoBody", System.StringComparison.OrdinalIgnoreCase))
            {
                return 0.2f;
            }
            if (n.StartsWith("RailgunnerBody", System.StringComparison.OrdinalIgnoreCase))
            {
                return -0.7f;
            }
            return 0f;
        }

        private static float BackOffset(CharacterBody body)
        {
            return BodyName(body).StartsWith("RailgunnerBody", System.StringComparison.OrdinalIgnoreCase)
                ? 0.2f
                : 0f;
        }

        private void OnDestroy()
        {
            CleanupNow();
        }

        /// <summary>
        /// Clearing hold after destroying it means later calls, such as LateUpdate followed by
        /// OnDestroy, return early.
        /// </summary>
        internal void CleanupNow()
        {
            if (!hold)
            {
                return;
            }
            Destroy(hold);
            hold = null;
        }

        /// <summary>
        /// Runs while the copy is still inactive and uses DestroyImmediate, so removed components
        /// are gone before reparenting activates the copy; every search includes inactive children.
        /// </summary>
        private static void StripAntlerOrbGameplay(GameObject visual)
        {
            if (!visual)
            {
                return;
            }
            // Removing DestroyOnTimer ties the copy's lifetime to hold instead of a timer.
            DestroyOnTimer[] timers = visual.GetComponentsInChildren<DestroyOnTimer>(true);
            for (int i = 0; i < timers.Length; i++)
            {
                if (timers[i])
                {
                    DestroyImmediate(timers[i]);
                }
            }
            Collider[] cols = visual.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < cols.Length; i++)
            {
                if (cols[i])
                {
                    cols[i].enabled = false;
                }
            }
            Behaviour[] behaviours = visual.GetComponentsInChildren<Behaviour>(true);
            for (int i = 0; i < behaviours.Length; i++)
            {
                Behaviour b = behaviours[i];
                if (!b)
                {
                    continue;
                }
                string typeName = b.GetType().Name;
                // Behaviours whose type name contains Pickup, Interact, Highlight or Network
                // (ignoring case), or is exactly TeamFilter or VelocityRandomOnStart, are removed;
                // all others are kept.
                if (typeName.IndexOf("Pickup", System.StringComparison.OrdinalIgnoreCase) >= 0
                    || typeName.IndexOf("Interact", System.StringComparison.OrdinalIgnoreCase) >= 0
                    || typeName.IndexOf("Highlight", System.StringComparison.OrdinalIgnoreCase) >= 0
                    || typeName.IndexOf("Network", System.StringComparison.OrdinalIgnoreCase) >= 0
                    || typeName == "TeamFilter"
                    || typeName == "VelocityRandomOnStart")
                {
                    DestroyImmediate(b);
                }
            }
            // Rigidbodies stay but become kinematic with collisions off and zero velocity, so
            // physics does not carry the copy away from hold.
            Rigidbody[] bodiesRb = visual.GetComponentsInChildren<Rigidbody>(true);
            for (int i = 0; i < bodiesRb.Length; i++)
            {
                Rigidbody rb = bodiesRb[i];
                if (rb)
                {
                    rb.detectCollisions = false;
                    rb.isKinematic = true;
                    rb.velocity = Vector3.zero;
                    rb.angularVelocity = Vector3.zero;
                }
            }
        }

        private static void EnableAntlerOrbVisuals(GameObject visual)
        {
            if (!visual)
            {
                return;
            }
            Renderer[] renderers = visual.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i])
                {
                    renderers[i].enabled = true;
                }
            }
            ParticleSystem[] ps = visual.GetComponentsInChildren<ParticleSystem>(true);
            for (int i = 0; i < ps.Length; i++)
            {
                if (ps[i] && !ps[i].isPlaying)
                {
                    // Play(true) also starts child particle systems.
                    ps[i].Play(true);
                }
            }
        }
    }
}
