// Stand-in for the game's damage orbs (GenericDamageOrb, MissileVoidOrb, DevilOrb, SimpleLightningStrikeOrb, LightningStrikeOrb): they fly to the target and hit it.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2.Orbs
{
    /// <summary>An orb that hits its target's body on arrival.</summary>
    public class GenericDamageOrb : Orb
    {
        public float speed;
        public float damageValue;
        public GameObject attacker;
        public TeamIndex teamIndex;
        public bool isCrit;
        public ProcChainMask procChainMask;
        public float procCoefficient = 1f;
        public DamageColorIndex damageColorIndex;
        public DamageTypeCombo damageType;

        /// <summary>Travels at its speed; with no speed it arrives at the next step.</summary>
        public override void Begin() => duration = speed > 0f ? distanceToTarget / speed : 0f;

        public override void OnArrival()
        {
            if (!target || !target.healthComponent) return;
            var damageInfo = new DamageInfo
            {
                damage = damageValue,
                attacker = attacker,
                crit = isCrit,
                force = Vector3.zero,
                position = target.transform.position,
                procChainMask = procChainMask,
                procCoefficient = procCoefficient,
                damageColorIndex = damageColorIndex,
                damageType = damageType,
                inflictedHurtbox = target
            };
            AttackTargets.Deliver(damageInfo, target.healthComponent);
        }
    }

    public class MissileVoidOrb : GenericDamageOrb { }

    public class SimpleLightningStrikeOrb : GenericDamageOrb { }

    public class DevilOrb : GenericDamageOrb
    {
        public enum EffectType
        {
            Wisp
        }

        public float scale;
        public EffectType effectType;
    }

    /// <summary>A lightning strike from the sky: on arrival a small blast around the target for the attacker's team.</summary>
    public class LightningStrikeOrb : GenericDamageOrb
    {
        private const float StrikeRadius = 3f;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public override void OnArrival() => On.RoR2.Orbs.LightningStrikeOrb.OnArrivalChain.Invoke(this);

        internal void OnArrivalBody()
        {
            if (!target) return;
            new BlastAttack
            {
                attacker = attacker,
                teamIndex = teamIndex,
                position = target.transform.position,
                radius = StrikeRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = damageValue,
                crit = isCrit,
                procChainMask = procChainMask,
                procCoefficient = procCoefficient,
                damageColorIndex = damageColorIndex,
                damageType = damageType
            }.Fire();
        }
    }
}
