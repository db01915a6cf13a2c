// Stand-in for the game's entity states (EntityState, BaseState, BaseSkillState, Idle): the state objects an EntityStateMachine steps.
using System.Runtime.CompilerServices;
using RoR2;
using UnityEngine;

namespace EntityStates
{
    /// <summary>How hard it is to leave a state; a new state with at least the current state's minimum may interrupt it.</summary>
    public enum InterruptPriority
    {
        Any,
        Skill,
        PrioritySkill,
        Pain,
        Death
    }

    /// <summary>One state of an EntityStateMachine: entered, stepped each frame, then left.</summary>
    public class EntityState
    {
        public EntityStateMachine outer;
        public float fixedAge;
        public float age;

        public GameObject gameObject => outer ? outer.gameObject : null;
        public Transform transform => outer ? outer.transform : null;
        public CharacterBody characterBody => Get<CharacterBody>();
        public HealthComponent healthComponent => Get<HealthComponent>();
        public SkillLocator skillLocator => Get<SkillLocator>();
        public InputBankTest inputBank => Get<InputBankTest>();
        public TeamComponent teamComponent => Get<TeamComponent>();

        /// <summary>Only one machine runs here, and it has authority over every object.</summary>
        public bool isAuthority => true;

        private T Get<T>() where T : class => outer ? outer.GetComponent<T>() : null;

        public virtual void OnEnter() { }
        public virtual void OnExit() { }

        public virtual void FixedUpdate() => fixedAge += Time.fixedDeltaTime;
        public virtual void Update() => age += Time.deltaTime;

        public virtual InterruptPriority GetMinimumInterruptPriority() => InterruptPriority.Any;

        protected float GetDeltaTime() => Time.fixedDeltaTime;

        public TeamIndex GetTeam() => teamComponent ? teamComponent.teamIndex : TeamIndex.None;
    }

    /// <summary>A state of a character, with its aim and crit roll.</summary>
    public class BaseState : EntityState
    {
        /// <summary>The aim ray from the input bank, or straight ahead from the object.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Ray GetAimRay() => On.EntityStates.BaseState.GetAimRayChain.Invoke(this);

        internal Ray GetAimRayBody()
        {
            InputBankTest bank = inputBank;
            if (bank) return new Ray(bank.aimOrigin, bank.aimDirection);
            return transform ? new Ray(transform.position, transform.forward) : new Ray(Vector3.zero, Vector3.forward);
        }

        public bool RollCrit() => characterBody && Util.CheckRoll(characterBody.crit, characterBody.master);
    }

    /// <summary>A state entered by a skill; it knows the skill slot that started it.</summary>
    public class BaseSkillState : BaseState
    {
        public GenericSkill activatorSkillSlot { get; set; }
    }

    /// <summary>The state a machine rests in: it does nothing.</summary>
    public class Idle : EntityState { }
}
