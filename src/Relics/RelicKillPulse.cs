/*
 * Implements relic effects tied to kills and an extra life. FireBlightNova fires a blast that
 * deals no damage and then puts stacks of Blight on each live target it hit. ApplyHaunt adds a
 * Haunt damage-over-time looked up by name, and FireWight launches a wight projectile.
 * TriggerForgiveMe fires the game's on-kill procs at a chosen point by using a hidden, neutral
 * copy of the DeathProjectile prefab as the victim. Register hooks master body deaths and server
 * stage starts and creates the remainder buff; Unregister removes both hooks. Remainder stacks
 * live on a RelicRemainderHold on the master: at most one is added per stage, and on death all are
 * spent to schedule a RelicRemainderRevive, unless a vanilla extra-life item is held. Assets load
 * once, on first use, through EnsureAssets.
 */
using System;
using System.Collections.ObjectModel;
using System.Reflection;
using BepInEx.Configuration;
using HG;
using R2API;
using RoR2;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.ResourceManagement.AsyncOperations;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// Static holder for the relic tunables, the shared lazy-loaded assets and the death hook. Its
    /// state is process-wide, apart from the two ThreadStatic flags.
    /// </summary>
    internal static class RelicKillPulse
    {
        // Tunables
        internal const float BlightNovaRadius = 50f;
        /// <summary>
        /// Seconds for each Blight application that FireBlightNova makes on a victim.
        /// </summary>
        internal const float BlightDuration = 5f;
        /// <summary>
        /// Default number of Blight applications per victim, used when FireBlightNova receives a
        /// stacks value below 1, including the default of 0.
        /// </summary>
        internal const int BlightStacks = 2;

        /// <summary>
        /// Seconds for the Haunt effect applied by ApplyHaunt.
        /// </summary>
        internal const float HauntDuration = 8f;
        /// <summary>
        /// Multiplier on the attacker's damage stat for each wight; a body with damage 12 fires
        /// wights that deal 6.
        /// </summary>
        internal const float WightDamageCoefficient = 0.5f;

        /// <summary>
        /// Seconds between the death and the respawn call made by RelicRemainderRevive.
        /// </summary>
        internal const float ExtraLifeDelay = 2f;
        internal const float ExtraLifeStageSeconds = 60f;

        /// <summary>
        /// In this class this value is used as the proc coefficient of the nova's BlastAttack and
        /// of its DelayBlast.
        /// </summary>
        internal const float ForgiveMeBurstGap = 0.2f;

        /// <summary>
        /// Nesting count for TriggerForgiveMe. Being ThreadStatic, each thread keeps its own count,
        /// so IsForgiveMePulse stays true for re-entrant calls made on the same thread during a
        /// pulse.
        /// </summary>
        [ThreadStatic]
        private static int forgiveMeDepth;

        /// <summary>
        /// 立っている間は RollOnHit を必ず成功にする。
        /// </summary>
        [ThreadStatic]
        internal static bool SureProcThisHit;

        /// <summary>
        /// Read from the explosionPrefab field of the conduit's donation controller. It is cloned
        /// only when no separate explosion effect was found.
        /// </summary>
        private static GameObject peaceFlowerNovaPrefab;
        /// <summary>
        /// Taken from the nova prefab's DelayBlast, or else from a fallback Addressables key.
        /// SpawnPeaceFlowerNova uses it in preference to cloning the nova prefab.
        /// </summary>
        private static GameObject peaceFlowerExplosionEffect;
        /// <summary>
        /// Loaded by key, then replaced by the DeathProjectile prefab's OnKillTickEffect when that
        /// prefab has one.
        /// </summary>
        private static GameObject forgiveMeTickPrefab;
        /// <summary>
        /// Source prefab that is cloned for each pulse to serve as the hidden kill victim.
        /// </summary>
        private static GameObject deathProjectilePrefab;
        /// <summary>
        /// Effect shown at the spot of death when a remainder revive is scheduled.
        /// </summary>
        private static GameObject hippoRezPrefab;
        /// <summary>
        /// Wight projectile, taken from the first of two keys that loads.
        /// </summary>
        private static GameObject wightPrefab;
        /// <summary>
        /// Set before loading begins, so there is only one load attempt per process; any asset that
        /// fails stays null and is not retried.
        /// </summary>
        private static bool assetsTried;
        /// <summary>
        /// Lets Unregister remove the OnBodyDeath hook only after Register has added it.
        /// </summary>
        private static bool extraLifeHooked;
        /// <summary>
        /// Time.time at the latest server stage start, or at Register; StageAge measures from this
        /// value.
        /// </summary>
        private static float stageBeginTime;
        /// <summary>
        /// Cached reflection result. It stays null when the method is not found, so the lookup is
        /// repeated on each call.
        /// </summary>
        private static MethodInfo triggerCharacterDeathProc;
        /// <summary>
        /// Boxed DotIndex named Haunt, or null when the enum has no such member. It is kept as an
        /// object so the member is found by name at runtime.
        /// </summary>
        private static object hauntDotIndex;
        /// <summary>
        /// Marks that the Haunt lookup has run, so a missing member is not parsed again on every
        /// call.
        /// </summary>
        private static bool hauntDotResolved;

        /// <summary>
        /// Buff that shows remainder stacks on the body. It is null until Register has run, and
        /// GrantRemainder and SyncRemainderBuff do nothing while it is null.
        /// </summary>
        internal static BuffDef RemainderBuff
        {
            get; private set;
        }

        /// <summary>
        /// Sets the hook flag, subscribes the death and stage-start handlers, and seeds
        /// stageBeginTime so StageAge counts from registration until the first stage begins. It
        /// then creates the buff.
        /// </summary>
        internal static void Register()
        {
            extraLifeHooked = true;
            On.RoR2.CharacterMaster.OnBodyDeath += CharacterMaster_OnBodyDeath;
            Stage.onServerStageBegin += Stage_onServerStageBegin;
            stageBeginTime = Time.time;
            RegisterRemainderBuff();
        }

        /// <summary>
        /// The stage-start handler is removed without a check, because removing a delegate that was
        /// never added from a C# event does nothing.
        /// </summary>
        internal static void Unregister()
        {
            if (extraLifeHooked)
            {
                On.RoR2.CharacterMaster.OnBodyDeath -= CharacterMaster_OnBodyDeath;
                extraLifeHooked = false;
            }
            Stage.onServerStageBegin -= Stage_onServerStageBegin;
        }

        /// <summary>
        /// Seconds since the stage began, never below zero. A stage that began at Time.time 100,
        /// read at 130.5, gives 30.5.
        /// </summary>
        internal static float StageAge => Mathf.Max(0f, Time.time - stageBeginTime);

        /// <summary>
        /// 確率判定を一本化する。SureProcThisHit が立っている一撃なら必ず通る。それ以外は通常のロール。
        /// </summary>
        internal static bool RollOnHit(float chance, CharacterMaster attackerMaster) =>
            SureProcThisHit || Util.CheckRoll(chance, attackerMaster);

        /// <summary>
        /// 受けた被ダメージが「必ず成功（SureProc）」扱いかどうか。RelicParrySkill.HasSureProc が真か、
        /// procChainMask に RoR2.ProcType.SureProc が含まれていれば true。
        /// </summary>
        internal static bool AttackerHasSureProc(CharacterBody body, DamageInfo damageInfo)
        {
            if (RelicParrySkill.HasSureProc(body))
            {
                return true;
            }
            if (damageInfo == null)
            {
                return false;
            }
            // SureProc is looked up by name, case-insensitively. When ProcType has no such member,
            // the parse fails and the method returns false; any exception also leads to false.
            try
            {
                object procType;
                if (Enum.TryParse(typeof(ProcType), "SureProc", true, out procType) && procType is ProcType t)
                {
                    return damageInfo.procChainMask.HasProc(t);
                }
            }
            catch { }
            return false;
        }

        /// <summary>
        /// Runs on the server at each stage start, resetting StageAge to zero.
        /// </summary>
        private static void Stage_onServerStageBegin(Stage stage)
        {
            stageBeginTime = Time.time;
        }

        /// <summary>
        /// Creates a visible, stacking, non-debuff buff. It borrows the icon and colour of the
        /// game's extra-life buff, tried in order: an Addressables key, a static CharacterBody
        /// field read by reflection, then a case-insensitive name scan of BuffCatalog. If none of
        /// these finds a buff with an icon, the buff stays white with no icon.
        /// </summary>
        private static void RegisterRemainderBuff()
        {
            RemainderBuff = ScriptableObject.CreateInstance<BuffDef>();
            RemainderBuff.name = "TICK_RelicRemainder";
            RemainderBuff.canStack = true;
            RemainderBuff.isDebuff = false;
            RemainderBuff.isCooldown = false;
            RemainderBuff.isHidden = false;
            RemainderBuff.buffColor = Color.white;

            BuffDef extraLifeBuff =
                LoadFirst<BuffDef>("RoR2/DLC2/bdExtraLifeBuff.asset");
            if (extraLifeBuff == null)
            {
                FieldInfo field = typeof(CharacterBody).GetField("DLC2ExtraLifeBuff", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic);
                extraLifeBuff = field != null ? field.GetValue(null) as BuffDef : null;
            }
            if (extraLifeBuff == null)
            {
                extraLifeBuff = FindBuffExact("DLC2ExtraLifeBuff", "bdExtraLifeBuff", "ExtraLifeBuff");
            }
            // The colour is copied only together with the icon, so a buff found without an icon
            // leaves the white default in place.
            if (extraLifeBuff != null && extraLifeBuff.iconSprite != null)
            {
                RemainderBuff.iconSprite = extraLifeBuff.iconSprite;
                RemainderBuff.buffColor = extraLifeBuff.buffColor;
            }

            ContentAddition.AddBuffDef(RemainderBuff);
        }

        /// <summary>
        /// Server only. Adds one stack at most once per stage, where the stage is
        /// Run.stageClearCount, or 0 when there is no Run. Calls at clear counts 2, 2 and 3 give
        /// stacks of 1, 1 and 2. Stacks build up until the master's death spends all of them.
        /// </summary>
        internal static void GrantRemainder(CharacterBody body)
        {
            if (!NetworkServer.active || body == null || body.master == null || RemainderBuff == null)
            {
                return;
            }
            RelicRemainderHold hold = HoldFor(body.master);
            int stage = Run.instance != null ? Run.instance.stageClearCount : 0;
            // A new hold starts with stage int.MinValue, so its first grant always passes through
            // this reset.
            if (hold.stage != stage)
            {
                hold.stage = stage;
                hold.grantedThisStage = false;
            }
            if (hold.grantedThisStage)
            {
                return;
            }
            hold.grantedThisStage = true;
            hold.stacks++;
            SyncRemainderBuff(body, hold.stacks);
        }

        /// <summary>
        /// Plays the nova visual and sound, then fires a blast of radius 50 around the body's core
        /// with no damage and no force, used only to find targets. Each live target hit then
        /// receives Blight stacks times from this body, each application lasting 5 seconds.
        /// </summary>
        internal static void FireBlightNova(CharacterBody body, int stacks = 0)
        {
            if (body == null)
            {
                return;
            }
            if (stacks < 1)
            {
                stacks = BlightStacks;
            }

            Vector3 origin = body.corePosition;
            SpawnPeaceFlowerNova(body, origin);
            Util.PlaySound("Play_StageEvent_Wake_PeaceFlowers_Blast", body.gameObject);

            BlastAttack blast = new BlastAttack
            {
                attacker = body.gameObject,
                inflictor = body.gameObject,
                teamIndex = body.teamComponent != null ? body.teamComponent.teamIndex : TeamIndex.Player,
                position = origin,
                radius = BlightNovaRadius,
                falloffModel = BlastAttack.FalloffModel.None,
                baseDamage = 0f,
                baseForce = 0f,
                crit = false,
                procCoefficient = ForgiveMeBurstGap,
                procChainMask = RelicProcChain.Mark(null, RelicProcChain.Blast),
                damageColorIndex = DamageColorIndex.Bleed,
                attackerFiltering = AttackerFiltering.NeverHitSelf
            };
            BlastAttack.Result result = blast.Fire();
            // A blast result without a hit list ends the method after the visuals, applying no
            // Blight.
            if (result.hitPoints == null)
            {
                return;
            }
            foreach (BlastAttack.HitPoint hp in result.hitPoints)
            {
                HurtBox hurt = hp.hurtBox;
                // Targets already dead or lacking a health component are skipped, so no
                // damage-over-time lands on a corpse.
                if (hurt == null || hurt.healthComponent == null || !hurt.healthComponent.alive)
                {
                    continue;
                }
                GameObject victim = hurt.healthComponent.gameObject;
                // With stacks left at 0, this becomes BlightStacks, so there are two InflictDot
                // calls per victim.
                for (int i = 0; i < stacks; i++)
                {
                    DotController.InflictDot(victim, body.gameObject, hurt, DotController.DotIndex.Blight, BlightDuration);
                }
            }
        }

        /// <summary>
        /// Does nothing when the victim is null or DotIndex has no Haunt member. A null attacker
        /// body is allowed and passes a null attacker to InflictDot.
        /// </summary>
        internal static void ApplyHaunt(CharacterBody attackerBody, CharacterBody victimBody)
        {
            if (victimBody == null)
            {
                return;
            }
            object hauntIndex = HauntDot();
            if (hauntIndex == null)
            {
                return;
            }
            GameObject attacker = attackerBody != null ? attackerBody.gameObject : null;
            DotController.InflictDot(
                victimBody.gameObject,
                attacker,
                victimBody.mainHurtBox,
                (DotController.DotIndex)hauntIndex,
                HauntDuration);
        }

        /// <summary>
        /// Server only. Shows the tick effect, plays the sound, fires on-kill procs at origin
        /// through a hidden victim, then calls RelicKillHooks.FireOwnedWights. The depth count is
        /// raised around all of this and lowered in finally, so it comes back down even if a step
        /// throws.
        /// </summary>
        internal static void TriggerForgiveMe(CharacterBody body, Vector3 origin)
        {
            if (!NetworkServer.active || body == null)
            {
                return;
            }
            forgiveMeDepth++;
            try
            {
                SpawnEffect(ForgiveMeTickPrefab(), origin, 1f);
                Util.PlaySound("Play_item_use_deathProjectile", body.gameObject);
                FireOnKillAt(body, origin);
                RelicKillHooks.FireOwnedWights(body, origin);
            }
            finally
            {
                forgiveMeDepth--;
            }
        }

        /// <summary>
        /// True only while a TriggerForgiveMe call is running on the current thread, including code
        /// that runs from inside that call.
        /// </summary>
        internal static bool IsForgiveMePulse => forgiveMeDepth > 0;

        /// <param name="source">スポーン元の一発。プロックチェーンの重複判定と印付けに使う。</param>
        internal static void FireWight(CharacterBody attackerBody, Vector3 origin, DamageInfo source = null)
        {
            // Returns early when RelicProcChain.Already is true for the source and the Wight flag.
            // The projectile below is marked with the same flag through RelicProcChain.Mark.
            if (RelicProcChain.Already(source, RelicProcChain.Wight))
            {
                return;
            }
            GameObject wight = WightPrefab();
            if (attackerBody == null || wight == null || ProjectileManager.instance == null)
            {
                return;
            }
            // Aims at the nearest live enemy core within 64 units. With no such target it uses the
            // attacker's aim direction, or its forward vector when it has no input bank.
            HurtBox target = FindEnemyHurtBox(attackerBody, origin, 64f);
            Vector3 dir = target != null
                ? (target.transform.position - origin).normalized
                : (attackerBody.inputBank != null ? attackerBody.inputBank.aimDirection : attackerBody.transform.forward);
            // A zero direction, such as a target core exactly at origin, cannot give a usable
            // rotation. A normalized vector has a squared length of either 0 or about 1, so 0.01
            // separates the two cases, and world forward is used for the zero case.
            if (dir.sqrMagnitude < 0.01f)
            {
                dir = Vector3.forward;
            }
            FireProjectileInfo info = new FireProjectileInfo
            {
                projectilePrefab = wight,
                position = origin,
                rotation = Util.QuaternionSafeLookRotation(dir),
                owner = attackerBody.gameObject,
                damage = attackerBody.damage * WightDamageCoefficient,
                force = 0f,
                crit = Util.CheckRoll(attackerBody.crit, attackerBody.master),
                damageColorIndex = DamageColorIndex.Bleed,
                procChainMask = RelicProcChain.Mark(source, RelicProcChain.Wight)
            };
            ProjectileManager.instance.FireProjectile(info);
        }

        /// <summary>
        /// Number of pulses in a burst for an effect code: two codes give 6, one code gives 1, and
        /// any other code gives 2.
        /// </summary>
        internal static int ForgiveMeBurstCount(RelicEffect effect)
        {
            if (effect.Code == "tsetrl02" || effect.Code == "rlb")
            {
                return 6;
            }
            if (effect.Code == "testreignA12")
            {
                return 1;
            }
            return 2;
        }

        /// <summary>
        /// Seconds between pulses: the effect's Value when it is positive, otherwise 5. A Value of
        /// 0 or -1 gives 5; a Value of 3.5 gives 3.5.
        /// </summary>
        internal static float ForgiveMeInterval(RelicEffect effect)
        {
            return effect.Value > 0f ? effect.Value : 5f;
        }

        /// <summary>
        /// Builds a DamageInfo with the owner's damage and a crit roll, pairs it with the hidden
        /// victim's HealthComponent in a DamageReport, and runs the game's death-proc path with it.
        /// On-kill effects then fire at origin as if the owner had made a kill there. Once created,
        /// the victim is destroyed on every path, and exceptions are logged instead of thrown.
        /// </summary>
        private static void FireOnKillAt(CharacterBody owner, Vector3 origin)
        {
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

            GameObject dummyBody = CreateHiddenKillDummy(origin, owner);
            HealthComponent dummyHealth = dummyBody != null
                ? dummyBody.GetComponent<HealthComponent>()
                : null;

            // A victim without a HealthComponent cannot back a DamageReport, so the clone is
            // discarded and no procs fire.
            if (dummyHealth == null)
            {
                if (dummyBody != null)
                {
                    UnityEngine.Object.Destroy(dummyBody);
                }
                return;
            }

            // A combined health of zero or below is replaced with 1 before it is passed as the
            // report's last constructor argument.
            float combinedHealth = dummyHealth.combinedHealth > 0f ? dummyHealth.combinedHealth : 1f;
            DamageReport report = new DamageReport(info, dummyHealth, info.damage, combinedHealth);

            try
            {
                TriggerKillProcs(report);
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogWarning("キル時効果の発動に失敗しました: " + ex.Message);
            }
            finally
            {
                if (dummyBody != null)
                {
                    UnityEngine.Object.Destroy(dummyBody);
                }
            }
        }

        /// <summary>
        /// Prefers TriggerCharacterDeathProc and falls back to OnCharacterDeath, both found by
        /// reflection whatever their visibility. It does nothing when there is no
        /// GlobalEventManager instance or neither method exists. Exceptions from the invoked method
        /// come back wrapped by reflection and are caught by FireOnKillAt.
        /// </summary>
        private static void TriggerKillProcs(DamageReport report)
        {
            if (GlobalEventManager.instance == null)
            {
                return;
            }
            MethodInfo method = TriggerCharacterDeathProcMethod();
            if (method != null)
            {
                method.Invoke(GlobalEventManager.instance, new object[] { report });
                return;
            }
            method = typeof(GlobalEventManager).GetMethod(
                "OnCharacterDeath",
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            method?.Invoke(GlobalEventManager.instance, new object[] { report });
        }

        /// <summary>
        /// Clones the DeathProjectile prefab at origin and disables it: movement components are
        /// turned off, rigid bodies are stopped and made kinematic, renderers are hidden, the
        /// controller and the DeathProjectile component are disabled, and the team fields are set
        /// to Neutral. The owner is recorded on the controller. The clone exists only to give a
        /// DamageReport its victim, and the caller destroys it.
        /// </summary>
        private static GameObject CreateHiddenKillDummy(Vector3 origin, CharacterBody owner)
        {
            GameObject prefab = DeathProjectilePrefab();
            if (prefab == null)
            {
                return null;
            }

            GameObject instance = UnityEngine.Object.Instantiate(
                prefab,
                origin,
                Quaternion.identity);

            // Searches include inactive children, so disabled sub-objects cannot start moving or
            // become visible once the clone exists.
            foreach (ProjectileSimple simple in instance.GetComponentsInChildren<ProjectileSimple>(true))
            {
                simple.enabled = false;
                simple.desiredForwardSpeed = 0f;
            }

            foreach (Rigidbody rb in instance.GetComponentsInChildren<Rigidbody>(true))
            {
                rb.velocity = Vector3.zero;
                rb.angularVelocity = Vector3.zero;
                rb.isKinematic = true;
            }

            foreach (Renderer renderer in instance.GetComponentsInChildren<Renderer>(true))
            {
                renderer.enabled = false;
            }

            ProjectileController controller = instance.GetComponent<ProjectileController>();
            if (controller != null)
            {
                controller.owner = owner.gameObject;
                controller.enabled = false;
            }

            TeamFilter teamFilter = instance.GetComponent<TeamFilter>();
            if (teamFilter != null)
            {
                teamFilter.teamIndex = TeamIndex.Neutral;
            }

            TeamComponent teamComp = instance.GetComponent<TeamComponent>();
            if (teamComp != null)
            {
                teamComp.teamIndex = TeamIndex.Neutral;
            }

            DeathProjectile deathProj = instance.GetComponent<DeathProjectile>()
                ?? instance.GetComponentInChildren<DeathProjectile>(true);
            if (deathProj != null)
            {
                deathProj.enabled = false;
                deathProj.teamIndex = TeamIndex.Neutral;
            }

            return instance;
        }

        /// <summary>
        /// Wraps the vanilla body death. When the server finds remainder stacks and no vanilla
        /// extra-life item, it blocks game over and spends the stacks before orig runs. After orig
        /// it plays the revive effect at the body's feet, or at the master's position when the body
        /// is null, and creates a RelicRemainderRevive that respawns the master after
        /// ExtraLifeDelay seconds.
        /// </summary>
        private static void CharacterMaster_OnBodyDeath(On.RoR2.CharacterMaster.orig_OnBodyDeath orig, CharacterMaster self, CharacterBody body)
        {
            bool wasAlive = NetworkServer.active && ShouldUseRemainder(self);
            if (wasAlive)
            {
                // vanilla の死亡処理が走る前に、ゲームオーバー判定を止める。
                self.preventGameOver = true;

                ConsumeRemainder(self, body);
            }

            orig(self, body);

            if (!wasAlive || self == null)
            {
                return;
            }

            // Set again after orig so the flag is true when the revive is scheduled, whatever orig
            // did to it.
            self.preventGameOver = true;
            Vector3 origin = body != null ? body.footPosition : self.transform.position;
            SpawnEffect(HippoRezPrefab(), origin, 1f);
            GameObject reviveObject = new GameObject("RelicRemainderRevive");
            RelicRemainderRevive revive = reviveObject.AddComponent<RelicRemainderRevive>();
            revive.Begin(self, origin, ExtraLifeDelay);
        }

        /// <summary>
        /// True only when the master already has a hold with at least one stack and no vanilla
        /// extra-life item. Unlike HoldFor, GetComponent here never adds a hold.
        /// </summary>
        private static bool ShouldUseRemainder(CharacterMaster master)
        {
            if (master == null)
            {
                return false;
            }
            RelicRemainderHold hold = master.GetComponent<RelicRemainderHold>();
            return hold != null && hold.stacks > 0 && !HasVanillaExtraLife(master);
        }

        /// <summary>
        /// Checks the counts of ExtraLife and ExtraLifeVoid, skipping either item definition that
        /// is null. A null master or inventory counts as having neither.
        /// </summary>
        private static bool HasVanillaExtraLife(CharacterMaster master)
        {
            Inventory inventory = master != null ? master.inventory : null;
            if (inventory == null)
            {
                return false;
            }
            if (RoR2Content.Items.ExtraLife != null && inventory.GetItemCount(RoR2Content.Items.ExtraLife) > 0)
            {
                return true;
            }
            return DLC1Content.Items.ExtraLifeVoid != null && inventory.GetItemCount(DLC1Content.Items.ExtraLifeVoid) > 0;
        }

        /// <summary>
        /// Clears every stack at once rather than one, and sets the buff on the dying body to zero.
        /// </summary>
        private static void ConsumeRemainder(CharacterMaster master, CharacterBody body)
        {
            RelicRemainderHold hold = HoldFor(master);
            hold.stacks = 0;
            SyncRemainderBuff(body, 0);
        }

        /// <summary>
        /// Returns the master's hold, adding one on first use, so callers never get null. The
        /// master itself must not be null.
        /// </summary>
        private static RelicRemainderHold HoldFor(CharacterMaster master)
        {
            RelicRemainderHold hold = master.GetComponent<RelicRemainderHold>();
            if (hold == null)
            {
                hold = master.gameObject.AddComponent<RelicRemainderHold>();
            }
            return hold;
        }

        /// <summary>
        /// Server only. Negative stack counts become 0 before the buff count is set.
        /// </summary>
        private static void SyncRemainderBuff(CharacterBody body, int stacks)
        {
            if (body == null || RemainderBuff == null || !NetworkServer.active)
            {
                return;
            }
            body.SetBuffCount(RemainderBuff.buffIndex, Mathf.Max(0, stacks));
        }

        /// <summary>
        /// Each asset accessor runs the one-time load first, so the first use of any one of them
        /// loads them all.
        /// </summary>
        private static GameObject ForgiveMeTickPrefab()
        {
            EnsureAssets();
            return forgiveMeTickPrefab;
        }

        private static GameObject DeathProjectilePrefab()
        {
            EnsureAssets();
            return deathProjectilePrefab;
        }

        private static GameObject HippoRezPrefab()
        {
            EnsureAssets();
            return hippoRezPrefab;
        }

        private static GameObject WightPrefab()
        {
            EnsureAssets();
            return wightPrefab;
        }

        /// <summary>
        /// Resolves Haunt once, ignoring case. A missing member leaves the index null for the rest
        /// of the process.
        /// </summary>
        private static object HauntDot()
        {
            if (hauntDotResolved)
            {
                return hauntDotIndex;
            }
            hauntDotResolved = true;
            if (Enum.TryParse(typeof(DotController.DotIndex), "Haunt", true, out object value))
            {
                hauntDotIndex = value;
            }
            return hauntDotIndex;
        }

        /// <summary>
        /// One-shot loader that runs in a fixed order: the peace-flower assets, then the tick
        /// effect (which the DeathProjectile's OnKillTickEffect overrides when present), then the
        /// revive effect, then the wight with a second key as fallback.
        /// </summary>
        private static void EnsureAssets()
        {
            if (assetsTried)
            {
                return;
            }

            assetsTried = true;
            BindPeaceFlowerAssets();
            forgiveMeTickPrefab = LoadFirst<GameObject>(
                "RoR2/Base/DeathProjectile/DeathProjectileTickEffect.prefab");
            deathProjectilePrefab = LoadFirst<GameObject>("RoR2/Base/DeathProjectile/DeathProjectile.prefab");
            if (deathProjectilePrefab != null)
            {
                DeathProjectile deathProjectile = deathProjectilePrefab.GetComponent<DeathProjectile>()
                    ?? deathProjectilePrefab.GetComponentInChildren<DeathProjectile>(true);
                if (deathProjectile != null && deathProjectile.OnKillTickEffect != null)
                {
                    forgiveMeTickPrefab = deathProjectile.OnKillTickEffect;
                }
            }
            hippoRezPrefab = LoadFirst<GameObject>("RoR2/Base/ExtraLife/HippoRezEffect.prefab");
            wightPrefab = LoadFirst<GameObject>(
                "RoR2/DLC4/Acolyte/HauntWight.prefab",
                "RoR2/DLC4/Acolyte/WightLauncher.prefab");
        }

        /// <summary>
        /// Finds the donation controller type by name in the game's assembly, then finds its
        /// component on the conduit prefab, searching inactive children too. It reads the
        /// explosionPrefab and radius fields by reflection; a positive float radius replaces the
        /// nova scale. The explosion effect comes from the nova's DelayBlast, or else from a
        /// fallback key.
        /// </summary>
        private static void BindPeaceFlowerAssets()
        {
            GameObject conduitPrefab = LoadFirst<GameObject>(
                "RoR2/DLC4/SoulConduit.prefab",
                "RoR2/DLC4/SoulConduitStall.prefab");
            Type donationType = typeof(CharacterBody).Assembly.GetType("RoR2.WakeDonationController");
            Component donationController = null;
            if (conduitPrefab != null && donationType != null)
            {
                donationController = conduitPrefab.GetComponent(donationType)
                    ?? conduitPrefab.GetComponentInChildren(donationType, true);
            }

            if (donationController != null)
            {
                FieldInfo explosionField = donationType.GetField(
                    "explosionPrefab",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                peaceFlowerNovaPrefab = explosionField != null
                    ? explosionField.GetValue(donationController) as GameObject
                    : null;

                FieldInfo radiusField = donationType.GetField(
                    "radius",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (radiusField != null)
                {
                    object value = radiusField.GetValue(donationController);
                    if (value is float radius && radius > 0f)
                    {
                        peaceFlowerNovaScale = radius;
                    }
                }
            }

            DelayBlast delayBlast = peaceFlowerNovaPrefab != null
                ? peaceFlowerNovaPrefab.GetComponent<DelayBlast>()
                : null;
            if (delayBlast == null && peaceFlowerNovaPrefab != null)
            {
                delayBlast = peaceFlowerNovaPrefab.GetComponentInChildren<DelayBlast>(true);
            }
            if (delayBlast != null && delayBlast.explosionEffect != null)
            {
                peaceFlowerExplosionEffect = delayBlast.explosionEffect;
            }
            if (peaceFlowerExplosionEffect == null)
            {
                peaceFlowerExplosionEffect = LoadFirst<GameObject>("RoR2/DLC4/Wake/NewWaveEffect.prefab");
            }
        }

        /// <summary>
        /// Prefers spawning the explosion effect at the nova scale, 50 by default. Otherwise it
        /// clones the nova prefab, sets its DelayBlast to zero damage and force at origin with this
        /// body as attacker and on its team, and detonates it straight away. A clone without a
        /// DelayBlast is simply destroyed after 5 seconds.
        /// </summary>
        private static void SpawnPeaceFlowerNova(CharacterBody body, Vector3 origin)
        {
            EnsureAssets();
            float scale = peaceFlowerNovaScale > 0f ? peaceFlowerNovaScale : BlightNovaRadius;
            if (peaceFlowerExplosionEffect != null)
            {
                SpawnEffect(peaceFlowerExplosionEffect, origin, scale);
                return;
            }
            if (peaceFlowerNovaPrefab == null || body == null)
            {
                return;
            }

            GameObject instance = UnityEngine.Object.Instantiate(peaceFlowerNovaPrefab, origin, Quaternion.identity);
            DelayBlast delay = instance.GetComponent<DelayBlast>()
                ?? instance.GetComponentInChildren<DelayBlast>(true);
            if (delay == null)
            {
                UnityEngine.Object.Destroy(instance, 5f);
                return;
            }
            delay.position = origin;
            delay.baseDamage = 0f;
            delay.baseForce = 0f;
            delay.bonusForce = Vector3.zero;
            delay.radius = scale;
            delay.attacker = body.gameObject;
            delay.inflictor = body.gameObject;
            delay.crit = false;
            // A zero timer together with the Detonate call below makes the blast happen now, not
            // after the prefab's own delay.
            delay.maxTimer = 0f;
            delay.procCoefficient = ForgiveMeBurstGap;
            delay.procChainMask = RelicProcChain.Mark(null, RelicProcChain.Blast);
            delay.damageColorIndex = DamageColorIndex.Bleed;
            delay.falloffModel = BlastAttack.FalloffModel.None;
            delay.attackerFiltering = AttackerFiltering.NeverHitSelf;

            TeamFilter teamFilter = instance.GetComponent<TeamFilter>();
            if (teamFilter != null)
            {
                teamFilter.teamIndex = body.teamComponent != null ? body.teamComponent.teamIndex : TeamIndex.Player;
            }

            delay.Detonate();
        }

        /// <summary>
        /// Scans every team from Player to Void except the attacker's own, keeping the live member
        /// with a main hurt box whose core is nearest origin. Starting bestSqr at range squared
        /// limits the search to that range: 64 gives 4096. Because the test is &lt;=, a tie goes to
        /// the later member.
        /// </summary>
        private static HurtBox FindEnemyHurtBox(CharacterBody attacker, Vector3 origin, float range)
        {
            TeamIndex own = attacker.teamComponent != null
                ? attacker.teamComponent.teamIndex
                : TeamIndex.Player;
            HurtBox best = null;
            float bestSqr = range * range;
            for (TeamIndex team = TeamIndex.Player; team <= TeamIndex.Void; team++)
            {
                if (team == own)
                {
                    continue;
                }
                ReadOnlyCollection<TeamComponent> members = TeamComponent.GetTeamMembers(team);
                if (members == null)
                {
                    continue;
                }
                foreach (TeamComponent member in members)
                {
                    if (member == null || member.body == null || member.body.healthComponent == null
                        || !member.body.healthComponent.alive || member.body.mainHurtBox == null)
                    {
                        continue;
                    }
                    float sqr = (member.body.corePosition - origin).sqrMagnitude;
                    if (sqr <= bestSqr)
                    {
                        bestSqr = sqr;
                        best = member.body.mainHurtBox;
                    }
                }
            }
            return best;
        }

        /// <summary>
        /// Tries the keys in order and returns the first asset that loads. WaitForCompletion blocks
        /// the calling thread. A null result or an exception moves on to the next key, and null is
        /// returned if none load.
        /// </summary>
        private static T LoadFirst<T>(params string[] keys) where T : UnityEngine.Object
        {
            for (int i = 0; i < keys.Length; i++)
            {
                try
                {
                    AsyncOperationHandle<T> handle = Addressables.LoadAssetAsync<T>(keys[i]);
                    T result = handle.WaitForCompletion();
                    if (result)
                    {
                        return result;
                    }
                }
                catch
                {
                }
            }
            return null;
        }

        /// <summary>
        /// BuffCatalog を直接走査し、名前が（大文字小文字を無視して）一致する最初の BuffDef を返す。見つからなければ null。
        /// </summary>
        private static BuffDef FindBuffExact(params string[] names)
        {
            // The first match in catalog index order wins, whatever order the names were passed
            // in. Definitions with an empty name are skipped.
            for (int i = 0; i < BuffCatalog.buffCount; i++)
            {
                BuffDef def = BuffCatalog.GetBuffDef((BuffIndex)i);
                if (def != null && !string.IsNullOrEmpty(def.name))
                {
                    for (int j = 0; j < names.Length; j++)
                    {
                        if (string.Equals(def.name, names[j], StringComparison.OrdinalIgnoreCase))
                        {
                            return def;
                        }
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Caches the method only once it is found, so a missing method is searched for again on
        /// each call.
        /// </summary>
        private static MethodInfo TriggerCharacterDeathProcMethod()
        {
            if (triggerCharacterDeathProc == null)
            {
                triggerCharacterDeathProc = typeof(GlobalEventManager).GetMethod(
                    "TriggerCharacterDeathProc",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            }
            return triggerCharacterDeathProc;
        }

        /// <summary>
        /// Prefabs with an EffectComponent go through EffectManager with transmit true. Other
        /// prefabs are instantiated locally, scaled relative to 50, and destroyed after 5 seconds:
        /// scale 50 gives 1, 25 gives 0.5, and 0 is held at 0.01.
        /// </summary>
        private static void SpawnEffect(GameObject prefab, Vector3 origin, float scale)
        {
            if (prefab == null)
            {
                return;
            }
            if (prefab.GetComponent<EffectComponent>() != null)
            {
                EffectManager.SpawnEffect(
                    prefab,
                    new EffectData
                    {
                        origin = origin,
                        scale = scale,
                        rotation = Quaternion.identity
                    },
                    true);
                return;
            }

            GameObject instance = UnityEngine.Object.Instantiate(prefab, origin, Quaternion.identity);
            instance.transform.localScale = Vector3.one * Mathf.Max(0.01f, scale / BlightNovaRadius);
            UnityEngine.Object.Destroy(instance, 5f);
        }

        /// <summary>
        /// Nova size. It starts at BlightNovaRadius and is replaced by the conduit's radius when
        /// that radius is positive; the static initializer runs before any method of the class uses
        /// it.
        /// </summary>
        private static float peaceFlowerNovaScale = BlightNovaRadius;
    }

    /// <summary>
    /// Per-master remainder state kept on the master's object, so it lasts across the deaths of its
    /// bodies. Stage starts at int.MinValue so it never matches a real clear count.
    /// </summary>
    internal sealed class RelicRemainderHold : MonoBehaviour
    {
        internal int stacks;
        internal bool grantedThisStage;
        internal int stage = int.MinValue;
    }

    /// <summary>
    /// Short-lived helper. Begin stores the master and the position, then schedules Revive through
    /// Unity's Invoke by method name, so renaming Revive would stop the call.
    /// </summary>
    internal sealed class RelicRemainderRevive : MonoBehaviour
    {
        private CharacterMaster master;
        private Vector3 origin;

        internal void Begin(CharacterMaster owner, Vector3 position, float delay)
        {
            master = owner;
            origin = position;
            Invoke("Revive", delay);
        }

        /// <summary>
        /// Prefers the master's RespawnExtraLife found by reflection; when that method is absent,
        /// it respawns at the stored position. A master destroyed before the delay ends gets no
        /// respawn. The helper object is destroyed in every case.
        /// </summary>
        private void Revive()
        {
            if (master != null)
            {
                MethodInfo method = typeof(CharacterMaster).GetMethod(
                    "RespawnExtraLife",
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                if (method != null)
                {
                    method.Invoke(master, null);
                }
                else
                {
                    master.Respawn(origin, Quaternion.identity, false);
                }
            }
            Destroy(gameObject);
        }
    }

}
