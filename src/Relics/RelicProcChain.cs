/*
 * Gives each of the mod's effect families its own ProcType value, so hits can mark and test proc
 * chains without two families sharing a flag. Warm fills every property once, in a fixed order.
 * Each Claim takes the first listed name whose enum value is still free, otherwise the first free
 * value in enum order, and records it in a shared set. Already and Mark call Warm themselves, so
 * they can be used before any explicit setup.
 */
using System;
using System.Collections.Generic;
using R2API;
using RoR2;

namespace RoR2FirstMod.Relics
{
    /// <summary>One shared chain flag per effect family across the whole mod.</summary>
    internal static class RelicProcChain
    {
        /// <summary>
        /// Set before the claims run, so later calls return at once and the properties keep their
        /// first values for the life of the process.
        /// </summary>
        private static bool warmed;

        /// <summary>
        /// Each property holds ProcType's zero value until Warm runs. An argument such as Blast is
        /// evaluated before Already or Mark calls Warm, so Warm must have run before these are
        /// read.
        /// </summary>
        internal static ProcType Blast { get; private set; }
        internal static ProcType Missile { get; private set; }
        internal static ProcType ChainLightning { get; private set; }
        internal static ProcType Lightning { get; private set; }
        internal static ProcType Perforator { get; private set; }
        internal static ProcType Ice { get; private set; }
        internal static ProcType Acid { get; private set; }
        internal static ProcType Magma { get; private set; }
        internal static ProcType Disc { get; private set; }
        internal static ProcType Wisp { get; private set; }
        internal static ProcType Tesla { get; private set; }
        internal static ProcType Icicle { get; private set; }
        internal static ProcType Firework { get; private set; }
        internal static ProcType Retaliate { get; private set; }
        internal static ProcType Wight { get; private set; }
        internal static ProcType IcePillar { get; private set; }

        /// <summary>
        /// Claim order matters. Earlier lines win a contested value, so reordering or inserting a
        /// line can change which ProcType later families receive.
        /// </summary>
        internal static void Warm()
        {
            if (warmed)
                return;
            warmed = true;
            Blast = Claim("Behemoth");
            Missile = Claim("Missile");
            ChainLightning = Claim("ChainLightning");
            Lightning = Claim("LightningStrike");
            Perforator = Claim("LightningStrikeOnHit");
            // Extra names are fallbacks, matched case-insensitively. Ice takes IceRing if free,
            // else ElementalRings, else ElementalRingVoid, and any name missing from the enum is
            // skipped.
            Ice = Claim("IceRing", "ElementalRings", "ElementalRingVoid");
            Acid = Claim("Razorwire", "Thorns", "LoaderLightning");
            Magma = Claim("FireballsOnHit");
            Disc = Claim("BounceNearby");
            Wisp = Claim("PlasmaCore", "NovaOnHeal");
            // With no names, Claim goes straight to the enum scan and takes the earliest-listed
            // value no previous line has taken.
            Tesla = Claim();
            Icicle = Claim("Icicle");
            Firework = Claim("StickyBomb");
            Retaliate = Claim();
            Wight = Claim();
            IcePillar = Claim();
        }

        /// <summary>
        /// A null damageInfo counts as not yet procced.
        /// </summary>
        internal static bool Already(DamageInfo damageInfo, ProcType type)
        {
            Warm();
            return damageInfo != null && damageInfo.procChainMask.HasProc(type);
        }

        internal static bool Already(ProcChainMask mask, ProcType type)
        {
            Warm();
            return mask.HasProc(type);
        }

        /// <summary>
        /// Starts from damageInfo's chain, or an empty mask when damageInfo is null. It returns the
        /// marked mask rather than writing it back into damageInfo.
        /// </summary>
        internal static ProcChainMask Mark(DamageInfo damageInfo, ProcType type)
        {
            Warm();
            ProcChainMask mask = damageInfo != null ? damageInfo.procChainMask : default(ProcChainMask);
            mask.AddProc(type);
            return mask;
        }

        internal static ProcChainMask Mark(ProcChainMask mask, ProcType type)
        {
            Warm();
            mask.AddProc(type);
            return mask;
        }

        /// <summary>
        /// Integer values of every ProcType already handed out. All Claim calls share it, so no two
        /// families receive the same value.
        /// </summary>
        private static readonly HashSet<int> used = new HashSet<int>();

        private static ProcType Claim(params string[] names)
        {
            if (names != null)
            {
                for (int i = 0; i < names.Length; i++)
                {
                    string chosen = names[i];
                    if (string.IsNullOrEmpty(chosen))
                        continue;
                    // A name that parses but whose value is already taken falls through to the
                    // next name.
                    if (Enum.TryParse(typeof(ProcType), chosen, true, out object parsed) && parsed is ProcType direct)
                    {
                        int directBit = Convert.ToInt32(direct);
                        if (used.Add(directBit))
                            return direct;
                    }
                }
            }

            foreach (ProcType procType in (ProcType[])Enum.GetValues(typeof(ProcType)))
            {
                string name = procType.ToString();
                // These four names are never handed out by the scan.
                if (name == "Count" || name == "None" || name == "Any"
                    || name == "SureProc")
                    continue;
                int bit = Convert.ToInt32(procType);
                if (used.Add(bit))
                    return procType;
            }

            // Reached only when every other value is taken. The zero value is returned without
            // being added to used.
            return default(ProcType);
        }
    }
}
