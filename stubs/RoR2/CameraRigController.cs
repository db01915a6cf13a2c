// Stand-in for the game's CameraRigController: a player's camera, the body it follows, and its aim/raycast helpers (no camera is simulated).
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class CameraRigController : MonoBehaviour
    {
        public Camera sceneCam;
        public GameObject target;

        public CharacterBody targetBody => target ? target.GetComponent<CharacterBody>() : null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static Ray ModifyAimRayIfApplicable(Ray originalAimRay, GameObject target, out float extraRaycastDistance)
            => On.RoR2.CameraRigController.ModifyAimRayIfApplicableChain.Invoke(originalAimRay, target, out extraRaycastDistance);

        /// <summary>The camera's aim correction is not rebuilt: the ray comes back as given.</summary>
        internal static Ray ModifyAimRayIfApplicableBody(Ray originalAimRay, GameObject target, out float extraRaycastDistance)
        {
            extraRaycastDistance = 0f;
            return originalAimRay;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public float Raycast(Ray ray, float maxDistance, float wallCushion) => On.RoR2.CameraRigController.RaycastChain.Invoke(this, ray, maxDistance, wallCushion);

        /// <summary>There is no physics scene, so nothing blocks the camera: the full distance.</summary>
        internal float RaycastBody(Ray ray, float maxDistance, float wallCushion) => maxDistance;
    }
}
