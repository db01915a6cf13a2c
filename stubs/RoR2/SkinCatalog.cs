// Stand-in for the game's SkinCatalog: the skins each body offers, in order.
using System.Collections.Generic;

namespace RoR2
{
    public static class SkinCatalog
    {
        private static readonly Dictionary<BodyIndex, SkinDef[]> skinsByBody = new Dictionary<BodyIndex, SkinDef[]>();

        /// <summary>Stand-in entry (the game reads a body's skins from its model): sets the skins of a body.</summary>
        public static void SetBodySkinDefs(BodyIndex bodyIndex, SkinDef[] skins) => skinsByBody[bodyIndex] = skins ?? new SkinDef[0];

        /// <summary>The body's skins; an unknown body has none.</summary>
        public static SkinDef[] GetBodySkinDefs(BodyIndex bodyIndex) =>
            skinsByBody.TryGetValue(bodyIndex, out SkinDef[] skins) ? skins : new SkinDef[0];
    }
}
