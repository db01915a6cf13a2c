/*
 * Holds one filter entry: its group, stat kind, negative-only flag and the Ja and En strings.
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
