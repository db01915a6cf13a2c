/*
 * Pushes a body into the activating counter while its equipment acts: during
 * PerformEquipmentAction, FireMissile, the BFG's final charge frame and a lightning strike orb's
 * arrival. While a body is counted, projectiles, blasts, generic damage orbs, overlap attacks and
 * bullets from it get DamageSource.Equipment. Projectiles, vehicle seats, summons and director
 * spawns created meanwhile get a RelicEquipmentAttack marker naming the owner, so hits landing
 * after the activation returns are still recognised. Thread-static fields carry context through
 * FireChild and SpawnGummyClone into the hooks they trigger. IsEquipmentHit and RelicHolder let
 * other code classify a hit and credit it. Register installs every hook; Unregister removes them
 * and empties the counter.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using MonoMod.RuntimeDetour;
using RoR2;
using RoR2.Orbs;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    // Gives any damage caused by an equipment activation the vanilla equipment
    // damage source.
    internal static class RelicEquipmentDamage
    {
        /// <summary>
        /// Owner given to anything the director spawns while SpawnGummyClone runs; the previous
        /// value is restored afterwards so nested calls keep their own owner.
        /// </summary>
        [ThreadStatic] private static CharacterBody pendingMinionOwner;
        /// <summary>
        /// True while FireChild runs for an equipment-tagged explosion;
        /// ProjectileController_OnEnable tags every projectile enabled in that window.
        /// </summary>
        [ThreadStatic] private static bool inheritEquipmentOnProjectile;
        /// <summary>
        /// Nesting depth per body; a body counts as activating while present. Example: an
        /// activation that fires a missile goes to depth 2, back to 1, and the entry is then
        /// removed.
        /// </summary>
        private static readonly Dictionary<CharacterBody, int> activating =
            new Dictionary<CharacterBody, int>();
        private static readonly List<Hook> hooks = new List<Hook>();
        /// <summary>
        /// Non-public field read by reflection; when it is not found, BFG frame detection is
        /// skipped.
        /// </summary>
        private static readonly FieldInfo BfgChargeTimerField = typeof(EquipmentSlot)
            .GetField("bfgChargeTimer", BindingFlags.Instance | BindingFlags.NonPublic);

        private delegate void FireChildOrig(ProjectileExplosion self);
        private delegate void FireChildHook(FireChildOrig orig, ProjectileExplosion self);
        private delegate void FireMissileOrig(EquipmentSlot self);
        private delegate void FireMissileHook(FireMissileOrig orig, EquipmentSlot self);
        private delegate void MyFixedUpdateOrig(EquipmentSlot self, float deltaTime);
        private delegate void MyFixedUpdateHook(MyFixedUpdateOrig orig, EquipmentSlot self,
            float deltaTime);

        /// <summary>
        /// Non-public methods are hooked through MonoMod Hooks found by reflection; any that is not
        /// found is skipped without error.
        /// </summary>
        internal static void Register()
        {
            On.RoR2.EquipmentSlot.PerformEquipmentAction +=
                EquipmentSlot_PerformEquipmentAction;
            On.RoR2.Projectile.ProjectileManager.FireProjectile_FireProjectileInfo +=
                ProjectileManager_FireProjectile;
            On.RoR2.Projectile.ProjectileController.Start +=
                ProjectileController_Start;
            On.RoR2.BlastAttack.Fire += BlastAttack_Fire;
            On.RoR2.Orbs.OrbManager.AddOrb += OrbManager_AddOrb;
            On.RoR2.Orbs.LightningStrikeOrb.OnArrival += LightningStrikeOrb_OnArrival;
            On.RoR2.MasterSummon.Perform += MasterSummon_Perform;
            On.RoR2.DirectorCore.TrySpawnObject += DirectorCore_TrySpawnObject;
            On.RoR2.Projectile.GummyCloneProjectile.SpawnGummyClone +=
                GummyCloneProjectile_SpawnGummyClone;

            On.RoR2.OverlapAttack.Fire += OverlapAttack_Fire;
            On.RoR2.BulletAttack.Fire += BulletAttack_Fire;
            On.RoR2.VehicleSeat.AssignPassenger += VehicleSeat_AssignPassenger;
            On.RoR2.Projectile.ProjectileController.OnEnable +=
                ProjectileController_OnEnable;

            MethodInfo fireMissile = typeof(EquipmentSlot).GetMethod("FireMissile",
                BindingFlags.Instance | BindingFlags.NonPublic);
            if (fireMissile != null)
            {
                hooks.Add(new Hook(fireMissile,
                    new FireMissileHook(EquipmentSlot_FireMissile)));
            }

            // The BFG fires on its final charging frame, not synchronously from
            // the equipment activation.
            MethodInfo fixedUpdate = typeof(EquipmentSlot).GetMethod("MyFixedUpdate",
                BindingFlags.Instance | BindingFlags.NonPublic);
            if (fixedUpdate != null)
            {
                hooks.Add(new Hook(fixedUpdate,
                    new MyFixedUpdateHook(EquipmentSlot_MyFixedUpdate)));
            }

            MethodInfo fireChild = typeof(ProjectileExplosion).GetMethod("FireChild",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (fireChild != null)
            {
                hooks.Add(new Hook(fireChild,
                    new FireChildHook(ProjectileExplosion_FireChild)));
            }
        }

        /// <summary>
        /// Clearing the counter ensures no body is left counted as activating after unhooking.
        /// </summary>
        internal static void Unregister()
        {
            On.RoR2.EquipmentSlot.PerformEquipmentAction -=
                EquipmentSlot_PerformEquipmentAction;
            On.RoR2.Projectile.ProjectileManager.FireProjectile_FireProjectileInfo -=
                ProjectileManager_FireProjectile;
            On.RoR2.Projectile.ProjectileController.Start -=
                ProjectileController_Start;
            On.RoR2.BlastAttack.Fire -= BlastAttack_Fire;
            On.RoR2.Orbs.OrbManager.AddOrb -= OrbManager_AddOrb;
            On.RoR2.Orbs.LightningStrikeOrb.OnArrival -= LightningStrikeOrb_OnArrival;
            On.RoR2.MasterSummon.Perform -= MasterSummon_Perform;
            On.RoR2.DirectorCore.TrySpawnObject -= DirectorCore_TrySpawnObject;
            On.RoR2.Projectile.GummyCloneProjectile.SpawnGummyClone -=
                GummyCloneProjectile_SpawnGummyClone;
            On.RoR2.OverlapAttack.Fire -= OverlapAttack_Fire;
            On.RoR2.BulletAttack.Fire -= BulletAttack_Fire;
            On.RoR2.VehicleSeat.AssignPassenger -= VehicleSeat_AssignPassenger;
            On.RoR2.Projectile.ProjectileController.OnEnable -=
                ProjectileController_OnEnable;
            foreach (Hook hook in hooks)
            {
                hook.Dispose();
            }
            hooks.Clear();
            activating.Clear();
        }

        /// <summary>
        /// Replacement hits are excluded first, even when their source is Equipment. Otherwise a
        /// hit counts if it has the Equipment source, is a Helfire tick, has an inflictor with a
        /// meteor storm controller or marker, or comes from an attacker whose master is marked,
        /// such as an equipment summon.
        /// </summary>
        internal static bool IsEquipmentHit(DamageInfo damageInfo,
            CharacterBody attackerBody)
        {
            if (damageInfo == null ||
                RelicSecondaryReplace.IsReplacementHit(damageInfo, attackerBody)) return false;
            if (damageInfo.damageType.damageSource == DamageSource.Equipment) return true;
            if (damageInfo.dotIndex == DotController.DotIndex.Helfire) return true;

            return damageInfo.inflictor &&
                (damageInfo.inflictor.GetComponent<MeteorStormController>() ||
                    HasMarker(damageInfo.inflictor)) ||
                attackerBody && attackerBody.master &&
                HasMarker(attackerBody.master.gameObject);
        }

        // Equipment hits are credited to the marked owner, or to a minion's owner.
        internal static CharacterBody RelicHolder(CharacterBody attackerBody)
        {
            // Prefers a marker's owner on the body or its master, then a minion owner from
            // RelicBackupSkill, then the attacker itself.
            RelicEquipmentAttack marker = MarkerOn(attackerBody);
            if (marker && marker.Owner) return marker.Owner;
            CharacterBody owner = RelicBackupSkill.MinionOwnerBody(attackerBody);
            return owner ? owner : attackerBody;
        }

        private static bool HasGummyCloneIdentifier(CharacterBody body)
        {
            // False when the item is not loaded, the body has no inventory, or its effective count
            // is zero.
            if (!body || !body.inventory || !DLC1Content.Items.GummyCloneIdentifier)
            {
                return false;
            }
            return body.inventory.GetItemCountEffective(
                DLC1Content.Items.GummyCloneIdentifier) > 0;
        }

        private static RelicEquipmentAttack MarkerOn(CharacterBody attackerBody)
        {
            if (!attackerBody) return null;
            // The body is checked before its master; Mark refuses objects carrying a
            // CharacterBody, so markers from this class end up on masters and other objects.
            RelicEquipmentAttack marker =
                attackerBody.GetComponent<RelicEquipmentAttack>();
            if (marker) return marker;
            return attackerBody.master
                ? attackerBody.master.GetComponent<RelicEquipmentAttack>()
                : null;
        }

        private static bool EquipmentSlot_PerformEquipmentAction(
            On.RoR2.EquipmentSlot.orig_PerformEquipmentAction orig,
            EquipmentSlot self, EquipmentDef equipmentDef)
        {
            CharacterBody body = self ? self.characterBody : null;
            // Counting covers only the synchronous part of the action; the finally pops even if
            // the original throws.
            Push(body);
            try
            {
                bool performed = orig(self, equipmentDef);
                // The buff is granted only when the original reports the action as performed.
                if (performed) TryGrantEquipmentActivateDamageBuff(body);
                return performed;
            }
            finally
            {
                Pop(body);
            }
        }

        private static void TryGrantEquipmentActivateDamageBuff(CharacterBody body)
        {
            if (!NetworkServer.active || !body || !body.inventory) return;
            BuffDef buffDef = RelicTimedHooks.EquipmentActivateDamageBuff;
            if (!buffDef) return;
            float effect = RelicCatalog.GetEffectTotal(body.inventory,
                RelicStatKind.EquipmentActivateDamageBuff);
            // Only a positive total matters; its size does not change the fixed 30 second
            // duration.
            if (effect <= 0f) return;
            body.AddTimedBuff(buffDef, 30f);
        }

        private static void EquipmentSlot_FireMissile(FireMissileOrig orig,
            EquipmentSlot self)
        {
            CharacterBody body = self ? self.characterBody : null;
            Push(body);
            try { orig(self); }
            finally { Pop(body); }
        }

        private static void EquipmentSlot_MyFixedUpdate(MyFixedUpdateOrig orig,
            EquipmentSlot self, float deltaTime)
        {
            bool startingBfg = false;
            if (self && NetworkServer.active && BfgChargeTimerField != null)
            {
                float charge = (float)BfgChargeTimerField.GetValue(self);
                // True only on the frame the timer crosses zero. Example: charge 0.01 with
                // deltaTime 0.02 gives -0.01, so the body is counted; a charge of 0 is not.
                startingBfg = charge > 0f && charge - deltaTime < 0f;
            }

            CharacterBody body = startingBfg && self ? self.characterBody : null;
            if (startingBfg) Push(body);
            try { orig(self, deltaTime); }
            finally { if (startingBfg) Pop(body); }
        }

        private static void LightningStrikeOrb_OnArrival(
            On.RoR2.Orbs.LightningStrikeOrb.orig_OnArrival orig,
            LightningStrikeOrb self)
        {
            // Counts the orb's attacker so the strike's damage on arrival is tagged.
            CharacterBody body = self != null ? BodyFrom(self.attacker) : null;
            Push(body);
            try { orig(self); }
            finally { Pop(body); }
        }

        private static void ProjectileManager_FireProjectile(
            On.RoR2.Projectile.ProjectileManager.orig_FireProjectile_FireProjectileInfo orig,
            ProjectileManager self, FireProjectileInfo info)
        {
            if (IsActivating(info.owner))
            {
                // Without an override the prefab's own damage type is the base, so its flags stay.
                DamageTypeCombo? baseType = info.damageTypeOverride;
                // An explicit override is the base; otherwise the prefab's ProjectileDamage type;
                // otherwise the default combo. Only the source is replaced.
                ProjectileDamage prefabDamage = !baseType.HasValue && info.projectilePrefab
                    ? info.projectilePrefab.GetComponent<ProjectileDamage>() : null;
                if (prefabDamage) baseType = prefabDamage.damageType;
                info.damageTypeOverride = WithEquipmentSource(baseType);
            }
            orig(self, info);
        }

        private static void ProjectileController_Start(
            On.RoR2.Projectile.ProjectileController.orig_Start orig,
            ProjectileController self)
        {
            orig(self);
            if (!self) return;

            CharacterBody body = BodyFrom(self.owner);
            ProjectileDamage projectileDamage =
                self.GetComponent<ProjectileDamage>();
            // A projectile is tagged if its owner is activating or the owner or projectile is
            // already marked; a null owner body leaves an existing marker's owner unchanged.
            if (!IsActivating(self.owner) && !HasMarker(self.owner) &&
                !HasMarker(self.gameObject)) return;

            Mark(self.gameObject, body);
            ApplyEquipmentSource(projectileDamage);
        }

        private static BlastAttack.Result BlastAttack_Fire(
            On.RoR2.BlastAttack.orig_Fire orig, BlastAttack self)
        {
            if (self != null && (IsActivating(self.attacker) ||
                HasMarker(self.inflictor)))
            {
                self.damageType = WithEquipmentSource(self.damageType);
                // Marking the inflictor means later blasts from it are tagged even after the
                // activation ends.
                Mark(self.inflictor, BodyFrom(self.attacker));
            }
            return orig(self);
        }

        private static void OrbManager_AddOrb(
            On.RoR2.Orbs.OrbManager.orig_AddOrb orig, OrbManager self, Orb orb)
        {
            GenericDamageOrb genericDamageOrb = orb as GenericDamageOrb;
            // Only generic damage orbs from an activating attacker are tagged; markers are not
            // consulted here.
            if (genericDamageOrb != null &&
                IsActivating(genericDamageOrb.attacker))
            {
                genericDamageOrb.damageType =
                    WithEquipmentSource(genericDamageOrb.damageType);
            }
            orig(self, orb);
        }

        private static void ProjectileExplosion_FireChild(FireChildOrig orig,
            ProjectileExplosion self)
        {
            // The flag is ORed and restored in the finally, so an inner FireChild cannot switch
            // off an outer one.
            bool wasInheriting = inheritEquipmentOnProjectile;
            inheritEquipmentOnProjectile =
                wasInheriting || ShouldTagProjectileExplosion(self);
            try { orig(self); }
            finally { inheritEquipmentOnProjectile = wasInheriting; }
        }

        private static bool ShouldTagProjectileExplosion(ProjectileExplosion explosion)
        {
            if (!explosion) return false;
            ProjectileController controller = explosion.GetComponent<ProjectileController>();
            ProjectileDamage projectileDamage = explosion.GetComponent<ProjectileDamage>();
            // Tags when the explosion is marked, already has the Equipment source, or its owner is
            // activating.
            return HasMarker(explosion.gameObject) ||
                (projectileDamage && projectileDamage.damageType.damageSource ==
                    DamageSource.Equipment) ||
                (controller && IsActivating(controller.owner));
        }

        // Child projectiles fired by an equipment explosion inherit the tag.
        private static void ProjectileController_OnEnable(
            On.RoR2.Projectile.ProjectileController.orig_OnEnable orig,
            ProjectileController self)
        {
            orig(self);
            if (!self || !inheritEquipmentOnProjectile) return;

            CharacterBody body = BodyFrom(self.owner);
            Mark(self.gameObject, body);
            ApplyEquipmentSource(self.GetComponent<ProjectileDamage>());
        }

        private static bool OverlapAttack_Fire(
            On.RoR2.OverlapAttack.orig_Fire orig, OverlapAttack self,
            List<HurtBox> hitResults)
        {
            if (self != null && (IsActivating(self.attacker) ||
                HasMarker(self.inflictor)))
            {
                // Only the damage type changes; unlike blasts, the inflictor is not marked.
                self.damageType = WithEquipmentSource(self.damageType);
            }
            return orig(self, hitResults);
        }

        private static void BulletAttack_Fire(On.RoR2.BulletAttack.orig_Fire orig,
            BulletAttack self)
        {
            if (self != null && ShouldTagBullet(self))
            {
                self.damageType = WithEquipmentSource(self.damageType);
            }
            orig(self);
        }

        // GoldGat bullets are recognised by the weapon's name and only tagged
        // when the owner has equipment damage bonuses.
        private static bool ShouldTagBullet(BulletAttack attack)
        {
            if (IsActivating(attack.owner) || HasMarker(attack.weapon) ||
                HasMarker(attack.owner))
            {
                return true;
            }
            // Bullets not already covered are tagged only when the weapon name contains GoldGat,
            // ignoring case, and the owner's EquipmentDamagePct total is positive.
            if (!attack.weapon ||
                attack.weapon.name.IndexOf("GoldGat",
                    StringComparison.OrdinalIgnoreCase) < 0) return false;
            CharacterBody owner = BodyFrom(attack.owner);
            return owner && owner.inventory &&
                RelicCatalog.GetEffectTotal(owner.inventory,
                    RelicStatKind.EquipmentDamagePct) > 0f;
        }

        private static bool VehicleSeat_AssignPassenger(
            On.RoR2.VehicleSeat.orig_AssignPassenger orig, VehicleSeat self,
            GameObject bodyObject)
        {
            bool assigned = orig(self, bodyObject);
            // A seat taken by an activating body is marked so damage credited to the seat counts
            // as equipment damage.
            if (assigned && self && IsActivating(bodyObject))
            {
                Mark(self.gameObject, BodyFrom(bodyObject));
            }
            return assigned;
        }

        private static CharacterMaster MasterSummon_Perform(
            On.RoR2.MasterSummon.orig_Perform orig, MasterSummon self)
        {
            CharacterMaster master = orig(self);
            // The summoned master is marked, which lets IsEquipmentHit recognise the minion's hits
            // through its master.
            if (master && self != null && IsActivating(self.summonerBodyObject))
            {
                Mark(master.gameObject, BodyFrom(self.summonerBodyObject));
            }
            return master;
        }

        // Clones spawned by a marked gummy projectile belong to the projectile's owner.
        private static void GummyCloneProjectile_SpawnGummyClone(
            On.RoR2.Projectile.GummyCloneProjectile.orig_SpawnGummyClone orig,
            GummyCloneProjectile self)
        {
            CharacterBody previous = pendingMinionOwner;
            pendingMinionOwner = self && HasMarker(self.gameObject)
                ? BodyFrom(self.GetComponent<ProjectileController>()
                    ? self.GetComponent<ProjectileController>().owner
                    : null)
                : null;
            try { orig(self); }
            finally { pendingMinionOwner = previous; }
        }

        private static GameObject DirectorCore_TrySpawnObject(
            On.RoR2.DirectorCore.orig_TrySpawnObject orig, DirectorCore self,
            DirectorSpawnRequest directorSpawnRequest)
        {
            GameObject spawned = orig(self, directorSpawnRequest);
            CharacterBody owner = pendingMinionOwner;
            // An owner set by SpawnGummyClone takes priority over an activating summoner.
            if (!owner && directorSpawnRequest != null &&
                IsActivating(directorSpawnRequest.summonerBodyObject))
            {
                owner = BodyFrom(directorSpawnRequest.summonerBodyObject);
            }
            if (spawned && owner)
            {
                CharacterMaster master =
                    spawned.GetComponent<CharacterMaster>();
                // The master is marked when the spawn has one, since Mark refuses objects carrying
                // a CharacterBody.
                Mark(master ? master.gameObject : spawned, owner);
            }
            return spawned;
        }

        private static void Push(CharacterBody body)
        {
            if (!body) return;
            int depth;
            // A missing entry leaves depth at 0, so the first Push stores 1.
            activating.TryGetValue(body, out depth);
            activating[body] = depth + 1;
        }

        private static void Pop(CharacterBody body)
        {
            if (!body) return;
            int depth;
            // A body that was never pushed is ignored, so an unmatched Pop cannot go negative.
            if (!activating.TryGetValue(body, out depth)) return;
            if (depth <= 1) activating.Remove(body);
            else activating[body] = depth - 1;
        }

        private static bool IsActivating(GameObject gameObject)
        {
            // Resolves through BodyFrom, so an object carrying an EquipmentSlot counts for its
            // body.
            CharacterBody body = BodyFrom(gameObject);
            return body && activating.ContainsKey(body);
        }

        private static CharacterBody BodyFrom(GameObject gameObject)
        {
            if (!gameObject) return null;
            CharacterBody body = gameObject.GetComponent<CharacterBody>();
            if (body) return body;

            EquipmentSlot slot = gameObject.GetComponent<EquipmentSlot>();
            return slot ? slot.characterBody : null;
        }

        private static DamageTypeCombo WithEquipmentSource(
            DamageTypeCombo? existing)
        {
            // A null existing value becomes the default combo; both damage type fields are kept
            // and only the source is replaced.
            DamageTypeCombo combo = existing ?? default(DamageTypeCombo);
            return new DamageTypeCombo(combo.damageType, combo.damageTypeExtended,
                DamageSource.Equipment);
        }

        private static DamageTypeCombo WithEquipmentSource(DamageTypeCombo existing)
        {
            return new DamageTypeCombo(existing.damageType,
                existing.damageTypeExtended, DamageSource.Equipment);
        }

        private static void ApplyEquipmentSource(ProjectileDamage projectileDamage)
        {
            if (!projectileDamage) return;
            projectileDamage.damageType = WithEquipmentSource(projectileDamage.damageType);
        }

        private static void Mark(GameObject gameObject, CharacterBody owner)
        {
            if (!gameObject) return;
            // Bodies themselves are never marked.
            if (gameObject.GetComponent<CharacterBody>()) return;
            RelicEquipmentAttack marker =
                gameObject.GetComponent<RelicEquipmentAttack>();
            // An existing marker is reused; the owner is overwritten only when a non-null owner is
            // given.
            if (!marker) marker = gameObject.AddComponent<RelicEquipmentAttack>();
            if (owner) marker.Owner = owner;
        }

        private static bool HasMarker(GameObject gameObject)
        {
            return gameObject && gameObject.GetComponent<RelicEquipmentAttack>();
        }
    }

    // Marks objects created by an equipment activation and the body that owns them.
    internal sealed class RelicEquipmentAttack : MonoBehaviour
    {
        /// <summary>
        /// May stay null when the marker was created without a known owner.
        /// </summary>
        internal CharacterBody Owner;
    }
}
