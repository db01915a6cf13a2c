// Stand-in for the game's HealPulse: a sphere growing to its final radius over its duration that heals each team member it reaches once, by a fraction of its health.
using System.Collections.Generic;
using UnityEngine;

namespace RoR2
{
    public class HealPulse
    {
        private readonly List<HealthComponent> healed = new List<HealthComponent>();
        private float age;

        public Vector3 origin;
        public float finalRadius;
        public float healFractionValue;
        public float duration;
        public TeamMask teamMask;

        public bool isFinished { get; private set; }

        public void Update(float deltaTime)
        {
            if (isFinished) return;
            age += deltaTime;
            float progress = duration > 0f ? Mathf.Clamp01(age / duration) : 1f;
            float r = finalRadius * progress;
            foreach (AttackTarget t in AttackTargets.Live())
            {
                if (!teamMask.HasTeam(t.team) || healed.Contains(t.health)) continue;
                if ((t.position - origin).sqrMagnitude > r * r) continue;
                healed.Add(t.health);
                if (healFractionValue > 0f) t.health.HealFraction(healFractionValue, default);
            }
            if (progress >= 1f) isFinished = true;
        }
    }
}
