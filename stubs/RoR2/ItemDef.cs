// Stand-in for the game's ItemDef, ItemIndex, ItemTier and ItemTag: an item's definition, given its index by ItemCatalog.
using UnityEngine;

namespace RoR2
{
    public enum ItemIndex { None = -1 }

    public enum ItemTier { Tier1, Tier2, Tier3, NoTier }

    public enum ItemTag { DeathAffixBlacklist }

    public class ItemDef : ScriptableObject
    {
        public ItemIndex itemIndex = ItemIndex.None;
        public ItemTierDef _itemTierDef;
        private ItemTier ownTier = ItemTier.NoTier;

        /// <summary>The tier of the item's tier def when it has one, else the tier set here.</summary>
        public ItemTier tier { get => _itemTierDef ? _itemTierDef.tier : ownTier; set => ownTier = value; }
        public ItemTag[] tags = new ItemTag[0];
        public string nameToken;
        public string descriptionToken;
        public Sprite pickupIconSprite;
    }
}
