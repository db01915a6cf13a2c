// Stand-in for the game's damage type flags, damage sources and the combined DamageTypeCombo.
using System;

namespace RoR2
{
    [Flags]
    public enum DamageType : uint
    {
        Generic = 0,
        BypassArmor = 1u << 1,
        BypassBlock = 1u << 2,
        CrippleOnHit = 1u << 3,
        Freeze2s = 1u << 4
    }

    [Flags]
    public enum DamageTypeExtended : ulong
    {
        Generic = 0,
        Nullify = 1ul << 0
    }

    [Flags]
    public enum DamageSource
    {
        NoneSpecified = 0,
        Primary = 1 << 0,
        Secondary = 1 << 1,
        Utility = 1 << 2,
        Special = 1 << 3,
        Equipment = 1 << 4
    }

    public enum DamageColorIndex : byte
    {
        Default,
        Bleed,
        Item,
        Void
    }

    /// <summary>A damage type, its extended flags and the skill slot it came from.</summary>
    public struct DamageTypeCombo : IEquatable<DamageTypeCombo>
    {
        public DamageType damageType;
        public DamageTypeExtended damageTypeExtended;
        public DamageSource damageSource;

        public static DamageTypeCombo Generic => default;

        public DamageTypeCombo(DamageType damageType, DamageTypeExtended damageTypeExtended, DamageSource damageSource)
        {
            this.damageType = damageType;
            this.damageTypeExtended = damageTypeExtended;
            this.damageSource = damageSource;
        }

        public static implicit operator DamageTypeCombo(DamageType damageType) => new DamageTypeCombo(damageType, DamageTypeExtended.Generic, DamageSource.NoneSpecified);

        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageType b) { a.damageType |= b; return a; }
        public static DamageTypeCombo operator |(DamageTypeCombo a, DamageTypeExtended b) { a.damageTypeExtended |= b; return a; }
        public static DamageTypeCombo operator &(DamageTypeCombo a, DamageType b) { a.damageType &= b; return a; }

        public static bool operator ==(DamageTypeCombo a, DamageTypeCombo b) => a.Equals(b);
        public static bool operator !=(DamageTypeCombo a, DamageTypeCombo b) => !a.Equals(b);
        public bool Equals(DamageTypeCombo other) => damageType == other.damageType && damageTypeExtended == other.damageTypeExtended && damageSource == other.damageSource;
        public override bool Equals(object obj) => obj is DamageTypeCombo other && Equals(other);
        public override int GetHashCode() => ((int)damageType * 397) ^ damageTypeExtended.GetHashCode() ^ ((int)damageSource << 24);
    }
}
