// Stand-in for the game's RoR2.DamageInfo: the description of one hit.
using UnityEngine;

namespace RoR2
{
    public class DamageInfo
    {
        public GameObject attacker;
        public GameObject inflictor;
        public float damage;
        public bool crit;
        public Vector3 position;
        public Vector3 force;
        public float procCoefficient = 1f;
        public ProcChainMask procChainMask;
        public DamageTypeCombo damageType;
        public DamageColorIndex damageColorIndex;
        public DotController.DotIndex dotIndex = DotController.DotIndex.None;
        public HurtBox inflictedHurtbox;
        public bool rejected;
    }
}
