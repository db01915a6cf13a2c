// Stand-in for the game's GenericSkill: one skill slot of a body, with its skill (and overrides), stock, cooldown, and activation into a state machine.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using EntityStates;
using RoR2.Skills;
using UnityEngine;

namespace RoR2
{
    public class GenericSkill : MonoBehaviour
    {
        public enum SkillOverridePriority
        {
            Replacement
        }

        private struct SkillOverride
        {
            public object source;
            public SkillDef skillDef;
            public SkillOverridePriority priority;
        }

        private readonly List<SkillOverride> skillOverrides = new List<SkillOverride>();

        public string skillName;
        public SkillFamily _skillFamily;
        public SkillFamily skillFamily => _skillFamily;

        /// <summary>The slot's own skill: the first variant of its family.</summary>
        public SkillDef baseSkill => _skillFamily != null && _skillFamily.variants != null && _skillFamily.variants.Length > 0 ? _skillFamily.variants[0].skillDef : null;

        /// <summary>The skill in use: the highest-priority override (the latest among equals), else the base skill.</summary>
        public SkillDef skillDef
        {
            get
            {
                SkillOverride? best = null;
                foreach (SkillOverride o in skillOverrides)
                    if (best == null || o.priority >= best.Value.priority) best = o;
                return best?.skillDef ?? baseSkill;
            }
        }

        public int stock;
        public float rechargeStopwatch;

        /// <summary>Set by the body's stat pass: cooldown multiplier, flat cooldown cut, extra stock.</summary>
        public float cooldownScale = 1f;
        public float flatCooldownReduction;
        public int bonusStockFromBody;

        /// <summary>The skill's own charges plus the body's extra ones; a skill that does not allow past its maximum keeps its own.</summary>
        public int maxStock => (skillDef ? skillDef.baseMaxStock : 0) + (skillDef && skillDef.dontAllowPastMaxStocks ? 0 : bonusStockFromBody);
        public float finalRechargeInterval => Mathf.Max(0f, (skillDef ? skillDef.baseRechargeInterval : 0f) * cooldownScale - flatCooldownReduction);

        public CharacterBody characterBody => GetComponent<CharacterBody>();

        private void Start()
        {
            stock = maxStock;
        }

        private void FixedUpdate() => RunRecharge(Time.fixedDeltaTime);

        /// <summary>Advances the cooldown; each full interval gives back the skill's recharge stock, up to the maximum.</summary>
        public void RunRecharge(float dt)
        {
            SkillDef def = skillDef;
            if (!def || stock >= maxStock) { rechargeStopwatch = 0f; return; }
            rechargeStopwatch += dt;
            float interval = finalRechargeInterval;
            while (stock < maxStock && rechargeStopwatch >= interval)
            {
                rechargeStopwatch -= interval;
                stock = Mathf.Min(maxStock, stock + Mathf.Max(1, def.rechargeStock));
                if (interval <= 0f) break;
            }
            if (stock >= maxStock) rechargeStopwatch = 0f;
        }

        public void SetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            SkillDef before = this.skillDef;
            skillOverrides.RemoveAll(o => ReferenceEquals(o.source, source) && o.skillDef == skillDef && o.priority == priority);
            skillOverrides.Add(new SkillOverride { source = source, skillDef = skillDef, priority = priority });
            OnSkillChanged(before);
        }

        public void UnsetSkillOverride(object source, SkillDef skillDef, SkillOverridePriority priority)
        {
            SkillDef before = this.skillDef;
            skillOverrides.RemoveAll(o => ReferenceEquals(o.source, source) && o.skillDef == skillDef && o.priority == priority);
            OnSkillChanged(before);
        }

        private void OnSkillChanged(SkillDef before)
        {
            SkillDef now = skillDef;
            if (now == before) return;
            rechargeStopwatch = 0f;
            if (now && now.fullRestockOnAssign) stock = maxStock;
            else stock = Mathf.Min(stock, maxStock);
        }

        public void RemoveAllStocks()
        {
            stock = 0;
            rechargeStopwatch = 0f;
        }

        /// <summary>Ready when enabled, with a skill, enough stock and a machine that this skill may interrupt.</summary>
        public bool CanExecute()
        {
            SkillDef def = skillDef;
            if (!def || !enabled || stock < def.requiredStock) return false;
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, def.activationStateMachineName);
            return machine && machine.CanInterruptState(def.interruptPriority);
        }

        public bool ExecuteIfReady()
        {
            if (!CanExecute()) return false;
            OnExecute();
            return true;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnExecute() => On.RoR2.GenericSkill.OnExecuteChain.Invoke(this);

        /// <summary>Puts the skill's activation state on its machine, spends stock and restarts the cooldown if asked.</summary>
        internal void OnExecuteBody()
        {
            SkillDef def = skillDef;
            if (!def) return;
            EntityStateMachine machine = EntityStateMachine.FindByCustomName(gameObject, def.activationStateMachineName);
            EntityState state = def.activationState.Instantiate();
            if (state is BaseSkillState skillState) skillState.activatorSkillSlot = this;
            if (machine && state != null) machine.SetInterruptState(state, def.interruptPriority);
            stock -= def.stockToConsume;
            if (def.resetCooldownTimerOnUse) rechargeStopwatch = 0f;
        }
    }
}
