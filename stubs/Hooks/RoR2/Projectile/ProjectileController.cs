// Stand-in for MonoMod's generated On.RoR2.Projectile.ProjectileController hook events.
using HostStandIn;
using UnityEngine;

namespace On.RoR2.Projectile
{
    /// <summary>
    /// The Awake, OnEnable, Start and OnCollisionEnter callbacks are hooked; each chain's original
    /// runs the matching Body method, passing the Collision through for OnCollisionEnter.
    /// </summary>
    public static class ProjectileController
    {
        public delegate void orig_Awake(global::RoR2.Projectile.ProjectileController self);
        public delegate void hook_Awake(orig_Awake orig, global::RoR2.Projectile.ProjectileController self);
        internal static readonly HookChain<orig_Awake> AwakeChain =
            new HookChain<orig_Awake>(typeof(global::RoR2.Projectile.ProjectileController), "Awake", self => self.AwakeBody());
        public static event hook_Awake Awake { add => AwakeChain.Add(value); remove => AwakeChain.Remove(value); }

        public delegate void orig_OnEnable(global::RoR2.Projectile.ProjectileController self);
        public delegate void hook_OnEnable(orig_OnEnable orig, global::RoR2.Projectile.ProjectileController self);
        internal static readonly HookChain<orig_OnEnable> OnEnableChain =
            new HookChain<orig_OnEnable>(typeof(global::RoR2.Projectile.ProjectileController), "OnEnable", self => self.OnEnableBody());
        public static event hook_OnEnable OnEnable { add => OnEnableChain.Add(value); remove => OnEnableChain.Remove(value); }

        public delegate void orig_Start(global::RoR2.Projectile.ProjectileController self);
        public delegate void hook_Start(orig_Start orig, global::RoR2.Projectile.ProjectileController self);
        internal static readonly HookChain<orig_Start> StartChain =
            new HookChain<orig_Start>(typeof(global::RoR2.Projectile.ProjectileController), "Start", self => self.StartBody());
        public static event hook_Start Start { add => StartChain.Add(value); remove => StartChain.Remove(value); }

        public delegate void orig_OnCollisionEnter(global::RoR2.Projectile.ProjectileController self, Collision collision);
        public delegate void hook_OnCollisionEnter(orig_OnCollisionEnter orig, global::RoR2.Projectile.ProjectileController self, Collision collision);
        internal static readonly HookChain<orig_OnCollisionEnter> OnCollisionEnterChain =
            new HookChain<orig_OnCollisionEnter>(typeof(global::RoR2.Projectile.ProjectileController), "OnCollisionEnter", (self, collision) => self.OnCollisionEnterBody(collision));
        public static event hook_OnCollisionEnter OnCollisionEnter { add => OnCollisionEnterChain.Add(value); remove => OnCollisionEnterChain.Remove(value); }
    }
}
