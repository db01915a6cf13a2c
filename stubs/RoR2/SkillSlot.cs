// Stand-in for the game's SkillSlot: which of a body's four skill buttons a skill sits on.
namespace RoR2
{
    public enum SkillSlot
    {
        None = -1,
        Primary,
        Secondary,
        Utility,
        Special
    }
}
