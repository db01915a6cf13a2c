// Stand-in for the game's RoR2.SetStateOnHurt: puts a character into a frozen or stunned state for a time.
using UnityEngine;

namespace RoR2
{
    public class SetStateOnHurt : MonoBehaviour
    {
        public bool canBeFrozen = true;
        public bool canBeStunned = true;
        private float frozenTimer;
        private float stunTimer;

        /// <summary>Frozen for the given time; the game's frozen entity state is not rebuilt, only the health component's flag.</summary>
        public void SetFrozen(float duration)
        {
            if (!canBeFrozen) return;
            frozenTimer = Mathf.Max(frozenTimer, duration);
            HealthComponent hc = GetComponent<HealthComponent>();
            if (hc) hc.isInFrozenState = true;
        }

        /// <summary>Stunned for the given time; the game's stun entity state is not rebuilt.</summary>
        public void SetStun(float duration)
        {
            if (!canBeStunned) return;
            stunTimer = Mathf.Max(stunTimer, duration);
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            if (stunTimer > 0f) stunTimer -= dt;
            if (frozenTimer <= 0f) return;
            frozenTimer -= dt;
            if (frozenTimer > 0f) return;
            HealthComponent hc = GetComponent<HealthComponent>();
            if (hc) hc.isInFrozenState = false;
        }
    }
}
