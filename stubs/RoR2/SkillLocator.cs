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

        /// <summary>Cuts the given seconds from the running cooldown of every skill slot on this object.</summary>
        public void DeductCooldownFromAllSkillsServer(float deduction)
        {
            foreach (GenericSkill skill in GetComponents<GenericSkill>())
                skill.RunRecharge(deduction);
        }
    }
}
