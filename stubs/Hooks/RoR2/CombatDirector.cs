// Stand-in for MonoMod's generated On.RoR2.CombatDirector hook events.
using HostStandIn;

namespace On.RoR2
{
    public static class CombatDirector
    {
        public delegate void orig_Init();
        public delegate void hook_Init(orig_Init orig);
        internal static readonly HookChain<orig_Init> InitChain =
            new HookChain<orig_Init>(typeof(global::RoR2.CombatDirector), "Init", () => global::RoR2.CombatDirector.InitBody());
        /// <summary>
        /// Unlike MonoMod, nothing is detoured; Init hooks run only when code invokes InitChain,
        /// and PrepareNewMonsterWave's likewise.
        /// </summary>
        public static event hook_Init Init { add => InitChain.Add(value); remove => InitChain.Remove(value); }

        public delegate void orig_PrepareNewMonsterWave(global::RoR2.CombatDirector self, global::RoR2.DirectorCard monsterCard);
        public delegate void hook_PrepareNewMonsterWave(orig_PrepareNewMonsterWave orig, global::RoR2.CombatDirector self, global::RoR2.DirectorCard monsterCard);
        internal static readonly HookChain<orig_PrepareNewMonsterWave> PrepareNewMonsterWaveChain =
            new HookChain<orig_PrepareNewMonsterWave>(typeof(global::RoR2.CombatDirector), "PrepareNewMonsterWave", (self, monsterCard) => self.PrepareNewMonsterWaveBody(monsterCard));
        public static event hook_PrepareNewMonsterWave PrepareNewMonsterWave { add => PrepareNewMonsterWaveChain.Add(value); remove => PrepareNewMonsterWaveChain.Remove(value); }
    }
}
