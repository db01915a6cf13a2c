// Stand-in for the game's DotController: damage-over-time stacks on a victim that deal their damage as time passes.
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Lives on the victim's object. Each inflicted stack deals its damage every interval until its
    /// duration runs out, through the victim's HealthComponent.TakeDamage; the dot's buff counts the stacks.
    /// </summary>
    public class DotController : MonoBehaviour
    {
        /// <summary>
        /// Only some of the game's dots are listed; for example, the game has Helfire between Burn
        /// and PercentBurn. Some of these numbers therefore differ from the game's.
        /// </summary>
        public enum DotIndex { None = -1, Bleed, Burn, PercentBurn, Blight, SuperBleed, StrongerBurn, LunarRuin, Haunt, Count }

        public class DotDef
        {
            public float interval;
            public float damageCoefficient;
            public DamageColorIndex damageColorIndex;
            public BuffDef associatedBuff;
        }

        private class DotStack
        {
            public DotIndex dotIndex;
            public DotDef dotDef;
            public GameObject attackerObject;
            public float damage;
            public float timer;
            public float remaining;
        }

        public delegate void OnDotInflictedServerGlobalDelegate(DotController dotController, ref InflictDotInfo inflictDotInfo);

        public static event OnDotInflictedServerGlobalDelegate onDotInflictedServerGlobal;

        /// <summary>One def per dot: a hit every 0.25 s of a quarter of the attacker's damage, with a buff named after the dot.</summary>
        internal static DotDef[] dotDefs = new DotDef[0];

        /// <summary>
        /// In the game each dot has its own interval, damage coefficient and color, and uses one of
        /// the game's own buffs, such as Bleeding for bleed. Here every dot shares the same values
        /// and gets a newly made buff.
        /// </summary>
        internal static void CreateDotDefs()
        {
            dotDefs = new DotDef[(int)DotIndex.Count];
            for (int i = 0; i < dotDefs.Length; i++)
            {
                BuffDef buff = ScriptableObject.CreateInstance<BuffDef>();
                buff.name = ((DotIndex)i).ToString();
                buff.isDOT = true;
                buff.canStack = true;
                BuffCatalog.Register(buff);
                dotDefs[i] = new DotDef { interval = 0.25f, damageCoefficient = 0.25f, damageColorIndex = DamageColorIndex.Default, associatedBuff = buff };
            }
        }

        private readonly List<DotStack> stacks = new List<DotStack>();

        public CharacterBody victimBody => GetComponent<CharacterBody>();

        public static DotDef GetDotDef(DotIndex dotIndex)
        {
            VanillaContent.EnsureLoaded();
            int i = (int)dotIndex;
            return i >= 0 && i < dotDefs.Length ? dotDefs[i] : null;
        }

        /// <summary>
        /// Here the controller is a component on the victim itself. The game keeps each controller
        /// on its own networked object, which refers to its victim.
        /// </summary>
        public static DotController FindDotController(GameObject victimObject)
        {
            return victimObject ? victimObject.GetComponent<DotController>() : null;
        }

        public bool HasDotActive(DotIndex dotIndex) => stacks.Any(s => s.dotIndex == dotIndex);

        public static void InflictDot(GameObject victimObject, GameObject attackerObject, HurtBox hitHurtBox, DotIndex dotIndex, float duration = 8f, float damageMultiplier = 1f, uint? maxStacksFromAttacker = null)
        {
            var info = new InflictDotInfo
            {
                victimObject = victimObject,
                attackerObject = attackerObject,
                hitHurtBox = hitHurtBox,
                dotIndex = dotIndex,
                duration = duration,
                damageMultiplier = damageMultiplier,
                maxStacksFromAttacker = maxStacksFromAttacker,
            };
            InflictDot(ref info);
        }

        /// <summary>
        /// Adds a stack on the victim. Its damage per hit is the attacker's damage times the dot's
        /// coefficient and the multiplier; a totalDamage, when given, sets the duration so that the
        /// hits add up to it.
        /// </summary>
        public static void InflictDot(ref InflictDotInfo inflictDotInfo)
        {
            // The game's InflictDot does nothing when called off the network server. No such check
            // is made here.
            GameObject victim = inflictDotInfo.victimObject;
            DotDef def = GetDotDef(inflictDotInfo.dotIndex);
            if (!victim || def == null) return;
            HealthComponent health = victim.GetComponent<HealthComponent>();
            if (!health || !health.alive) return;

            DotController controller = FindDotController(victim) ?? victim.AddComponent<DotController>();
            CharacterBody attackerBody = inflictDotInfo.attackerObject ? inflictDotInfo.attackerObject.GetComponent<CharacterBody>() : null;
            float multiplier = inflictDotInfo.damageMultiplier == 0f ? 1f : inflictDotInfo.damageMultiplier;
            float damage = (attackerBody ? attackerBody.damage : 0f) * def.damageCoefficient * multiplier;
            float duration = inflictDotInfo.duration;
            if (inflictDotInfo.totalDamage.HasValue && damage > 0f)
                duration = inflictDotInfo.totalDamage.Value / damage * def.interval;
            if (duration <= 0f) return;

            if (inflictDotInfo.maxStacksFromAttacker.HasValue)
            {
                GameObject attacker = inflictDotInfo.attackerObject;
                DotIndex dotIndex = inflictDotInfo.dotIndex;
                var own = controller.stacks.Where(s => s.dotIndex == dotIndex && s.attackerObject == attacker).ToList();
                if (own.Count > 0 && own.Count >= inflictDotInfo.maxStacksFromAttacker.Value)
                    controller.RemoveStack(own.OrderBy(s => s.remaining).First());
            }

            controller.stacks.Add(new DotStack
            {
                dotIndex = inflictDotInfo.dotIndex,
                dotDef = def,
                attackerObject = inflictDotInfo.attackerObject,
                damage = damage,
                remaining = duration,
            });
            CharacterBody victimBody = controller.victimBody;
            if (victimBody && def.associatedBuff) victimBody.AddBuff(def.associatedBuff);
            onDotInflictedServerGlobal?.Invoke(controller, ref inflictDotInfo);
        }

        private void RemoveStack(DotStack stack)
        {
            stacks.Remove(stack);
            CharacterBody body = victimBody;
            if (body && stack.dotDef.associatedBuff) body.RemoveBuff(stack.dotDef.associatedBuff);
        }

        private void FixedUpdate()
        {
            float dt = Time.fixedDeltaTime;
            foreach (DotStack stack in stacks.ToArray())
            {
                if (!stacks.Contains(stack)) continue;
                stack.timer += dt;
                stack.remaining -= dt;
                while (stack.timer >= stack.dotDef.interval - 1e-5f)
                {
                    stack.timer -= stack.dotDef.interval;
                    DealDamage(stack);
                }
                if (stack.remaining <= 1e-5f && stacks.Contains(stack)) RemoveStack(stack);
            }
        }

        private void DealDamage(DotStack stack)
        {
            HealthComponent health = GetComponent<HealthComponent>();
            if (!health || !health.alive || stack.damage <= 0f) return;
            CharacterBody body = victimBody;
            health.TakeDamage(new DamageInfo
            {
                attacker = stack.attackerObject,
                inflictor = stack.attackerObject,
                damage = stack.damage,
                crit = false,
                procCoefficient = 0f,
                position = body ? body.corePosition : transform.position,
                damageColorIndex = stack.dotDef.damageColorIndex,
                dotIndex = stack.dotIndex,
            });
        }
    }

    public struct InflictDotInfo
    {
        public GameObject victimObject;
        public GameObject attackerObject;
        public HurtBox hitHurtBox;
        public DotController.DotIndex dotIndex;
        public float duration;
        public float damageMultiplier;
        public float? totalDamage;
        public uint? maxStacksFromAttacker;
    }
}
