// Stand-in for the game's SkillLocator: a body's primary/secondary/utility/special skill slots.
using UnityEngine;

namespace RoR2
{
    public class SkillLocator : MonoBehaviour
    {
        public GenericSkill primary;
        public GenericSkill secondary;
        public GenericSkill utility;
        public GenericSkill special;

        public GenericSkill GetSkill(SkillSlot skillSlot)
        {
            switch (skillSlot)
            {
                case SkillSlot.Primary: return primary;
                case SkillSlot.Secondary: return secondary;
                case SkillSlot.Utility: return utility;
                case SkillSlot.Special: return special;
                default: return null;
            }
        }

        /// <summary>The skill slot component on this object with the given name, or null.</summary>
        public GenericSkill FindSkill(string skillName)
        {
            foreach (GenericSkill skill in GetComponents<GenericSkill>())
                if (skill.skillName == skillName) return skill;
            return null;
        }

        /// <summary>Cuts the given seconds from the running cooldown of every skill slot on this object.</summary>
        public void DeductCooldownFromAllSkillsServer(float deduction)
        {
            foreach (GenericSkill skill in GetComponents<GenericSkill>())
                skill.RunRecharge(deduction);
        }
    }
}
