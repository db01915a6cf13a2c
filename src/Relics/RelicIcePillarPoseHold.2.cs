/*
 * Pins a projectile to a fixed world pose. Begin stores the pose, caches the movement components
 * and applies the pose at once. LateUpdate then reapplies it every frame, zeroing the speed of
 * ProjectileSimple, ProjectileCharacterController and Rigidbody whenever they are present.
 */
using RoR2.Projectile;
using UnityEngine;

namespace RoR2FirstMod.Relics
{
    internal sealed class RelicIcePillarPoseHold : MonoBehaviour
    {
        private Vector3 position;
        private Quaternion rotation;
        private Rigidbody rigidBody;
        private ProjectileSimple simple;
        private ProjectileCharacterController walker;
        /// <summary>
        /// Stays false until Begin runs, so a freshly added component leaves the object alone.
        /// </summary>
        private bool ready;

        internal void Begin(Vector3 pos, Quaternion rot)
        {
            position = pos;
            rotation = rot;
            rigidBody = GetComponent<Rigidbody>();
            simple = GetComponent<ProjectileSimple>();
            walker = GetComponent<ProjectileCharacterController>();
            ready = true;
            // Applying here puts the object in place in the same frame, instead of waiting for the
            // next LateUpdate.
            Apply();
        }

        /// <summary>
        /// LateUpdate runs after Update, so this overrides any movement other components made
        /// earlier in the frame.
        /// </summary>
        private void LateUpdate()
        {
            Apply();
        }

        private void Apply()
        {
            if (!ready)
            {
                return;
            }

            transform.SetPositionAndRotation(position, rotation);

            // These are Unity null checks, so a prefab that lacks one of the components just skips
            // that step.
            if (simple)
            {
                simple.desiredForwardSpeed = 0f;
            }

            if (walker)
            {
                walker.velocity = 0f;
            }

            if (rigidBody)
            {
                rigidBody.velocity = Vector3.zero;
                rigidBody.angularVelocity = Vector3.zero;
                rigidBody.position = position;
                rigidBody.rotation = rotation;
            }
        }
    }
}
