// Stand-in for MonoMod's generated On.RoR2.EquipmentSlot hook events (and the chains that RuntimeDetour hooks join).
using HostStandIn;

namespace On.RoR2
{
    public static class EquipmentSlot
    {
        public delegate bool orig_PerformEquipmentAction(global::RoR2.EquipmentSlot self, global::RoR2.EquipmentDef equipmentDef);
        public delegate bool hook_PerformEquipmentAction(orig_PerformEquipmentAction orig, global::RoR2.EquipmentSlot self, global::RoR2.EquipmentDef equipmentDef);
        internal static readonly HookChain<orig_PerformEquipmentAction> PerformEquipmentActionChain =
            new HookChain<orig_PerformEquipmentAction>(typeof(global::RoR2.EquipmentSlot), "PerformEquipmentAction", (self, equipmentDef) => self.PerformEquipmentActionBody(equipmentDef));
        public static event hook_PerformEquipmentAction PerformEquipmentAction { add => PerformEquipmentActionChain.Add(value); remove => PerformEquipmentActionChain.Remove(value); }

        /// <summary>
        /// Unlike MonoMod's generated On.RoR2.EquipmentSlot, this stub declares no public event for
        /// FireMissile or MyFixedUpdate, only their chains.
        /// </summary>
        public delegate void orig_FireMissile(global::RoR2.EquipmentSlot self);
        internal static readonly HookChain<orig_FireMissile> FireMissileChain =
            new HookChain<orig_FireMissile>(typeof(global::RoR2.EquipmentSlot), "FireMissile", self => self.FireMissileBody());

        public delegate void orig_MyFixedUpdate(global::RoR2.EquipmentSlot self, float deltaTime);
        internal static readonly HookChain<orig_MyFixedUpdate> MyFixedUpdateChain =
            new HookChain<orig_MyFixedUpdate>(typeof(global::RoR2.EquipmentSlot), "MyFixedUpdate", (self, deltaTime) => self.MyFixedUpdateBody(deltaTime));
    }
}
