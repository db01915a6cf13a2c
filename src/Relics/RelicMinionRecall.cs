/*
 * Teleports a relic minion's body back beside its owner once it strays Distance or more from the
 * owner's core, checked every server physics tick while the body is not still in its ground drop.
 */
using UnityEngine;
using UnityEngine.Networking;
using RoR2;

namespace RoR2FirstMod.Relics
{
    internal sealed class RelicMinionRecall : MonoBehaviour
    {
        internal CharacterBody Owner;
        internal float Distance = 100f;

        private void FixedUpdate()
        {
            if (!NetworkServer.active || !Owner) return;
            CharacterMaster master = GetComponent<CharacterMaster>();
            CharacterBody body = master ? master.GetBody() : null;
            if (!body) return;
            // Leave the body alone while the ground drop still controls it.
            if (body.GetComponent<RelicMinionDropToGround>()) return;
            // Squared lengths avoid a square root: the default 100 compares against 10000.
            if ((body.corePosition - Owner.corePosition).sqrMagnitude < Distance * Distance) return;
            // Scatters the landing point within a 3-unit sphere around the owner's core.
            Vector3 target = Owner.corePosition + UnityEngine.Random.insideUnitSphere * 3f;
            RelicMinionMarker marker = GetComponent<RelicMinionMarker>();
            if (marker != null && marker.Spec != null && marker.Spec.PlantOnGround)
            {
                // Ground-planted kinds go through the ground teleport helper instead of a fixed
                // height.
                RelicMinionHooks.TeleportBodyToGround(body, target);
            }
            else
            {
                // Other kinds land at a fixed 2 units above the owner's core height.
                target.y = Owner.corePosition.y + 2f;
                TeleportHelper.TeleportBody(body, target);
            }
        }
    }
}
