/*
 * An immutable record of one relic effect: its kind, its numeric value and a code string.
 */
namespace RoR2FirstMod.Relics
{
    internal readonly struct RelicEffect
    {
        internal RelicEffect(RelicStatKind kind, float value, string code)
        {
            Kind = kind;
            Value = value;
            Code = code;
        }

        internal RelicStatKind Kind { get; }
        internal float Value { get; }
        internal string Code { get; }
    }
}
