using RoR2;
using UnityEngine;

namespace RoR2FirstMod.Relics
{
    internal static partial class RelicCatalog
    {
        /// <summary>
        /// Makes the relic of one blueprint with its item. The item is named after the relic Id, so
        /// IsRelicItem finds it by name before item indices exist, and its tokens are the ones
        /// NameToken and DescriptionToken fall back to.
        /// </summary>
        private static RelicInfo Create(RelicBlueprint bp)
        {
            var info = new RelicInfo
            {
                Id = bp.Id,
                DisplayName = bp.DisplayName,
                Category = bp.Category,
                Rank = bp.Rank,
                Effects = bp.Effects,
                UnlockedByDefault = bp.UnlockedByDefault,
            };

            ItemDef def = ScriptableObject.CreateInstance<ItemDef>();
            def.name = info.Id;
            def.nameToken = info.Id + "_NAME";
            def.descriptionToken = info.Id + "_DESC";
            def._itemTierDef = RelicTier.Def;
            def.pickupIconSprite = RelicIcons.Get(info);
            info.ItemDef = def;
            return info;
        }
    }
}
