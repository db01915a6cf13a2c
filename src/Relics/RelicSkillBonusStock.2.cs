/*
 * Lets a body's secondary, utility and special skills hold more stocks than their normal maximum
 * when relics grant extra stocks. For each slot, the relic effect total for that slot's own stock
 * kind is added to the NonPrimarySkillStock total. Any slot whose sum is positive has the
 * max-stock limit lifted on its skill definition.
 */
using RoR2;
using UnityEngine;

namespace RoR2FirstMod.Relics
{
    /// <summary>複数の追加ストック遺物を正しく積むため、各スキルの上限超えを許可する。</summary>
    internal static class RelicSkillBonusStock
    {
        internal static void AllowExtraStocks(CharacterBody body)
        {
            if (!body || !body.skillLocator || !body.inventory)
            {
                return;
            }
            float anyBonus = RelicCatalog.GetEffectTotal(
                body.inventory,
                RelicStatKind.NonPrimarySkillStock);
            Allow(body.skillLocator.secondary, RelicCatalog.GetEffectTotal(
                body.inventory,
                RelicStatKind.SecondarySkillStock) + anyBonus);
            Allow(body.skillLocator.utility, RelicCatalog.GetEffectTotal(
                body.inventory,
                RelicStatKind.UtilitySkillStock) + anyBonus);
            Allow(body.skillLocator.special, RelicCatalog.GetEffectTotal(
                body.inventory,
                RelicStatKind.SpecialSkillStock) + anyBonus);
        }

        /// <summary>
        /// Only ever clears the flag. A zero or negative bonus returns early, so this method never
        /// sets the flag back to true.
        /// </summary>
        private static void Allow(GenericSkill skill, float bonus)
        {
            if (!skill || !skill.skillDef || bonus <= 0f)
            {
                return;
            }
            skill.skillDef.dontAllowPastMaxStocks = false;
        }
    }
}
