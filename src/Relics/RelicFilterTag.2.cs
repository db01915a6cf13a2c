/*
 * Holds one relic filter entry: group, stat kind, negative-only flag, two strings.
 */
namespace RoR2FirstMod.Relics
{
    internal sealed class RelicFilterTag
    {
        internal RelicFilterGroup Group;
        internal RelicStatKind Kind;
        internal bool RequireNegative;
        internal string Ja;
        internal string En;
    }
}
