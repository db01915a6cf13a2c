// Stand-in for the game's Orb: something that travels from an origin to a target hurt box over its duration, then arrives.
using UnityEngine;

namespace RoR2.Orbs
{
    public abstract class Orb
    {
        public Vector3 origin;
        public HurtBox target;
        public float duration;

        public float distanceToTarget => target ? Vector3.Distance(target.transform.position, origin) : 0f;

        /// <summary>Runs when the orb is added; sets its duration.</summary>
        public virtual void Begin() { }

        /// <summary>Runs once the duration is over.</summary>
        public virtual void OnArrival() { }
    }
}
