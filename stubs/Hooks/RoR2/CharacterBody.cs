// Stand-in for MonoMod's generated On.RoR2.CharacterBody hook events.
using HostStandIn;

namespace On.RoR2
{
    public static class CharacterBody
    {
        public delegate void orig_Start(global::RoR2.CharacterBody self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.CharacterBody self);
        internal static readonly HookChain<orig_Start> StartChain =
            new HookChain<orig_Start>(typeof(global::RoR2.CharacterBody), "Start", self => self.StartBody());
        public static event hook_Start Start { add => StartChain.Add(value); remove => StartChain.Remove(value); }

        public delegate void orig_FixedUpdate(global::RoR2.CharacterBody self);
        public delegate void hook_FixedUpdate(orig_FixedUpdate orig, global::RoR2.CharacterBody self);
        internal static readonly HookChain<orig_FixedUpdate> FixedUpdateChain =
            new HookChain<orig_FixedUpdate>(typeof(global::RoR2.CharacterBody), "FixedUpdate", self => self.FixedUpdateBody());
        public static event hook_FixedUpdate FixedUpdate { add => FixedUpdateChain.Add(value); remove => FixedUpdateChain.Remove(value); }

        public delegate void orig_OnInventoryChanged(global::RoR2.CharacterBody self);
        public delegate void hook_OnInventoryChanged(orig_OnInventoryChanged orig, global::RoR2.CharacterBody self);
        internal static readonly HookChain<orig_OnInventoryChanged> OnInventoryChangedChain =
            new HookChain<orig_OnInventoryChanged>(typeof(global::RoR2.CharacterBody), "OnInventoryChanged", self => self.OnInventoryChangedBody());
        public static event hook_OnInventoryChanged OnInventoryChanged { add => OnInventoryChangedChain.Add(value); remove => OnInventoryChangedChain.Remove(value); }

        public delegate void orig_RecalculateStats(global::RoR2.CharacterBody self);
        public delegate void hook_RecalculateStats(orig_RecalculateStats orig, global::RoR2.CharacterBody self);
        internal static readonly HookChain<orig_RecalculateStats> RecalculateStatsChain =
            new HookChain<orig_RecalculateStats>(typeof(global::RoR2.CharacterBody), "RecalculateStats", self => self.RecalculateStatsBody());
        public static event hook_RecalculateStats RecalculateStats { add => RecalculateStatsChain.Add(value); remove => RecalculateStatsChain.Remove(value); }

        public delegate string orig_GetDisplayName(global::RoR2.CharacterBody self);
        public delegate string hook_GetDisplayName(orig_GetDisplayName orig, global::RoR2.CharacterBody self);
        internal static readonly HookChain<orig_GetDisplayName> GetDisplayNameChain =
            new HookChain<orig_GetDisplayName>(typeof(global::RoR2.CharacterBody), "GetDisplayName", self => self.GetDisplayNameBody());
        public static event hook_GetDisplayName GetDisplayName { add => GetDisplayNameChain.Add(value); remove => GetDisplayNameChain.Remove(value); }

        public delegate string orig_GetUserName(global::RoR2.CharacterBody self);
        public delegate string hook_GetUserName(orig_GetUserName orig, global::RoR2.CharacterBody self);
        internal static readonly HookChain<orig_GetUserName> GetUserNameChain =
            new HookChain<orig_GetUserName>(typeof(global::RoR2.CharacterBody), "GetUserName", self => self.GetUserNameBody());
        public static event hook_GetUserName GetUserName { add => GetUserNameChain.Add(value); remove => GetUserNameChain.Remove(value); }

        public delegate void orig_UpdateAllTemporaryVisualEffects(global::RoR2.CharacterBody self);
        public delegate void hook_UpdateAllTemporaryVisualEffects(orig_UpdateAllTemporaryVisualEffects orig, global::RoR2.CharacterBody self);
        /// <summary>
        /// Here the original at the end of the chain does nothing, whereas the game's
        /// UpdateAllTemporaryVisualEffects turns the body's temporary visual effects on and off.
        /// </summary>
        internal static readonly HookChain<orig_UpdateAllTemporaryVisualEffects> UpdateAllTemporaryVisualEffectsChain =
            new HookChain<orig_UpdateAllTemporaryVisualEffects>(typeof(global::RoR2.CharacterBody), "UpdateAllTemporaryVisualEffects", self => { });
        public static event hook_UpdateAllTemporaryVisualEffects UpdateAllTemporaryVisualEffects { add => UpdateAllTemporaryVisualEffectsChain.Add(value); remove => UpdateAllTemporaryVisualEffectsChain.Remove(value); }

        public delegate void orig_AddBuff_BuffDef(global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef);
        public delegate void hook_AddBuff_BuffDef(orig_AddBuff_BuffDef orig, global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef);
        internal static readonly HookChain<orig_AddBuff_BuffDef> AddBuff_BuffDefChain =
            new HookChain<orig_AddBuff_BuffDef>(typeof(global::RoR2.CharacterBody), "AddBuff", (self, buffDef) => self.AddBuffBody(buffDef));
        public static event hook_AddBuff_BuffDef AddBuff_BuffDef { add => AddBuff_BuffDefChain.Add(value); remove => AddBuff_BuffDefChain.Remove(value); }

        public delegate void orig_AddTimedBuff_BuffDef_float(global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef, float duration);
        public delegate void hook_AddTimedBuff_BuffDef_float(orig_AddTimedBuff_BuffDef_float orig, global::RoR2.CharacterBody self, global::RoR2.BuffDef buffDef, float duration);
        internal static readonly HookChain<orig_AddTimedBuff_BuffDef_float> AddTimedBuff_BuffDef_floatChain =
            new HookChain<orig_AddTimedBuff_BuffDef_float>(typeof(global::RoR2.CharacterBody), "AddTimedBuff", (self, buffDef, duration) => self.AddTimedBuffBody(buffDef, duration));
        public static event hook_AddTimedBuff_BuffDef_float AddTimedBuff_BuffDef_float { add => AddTimedBuff_BuffDef_floatChain.Add(value); remove => AddTimedBuff_BuffDef_floatChain.Remove(value); }
    }
}
