/*
 * Tags damage caused by equipment with DamageSource.Equipment and records which body owns it, so
 * that IsEquipmentHit and RelicHolder can resolve it later. Equipment entry points wrap the
 * original call in Push/Pop, which holds a per-body count in activating. While a body is in that
 * scope, projectile, blast, orb, overlap and bullet hooks rewrite its damage source. The same
 * hooks attach RelicEquipmentAttack markers to inflictors, projectiles, summoned masters and
 * vehicle seats, so attacks made after the scope has closed are still recognised. Two
 * thread-static flags carry context from a ProjectileExplosion child firing and from a gummy clone
 * spawn into the nested hooks. Register must be paired with Unregister, which removes every hook
 * and clears the counts.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using HG;
using MonoMod.RuntimeDetour;
using RoR2;
using RoR2.ContentManagement;
using RoR2.Orbs;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// Marker component whose presence flags an object as equipment-made; Owner holds the body
    /// credited for the damage and may stay null.
    /// </summary>
    internal sealed class RelicEquipmentAttack : MonoBehaviour
    {
        internal CharacterBody Owner;
    }

    internal static class RelicEquipmentDamage
    {
        private delegate void FireMissileOrig(EquipmentSlot self);
        private delegate void MyFixedUpdateOrig(EquipmentSlot self, float deltaTime);
        private delegate void FireChildOrig(ProjectileExplosion self);
        private delegate void FireMissileHook(FireMissileOrig orig, EquipmentSlot self);
        private delegate void MyFixedUpdateHook(MyFixedUpdateOrig orig, EquipmentSlot self, float deltaTime);
        private delegate void FireChildHook(FireChildOrig orig, ProjectileExplosion self);

        /// <summary>
        /// Reference count of open activation scopes per body; a body counts as activating while it
        /// has an entry.
        /// </summary>
        private static readonly Dictionary<CharacterBody, int> activating =
            new Dictionary<CharacterBody, int>();
        /// <summary>
        /// Set only around a marked gummy clone spawn and read by DirectorCore_TrySpawnObject
        /// during that nested call.
        /// </summary>
        [ThreadStatic] private static CharacterBody pendingMinionOwner;
        /// <summary>
        /// True while a ProjectileExplosion that qualifies is firing children, so
        /// ProjectileController_OnEnable marks the child projectiles.
        /// </summary>
        [ThreadStatic] private static bool inheritEquipmentOnProjectile;
        /// <summary>
        /// Holds the reflection-based detours on non-public methods so Unregister can dispose them.
        /// </summary>
        private static readonly List<Hook> hooks = new List<Hook>();
        /// <summary>
        /// Null when the field cannot be found; EquipmentSlot_MyFixedUpdate then never opens a
        /// scope for the timer.
        /// </summary>
        private static readonly FieldInfo BfgChargeTimerField =
            typeof(EquipmentSlot).GetField("bfgChargeTimer",
                BindingFlags.Instance | BindingFlags.NonPublic);

        internal static void Register()
        {
            On.RoR2.EquipmentSlot.PerformEquipmentAction += EquipmentSlot_PerformEquipmentAction;
            On.RoR2.Projectile.ProjectileManager.FireProjectile_FireProjectileInfo +=
                ProjectileManager_FireProjectile;
            On.RoR2.Projectile.ProjectileController.Start += ProjectileController_Start;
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
            On.RoR2.Projectile.ProjectileController.OnEnable += ProjectileController_OnEnable;

            // The private methods are looked up by name, and each detour is installed only if its
            // method was found.
            MethodInfo fireMissile = typeof(EquipmentSlot).GetMethod("FireMissile",
                BindingFlags.Instance | BindingFlags.NonPublic);
            if (fireMissile != null)
            {
                hooks.Add(new Hook(fireMissile, new FireMissileHook(EquipmentSlot_FireMissile)));
            }
            MethodInfo myFixedUpdate = typeof(EquipmentSlot).GetMethod("MyFixedUpdate",
                BindingFlags.Instance | BindingFlags.NonPublic);
            if (myFixedUpdate != null)
            {
                hooks.Add(new Hook(myFixedUpdate, new MyFixedUpdateHook(EquipmentSlot_MyFixedUpdate)));
            }
            MethodInfo fireChild = typeof(ProjectileExplosion).GetMethod("FireChild",
                BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (fireChild != null)
            {
                hooks.Add(new Hook(fireChild, new FireChildHook(ProjectileExplosion_FireChild)));
            }
        }

        internal static void Unregister()
        {
            On.RoR2.EquipmentSlot.PerformEquipmentAction -= EquipmentSlot_PerformEquipmentAction;
            On.RoR2.Projectile.ProjectileManager.FireProjectile_FireProjectileInfo -=
                ProjectileManager_FireProjectile;
            On.RoR2.Projectile.ProjectileController.Start -= ProjectileController_Start;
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
            On.RoR2.Projectile.ProjectileController.OnEnable -= ProjectileController_OnEnable;
            foreach (Hook hook in hooks)
            {
                hook.Dispose();
            }
            hooks.Clear();
            activating.Clear();
        }

        /// <summary>
        /// Replacement hits from RelicSecondaryReplace are rejected before any other test, so they
        /// never count as equipment hits even when tagged. After that, any one of these counts: an
        /// Equipment damage source, a Blight DoT tick, a meteor storm inflictor, a marked
        /// inflictor, or a marked master on the attacker.
        /// </summary>
        internal static bool IsEquipmentHit(DamageInfo damageInfo, CharacterBody attackerBody)
        {
            if (damageInfo == null || RelicSecondaryReplace.IsReplacementHit(damageInfo, attackerBody))
            {
                return false;
            }
            if (damageInfo.damageType.damageSource == DamageSource.Equipment)
            {
                return true;
            }
            if (damageInfo.dotIndex == DotController.DotIndex.Blight)
            {
                return true;
            }
            if (damageInfo.inflictor
                && damageInfo.inflictor.GetComponent<MeteorStormController>())
            {
                return true;
            }
            if (HasMarker(damageInfo.inflictor))
            {
                return true;
            }
            return attackerBody && attackerBody.master
                && HasMarker(attackerBody.master.gameObject);
        }

        /// <summary>
        /// Resolution order: the owner stored on a marker on the body or its master, then the
        /// minion owner from RelicBackupSkill, and otherwise the attacker itself.
        /// </summary>
        internal static CharacterBody RelicHolder(CharacterBody attackerBody)
        {
            RelicEquipmentAttack marker = MarkerOn(attackerBody);
            if (marker && marker.Owner)
            {
                return marker.Owner;
            }
            CharacterBody owner = RelicBackupSkill.MinionOwnerBody(attackerBody);
            if (owner)
            {
                return owner;
            }
            return attackerBody;
        }

        private static bool HasGummyCloneIdentifier(CharacterBody body)
        {
            if (!body || !body.inventory || !DLC1Content.Items.GummyCloneIdentifier)
            {
                return false;
            }
            return body.inventory.GetItemCountEffective(DLC1Content.Items.GummyCloneIdentifier) > 0;
        }

        /// <summary>
        /// Mark never puts a marker on an object with a CharacterBody, so for ordinary bodies the
        /// master is where a marker is usually found.
        /// </summary>
        private static RelicEquipmentAttack MarkerOn(CharacterBody attackerBody)
        {
            if (!attackerBody)
            {
                return null;
            }
            RelicEquipmentAttack marker = attackerBody.GetComponent<RelicEquipmentAttack>();
            if (marker)
            {
                return marker;
            }
            return attackerBody.master
                ? attackerBody.master.GetComponent<RelicEquipmentAttack>()
                : null;
        }

        private static bool EquipmentSlot_PerformEquipmentAction(
            On.RoR2.EquipmentSlot.orig_PerformEquipmentAction orig,
            EquipmentSlot self,
            EquipmentDef equipmentDef)
        {
            CharacterBody body = self ? self.characterBody : null;
            // The scope opens before orig, so every attack the action creates while it runs sees
            // the body as activating. Pop sits in finally, so an exception cannot leave the count
            // raised.
            Push(body);
            try
            {
                bool fired = orig(self, equipmentDef);
                if (fired)
                {
                    // The buff is granted only when the original action reports that it fired.
                    TryGrantEquipmentActivateDamageBuff(body);
                }
                return fired;
            }
            finally
            {
                Pop(body);
            }
        }

        private static void TryGrantEquipmentActivateDamageBuff(CharacterBody body)
        {
            if (!NetworkServer.active || !body || !body.inventory)
            {
                return;
            }
            BuffDef buff = RelicTimedHooks.EquipmentActivateDamageBuff;
            if (!buff)
            {
                return;
            }
            if (RelicCatalog.GetEffectTotal(body.inventory, RelicStatKind.EquipmentActivateDamageBuff) <= 0f)
            {
                return;
            }
            // Server only, and only when the body's relic effect total for
            // EquipmentActivateDamageBuff is above zero; the buff lasts 30 seconds.
            body.AddTimedBuff(buff, 30f);
        }

        private static void EquipmentSlot_FireMissile(
            FireMissileOrig orig,
            EquipmentSlot self)
        {
            CharacterBody body = self ? self.characterBody : null;
            Push(body);
            try
            {
                orig(self);
            }
            finally
            {
                Pop(body);
            }
        }

        private static void EquipmentSlot_MyFixedUpdate(
            MyFixedUpdateOrig orig,
            EquipmentSlot self,
            float deltaTime)
        {
            bool scythe = false;
            if (self && NetworkServer.active && BfgChargeTimerField != null)
            {
                // The private timer is read before orig runs. The tick in which it goes from
                // positive to below zero is treated as the firing tick. For example, before 0.015
                // with deltaTime 0.02 gives -0.005, so a scope opens; a timer already at 0 never
                // does.
                float before = (float)BfgChargeTimerField.GetValue(self);
                scythe = before > 0f && before - deltaTime < 0f;
            }
            CharacterBody body = scythe && self ? self.characterBody : null;
            if (scythe)
            {
                Push(body);
            }
            try
            {
                orig(self, deltaTime);
            }
            finally
            {
                if (scythe)
                {
                    Pop(body);
                }
            }
        }

        private static void LightningStrikeOrb_OnArrival(
            On.RoR2.Orbs.LightningStrikeOrb.orig_OnArrival orig,
            LightningStrikeOrb self)
        {
            // Opens a scope for the orb's attacker body, so the attacks created when the strike
            // lands are tagged.
            CharacterBody body = self != null ? BodyFrom(self.attacker) : null;
            Push(body);
            try
            {
                orig(self);
            }
            finally
            {
                Pop(body);
            }
        }

        private static void ProjectileManager_FireProjectile(
            On.RoR2.Projectile.ProjectileManager.orig_FireProjectile_FireProjectileInfo orig,
            ProjectileManager self,
            FireProjectileInfo info)
        {
            // Only the damage type is rewritten before orig; with no override and no
            // ProjectileDamage on the prefab, WithEquipmentSource(null) yields default flags with
            // the Equipment source.
            if (IsActivating(info.owner))
            {
                // The override is nullable. When it is null, the combo starts from the prefab's
                // damage type with the source set.
                DamageTypeCombo? baseType = info.damageTypeOverride;
                ProjectileDamage prefabDamage = !baseType.HasValue && info.projectilePrefab
                    ? info.projectilePrefab.GetComponent<ProjectileDamage>() : null;
                if (prefabDamage)
                {
                    baseType = prefabDamage.damageType;
                }
                info.damageTypeOverride = WithEquipmentSource(baseType);
            }
            orig(self, info);
        }

        private static void ProjectileController_Start(
            On.RoR2.Projectile.ProjectileController.orig_Start orig,
            ProjectileController self)
        {
            // Runs after orig. A projectile is tagged if its owner is activating, if the owner
            // object is marked (such as a marked seat), or if it was already marked by OnEnable.
            orig(self);
            if (!self)
            {
                return;
            }
            CharacterBody ownerBody = BodyFrom(self.owner);
            ProjectileDamage projectileDamage = self
                .GetComponent<ProjectileDamage>();
            if (IsActivating(self.owner) || HasMarker(self.owner) || HasMarker(self.gameObject))
            {
                Mark(self.gameObject, ownerBody);
                ApplyEquipmentSource(projectileDamage);
            }
        }

        private static BlastAttack.Result BlastAttack_Fire(
            On.RoR2.BlastAttack.orig_Fire orig,
            BlastAttack self)
        {
            if (self != null)
            {
                if (IsActivating(self.attacker) || HasMarker(self.inflictor))
                {
                    self.damageType = WithEquipmentSource(self.damageType);
                    // Marking the inflictor lets IsEquipmentHit accept its hits, and lets later
                    // blasts from the same inflictor be tagged outside the scope. A null inflictor
                    // is ignored by Mark.
                    Mark(self.inflictor, BodyFrom(self.attacker));
                }
            }
            return orig(self);
        }

        private static void OrbManager_AddOrb(
            On.RoR2.Orbs.OrbManager.orig_AddOrb orig,
            OrbManager self,
            Orb orb)
        {
            // Only GenericDamageOrb carries a damage type that is rewritten here; other orbs pass
            // through unchanged.
            if (orb is GenericDamageOrb damageOrb && IsActivating(damageOrb.attacker))
            {
                damageOrb.damageType = WithEquipmentSource(damageOrb.damageType);
            }
            orig(self, orb);
        }

        private static void ProjectileExplosion_FireChild(
            FireChildOrig orig,
            ProjectileExplosion self)
        {
            // The previous value is saved and restored, so nested FireChild calls keep a true flag
            // set by an outer call and never leak it past the outermost one.
            bool previous = inheritEquipmentOnProjectile;
            inheritEquipmentOnProjectile = previous || ShouldTagProjectileExplosion(self);
            try
            {
                orig(self);
            }
            finally
            {
                inheritEquipmentOnProjectile = previous;
            }
        }

        private static bool ShouldTagProjectileExplosion(ProjectileExplosion explosion)
        {
            if (!explosion)
            {
                return false;
            }
            ProjectileController controller = explosion.GetComponent<ProjectileController>();
            ProjectileDamage damage = explosion.GetComponent<ProjectileDamage>();
            // A projectile explosion qualifies if it is marked, if its own damage already has the
            // Equipment source, or if its owner is activating.
            return HasMarker(explosion.gameObject)
                || (damage && damage.damageType.damageSource == DamageSource.Equipment)
                || (controller && IsActivating(controller.owner));
        }

        private static void ProjectileController_OnEnable(
            On.RoR2.Projectile.ProjectileController.orig_OnEnable orig,
            ProjectileController self)
        {
            // Child projectiles are enabled while FireChild is still on the stack, whereas Start
            // runs later, after the flag has been restored. This hook is therefore the one that
            // sees the flag.
            orig(self);
            if (!self || !inheritEquipmentOnProjectile)
            {
                return;
            }
            CharacterBody ownerBody = BodyFrom(self.owner);
            Mark(self.gameObject, ownerBody);
            ApplyEquipmentSource(self.GetComponent<ProjectileDamage>());
        }

        private static bool OverlapAttack_Fire(
            On.RoR2.OverlapAttack.orig_Fire orig,
            OverlapAttack self,
            List<HurtBox> hitResults)
        {
            if (self != null)
            {
                // Unlike BlastAttack_Fire, this only rewrites the damage type and adds no marker.
                if (IsActivating(self.attacker) || HasMarker(self.inflictor))
                {
                    self.damageType = WithEquipmentSource(self.damageType);
                }
            }
            return orig(self, hitResults);
        }

        private static void BulletAttack_Fire(
            On.RoR2.BulletAttack.orig_Fire orig,
            BulletAttack self)
        {
            if (self != null && ShouldTagBullet(self))
            {
                self.damageType = WithEquipmentSource(self.damageType);
            }
            orig(self);
        }

        private static bool ShouldTagBullet(BulletAttack attack)
        {
            if (IsActivating(attack.owner) || HasMarker(attack.weapon) || HasMarker(attack.owner))
            {
                return true;
            }
            // Outside any scope or marker, a weapon whose name contains GoldGat, ignoring case, is
            // still tagged, but only when its owner's EquipmentDamagePct relic total is above
            // zero.
            if (!attack.weapon || attack.weapon.name.IndexOf("GoldGat",
                    StringComparison.OrdinalIgnoreCase) < 0)
            {
                return false;
            }
            CharacterBody owner = BodyFrom(attack.owner);
            return owner && owner.inventory
                && RelicCatalog.GetEffectTotal(owner.inventory, RelicStatKind.EquipmentDamagePct) > 0f;
        }

        private static bool VehicleSeat_AssignPassenger(
            On.RoR2.VehicleSeat.orig_AssignPassenger orig,
            VehicleSeat self,
            GameObject bodyObject)
        {
            bool assigned = orig(self, bodyObject);
            // The seat is marked after a successful assignment when its passenger is activating,
            // so attacks that name the seat as owner or inflictor can be recognised.
            if (assigned && self && IsActivating(bodyObject))
            {
                Mark(self.gameObject, BodyFrom(bodyObject));
            }
            return assigned;
        }

        private static CharacterMaster MasterSummon_Perform(
            On.RoR2.MasterSummon.orig_Perform orig,
            MasterSummon self)
        {
            CharacterMaster summoned = orig(self);
            // The summoned master is marked with the summoner's body, which IsEquipmentHit and
            // RelicHolder later find through attackerBody.master.
            if (summoned && self != null && IsActivating(self.summonerBodyObject))
            {
                Mark(summoned.gameObject, BodyFrom(self.summonerBodyObject));
            }
            return summoned;
        }

        private static void GummyCloneProjectile_SpawnGummyClone(
            On.RoR2.Projectile.GummyCloneProjectile.orig_SpawnGummyClone orig,
            GummyCloneProjectile self)
        {
            CharacterBody previous = pendingMinionOwner;
            // The field is set explicitly to null for an unmarked projectile, so an outer owner is
            // not inherited by this spawn.
            pendingMinionOwner = self && HasMarker(self.gameObject)
                ? BodyFrom(self.GetComponent<ProjectileController>()
                    ? self.GetComponent<ProjectileController>().owner : null)
                : null;
            try
            {
                orig(self);
            }
            finally
            {
                pendingMinionOwner = previous;
            }
        }

        private static GameObject DirectorCore_TrySpawnObject(
            On.RoR2.DirectorCore.orig_TrySpawnObject orig,
            DirectorCore self,
            DirectorSpawnRequest directorSpawnRequest)
        {
            GameObject spawnedObject = orig(self, directorSpawnRequest);
            // The pending gummy owner takes priority; otherwise the summoner is used only while it
            // is activating.
            CharacterBody owner = pendingMinionOwner;
            if (!owner && directorSpawnRequest != null
                && IsActivating(directorSpawnRequest.summonerBodyObject))
            {
                owner = BodyFrom(directorSpawnRequest.summonerBodyObject);
            }
            if (spawnedObject && owner)
            {
                CharacterMaster master = spawnedObject.GetComponent<CharacterMaster>();
                // The marker goes on the CharacterMaster when there is one; Mark skips objects
                // that carry a CharacterBody.
                Mark(master ? master.gameObject : spawnedObject, owner);
            }
            return spawnedObject;
        }

        private static void Push(CharacterBody body)
        {
            if (!body)
            {
                return;
            }
            // A missing entry reads as 0, so the first Push stores 1. Nested scopes, such as
            // FireMissile inside PerformEquipmentAction, raise it to 2.
            activating.TryGetValue(body, out int count);
            activating[body] = count + 1;
        }

        private static void Pop(CharacterBody body)
        {
            if (!body || !activating.TryGetValue(body, out int count))
            {
                return;
            }
            // A count of 1 or less removes the entry, so IsActivating turns false; a Pop with no
            // entry does nothing.
            if (count <= 1)
            {
                activating.Remove(body);
                return;
            }
            activating[body] = count - 1;
        }

        private static bool IsActivating(GameObject gameObject)
        {
            CharacterBody body = BodyFrom(gameObject);
            return body && activating.ContainsKey(body);
        }

        /// <summary>
        /// Accepts either a body object or an object whose EquipmentSlot points to a body; anything
        /// else yields null.
        /// </summary>
        private static CharacterBody BodyFrom(GameObject gameObject)
        {
            if (!gameObject)
            {
                return null;
            }
            CharacterBody body = gameObject.GetComponent<CharacterBody>();
            if (body)
            {
                return body;
            }
            EquipmentSlot equipment = gameObject.GetComponent<EquipmentSlot>();
            return equipment ? equipment.characterBody : null;
        }

        private static DamageTypeCombo WithEquipmentSource(DamageTypeCombo? existing)
        {
            // A null combo starts from default flags. Only the source is replaced; damageType and
            // damageTypeExtended are kept.
            DamageTypeCombo value = existing ?? default;
            return new DamageTypeCombo(
                value.damageType,
                value.damageTypeExtended,
                DamageSource.Equipment);
        }

        /// <summary>
        /// Overload resolution picks this one for non-nullable arguments; its result is the same as
        /// the nullable version.
        /// </summary>
        private static DamageTypeCombo WithEquipmentSource(DamageTypeCombo existing)
        {
            return new DamageTypeCombo(
                existing.damageType,
                existing.damageTypeExtended,
                DamageSource.Equipment);
        }

        private static void ApplyEquipmentSource(ProjectileDamage projectileDamage)
        {
            if (!projectileDamage)
            {
                return;
            }
            projectileDamage.damageType = WithEquipmentSource(projectileDamage.damageType);
        }

        private static void Mark(GameObject gameObject, CharacterBody owner)
        {
            // Objects carrying a CharacterBody are never marked, so a marker on a master or
            // inflictor never makes the body itself look equipment-made.
            if (!gameObject || gameObject.GetComponent<CharacterBody>())
            {
                return;
            }
            RelicEquipmentAttack marker = gameObject.GetComponent<RelicEquipmentAttack>();
            if (!marker)
            {
                marker = gameObject.AddComponent<RelicEquipmentAttack>();
            }
            // A null owner keeps any owner stored earlier; a non-null owner replaces it.
            if (owner)
            {
                marker.Owner = owner;
            }
        }

        private static bool HasMarker(GameObject gameObject)
        {
            return gameObject && gameObject.GetComponent<RelicEquipmentAttack>();
        }
    }
}
