// Stand-in for the game's TeleporterHealNovaController.TeleporterHealNovaPulse state: on entry it starts a heal pulse for its object's team, steps it, then removes its object.
using RoR2;
using UnityEngine;

namespace EntityStates.TeleporterHealNovaController
{
    public class TeleporterHealNovaPulse : BaseState
    {
        public static float healthFractionValue;
        public static float duration;

        public float radius;
        public HealPulse healPulse;

        public override void OnEnter() => On.EntityStates.TeleporterHealNovaController.TeleporterHealNovaPulse.OnEnterChain.Invoke(this);

        /// <summary>
        /// Unlike the game, which builds the pulse only when NetworkServer.active, this stub builds
        /// it on every instance.
        /// </summary>
        internal void OnEnterBody()
        {
            base.OnEnter();
            TeamFilter filter = outer ? outer.GetComponent<TeamFilter>() : null;
            TeamMask mask = default;
            if (filter) mask.AddTeam(filter.teamIndex);
            healPulse = new HealPulse
            {
                origin = transform ? transform.position : Vector3.zero,
                finalRadius = radius,
                healFractionValue = healthFractionValue,
                teamMask = mask,
                duration = duration
            };
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            healPulse?.Update(Time.fixedDeltaTime);
            if (healPulse == null || healPulse.isFinished) Object.Destroy(outer.gameObject);
        }
    }
}
