/*
 * Kinds of effect a relic can carry. The condition tracker reacts to NearbyBleedNova,
 * NearbyLunarRuin, FullHealthNoCooldown and FullHealthBlockDamageStacks, and to four Nearby kinds
 * when showing the range ring.
 */
namespace RoR2FirstMod.Relics
{
    internal enum RelicStatKind
    {
        FlatHealth,
        FlatArmor,
        FlatRegen,
        FlatDamage,
        FlatCrit,
        ArmorPercent,
        CooldownReduction,
        CurseStacks,
        AfterDamageRegenBonus,
        HalfHealthAttackSpeed,
        FullHealthNoCooldown,
        MoveSpeedOnHit,
        NearbyIncomingDamageReduction,
        NearbyAttackSpeed,
        NearbyDamageTaken,
        NearbyReduceAndRetaliate,
        NearbyBleedNova,
        FlatEquipmentRecharge,
        CdrIfPrimaryRecharging,
        ChanceToppingScalesArmorPen,
        NearbyLunarRuin,
        FullHealthBlockDamageStacks
    }
}
