// Stand-in for the game's ItemDef, ItemIndex, ItemTier and ItemTag: an item's definition, given its index by ItemCatalog.
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex { None = -1 }

    public enum ItemTier { Tier1, Tier2, Tier3, Lunar, Boss, NoTier }

    public enum ItemTag { Any, DeathAffixBlacklist }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public ItemTierDef _itemTierDef;
        public ItemTier tier => _itemTierDef ? _itemTierDef.tier : ItemTier.NoTier;
        public ItemTag[] tags = new ItemTag[0];
        public string nameToken;
        public string descriptionToken;
        public Sprite pickupIconSprite;
    }
}
