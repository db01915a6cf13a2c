// Stand-in for the game's IcicleAuraController and IcicleBodyBehavior: an icicle aura that follows its owner and whose icicles run out over time (its attacks and visuals are not rebuilt).
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class IcicleAuraController : MonoBehaviour
    {
        public GameObject owner;
        public BuffWard buffWard;
        public int icicleCountOnFirstKill;
        public int baseIcicleMax;
        public int icicleMaxPerStack;
        public ParticleSystem[] auraParticles = new ParticleSystem[0];
        public ParticleSystem[] procParticles = new ParticleSystem[0];

        public List<float> icicleLifetimes = new List<float>();
        public float attackStopwatch;
        public float actualRadius;
        public float scaleVelocity;

        public GameObject Networkowner { get => owner; set => owner = value; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FixedUpdate() => On.RoR2.IcicleAuraController.FixedUpdateChain.Invoke(this);

        /// <summary>Each icicle's lifetime runs down and spent icicles go; the attack timer runs.</summary>
        internal void FixedUpdateBody()
        {
            float dt = Time.fixedDeltaTime;
            for (int i = icicleLifetimes.Count - 1; i >= 0; i--)
            {
                icicleLifetimes[i] -= dt;
                if (icicleLifetimes[i] <= 0f) icicleLifetimes.RemoveAt(i);
            }
            attackStopwatch += dt;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void LateUpdate() => On.RoR2.IcicleAuraController.LateUpdateChain.Invoke(this);

        /// <summary>Stays on its owner.</summary>
        internal void LateUpdateBody()
        {
            if (owner) transform.position = owner.transform.position;
        }
    }

    public class IcicleBodyBehavior : MonoBehaviour
    {
        public GameObject icicleAuraPrefab;

        /// <summary>The game loads the aura prefab here; the stand-in has nothing to load.</summary>
        public static void Init() { }
    }
}
