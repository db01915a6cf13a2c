// Stand-in for the game's EquipmentSlot: a body's equipment user, whose action and timers run through hook chains.
using System.Runtime.CompilerServices;
using UnityEngine;

namespace RoR2
{
    public class EquipmentSlot : MonoBehaviour
    {
        private CharacterBody body;
        /// <summary>Seconds until a charged shot goes off; counted down each frame.</summary>
        private float bfgChargeTimer;

        public CharacterBody characterBody => body ? body : (body = GetComponent<CharacterBody>());

        private void FixedUpdate() => MyFixedUpdate(Time.fixedDeltaTime);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void MyFixedUpdate(float deltaTime) => On.RoR2.EquipmentSlot.MyFixedUpdateChain.Invoke(this, deltaTime);

        internal void MyFixedUpdateBody(float deltaTime)
        {
            if (bfgChargeTimer > 0f) bfgChargeTimer -= deltaTime;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool PerformEquipmentAction(EquipmentDef equipmentDef) => On.RoR2.EquipmentSlot.PerformEquipmentActionChain.Invoke(this, equipmentDef);

        /// <summary>The vanilla equipment effects are not rebuilt: any equipment counts as used.</summary>
        internal bool PerformEquipmentActionBody(EquipmentDef equipmentDef) => equipmentDef != null;

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void FireMissile() => On.RoR2.EquipmentSlot.FireMissileChain.Invoke(this);

        /// <summary>The missile itself is not rebuilt.</summary>
        internal void FireMissileBody() { }
    }
}
