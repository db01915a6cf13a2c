// Stand-in for the game's SkillFamily: the skills a slot may hold (its variants).
using UnityEngine;

namespace RoR2.Skills
{
    public class SkillFamily : ScriptableObject
    {
        public struct Variant
        {
            public SkillDef skillDef;
        }

        public Variant[] variants = new Variant[0];
    }
}
