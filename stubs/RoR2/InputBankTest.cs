// Stand-in for the game's InputBankTest: a character's aim (origin and direction) and the aim ray and raycast built from it.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class InputBankTest : MonoBehaviour
    {
        private Vector3? aimOriginSet;
        private Vector3? aimDirectionSet;

        /// <summary>Where the character aims from; the object's position until set.</summary>
        public Vector3 aimOrigin { get => aimOriginSet ?? transform.position; set => aimOriginSet = value; }

        /// <summary>Where the character aims; the object's forward until set.</summary>
        public Vector3 aimDirection { get => aimDirectionSet ?? transform.forward; set => aimDirectionSet = value.normalized; }

        public CharacterBody characterBody => GetComponent<CharacterBody>();

        [MethodImpl(MethodImplOptions.NoInlining)]
        public Ray GetAimRay() => On.RoR2.InputBankTest.GetAimRayChain.Invoke(this);

        internal Ray GetAimRayBody() => new Ray(aimOrigin, aimDirection);

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool GetAimRaycast(float maxDistance, out RaycastHit hitInfo) => On.RoR2.InputBankTest.GetAimRaycastChain.Invoke(this, maxDistance, out hitInfo);

        /// <summary>There is no physics scene, so the aim ray hits nothing.</summary>
        internal bool GetAimRaycastBody(float maxDistance, out RaycastHit hitInfo)
        {
            hitInfo = default;
            return false;
        }
    }
}
