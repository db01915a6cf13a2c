/*
 * Pins a spawned object to a fixed pose. Begin stores the target position and rotation, caches
 * whichever movement components are present and applies the pose at once. LateUpdate then
 * reapplies it every frame, zeroing any speed or velocity those components hold.
 */
namespace RoR2FirstMod.Relics;

using RoR2.Projectile;
using UnityEngine;

/// <summary>
/// 凍結の壁の氷柱を、起動時と毎 LateUpdate に指定の位置・姿勢へ置き直し、動きを止める。
/// </summary>
internal sealed class RelicIcePillarPoseHold : MonoBehaviour
{
    private Vector3 position;
    private Quaternion rotation;
    private Rigidbody? rigidBody;
    private ProjectileSimple? simple;
    private ProjectileCharacterController? walker;
    /// <summary>
    /// Stays false until Begin runs, so LateUpdate does nothing on a holder that was added but
    /// never started.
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
        Apply();
    }

    private void LateUpdate() => Apply();

    private void Apply()
    {
        if (!ready) return;
        transform.SetPositionAndRotation(position, rotation);
        if (simple) simple.desiredForwardSpeed = 0f;       // 前進速度を止める
        if (walker) walker.velocity = 0f;                  // 走行速度を止める
        if (rigidBody)
        {
            rigidBody.velocity = Vector3.zero;             // 残った速度を消す
            rigidBody.angularVelocity = Vector3.zero;
            rigidBody.position = position;
            rigidBody.rotation = rotation;
        }
    }
}
