// Stand-in for the game's RoR2.CharacterAI.BaseAI and AISkillDriver: an AI master's settings and drivers, kept as data.
using UnityEngine;

namespace RoR2.CharacterAI
{
    /// <summary>The AI's data (the game's AI, which drives the body with the drivers, is not rebuilt).</summary>
    public class BaseAI : MonoBehaviour
    {
        public class Target
        {
            public GameObject gameObject { get; set; }

            public void Reset() => gameObject = null;
        }

        public AISkillDriver[] skillDrivers = new AISkillDriver[0];
        public bool copyLeaderTarget;
        public Target currentEnemy = new Target();

        private void Awake() => skillDrivers = GetComponents<AISkillDriver>();
    }

    public class AISkillDriver : MonoBehaviour
    {
        public enum TargetType { CurrentEnemy, CurrentLeader }
        public enum MovementType { Stop, ChaseMoveTarget }
        public enum AimType { None, AtMoveTarget, AtCurrentLeader }

        public string customName;
        public SkillSlot skillSlot;
        public RoR2.Skills.SkillDef requiredSkill;
        public float minDistance;
        public float maxDistance;
        public TargetType moveTargetType;
        public MovementType movementType;
        public AimType aimType;
        public bool shouldSprint;
        public bool ignoreNodeGraph;
        public bool resetCurrentEnemyOnNextDriverSelection;
        public float driverUpdateTimerOverride;
    }
}
