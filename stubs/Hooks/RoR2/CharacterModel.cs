// Stand-in for MonoMod's generated On.RoR2.CharacterModel hook events.
using HostStandIn;

namespace On.RoR2
{
    public static class CharacterModel
    {
        public delegate void orig_Start(global::RoR2.CharacterModel self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.CharacterModel self);
        internal static readonly HookChain<orig_Start> StartChain =
            new HookChain<orig_Start>(typeof(global::RoR2.CharacterModel), "Start", self => self.StartBody());
        /// <summary>
        /// Unlike MonoMod, adding a hook detours nothing; each event in this class runs its hooks
        /// only when code invokes the matching chain's Invoke.
        /// </summary>
        public static event hook_Start Start { add => StartChain.Add(value); remove => StartChain.Remove(value); }

        public delegate void orig_InstanceUpdate(global::RoR2.CharacterModel self);
        public delegate void hook_InstanceUpdate(orig_InstanceUpdate orig, global::RoR2.CharacterModel self);
        internal static readonly HookChain<orig_InstanceUpdate> InstanceUpdateChain =
            new HookChain<orig_InstanceUpdate>(typeof(global::RoR2.CharacterModel), "InstanceUpdate", self => self.InstanceUpdateBody());
        public static event hook_InstanceUpdate InstanceUpdate { add => InstanceUpdateChain.Add(value); remove => InstanceUpdateChain.Remove(value); }

        public delegate void orig_UpdateMaterials(global::RoR2.CharacterModel self);
        public delegate void hook_UpdateMaterials(orig_UpdateMaterials orig, global::RoR2.CharacterModel self);
        internal static readonly HookChain<orig_UpdateMaterials> UpdateMaterialsChain =
            new HookChain<orig_UpdateMaterials>(typeof(global::RoR2.CharacterModel), "UpdateMaterials", self => self.UpdateMaterialsBody());
        public static event hook_UpdateMaterials UpdateMaterials { add => UpdateMaterialsChain.Add(value); remove => UpdateMaterialsChain.Remove(value); }

        public delegate void orig_UpdateOverlays(global::RoR2.CharacterModel self);
        public delegate void hook_UpdateOverlays(orig_UpdateOverlays orig, global::RoR2.CharacterModel self);
        internal static readonly HookChain<orig_UpdateOverlays> UpdateOverlaysChain =
            new HookChain<orig_UpdateOverlays>(typeof(global::RoR2.CharacterModel), "UpdateOverlays", self => self.UpdateOverlaysBody());
        public static event hook_UpdateOverlays UpdateOverlays { add => UpdateOverlaysChain.Add(value); remove => UpdateOverlaysChain.Remove(value); }

        public delegate void orig_OnInventoryChanged(global::RoR2.CharacterModel self);
        public delegate void hook_OnInventoryChanged(orig_OnInventoryChanged orig, global::RoR2.CharacterModel self);
        internal static readonly HookChain<orig_OnInventoryChanged> OnInventoryChangedChain =
            new HookChain<orig_OnInventoryChanged>(typeof(global::RoR2.CharacterModel), "OnInventoryChanged", self => self.OnInventoryChangedBody());
        public static event hook_OnInventoryChanged OnInventoryChanged { add => OnInventoryChangedChain.Add(value); remove => OnInventoryChangedChain.Remove(value); }

        public delegate void orig_SetEquipmentDisplay(global::RoR2.CharacterModel self, global::RoR2.EquipmentIndex newEquipmentIndex);
        public delegate void hook_SetEquipmentDisplay(orig_SetEquipmentDisplay orig, global::RoR2.CharacterModel self, global::RoR2.EquipmentIndex newEquipmentIndex);
        internal static readonly HookChain<orig_SetEquipmentDisplay> SetEquipmentDisplayChain =
            new HookChain<orig_SetEquipmentDisplay>(typeof(global::RoR2.CharacterModel), "SetEquipmentDisplay", (self, newEquipmentIndex) => self.SetEquipmentDisplayBody(newEquipmentIndex));
        public static event hook_SetEquipmentDisplay SetEquipmentDisplay { add => SetEquipmentDisplayChain.Add(value); remove => SetEquipmentDisplayChain.Remove(value); }
    }
}
