// Stand-in for the game's ProjectileController: a projectile's owner, proc chain, team filter, rigidbody and colliders.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2.Projectile
{
    public class ProjectileController : MonoBehaviour
    {
        public GameObject owner;
        public ProcChainMask procChainMask;
        public Rigidbody rigidbody;
        public TeamFilter teamFilter;
        public Collider[] myColliders;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Awake() => On.RoR2.Projectile.ProjectileController.AwakeChain.Invoke(this);

        /// <summary>Finds its rigidbody, team filter and colliders.</summary>
        internal void AwakeBody()
        {
            rigidbody = GetComponent<Rigidbody>();
            teamFilter = GetComponent<TeamFilter>();
            myColliders = GetComponents<Collider>();
        }

        /// <summary>Makes the projectile's colliders ignore (or again meet) every collider of the given body object.</summary>
        public void IgnoreCollisionsWithBody(GameObject body, bool ignore)
        {
            if (!body || myColliders == null) return;
            foreach (Collider mine in myColliders)
                foreach (Collider other in body.GetComponentsInChildren<Collider>(true))
                    if (mine && other) Physics.IgnoreCollision(mine, other, ignore);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnEnable() => On.RoR2.Projectile.ProjectileController.OnEnableChain.Invoke(this);

        /// <summary>The game registers the projectile for replication here; nothing to do.</summary>
        internal void OnEnableBody() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Start() => On.RoR2.Projectile.ProjectileController.StartChain.Invoke(this);

        /// <summary>The game spawns the projectile's visual ghost here, which is not rebuilt.</summary>
        internal void StartBody() { }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void OnCollisionEnter(Collision collision) => On.RoR2.Projectile.ProjectileController.OnCollisionEnterChain.Invoke(this, collision);

        /// <summary>Collisions come from physics, which is not rebuilt; nothing reacts to one.</summary>
        internal void OnCollisionEnterBody(Collision collision) { }
    }
}
