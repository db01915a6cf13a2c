// Stand-in for the game's OrbManager: the scene's orb runner (the live one is instance); it begins added orbs and makes each arrive after its duration.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2.Orbs
{
    public class OrbManager : MonoBehaviour
    {
        public static OrbManager instance { get; private set; }

        private readonly List<(Orb orb, float arrivalTime)> travelling = new List<(Orb, float)>();

        private void OnEnable()
        {
            if (!instance) instance = this;
        }

        private void OnDisable()
        {
            if (instance == this) instance = null;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddOrb(Orb orb) => On.RoR2.Orbs.OrbManager.AddOrbChain.Invoke(this, orb);

        internal void AddOrbBody(Orb orb)
        {
            if (orb == null) return;
            orb.Begin();
            travelling.Add((orb, Time.fixedTime + orb.duration));
        }

        /// <summary>Orbs whose time has come arrive, in the order they were added.</summary>
        private void FixedUpdate()
        {
            var due = travelling.FindAll(t => t.arrivalTime <= Time.fixedTime + 1e-5f);
            travelling.RemoveAll(t => t.arrivalTime <= Time.fixedTime + 1e-5f);
            foreach (var t in due)
            {
                try { t.orb.OnArrival(); }
                catch (System.Exception e) { Debug.LogException(e); }
            }
        }
    }
}
