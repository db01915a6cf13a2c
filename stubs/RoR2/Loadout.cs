// Stand-in for the game's Loadout: each body's chosen skill variants and skin.
using System.Collections.Generic;

namespace RoR2
{
    public class Loadout
    {
        public readonly BodyLoadoutManager bodyLoadoutManager = new BodyLoadoutManager();

        /// <summary>Makes target hold the same choices as this loadout.</summary>
        internal void Copy(Loadout target)
        {
            if (target == null || target == this) return;
            bodyLoadoutManager.CopyTo(target.bodyLoadoutManager);
        }

        public class BodyLoadoutManager
        {
            private readonly Dictionary<(BodyIndex body, int slot), uint> skillVariants = new Dictionary<(BodyIndex, int), uint>();
            private readonly Dictionary<BodyIndex, uint> skins = new Dictionary<BodyIndex, uint>();

            /// <summary>The chosen variant of a skill slot; 0 (the default variant) until one is chosen.</summary>
            public uint GetSkillVariant(BodyIndex bodyIndex, int skillSlot) =>
                skillVariants.TryGetValue((bodyIndex, skillSlot), out uint v) ? v : 0u;

            public void SetSkillVariant(BodyIndex bodyIndex, int skillSlot, uint skillVariant) =>
                skillVariants[(bodyIndex, skillSlot)] = skillVariant;

            /// <summary>The chosen skin; 0 (the default skin) until one is chosen.</summary>
            public uint GetSkinIndex(BodyIndex bodyIndex) => skins.TryGetValue(bodyIndex, out uint v) ? v : 0u;

            public void SetSkinIndex(BodyIndex bodyIndex, uint skinIndex) => skins[bodyIndex] = skinIndex;

            internal void CopyTo(BodyLoadoutManager target)
            {
                target.skillVariants.Clear();
                foreach (var kv in skillVariants) target.skillVariants[kv.Key] = kv.Value;
                target.skins.Clear();
                foreach (var kv in skins) target.skins[kv.Key] = kv.Value;
            }
        }
    }
}
