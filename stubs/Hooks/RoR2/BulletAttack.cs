// Stand-in for MonoMod's generated On.RoR2.BulletAttack hook events.
using HostStandIn;

namespace On.RoR2
{
    public static class BulletAttack
    {
        public delegate void orig_Fire(global::RoR2.BulletAttack self);
        public delegate void hook_Fire(orig_Fire orig, global::RoR2.BulletAttack self);
        internal static readonly HookChain<orig_Fire> FireChain =
            new HookChain<orig_Fire>(typeof(global::RoR2.BulletAttack), "Fire", self => self.FireBody());
        /// <summary>
        /// Unlike MonoMod, nothing is detoured; hooks run only when code invokes FireChain.
        /// </summary>
        public static event hook_Fire Fire { add => FireChain.Add(value); remove => FireChain.Remove(value); }

        public delegate bool orig_DefaultFilterCallbackImplementation(global::RoR2.BulletAttack self, ref global::RoR2.BulletAttack.BulletHit hitInfo);
        public delegate bool hook_DefaultFilterCallbackImplementation(orig_DefaultFilterCallbackImplementation orig, global::RoR2.BulletAttack self, ref global::RoR2.BulletAttack.BulletHit hitInfo);
        internal static readonly HookChain<orig_DefaultFilterCallbackImplementation> DefaultFilterCallbackImplementationChain =
            new HookChain<orig_DefaultFilterCallbackImplementation>(typeof(global::RoR2.BulletAttack), "DefaultFilterCallbackImplementation",
                (global::RoR2.BulletAttack self, ref global::RoR2.BulletAttack.BulletHit hitInfo) => self.DefaultFilterCallbackImplementationBody(ref hitInfo));
        /// <summary>
        /// The same holds here: only DefaultFilterCallbackImplementationChain runs these hooks.
        /// </summary>
        public static event hook_DefaultFilterCallbackImplementation DefaultFilterCallbackImplementation { add => DefaultFilterCallbackImplementationChain.Add(value); remove => DefaultFilterCallbackImplementationChain.Remove(value); }
    }
}
