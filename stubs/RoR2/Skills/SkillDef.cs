// Stand-in for the game's SkillDef: the data of one skill (its state, machine, cooldown and stock rules, text and icon).
using EntityStates;
using UnityEngine;

namespace RoR2.Skills
{
    /// <summary>
    /// Holds data only, unlike the game's SkillDef, which also has the methods that check readiness
    /// and start the activation state.
    /// </summary>
    public class SkillDef : ScriptableObject
    {
        public string skillName;
        public string skillNameToken;
        public string skillDescriptionToken;
        public Sprite icon;
        public SerializableEntityStateType activationState;
        public string activationStateMachineName;
        public InterruptPriority interruptPriority = InterruptPriority.Skill;
        public float baseRechargeInterval = 1f;
        public int baseMaxStock = 1;
        public int rechargeStock = 1;
        public int requiredStock = 1;
        public int stockToConsume = 1;
        public bool resetCooldownTimerOnUse;
        public bool fullRestockOnAssign = true;
        public bool dontAllowPastMaxStocks;
        public bool beginSkillCooldownOnSkillEnd;
        public bool isCombatSkill = true;
        public bool mustKeyPress;
        public bool cancelSprintingOnActivation = true;
        public bool canceledFromSprinting;
        public bool forceSprintDuringState;
    }
}
