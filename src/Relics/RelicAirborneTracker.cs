/*
 * Polls the body's airborne state each physics step and calls RecalculateStats only on steps where
 * it changes, so airborne-dependent stats refresh on takeoff and landing.
 */
using RoR2;
using UnityEngine;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// Recalculates stats whenever the body's airborne state changes.
    /// </summary>
    internal sealed class RelicAirborneTracker : MonoBehaviour
    {
        private CharacterBody body;
        private bool lastAirborne;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            // Seeded from the current state so the first step does not trigger a recalculation.
            lastAirborne = RelicStatHooks.IsAirborne(body);
        }

        private void FixedUpdate()
        {
            bool airborne = RelicStatHooks.IsAirborne(body);
            if (airborne == lastAirborne)
            {
                return;
            }
            lastAirborne = airborne;
            if (body)
            {
                body.RecalculateStats();
            }
        }
    }
}
