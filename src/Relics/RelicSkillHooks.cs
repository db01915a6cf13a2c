/*
 * Wires relic skill behaviour into the game and routes each game event to the matching relic
 * effect. Registration starts every relic skill module, then hooks skill execution, body start,
 * inventory change and server DoT infliction. Body start and inventory change re-run three
 * per-body syncs. Skill execution fires extra shurikens. Bleed and burn DoTs roll chances for
 * timed buffs and cooldown cuts. Chance effects roll once per relic copy and per matching effect,
 * with the effect value read as a 0–1 probability. Projectile and gold pack prefabs are loaded
 * lazily and cached in static fields.
 */
using System;
using BepInEx.Logging;
using MonoMod.RuntimeDetour;
using MonoMod.Utils;
using R2API;
using RoR2;
using RoR2.Audio;
using RoR2.Hologram;
using RoR2.Navigation;
using RoR2.Orbs;
using RoR2.Projectile;
using RoR2.UI;
using RoR2.UI.SkinControllers;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace RoR2FirstMod.Relics;

internal static class RelicSkillHooks
{
    /// <summary>
    /// Multiplier on the owner's damage stat. A body with 12 damage deals 180 per shuriken.
    /// </summary>
    private const float ShurikenDamageCoefficient = 15f;
    /// <summary>
    /// Seconds removed from every skill's cooldown on each successful burn roll.
    /// </summary>
    private const float CooldownCutSeconds = 1f;

    /// <summary>
    /// Cached by ShurikenPrefab and GoldPackPrefab; null until first use.
    /// </summary>
    private static GameObject shurikenPrefab;
    private static GameObject goldPackPrefab;

    /// <summary>
    /// The relic skill modules register before the shared hooks here are attached.
    /// </summary>
    internal static void Register()
    {
        RelicSawmerangSkill.Register();
        RelicMolotovSkill.Register();
        RelicMissileSkill.Register();
        RelicCapacitorSkill.Register();
        RelicCaffeinatorSkill.Register();
        RelicEggSkill.Register();
        RelicBackupSkill.Register();
        RelicCubeSkill.Register();
        RelicHudSkill.Register();
        RelicElephantSkill.Register();
        RelicFruitSkill.Register();
        RelicParrySkill.Register();
        RelicOpusSkill.Register();
        RelicEliteAspect.Register();
        On.RoR2.GenericSkill.OnExecute += GenericSkill_OnExecute;
        On.RoR2.CharacterBody.Start += CharacterBody_Start;
        On.RoR2.CharacterBody.OnInventoryChanged += CharacterBody_OnInventoryChanged;
        DotController.onDotInflictedServerGlobal += DotController_onDotInflictedServerGlobal;
    }

    /// <summary>
    /// Of the sub-modules, only the parry and elite aspect modules are unregistered here.
    /// </summary>
    internal static void Unregister()
    {
        RelicParrySkill.Unregister();
        RelicEliteAspect.Unregister();
        On.RoR2.GenericSkill.OnExecute -= GenericSkill_OnExecute;
        On.RoR2.CharacterBody.Start -= CharacterBody_Start;
        On.RoR2.CharacterBody.OnInventoryChanged -= CharacterBody_OnInventoryChanged;
        DotController.onDotInflictedServerGlobal -= DotController_onDotInflictedServerGlobal;
    }

    /// <summary>
    /// Matches only Slow60 and Slow80. BodyIsSlowed also accepts Slow50.
    /// </summary>
    internal static bool IsMoveSlowBuff(BuffDef buff)
    {
        return buff && (buff == RoR2Content.Buffs.Slow60 || buff == RoR2Content.Buffs.Slow80);
    }

    internal static bool BodyIsSlowed(CharacterBody body)
    {
        return HasBuff(body, RoR2Content.Buffs.Slow50)
            || HasBuff(body, RoR2Content.Buffs.Slow60)
            || HasBuff(body, RoR2Content.Buffs.Slow80);
    }

    internal static bool BodyIsWeakened(CharacterBody body)
    {
        return HasBuff(body, RoR2Content.Buffs.Weak);
    }

    internal static bool BodyIsCrippled(CharacterBody body)
    {
        return HasBuff(body, RoR2Content.Buffs.Cripple);
    }

    /// <summary>
    /// True if any of these debuffs is present: the three slows, Weak, Cripple, ClayGoo or
    /// BeetleJuice.
    /// </summary>
    internal static bool BodyHasSlowGoldTrigger(CharacterBody body)
    {
        return BodyIsSlowed(body)
            || BodyIsWeakened(body)
            || BodyIsCrippled(body)
            || HasBuff(body, RoR2Content.Buffs.ClayGoo)
            || HasBuff(body, RoR2Content.Buffs.BeetleJuice);
    }

    /// <summary>
    /// Returns false rather than throwing when the body or the buff definition is missing.
    /// </summary>
    private static bool HasBuff(CharacterBody body, BuffDef buff)
    {
        return body && buff && body.HasBuff(buff);
    }

    /// <summary>
    /// The original Start runs first, so the body is set up before the relic syncs read it.
    /// </summary>
    private static void CharacterBody_Start(On.RoR2.CharacterBody.orig_Start orig, CharacterBody self)
    {
        orig(self);
        SafeSync(self);
    }

    private static void CharacterBody_OnInventoryChanged(On.RoR2.CharacterBody.orig_OnInventoryChanged orig, CharacterBody self)
    {
        orig(self);
        SafeSync(self);
    }

    /// <summary>
    /// Each sync sits in its own try block, so a failure in one still lets the later ones run, and
    /// the exception is logged instead of escaping the game hook. The order is: secondary
    /// replacement, then elite aspect, then stock allowance.
    /// </summary>
    private static void SafeSync(CharacterBody body)
    {
        try
        {
            RelicSecondaryReplace.Sync(body);
        }
        catch (System.Exception e)
        {
            Plugin.Log?.LogError($"セカンダリ置換の同期に失敗しました: {e}");
        }

        try
        {
            RelicEliteAspect.Sync(body);
        }
        catch (System.Exception e)
        {
            Plugin.Log?.LogError($"エリート外見の同期に失敗しました: {e}");
        }

        try
        {
            RelicSkillBonusStock.AllowExtraStocks(body);
        }
        catch (System.Exception e)
        {
            Plugin.Log?.LogError($"スキルストック補正に失敗しました: {e}");
        }
    }

    /// <summary>
    /// The original execution runs first. The shurikens are then added only on the server, for a
    /// body with an inventory.
    /// </summary>
    private static void GenericSkill_OnExecute(On.RoR2.GenericSkill.orig_OnExecute orig, GenericSkill self)
    {
        orig(self);

        if (!NetworkServer.active || !self || !self.characterBody || !self.characterBody.inventory)
        {
            return;
        }

        FireRelicShurikens(self.characterBody);
    }

    /// <summary>
    /// Dead bodies fire nothing, and a missing prefab or ProjectileManager skips the whole volley.
    /// Every skill execution, primary included, fires one shuriken per copy of each relic with a
    /// SkillShuriken effect. For example, two copies of one such relic plus one of another give
    /// three shurikens.
    /// </summary>
    private static void FireRelicShurikens(CharacterBody body)
    {
        if (!body.healthComponent || !body.healthComponent.alive) return;

        GameObject prefab = ShurikenPrefab();
        if (!prefab || !ProjectileManager.instance) return;

        RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
        {
            if (!relic.HasKind(RelicStatKind.SkillShuriken)) return;
            for (int i = 0; i < count; i++)
                FireOneShuriken(body, prefab);
        });
    }

    private static void FireOneShuriken(CharacterBody body, GameObject prefab)
    {
        // Falls back to the body's core position and facing when it has no input bank.
        Ray aim = body.inputBank ? body.inputBank.GetAimRay() : new Ray(body.corePosition, body.transform.forward);
        FireProjectileInfo info = new FireProjectileInfo
        {
            projectilePrefab = prefab,
            position = aim.origin,
            rotation = Util.QuaternionSafeLookRotation(aim.direction),
            owner = body.gameObject,
            damage = body.damage * ShurikenDamageCoefficient,
            force = 0f,
            crit = Util.CheckRoll(body.crit, body.master),
            damageColorIndex = DamageColorIndex.Item
        };
        ProjectileManager.instance.FireProjectile(info);
    }

    /// <summary>
    /// WaitForCompletion blocks on the first load; later calls return the cached object.
    /// </summary>
    private static GameObject ShurikenPrefab()
    {
        if (!shurikenPrefab)
        {
            shurikenPrefab = Addressables.LoadAssetAsync<GameObject>(
                RoR2BepInExPack.GameAssetPathsBetter.RoR2_DLC1_PrimarySkillShuriken.ShurikenProjectile_prefab
            ).WaitForCompletion();
        }
        return shurikenPrefab;
    }

    /// <summary>
    /// Runs only on the server. Attacker and victim must both be bodies, must differ, and must be
    /// on different teams. If either lacks a TeamComponent, the team check is skipped.
    /// </summary>
    private static void DotController_onDotInflictedServerGlobal(DotController dotController, ref InflictDotInfo inflictDotInfo)
    {
        if (!NetworkServer.active) return;

        CharacterBody attacker = inflictDotInfo.attackerObject ? inflictDotInfo.attackerObject.GetComponent<CharacterBody>() : null;
        CharacterBody victim = inflictDotInfo.victimObject ? inflictDotInfo.victimObject.GetComponent<CharacterBody>() : null;
        if (!attacker || !attacker.inventory || !victim || attacker == victim) return;
        if (attacker.teamComponent && victim.teamComponent && attacker.teamComponent.teamIndex == victim.teamComponent.teamIndex)
            return;

        // Bleed and SuperBleed roll for a 6-second frenzy buff and then return, so burn handling
        // is never reached for them.
        if (IsBleedDot(inflictDotInfo.dotIndex))
        {
            TryRelicTimedBuff(attacker, RelicStatKind.FrenzyOnBleed, 6f, RelicTimedHooks.FrenzyBuff);
            return;
        }

        // Burn, StrongerBurn and PercentBurn roll for 5 seconds of Cloak plus CloakSpeed. A
        // separate set of rolls then decides the cooldown cut.
        if (IsIgnite(inflictDotInfo.dotIndex))
        {
            TryRelicTimedBuff(attacker, RelicStatKind.CloakOnBurn, 5f,
                RoR2Content.Buffs.Cloak,
                RoR2Content.Buffs.CloakSpeed);
            TryCooldownOnBurn(attacker);
        }
    }

    /// <summary>
    /// Every copy and every CooldownOnBurn effect rolls on its own, and each success cuts all
    /// cooldowns by CooldownCutSeconds. For example, an effect value of 0.25 on two copies gives
    /// two 25% rolls, for a 0, 1 or 2 second cut.
    /// </summary>
    private static void TryCooldownOnBurn(CharacterBody attacker)
    {
        if (!attacker.skillLocator) return;

        RelicCatalog.ForEachOwned(attacker.inventory, (relic, count) =>
        {
            if (!relic.HasKind(RelicStatKind.CooldownOnBurn)) return;
            for (int i = 0; i < count; i++)
            {
                foreach (RelicEffect e in relic.Effects)
                {
                    if (e.Kind != RelicStatKind.CooldownOnBurn) continue;
                    if (!Util.CheckRoll(e.Value * 100f, attacker.master)) continue;
                    attacker.skillLocator.DeductCooldownFromAllSkillsServer(CooldownCutSeconds);
                }
            }
        });
    }

    /// <summary>
    /// Called from outside this class with the position where gold should appear. It uses the same
    /// per-copy, per-effect rolls, and each success drops one pack.
    /// </summary>
    internal static void TryGoldOnSlow(CharacterBody attacker, Vector3 position)
    {
        if (!attacker || !attacker.inventory) return;

        RelicCatalog.ForEachOwned(attacker.inventory, (relic, count) =>
        {
            if (!relic.HasKind(RelicStatKind.GoldOnSlow)) return;
            for (int i = 0; i < count; i++)
            {
                foreach (RelicEffect e in relic.Effects)
                {
                    if (e.Kind != RelicStatKind.GoldOnSlow) continue;
                    if (!Util.CheckRoll(e.Value * 100f, attacker.master)) continue;
                    DropGoldPack(position, attacker);
                }
            }
        });
    }

    /// <summary>
    /// The pack spawns 4 units above the given position. Without a prefab, the attacker's master is
    /// paid directly instead: max(1, 25 × difficultyCoefficient), truncated to an unsigned integer.
    /// A coefficient of 2.4 gives 60.
    /// </summary>
    private static void DropGoldPack(Vector3 position, CharacterBody attacker)
    {
        GameObject prefab = GoldPackPrefab();
        Vector3 spawnPosition = position + Vector3.up * 4f;
        if (!prefab)
        {
            if (attacker.master && Run.instance)
                attacker.master.GiveMoney((uint)Mathf.Max(1f, 25f * Run.instance.difficultyCoefficient));
            return;
        }

        GameObject pack = UnityEngine.Object.Instantiate(prefab, spawnPosition, UnityEngine.Random.rotation);
        TeamFilter team = pack.GetComponent<TeamFilter>();
        // The pack takes the attacker's team, or Player when the attacker has no TeamComponent.
        if (team)
            team.teamIndex = attacker.teamComponent ? attacker.teamComponent.teamIndex : TeamIndex.Player;
        MoneyPickup money = pack.GetComponent<MoneyPickup>();
        if (money)
        {
            // Sets the reward to the prefab's base amount and marks the pickup alive before it is
            // networked.
            money.goldReward = money.baseGoldReward;
            money.alive = true;
        }
        // NetworkServer.Spawn replicates the pack to clients and needs an active server.
        NetworkServer.Spawn(pack);
    }

    /// <summary>
    /// Tries the legacy resource path first, then the addressable asset. If both fail, null is
    /// returned and both loads are tried again on the next call.
    /// </summary>
    private static GameObject GoldPackPrefab()
    {
        if (!goldPackPrefab)
            goldPackPrefab = LegacyResourcesAPI.Load<GameObject>("Prefabs/NetworkedObjects/BonusMoneyPack");
        if (!goldPackPrefab)
            goldPackPrefab = Addressables.LoadAssetAsync<GameObject>(
                RoR2BepInExPack.GameAssetPathsBetter.RoR2_Base_BonusGoldPackOnKill.BonusMoneyPack_prefab).WaitForCompletion();
        return goldPackPrefab;
    }

    /// <summary>
    /// Also used outside this class to classify bleed DoTs.
    /// </summary>
    internal static bool IsBleedDot(DotController.DotIndex index)
    {
        return index == DotController.DotIndex.Bleed
            || index == DotController.DotIndex.SuperBleed;
    }

    private static bool IsIgnite(DotController.DotIndex index)
    {
        return index == DotController.DotIndex.Burn
            || index == DotController.DotIndex.StrongerBurn
            || index == DotController.DotIndex.PercentBurn;
    }

    /// <summary>
    /// For each copy and each matching effect, one successful roll applies every non-null buff in
    /// the list for the given duration. Adding the frenzy buff also makes sure its visual is
    /// present on the attacker.
    /// </summary>
    private static void TryRelicTimedBuff(CharacterBody attacker, RelicStatKind kind, float duration, params BuffDef[] buffs)
    {
        RelicCatalog.ForEachOwned(attacker.inventory, (relic, count) =>
        {
            if (!relic.HasKind(kind)) return;
            for (int i = 0; i < count; i++)
            {
                foreach (RelicEffect e in relic.Effects)
                {
                    if (e.Kind != kind) continue;
                    if (!Util.CheckRoll(e.Value * 100f, attacker.master)) continue;
                    for (int b = 0; b < buffs.Length; b++)
                    {
                        if (!buffs[b]) continue;
                        attacker.AddTimedBuff(buffs[b], duration);
                        if (buffs[b] == RelicTimedHooks.FrenzyBuff)
                            RelicTimedHooks.EnsureFrenzyVisual(attacker);
                    }
                }
            }
        });
    }
}
