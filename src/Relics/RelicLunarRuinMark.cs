/*
 * Added to a victim body, one instance per tracker, this component records how many lunar ruin
 * stacks that tracker added. Apply adds stacks to both the buff and the record, and RemoveFrom
 * destroys the mark. When the mark is destroyed or disabled, OnDisable subtracts only its recorded
 * stacks, so stacks from other sources stay.
 */
using UnityEngine;

namespace RoR2FirstMod.Relics
{
    internal sealed class RelicLunarRuinMark : MonoBehaviour
    {
        RelicConditionTracker source;
        int stacks;

        internal static void Apply(RoR2.CharacterBody victim, RelicConditionTracker source, int stacks)
        {
            // Returns without doing anything for a missing victim or source, a stack count of zero
            // or less, or an unloaded buff.
            if (!victim || !source || stacks <= 0 || !RoR2.DLC2Content.Buffs.lunarruin)
                return;

            RelicLunarRuinMark mark = FindMark(victim, source);
            if (!mark)
                mark = victim.gameObject.AddComponent<RelicLunarRuinMark>();

            // One mark per tracker on each body: the recorded count grows by every stack this
            // tracker adds, as the buff count does.
            mark.source = source;
            mark.stacks += stacks;
            int current = victim.GetBuffCount(RoR2.DLC2Content.Buffs.lunarruin);
            victim.SetBuffCount(RoR2.DLC2Content.Buffs.lunarruin.buffIndex, current + stacks);
        }

        internal static void RemoveFrom(RoR2.CharacterBody victim, RelicConditionTracker source)
        {
            if (!victim)
                return;

            RelicLunarRuinMark mark = FindMark(victim, source);
            if (!mark || mark.source != source)
                return;

            Destroy(mark);
        }

        /// <summary>
        /// Matches on the source, so marks left by different trackers on one body stay separate.
        /// </summary>
        static RelicLunarRuinMark FindMark(RoR2.CharacterBody victim, RelicConditionTracker source)
        {
            foreach (RelicLunarRuinMark candidate in victim.GetComponents<RelicLunarRuinMark>())
                if (candidate && candidate.source == source)
                    return candidate;
            return null;
        }

        /// <summary>
        /// Lowers the buff by the recorded count, never below zero: 5 minus 3 gives 2, while 2
        /// minus 3 gives 0. Zeroing stacks makes a later disable subtract nothing.
        /// </summary>
        void OnDisable()
        {
            RoR2.CharacterBody body = GetComponent<RoR2.CharacterBody>();
            if (!body || !RoR2.DLC2Content.Buffs.lunarruin || stacks <= 0)
                return;

            int current = body.GetBuffCount(RoR2.DLC2Content.Buffs.lunarruin);
            body.SetBuffCount(RoR2.DLC2Content.Buffs.lunarruin.buffIndex, Mathf.Max(0, current - stacks));
            stacks = 0;
        }
    }
}
