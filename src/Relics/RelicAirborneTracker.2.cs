/*
 * Polls the body's airborne state every physics step and asks the body to recalculate its stats
 * only when it switches between grounded and airborne.
 */
using RoR2;
using UnityEngine;

namespace RoR2FirstMod.Relics
{
    // Recalculates its body's stats only when its airborne state changes.
    internal sealed class RelicAirborneTracker : MonoBehaviour
    {
        private CharacterBody body;
        private bool lastAirborne;

        private void Awake()
        {
            body = GetComponent<CharacterBody>();
            // Seeding from the current state keeps the first physics step from forcing a
            // recalculation.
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
