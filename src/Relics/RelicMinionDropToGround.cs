using UnityEngine;
using UnityEngine.Networking;
using RoR2;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// Places the minion at its air position, then lowers it straight down along the spawn
    /// column until it reaches the world floor, where it stops and regains its leash item.
    /// Gives up after a timeout when no floor is found below.
    /// </summary>
    internal sealed class RelicMinionDropToGround : MonoBehaviour
    {
        private const float FallSpeed = 22f;
        private const float LandPadding = 0.15f; // extra grounded clearance above hit point

        private Vector3 airPosition;
        private bool started;
        /// <summary>
        /// Counts only steps after the first; 6 s at 22 units/s covers about 132 units of fall.
        /// </summary>
        private float timeout = 6f;

        internal void Begin(Vector3 air)
        {
            airPosition = air;
            // Restarts the drop from the air position; the timeout is not reset.
            started = false;
        }

        private void FixedUpdate()
        {
            CharacterBody body = GetComponent<CharacterBody>();
            if (!body) return;

            if (!started)
            {
                started = true;
                // The first step only places the body in the air; probing starts on the next step.
                TeleportHelper.TeleportBody(body, airPosition);
                CharacterMotor motor = body.characterMotor;
                if (motor) motor.velocity = new Vector3(0f, -FallSpeed, 0f);
                return;
            }

            Vector3 pos = body.transform.position;
            // X and Z are pinned to the spawn column, undoing any sideways drift from the motor.
            pos.x = airPosition.x;
            pos.z = airPosition.z;
            // With a 0.02 s step the body moves 0.44 units down per step.
            pos.y -= FallSpeed * Time.fixedDeltaTime;

            timeout -= Time.fixedDeltaTime;

            const float probeUp = 3f;
            const float probeDist = 400f;
            // The ray starts 3 units above the new position, so a floor this step would pass
            // through is still hit.
            Vector3 probeFrom = new Vector3(pos.x, pos.y + probeUp, pos.z);
            if (Physics.Raycast(probeFrom, Vector3.down, out RaycastHit hit, probeDist,
                                (int)RoR2.LayerIndex.world.mask, QueryTriggerInteraction.Ignore))
            {
                float floorY = hit.point.y + LandPadding;
                if (pos.y <= floorY)
                {
                    pos.y = floorY;
                    TeleportHelper.TeleportBody(body, pos);
                    CharacterMotor m = body.characterMotor;
                    if (m) m.velocity = Vector3.zero;
                    // Re-grant the leash item once landed.
                    if (body.inventory && RoR2Content.Items.MinionLeash
                        && body.inventory.GetItemCount(RoR2Content.Items.MinionLeash) <= 0)
                        body.inventory.GiveItem(RoR2Content.Items.MinionLeash, 1);
                    // Removing this component is what lets the recall and full item sync act on
                    // the body again.
                    Destroy(this); // lock complete; body stays where it stands
                    return;
                }
            }
            else if (timeout <= 0f)
            {
                // No floor found in time: hand the body back to normal movement.
                Destroy(this);
                return;
            }

            // The body is moved by teleport each step, not by physics; the velocity only keeps the
            // motor falling.
            TeleportHelper.TeleportBody(body, pos);
            CharacterMotor mv = body.characterMotor;
            if (mv) mv.velocity = new Vector3(0f, -FallSpeed, 0f);
        }
    }
}
