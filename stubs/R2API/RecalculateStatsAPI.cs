// Stand-in for R2API's RecalculateStatsAPI: mods add to a body's stats in GetStatCoefficients, raised by the body's RecalculateStats.
using RoR2;

namespace R2API
{
    public static class RecalculateStatsAPI
    {
        public delegate void StatHookEventHandler(CharacterBody sender, StatHookEventArgs args);

        /// <summary>Raised once per CharacterBody.RecalculateStats with fresh arguments, which the body then applies.</summary>
        public static event StatHookEventHandler GetStatCoefficients;

        /// <summary>Called by the stand-in CharacterBody's RecalculateStats body.</summary>
        internal static void RaiseGetStatCoefficients(CharacterBody body, StatHookEventArgs args) => GetStatCoefficients?.Invoke(body, args);

        /// <summary>What mods add to one skill slot.</summary>
        public struct SkillSlotStatModifiers
        {
            /// <summary>Scales the slot's cooldown; starts at 1.</summary>
            public float cooldownMultiplier;
            /// <summary>Extra charges for the slot.</summary>
            public int bonusStockAdd;
        }

        /// <summary>
        /// What mods add to a body's stats: "Add" fields add flat amounts, "MultAdd" fields add to the
        /// multiplier (0.1 is +10%). All start at 0; skill slots start with a cooldown multiplier of 1.
        /// </summary>
        public class StatHookEventArgs
        {
            public float healthMultAdd;
            public float baseShieldAdd;
            public float baseRegenAdd;
            public float moveSpeedMultAdd;
            public int jumpCountAdd;
            public float damageMultAdd;
            public float attackSpeedMultAdd;
            public float critAdd;
            public float critDamageMultAdd;
            public float armorAdd;
            /// <summary>Curse: lowers the body's maximum health (1 is a full extra share of curse).</summary>
            public float baseCurseAdd;
            public SkillSlotStatModifiers primarySkill = new SkillSlotStatModifiers { cooldownMultiplier = 1f };
            public SkillSlotStatModifiers secondarySkill = new SkillSlotStatModifiers { cooldownMultiplier = 1f };
            public SkillSlotStatModifiers utilitySkill = new SkillSlotStatModifiers { cooldownMultiplier = 1f };
            public SkillSlotStatModifiers specialSkill = new SkillSlotStatModifiers { cooldownMultiplier = 1f };
        }
    }
}
