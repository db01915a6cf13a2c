/*
 * Handles the kill-triggered relic effects and a once-per-stage revive charge. On a Forgive Me
 * pulse, it plays the tick effect and builds a hidden, frozen copy of the DeathProjectile prefab.
 * It then passes that copy's "death" to GlobalEventManager's kill handling by reflection, and
 * fires the owner's wights. Blight nova and Haunt add damage-over-time through DotController, and
 * the nova's visuals come from assets read by reflection from the peace flower conduit. The
 * remainder charge is stored on a RelicRemainderHold per master. A hook on
 * CharacterMaster.OnBodyDeath consumes it and hands the revive to a RelicRemainderRevive object.
 * Register must run before any of this: it creates the buff and subscribes the hooks, while assets
 * load lazily once through EnsureAssets.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    /// <summary>遺物効果「キル時 / Forgive Me(おわかれの日)」の実体
    ///
    /// 入力: キルの事実 / 被害者・放ったものが参照するバフ / Forgive Me の拍。
    /// 出力: 混沌吸収(Haunt)/ 亡霊 / 死の予兆 / 復活の再来まで。
    /// </summary>
    internal static class RelicKillPulse
    {
        /// <summary>
        /// Also the reference size for SpawnEffect: a prefab without an EffectComponent gets
        /// localScale of scale / 50, so a 50 radius gives scale 1.
        /// </summary>
        internal const float BlightNovaRadius = 50f;
        internal const float BlightDuration = 5f;
        /// <summary>
        /// Default Blight applications per target, used when FireBlightNova receives stacks below
        /// 1.
        /// </summary>
        internal const int BlightStacks = 2;
        internal const float HauntDuration = 8f;
        internal const float WightDamageCoefficient = 0.5f;
        /// <summary>
        /// Seconds between the consumed death and the respawn; passed to
        /// RelicRemainderRevive.Begin.
        /// </summary>
        internal const float ExtraLifeDelay = 2f;
        internal const float ExtraLifeStageSeconds = 60f;
        internal const float ForgiveMeBurstGap = 0.2f;

        /// <summary>Forgive Me の発火中であることを入れ子の深さで数える。</summary>
        [ThreadStatic]
        private static int forgiveMeDepth;

        /// <summary>今の与ダメ一件を SureProc にする。</summary>
        [ThreadStatic]
        internal static bool SureProcThisHit;

        /// <summary>
        /// Null until RegisterRemainderBuff runs; GrantRemainder and SyncRemainderBuff return early
        /// while it is null.
        /// </summary>
        internal static BuffDef RemainderBuff { get; private set; }

        private static GameObject peaceFlowerNovaPrefab, peaceFlowerExplosionEffect;
        private static GameObject forgiveMeTickPrefab, deathProjectilePrefab, hippoRezPrefab, wightPrefab;
        /// <summary>
        /// Set before any load is attempted, so a failed load is not retried and the prefab fields
        /// stay null; every caller checks them before use.
        /// </summary>
        private static bool assetsTried;
        private static bool extraLifeHooked;
        /// <summary>
        /// Reset to Time.time by Register and by each server stage begin; StageAge is measured from
        /// it.
        /// </summary>
        private static float stageBeginTime;
        /// <summary>
        /// Only a found method is cached, so while TriggerCharacterDeathProc is absent the
        /// reflection lookup runs again on each call.
        /// </summary>
        private static MethodInfo triggerCharacterDeathProc;
        /// <summary>
        /// Boxed DotIndex value, or null when the enum has no member named Haunt; hauntDotResolved
        /// makes the name parse happen once.
        /// </summary>
        private static object hauntDotIndex;
        private static bool hauntDotResolved;

        /// <summary>
        /// Subscribes the death hook and the stage-begin event, then starts the stage timer at the
        /// current time, so StageAge counts from registration until the first stage begins.
        /// </summary>
        internal static void Register()
        {
            // Recorded so Unregister knows the death hook was attached.
            extraLifeHooked = true;
            On.RoR2.CharacterMaster.OnBodyDeath += CharacterMaster_OnBodyDeath;
            Stage.onServerStageBegin += Stage_onServerStageBegin;
            stageBeginTime = Time.time;
            RegisterRemainderBuff();
        }

        internal static void Unregister()
        {
            // The death hook is removed only if Register attached it; removing the stage handler
            // when it was never added leaves the event unchanged.
            if (extraLifeHooked)
            {
                On.RoR2.CharacterMaster.OnBodyDeath -= CharacterMaster_OnBodyDeath;
                extraLifeHooked = false;
            }
            Stage.onServerStageBegin -= Stage_onServerStageBegin;
        }

        /// <summary>
        /// Clamped so it never goes negative; for example, a stage that began at 10 reads 20 when
        /// Time.time is 30.
        /// </summary>
        internal static float StageAge => Mathf.Max(0f, Time.time - stageBeginTime);

        /// <summary>
        /// SureProcThisHit is a per-thread flag that stays true until the caller clears it;
        /// otherwise chance goes straight to Util.CheckRoll together with the attacker's master.
        /// </summary>
        internal static bool RollOnHit(float chance, CharacterMaster attackerMaster)
        {
            // WHY: SureProc の一件では遺物確率で落とさない。
            return SureProcThisHit || Util.CheckRoll(chance, attackerMaster);
        }

        /// <summary>
        /// True if the parry skill grants SureProc to the body, or if the hit's proc chain already
        /// carries SureProc.
        /// </summary>
        internal static bool AttackerHasSureProc(CharacterBody body, DamageInfo damageInfo)
        {
            if (RelicParrySkill.HasSureProc(body)) return true;
            if (damageInfo == null) return false;
            try
            {
                // The flag is looked up by a case-insensitive name on every call, so on game
                // builds where ProcType has no SureProc member this returns false, and any
                // exception is swallowed the same way.
                if (Enum.TryParse(typeof(ProcType), "SureProc", true, out object value) && value is ProcType flag)
                    return damageInfo.procChainMask.HasProc(flag);
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Server-only event, so the stage timer is reset only where NetworkServer runs stage
        /// logic.
        /// </summary>
        private static void Stage_onServerStageBegin(Stage stage)
        {
            stageBeginTime = Time.time;
        }

        // --------------------------------------------------------------
        //  復活の再来
        // --------------------------------------------------------------
        private static void RegisterRemainderBuff()
        {
            // Creates a visible, stackable, non-debuff buff; its stack count mirrors
            // RelicRemainderHold.stacks.
            RemainderBuff = ScriptableObject.CreateInstance<BuffDef>();
            RemainderBuff.name = "TICK_RelicRemainder";
            RemainderBuff.canStack = true;
            RemainderBuff.isDebuff = false;
            RemainderBuff.isCooldown = false;
            RemainderBuff.isHidden = false;
            RemainderBuff.buffColor = Color.white;
            // Tries three sources for the icon in order: the DLC2 extra-life addressable, then a
            // static CharacterBody field read by reflection, then a name search of BuffCatalog.
            BuffDef visual = LoadFirst<BuffDef>("RoR2/DLC2/bdExtraLifeBuff.asset");
            if (!visual)
            {
                FieldInfo dlcExtraLife = typeof(CharacterBody).GetField("DLC2ExtraLifeBuff", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);
                visual = dlcExtraLife != null ? dlcExtraLife.GetValue(null) as BuffDef : null;
            }
            if (!visual)
            {
                visual = FindBuffExact("DLC2ExtraLifeBuff", "bdExtraLifeBuff", "ExtraLifeBuff");
            }
            // If no source gives an icon, the buff keeps its white colour and has no sprite.
            if (visual && visual.iconSprite)
            {
                RemainderBuff.iconSprite = visual.iconSprite;
                RemainderBuff.buffColor = visual.buffColor;
            }
            // Registered through R2API, so the buff enters the game's catalog with the rest of the
            // content.
            ContentAddition.AddBuffDef(RemainderBuff);
        }

        // Forgive Me(rlb)の発火に付き 1 回積む。同じステージで発火が重なっても積まない。
        internal static void GrantRemainder(CharacterBody body)
        {
            // Runs only on the server, and only for a body that has a master.
            if (!NetworkServer.active || !body || !body.master || !RemainderBuff) return;
            RelicRemainderHold hold = HoldFor(body.master);
            // stageClearCount keys the once-per-stage rule, with 0 used when no run exists. Since
            // hold.stage starts at int.MinValue, the first call always takes the reset branch.
            int stage = Run.instance ? Run.instance.stageClearCount : 0;
            if (hold.stage != stage)
            {
                hold.stage = stage;
                hold.grantedThisStage = false;
            }
            // Example: the first grant on clear count 2 sets stacks to 1; a second pulse on that
            // stage returns here; the first pulse on clear count 3 raises stacks to 2.
            if (hold.grantedThisStage) return;
            hold.grantedThisStage = true;
            hold.stacks++;
            // Sets the buff count to the stored total rather than adding one, so the HUD shows
            // exactly hold.stacks.
            SyncRemainderBuff(body, hold.stacks);
        }

        // 次の致死でゲームオーバーを止め、少し後に復活させる。
        private static void CharacterMaster_OnBodyDeath(On.RoR2.CharacterMaster.orig_OnBodyDeath orig, CharacterMaster self, CharacterBody body)
        {
            // Decided before orig runs, so preventGameOver is already true when the vanilla death
            // handling runs.
            bool consume = NetworkServer.active && ShouldUseRemainder(self);
            if (consume)
            {
                self.preventGameOver = true;
                // Consumption clears every stack, not one: three stacks become zero after a single
                // revive.
                ConsumeRemainder(self, body);
            }
            orig(self, body);
            // Nothing more happens when no charge was used or the master is gone after orig.
            if (!consume || !self) return;
            // Set again after orig, so the flag is true once the vanilla handling has finished,
            // whatever that handling did to it.
            self.preventGameOver = true;
            // Falls back to the master's own transform when the body reference is already
            // destroyed.
            Vector3 pos = body ? body.footPosition : self.transform.position;
            SpawnEffect(HippoRezPrefab(), pos, 1f);
            // Uses its own standalone GameObject, so the delayed respawn does not depend on the
            // dead body; that object destroys itself after reviving.
            RelicRemainderRevive rev = new GameObject("RelicRemainderRevive").AddComponent<RelicRemainderRevive>();
            rev.Begin(self, pos, ExtraLifeDelay);
        }

        private static bool ShouldUseRemainder(CharacterMaster master)
        {
            // A master that never received a grant has no hold, which counts as no charge.
            RelicRemainderHold hold = master ? master.GetComponent<RelicRemainderHold>() : null;
            // WHY: 予備の命と復活の再来を重ね掛けしない。
            return hold && hold.stacks > 0 && !HasVanillaExtraLife(master);
        }

        /// <summary>
        /// Counts Dio's Best Friend and its void variant; each item def is checked for existence
        /// before its count is read.
        /// </summary>
        private static bool HasVanillaExtraLife(CharacterMaster master)
        {
            Inventory inv = master ? master.inventory : null;
            if (!inv) return false;
            // If either item is held, the remainder charge is left untouched and the vanilla
            // revive handles the death.
            if (RoR2Content.Items.ExtraLife && inv.GetItemCount(RoR2Content.Items.ExtraLife) > 0) return true;
            return DLC1Content.Items.ExtraLifeVoid && inv.GetItemCount(DLC1Content.Items.ExtraLifeVoid) > 0;
        }

        private static void ConsumeRemainder(CharacterMaster master, CharacterBody body)
        {
            RelicRemainderHold hold = HoldFor(master);
            hold.stacks = 0;
            SyncRemainderBuff(body, 0);
        }

        /// <summary>
        /// Attaches the hold on first use, so callers never receive null for a live master.
        /// </summary>
        private static RelicRemainderHold HoldFor(CharacterMaster master)
        {
            RelicRemainderHold hold = master.GetComponent<RelicRemainderHold>();
            if (!hold) hold = master.gameObject.AddComponent<RelicRemainderHold>();
            return hold;
        }

        /// <summary>
        /// Server-only; negative counts are clamped to zero.
        /// </summary>
        private static void SyncRemainderBuff(CharacterBody body, int stacks)
        {
            if (!body || !RemainderBuff || !NetworkServer.active) return;
            body.SetBuffCount(RemainderBuff.buffIndex, Mathf.Max(0, stacks));
        }

        // --------------------------------------------------------------
        //  既存の資産(プレハブ・effect・探索)
        // --------------------------------------------------------------
        private static GameObject ForgiveMeTickPrefab() { EnsureAssets(); return forgiveMeTickPrefab; }
        /// <summary>
        /// Each accessor triggers the one-time asset load before returning its field, which may
        /// still be null.
        /// </summary>
        private static GameObject DeathProjectilePrefab() { EnsureAssets(); return deathProjectilePrefab; }
        private static GameObject HippoRezPrefab() { EnsureAssets(); return hippoRezPrefab; }
        private static GameObject WightPrefab() { EnsureAssets(); return wightPrefab; }

        /// <summary>
        /// Plays the nova visual and sound, then fires a zero-damage, zero-proc blast only to
        /// collect the hurtboxes within 50 units.
        /// </summary>
        internal static void FireBlightNova(CharacterBody body, int stacks = 0)
        {
            if (!body) return;
            // A missing or non-positive stack count falls back to 2, so a call with stacks 0 gives
            // two Blight applications per target.
            if (stacks < 1) stacks = BlightStacks;
            Vector3 origin = body.corePosition;
            SpawnPeaceFlowerNova(body, origin);
            Util.PlaySound("Play_StageEvent_Wake_PeaceFlowers_Blast", body.gameObject);

            BlastAttack burst = new BlastAttack
            {
                attacker = body.gameObject,
                inflictor = body.gameObject,
                teamIndex = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player,
                position = origin,
                radius = BlightNovaRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = 0f,
                baseForce = 0f,
                crit = false,
                procCoefficient = 0f,
                damageColorIndex = DamageColorIndex.Bleed,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            };
            BlastAttack.Result result = burst.Fire();
            // A blast that reports no hit points ends here without applying any Blight.
            if (result.hitPoints == null) return;
            foreach (BlastAttack.HitPoint hit in result.hitPoints)
            {
                HurtBox box = hit.hurtBox;
                // Skips hits without a hurtbox, without a health component, or on a target that is
                // already dead.
                if (!box || !box.healthComponent || !box.healthComponent.alive) continue;
                GameObject target = box.healthComponent.gameObject;
                // Each loop pass is a separate InflictDot call lasting 5 seconds, so the stacks
                // value equals the Blight stacks added per target.
                for (int i = 0; i < stacks; i++)
                    DotController.InflictDot(target, body.gameObject, box, DotController.DotIndex.Blight, BlightDuration, 1f);
            }
        }

        /// <summary>
        /// Applies the Haunt DoT for 8 seconds to the victim's main hurtbox. It does nothing if the
        /// victim is missing or DotIndex has no Haunt member. The attacker may be null.
        /// </summary>
        internal static void ApplyHaunt(CharacterBody attackerBody, CharacterBody victimBody)
        {
            if (!victimBody) return;
            object index = HauntDot();
            if (index == null) return;
            GameObject attacker = attackerBody ? attackerBody.gameObject : null;
            DotController.InflictDot(victimBody.gameObject, attacker, victimBody.mainHurtBox, (DotController.DotIndex)index, HauntDuration, 1f);
        }

        // おわかれの日(Forgive Me, tsetrl02/rlb)。
        internal static void TriggerForgiveMe(CharacterBody body, Vector3 origin)
        {
            // Server-only. The depth counter makes IsForgiveMePulse true for everything that runs
            // inside, including kill handlers reached through FireOnKillAt, and it goes deeper
            // when those handlers pulse again.
            if (!NetworkServer.active || !body) return;
            forgiveMeDepth++;
            try
            {
                SpawnEffect(ForgiveMeTickPrefab(), origin, 1f);
                Util.PlaySound("Play_item_use_deathProjectile", body.gameObject);
                // Order: visual and sound, then the kill procs at origin, then the owner's wights.
                FireOnKillAt(body, origin);
                RelicKillHooks.FireOwnedWights(body, origin);
            }
            finally
            {
                // Decremented in finally, so a throwing handler cannot leave the pulse flag set.
                forgiveMeDepth--;
            }
        }

        internal static bool IsForgiveMePulse => forgiveMeDepth > 0;

        /// <summary>
        /// Aims at the nearest living enemy within 64 units of origin. Without one, it uses the aim
        /// direction, or the body's forward if there is no input bank. Damage is half the
        /// attacker's damage, for example 24 becomes 12.
        /// </summary>
        internal static void FireWight(CharacterBody attackerBody, Vector3 origin)
        {
            GameObject proj = WightPrefab();
            if (!attackerBody || !proj || !ProjectileManager.instance) return;
            HurtBox target = FindEnemyHurtBox(attackerBody, origin, 64f);
            Vector3 dir = target ? (target.transform.position - origin).normalized
                                 : (attackerBody.inputBank ? attackerBody.inputBank.aimDirection : attackerBody.transform.forward);
            // A target at origin gives a zero vector after normalizing, so world forward is used
            // in its place.
            if (dir.sqrMagnitude < 0.01f) dir = Vector3.forward;
            FireProjectileInfo info = new FireProjectileInfo
            {
                projectilePrefab = proj,
                position = origin,
                rotation = Util.QuaternionSafeLookRotation(dir),
                owner = attackerBody.gameObject,
                damage = attackerBody.damage * WightDamageCoefficient,
                force = 0f,
                crit = Util.CheckRoll(attackerBody.crit, attackerBody.master),
                damageColorIndex = DamageColorIndex.Bleed
            };
            ProjectileManager.instance.FireProjectile(info);
        }

        /// <summary>
        /// Pulses per burst by relic code: 6 for tsetrl02 and rlb, 1 for testreignA12, and 2 for
        /// every other code.
        /// </summary>
        internal static int ForgiveMeBurstCount(RelicEffect effect)
        {
            if (effect.Code == "tsetrl02" || effect.Code == "rlb") return 6;
            if (effect.Code == "testreignA12") return 1;
            return 2;
        }
        /// <summary>
        /// A zero or negative Value falls back to a 5 second interval.
        /// </summary>
        internal static float ForgiveMeInterval(RelicEffect effect) { return effect.Value > 0f ? effect.Value : 5f; }

        /// <summary>
        /// The DamageInfo carries the owner's damage and a freshly rolled crit, so kill handlers
        /// see the owner as the killer at origin.
        /// </summary>
        private static void FireOnKillAt(CharacterBody owner, Vector3 origin)
        {
            // WHY: キルでしか鳴らない購読にキルを届けるため、使い切りの非表示の的を作り、
            //      その死として手でキル時処理を呼ぶ。
            DamageInfo info = new DamageInfo
            {
                attacker = owner.gameObject,
                inflictor = owner.gameObject,
                damage = owner.damage,
                position = origin,
                procCoefficient = 1f,
                damageType = DamageType.Generic,
                crit = owner.RollCrit()
            };
            // Without a dummy that has a HealthComponent there is no victim for the report, so no
            // kill procs fire.
            GameObject dummy = CreateHiddenKillDummy(origin, owner);
            HealthComponent dummyHealth = dummy ? dummy.GetComponent<HealthComponent>() : null;
            if (!dummyHealth)
            {
                if (dummy) UnityEngine.Object.Destroy(dummy);
                return;
            }
            // The dummy's combined health is used as health before damage, or 1 when that value is
            // not positive.
            float combinedHealth = dummyHealth.combinedHealth > 0f ? dummyHealth.combinedHealth : 1f;
            DamageReport report = new DamageReport(info, dummyHealth, info.damage, combinedHealth);
            try
            {
                TriggerKillProcs(report);
            }
            catch (Exception e)
            {
                Plugin.Log?.LogWarning("キル時効果の発動に失敗しました: " + e.Message);
            }
            finally
            {
                // Destroyed in finally, so a throwing handler does not leave the hidden dummy in
                // the scene.
                if (dummy) UnityEngine.Object.Destroy(dummy);
            }
        }

        /// <summary>
        /// Prefers TriggerCharacterDeathProc and falls back to OnCharacterDeath, both found by
        /// reflection. If neither exists, or GlobalEventManager has no instance, the kill is
        /// silently dropped.
        /// </summary>
        private static void TriggerKillProcs(DamageReport report)
        {
            if (!GlobalEventManager.instance) return;
            // 世代により TriggerCharacterDeathProc / OnCharacterDeath のどちらかが在る。どちらでもキルを伝える。
            MethodInfo trigger = TriggerCharacterDeathProcMethod();
            if (trigger != null) { trigger.Invoke(GlobalEventManager.instance, new object[] { report }); return; }
            // This fallback lookup is not cached and runs on every call that reaches it.
            MethodInfo death = typeof(GlobalEventManager).GetMethod("OnCharacterDeath", BindingFlags.Public | BindingFlags.Instance | BindingFlags.NonPublic);
            death?.Invoke(GlobalEventManager.instance, new object[] { report });
        }

        /// <summary>
        /// Turns a DeathProjectile clone into an inert victim. It has no movement, physics,
        /// rendering or projectile behaviour, and sits on the Neutral team, while its controller
        /// keeps the owner.
        /// </summary>
        private static GameObject CreateHiddenKillDummy(Vector3 origin, CharacterBody owner)
        {
            GameObject prefab = DeathProjectilePrefab();
            if (!prefab) return null;
            GameObject dummy = UnityEngine.Object.Instantiate(prefab, origin, Quaternion.identity);
            // Disabled with speed zeroed, so the clone never travels from origin.
            foreach (ProjectileSimple simple in dummy.GetComponentsInChildren<ProjectileSimple>(true))
            {
                simple.enabled = false;
                simple.desiredForwardSpeed = 0f;
            }
            // Made kinematic with zero velocity, so physics cannot move the clone before it is
            // destroyed.
            foreach (Rigidbody body in dummy.GetComponentsInChildren<Rigidbody>(true))
            {
                body.velocity = Vector3.zero;
                body.angularVelocity = Vector3.zero;
                body.isKinematic = true;
            }
            foreach (Renderer renderer in dummy.GetComponentsInChildren<Renderer>(true))
            {
                renderer.enabled = false;
            }
            ProjectileController controller = dummy.GetComponent<ProjectileController>();
            if (controller)
            {
                controller.owner = owner.gameObject;
                // Disabled after the owner is set, so the owner is stored but the controller's
                // per-frame behaviour does not run.
                controller.enabled = false;
            }
            TeamFilter filter = dummy.GetComponent<TeamFilter>();
            if (filter) filter.teamIndex = TeamIndex.Neutral;
            TeamComponent team = dummy.GetComponent<TeamComponent>();
            if (team) team.teamIndex = TeamIndex.Neutral;
            // Looked up on the root first and then on the children, inactive ones included.
            DeathProjectile death = dummy.GetComponent<DeathProjectile>() ?? dummy.GetComponentInChildren<DeathProjectile>(true);
            if (death)
            {
                // The DeathProjectile behaviour is disabled, so the clone does not run its own
                // on-kill logic.
                death.enabled = false;
                death.teamIndex = TeamIndex.Neutral;
            }
            return dummy;
        }

        // --------------------------------------------------------------
        //  既存ユーティリティ
        // --------------------------------------------------------------
        private static void EnsureAssets()
        {
            // Runs once per process, whether or not the loads succeed.
            if (assetsTried) return;
            assetsTried = true;
            BindPeaceFlowerAssets();
            forgiveMeTickPrefab = LoadFirst<GameObject>(
                "RoR2/Base/DeathProjectile/DeathProjectileTickEffect.prefab");
            deathProjectilePrefab = LoadFirst<GameObject>(
                "RoR2/Base/DeathProjectile/DeathProjectile.prefab");
            if (deathProjectilePrefab)
            {
                DeathProjectile death = deathProjectilePrefab.GetComponent<DeathProjectile>()
                    ?? deathProjectilePrefab.GetComponentInChildren<DeathProjectile>(true);
                // When the DeathProjectile prefab names its own OnKillTickEffect, that effect
                // replaces the one loaded by path.
                if (death && death.OnKillTickEffect) forgiveMeTickPrefab = death.OnKillTickEffect;
            }
            hippoRezPrefab = LoadFirst<GameObject>("RoR2/Base/ExtraLife/HippoRezEffect.prefab");
            // The two keys are tried in order, and the first that loads wins.
            wightPrefab = LoadFirst<GameObject>(
                "RoR2/DLC4/Acolyte/HauntWight.prefab",
                "RoR2/DLC4/Acolyte/WightLauncher.prefab");
        }

        private static object HauntDot()
        {
            // Cached after the first call, including a null result.
            if (hauntDotResolved) return hauntDotIndex;
            hauntDotResolved = true;
            if (Enum.TryParse(typeof(DotController.DotIndex), "Haunt", true, out object parsed))
                hauntDotIndex = parsed;
            return hauntDotIndex;
        }

        /// <summary>
        /// Defaults to the Blight radius; BindPeaceFlowerAssets replaces it only when the conduit's
        /// radius field reads as a positive float.
        /// </summary>
        private static float peaceFlowerNovaScale = RelicKillPulse.BlightNovaRadius;

        // ピースフラワーの資産束縛。effect asset と radius を読み、読めなければ既定値のまま。
        private static void BindPeaceFlowerAssets()
        {
            // Two conduit prefab keys are tried in order.
            GameObject conduit = LoadFirst<GameObject>(
                "RoR2/DLC4/SoulConduit.prefab",
                "RoR2/DLC4/SoulConduitStall.prefab");
            // The controller type is found by name, so on builds without it the nova prefab and
            // radius stay at their defaults.
            Type donationType = typeof(CharacterBody).Assembly.GetType("RoR2.WakeDonationController");
            Component donation = null;
            if (conduit != null && donationType != null)
                donation = conduit.GetComponent(donationType) ?? conduit.GetComponentInChildren(donationType, true);
            if (donation != null)
            {
                FieldInfo prefabField = donationType.GetField("explosionPrefab", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                peaceFlowerNovaPrefab = prefabField != null ? prefabField.GetValue(donation) as GameObject : null;
                FieldInfo radiusField = donationType.GetField("radius", BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance);
                // A missing field, a non-float value, or a value of zero or less keeps the default
                // radius.
                if (radiusField != null && radiusField.GetValue(donation) is float radius && radius > 0f)
                    peaceFlowerNovaScale = radius;
            }
            DelayBlast blast = peaceFlowerNovaPrefab
                ? peaceFlowerNovaPrefab.GetComponent<DelayBlast>()
                : null;
            if (blast == null && peaceFlowerNovaPrefab)
                blast = peaceFlowerNovaPrefab.GetComponentInChildren<DelayBlast>(true);
            // The explosion effect comes from the nova prefab's DelayBlast; the NewWaveEffect path
            // is used only when that gives nothing.
            if (blast && blast.explosionEffect)
                peaceFlowerExplosionEffect = blast.explosionEffect;
            if (!peaceFlowerExplosionEffect)
                peaceFlowerExplosionEffect = LoadFirst<GameObject>("RoR2/DLC4/Wake/NewWaveEffect.prefab");
        }

        /// <summary>
        /// Spawns the explosion effect scaled to the radius when one was found. Only when none
        /// loaded does it instantiate the nova prefab and detonate it with zero damage, force and
        /// proc, so the visual never hurts anything.
        /// </summary>
        private static void SpawnPeaceFlowerNova(CharacterBody body, Vector3 origin)
        {
            EnsureAssets();
            float radius = peaceFlowerNovaScale > 0f ? peaceFlowerNovaScale : RelicKillPulse.BlightNovaRadius;
            if (peaceFlowerExplosionEffect)
            {
                SpawnEffect(peaceFlowerExplosionEffect, origin, radius);
                return;
            }

            if (!peaceFlowerNovaPrefab || !body) return;
            GameObject nova = UnityEngine.Object.Instantiate(peaceFlowerNovaPrefab, origin, Quaternion.identity);
            DelayBlast blast = nova.GetComponent<DelayBlast>() ?? nova.GetComponentInChildren<DelayBlast>(true);
            if (!blast)
            {
                // A nova without a DelayBlast has nothing to detonate and is just removed after 5
                // seconds.
                UnityEngine.Object.Destroy(nova, 5f);
                return;
            }
            blast.position = origin;
            blast.baseDamage = 0f;
            blast.baseForce = 0f;
            blast.bonusForce = Vector3.zero;
            blast.radius = radius;
            blast.attacker = body.gameObject;
            blast.inflictor = body.gameObject;
            blast.crit = false;
            // A zero timer together with the direct Detonate call makes the blast fire now rather
            // than after its delay.
            blast.maxTimer = 0f;
            blast.procCoefficient = 0f;
            blast.damageColorIndex = DamageColorIndex.Bleed;
            blast.falloffModel = BlastAttack.FalloffModel.None;
            blast.attackerFiltering = AttackerFiltering.NeverHitSelf;
            TeamFilter filter = nova.GetComponent<TeamFilter>();
            if (filter) filter.teamIndex = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player;
            blast.Detonate();
        }

        // 射程内の最も近い敵対陣営の生体。
        private static HurtBox FindEnemyHurtBox(CharacterBody attacker, Vector3 origin, float range)
        {
            TeamIndex self = attacker.teamComponent ? attacker.teamComponent.teamIndex : TeamIndex.Player;
            HurtBox best = null;
            // The best distance starts at range squared, for example 4096 for 64, so only bodies
            // within range qualify and an empty search returns null.
            float bestSqr = range * range;
            for (TeamIndex team = TeamIndex.Player; team < TeamIndex.Count; team++)
            {
                if (team == self) continue;
                ReadOnlyCollection<TeamComponent> members = TeamComponent.GetTeamMembers(team);
                if (members == null) continue;
                foreach (TeamComponent member in members)
                {
                    if (!member || !member.body || !member.body.healthComponent || !member.body.healthComponent.alive) continue;
                    if (!member.body.mainHurtBox) continue;
                    float sqr = (member.body.corePosition - origin).sqrMagnitude;
                    // Equal distances are not skipped, so on a tie the member checked later wins.
                    if (sqr > bestSqr) continue;
                    bestSqr = sqr;
                    best = member.body.mainHurtBox;
                }
            }
            return best;
        }

        /// <summary>
        /// Loads each key synchronously, and an exception from a bad key is swallowed; it returns
        /// the first asset that loads, or null when none do.
        /// </summary>
        private static T LoadFirst<T>(params string[] keys) where T : UnityEngine.Object
        {
            for (int i = 0; i < keys.Length; i++)
            {
                try
                {
                    T loaded = Addressables.LoadAssetAsync<T>(keys[i]).WaitForCompletion();
                    if (loaded) return loaded;
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Searches BuffCatalog in index order with case-insensitive names, so the lowest-indexed
        /// buff matching any listed name wins, whatever the order of the names.
        /// </summary>
        private static BuffDef FindBuffExact(params string[] names)
        {
            for (int i = 0; i < BuffCatalog.buffCount; i++)
            {
                BuffDef buff = BuffCatalog.GetBuffDef((BuffIndex)i);
                if (!buff || string.IsNullOrEmpty(buff.name)) continue;
                for (int j = 0; j < names.Length; j++)
                    if (string.Equals(buff.name, names[j], StringComparison.OrdinalIgnoreCase)) return buff;
            }
            return null;
        }

        private static MethodInfo TriggerCharacterDeathProcMethod()
        {
            if (triggerCharacterDeathProc == null)
                triggerCharacterDeathProc = typeof(GlobalEventManager).GetMethod("TriggerCharacterDeathProc",
                    BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            return triggerCharacterDeathProc;
        }

        /// <summary>
        /// Prefabs with an EffectComponent go through EffectManager with transmit set, so clients
        /// see them too. Others are instantiated locally and destroyed after 5 seconds, scaled by
        /// scale / 50 with a floor of 0.01: scale 25 gives 0.5, and scale 1 gives 0.02.
        /// </summary>
        private static void SpawnEffect(GameObject prefab, Vector3 origin, float scale)
        {
            if (!prefab) return;
            if (prefab.GetComponent<EffectComponent>())
            {
                EffectManager.SpawnEffect(prefab, new EffectData { origin = origin, scale = scale, rotation = Quaternion.identity }, true);
                return;
            }

            GameObject inst = UnityEngine.Object.Instantiate(prefab, origin, Quaternion.identity);
            inst.transform.localScale = Vector3.one * Mathf.Max(0.01f, scale / BlightNovaRadius);
            UnityEngine.Object.Destroy(inst, 5f);
        }

    }
}
