/*
 * Turns a body's relic stock bonuses into permission to exceed max stocks on its secondary,
 * utility and special skills. The shared non-primary bonus is added to each of the three
 * slot-specific totals before the check.
 */
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics;

internal static class RelicSkillBonusStock
{
    internal static void AllowExtraStocks(CharacterBody body)
    {
        if (!body || !body.skillLocator || !body.inventory) return;

        float shared = RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.NonPrimarySkillStock);
        Allow(body.skillLocator.secondary, RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.SecondarySkillStock) + shared);
        Allow(body.skillLocator.utility, RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.UtilitySkillStock) + shared);
        Allow(body.skillLocator.special, RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.SpecialSkillStock) + shared);
    }

    private static void Allow(GenericSkill skill, float bonus)
    {
        // Only slots whose combined bonus is positive are touched. For example, a shared 0 plus
        // secondary 1 changes the secondary alone. The flag is written on the SkillDef object, not
        // on the per-body GenericSkill, and nothing here sets it back to true.
        if (!skill || !skill.skillDef || bonus <= 0f) return;
        skill.skillDef.dontAllowPastMaxStocks = false;
    }
}
