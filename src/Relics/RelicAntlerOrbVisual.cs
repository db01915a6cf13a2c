/*
 * Builds a copy of the antler orb prefab with its gameplay removed and keeps it floating below and
 * behind its body's core while the body has the damage buff. Awake clones the prefab under an
 * inactive parent, strips colliders, physics and gameplay scripts, then moves the copy under a
 * holder child and switches its renderers and particles on. LateUpdate repositions the holder
 * every frame with per-survivor offsets. Once the buff or the body is gone, it tears down through
 * the same repeat-safe CleanupNow that OnDestroy uses.
 */
using System;
using RoR2;
using UnityEngine;

namespace RoR2FirstMod.Relics
{
    // Shows a copy of the antler orb behind its body while the damage buff is active.
    internal sealed class RelicAntlerOrbVisual : MonoBehaviour
    {
        private CharacterBody body;
        private GameObject hold;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            GameObject source = RelicTimedHooks.ElusiveAntlerOrbPrefab();
            if (!source)
            {
                // Without the prefab there is nothing to show, so the component removes itself and
                // LateUpdate never runs.
                Destroy(this);
                return;
            }

            hold = new GameObject("RelicAntlerOrbHold");
            hold.transform.SetParent(transform, false);
            // The copy is instantiated under this inactive object so its scripts do not wake up
            // before StripAntlerOrbGameplay has removed them.
            GameObject hide = new GameObject("RelicAntlerOrbHide");
            hide.SetActive(false);
            GameObject visual = Instantiate(source, hide.transform, false);
            StripAntlerOrbGameplay(visual);
            // Reparenting under the active holder activates the copy only after stripping.
            // Resetting local position, rotation and scale then centers it on the holder.
            visual.transform.SetParent(hold.transform, false);
            visual.transform.localPosition = Vector3.zero;
            visual.transform.localRotation = Quaternion.identity;
            visual.transform.localScale = Vector3.one;
            Destroy(hide);
            EnableAntlerOrbVisuals(visual);
        }

        private void LateUpdate()
        {
            // This check runs before the holder check, so a lost buff or a destroyed body always
            // ends the component, even if the holder is already gone.
            if (!body || RelicTimedHooks.DamageBuff == null || !body.HasBuff(RelicTimedHooks.DamageBuff))
            {
                CleanupNow();
                Destroy(this);
                return;
            }
            if (hold == null)
            {
                return;
            }

            // Only the horizontal facing is used. If that is nearly zero (squared length at most
            // 0.0001), the unflattened transform forward is used instead.
            Vector3 back = body.characterDirection != null
                ? body.characterDirection.forward
                : body.transform.forward;
            back.y = 0f;
            if (back.sqrMagnitude > 0.0001f)
            {
                back.Normalize();
            }
            else
            {
                back = body.transform.forward;
            }
            // Example: for a RailgunnerBody the orb sits 1.2 units below the core and 0.4 units
            // behind it. For a body with no special case it sits 0.5 below and 0.2 behind.
            hold.transform.position = body.corePosition
                + Vector3.up * (-0.5f + HeightOffset(body))
                - back * (0.2f + BackOffset(body));
            // A world-space identity rotation keeps the orb upright and unturned whichever way its
            // parent body faces.
            hold.transform.rotation = Quaternion.identity;
        }

        /// <summary>
        /// Prefers the catalog name for the body index and falls back to the GameObject name. A
        /// missing body yields an empty string, which matches none of the case-insensitive prefixes
        /// below.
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

        private static float HeightOffset(CharacterBody body)
        {
            string bodyName = BodyName(body);
            if (bodyName.StartsWith("TreebotBody", StringComparison.OrdinalIgnoreCase))
            {
                return 1f;
            }
            if (bodyName.StartsWith("CrocoBody", StringComparison.OrdinalIgnoreCase))
            {
                return 0.2f;
            }
            if (bodyName.StartsWith("RailgunnerBody", StringComparison.OrdinalIgnoreCase))
            {
                return -0.7f;
            }
            return 0f;
        }

        private static float BackOffset(CharacterBody body)
        {
            string bodyName = BodyName(body);
            if (bodyName.StartsWith("RailgunnerBody", StringComparison.OrdinalIgnoreCase))
            {
                return 0.2f;
            }
            return 0f;
        }

        private void OnDestroy()
        {
            CleanupNow();
        }

        /// <summary>
        /// Safe to call more than once: clearing the field makes later calls return early.
        /// </summary>
        internal void CleanupNow()
        {
            if (hold == null)
            {
                return;
            }
            Destroy(hold);
            hold = null;
        }

        // Removes timers, colliders, interaction and network scripts and physics
        // motion from the orb copy, leaving only its visuals.
        private static void StripAntlerOrbGameplay(GameObject visual)
        {
            if (!visual)
            {
                return;
            }

            // Every search includes inactive children. DestroyImmediate is used because a deferred
            // Destroy would leave these scripts in place when the copy is activated later in
            // Awake.
            DestroyOnTimer[] timers = visual.GetComponentsInChildren<DestroyOnTimer>(true);
            for (int i = 0; i < timers.Length; i++)
            {
                if (timers[i])
                {
                    DestroyImmediate(timers[i]);
                }
            }

            Collider[] colliders = visual.GetComponentsInChildren<Collider>(true);
            for (int i = 0; i < colliders.Length; i++)
            {
                if (colliders[i])
                {
                    colliders[i].enabled = false;
                }
            }

            Behaviour[] behaviours = visual.GetComponentsInChildren<Behaviour>(true);
            for (int i = 0; i < behaviours.Length; i++)
            {
                Behaviour behaviour = behaviours[i];
                if (!behaviour)
                {
                    continue;
                }
                string typeName = behaviour.GetType().Name;
                // Behaviours are matched by type name: any whose name contains one of these words,
                // or equals one of the two listed names, is removed.
                if (typeName.IndexOf("Pickup", StringComparison.OrdinalIgnoreCase) >= 0
                    || typeName.IndexOf("Interact", StringComparison.OrdinalIgnoreCase) >= 0
                    || typeName.IndexOf("Highlight", StringComparison.OrdinalIgnoreCase) >= 0
                    || typeName.IndexOf("Network", StringComparison.OrdinalIgnoreCase) >= 0
                    || string.Equals(typeName, "TeamFilter", StringComparison.Ordinal)
                    || string.Equals(typeName, "VelocityRandomOnStart", StringComparison.Ordinal))
                {
                    DestroyImmediate(behaviour);
                }
            }

            // Rigidbodies are kept but frozen, with kinematic motion, no collision detection and
            // zero velocity, so the copy follows the holder instead of falling or drifting.
            Rigidbody[] bodies = visual.GetComponentsInChildren<Rigidbody>(true);
            for (int i = 0; i < bodies.Length; i++)
            {
                Rigidbody body = bodies[i];
                if (!body)
                {
                    continue;
                }
                body.detectCollisions = false;
                body.isKinematic = true;
                body.velocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
            }
        }

        // Turns on every renderer and starts every particle system of the orb copy.
        private static void EnableAntlerOrbVisuals(GameObject visual)
        {
            if (!visual)
            {
                return;
            }
            // Only the component enabled flags are set; GameObjects that are inactive in the
            // prefab stay inactive.
            Renderer[] renderers = visual.GetComponentsInChildren<Renderer>(true);
            for (int i = 0; i < renderers.Length; i++)
            {
                if (renderers[i])
                {
                    renderers[i].enabled = true;
                }
            }
            ParticleSystem[] particles = visual.GetComponentsInChildren<ParticleSystem>(true);
            for (int i = 0; i < particles.Length; i++)
            {
                ParticleSystem particle = particles[i];
                if (particle && !particle.isPlaying)
                {
                    particle.Play(true);
                }
            }
        }
    }
}
