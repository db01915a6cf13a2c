/*
 * Hooks game events so relic effects act in the world: stage start pays relic gold once per player
 * master per stage, sale-star-compatible chests drop extra items for the opener, and bodies
 * holding persistent ice storm relics get a spawned icicle aura plus a periodic blast. Register
 * attaches every handler and Unregister detaches them and clears the shared state (paid-gold keys
 * and the current chest opener). Body start and inventory changes go through SyncIceStorms, which
 * attaches RelicIceStormBehavior; its Refresh spawns or destroys the aura through
 * EnsureVanillaIceAura, and its FixedUpdate calls FireIceStorm once per stack each tick. While the
 * owner holds the relic, the aura controller's own updates are replaced by code that pins icicles,
 * radius and particles.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using R2API;
using RoR2;
using RoR2.Items;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using RoR2BepInExPack;

namespace RoR2FirstMod.Relics;

internal static class RelicWorldHooks
{
    internal const float IceStormVisualRadius = 12f;
    private const float IceStormRadius = 12f;
    /// <summary>
    /// Seconds between storm ticks, so each stack fires four blasts per second.
    /// </summary>
    internal const float IceStormTick = 0.25f;
    /// <summary>
    /// Multiplied by the body's damage for each blast; a body with 12 damage hits for 108.
    /// </summary>
    private const float IceStormDamageCoefficient = 9f;
    private const float IceStormSlowDuration = 1.5f;
    /// <summary>
    /// Private aura fields read through reflection; each is null when the name isn't found, and
    /// every use goes through ?. so that step is then skipped.
    /// </summary>
    private static readonly FieldInfo IcicleLifetimesField = typeof(IcicleAuraController).GetField("icicleLifetimes", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
    private static readonly FieldInfo AttackStopwatchField = typeof(IcicleAuraController).GetField("attackStopwatch", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
    private static readonly FieldInfo ActualRadiusField = typeof(IcicleAuraController).GetField("actualRadius", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
    private static readonly FieldInfo ScaleVelocityField = typeof(IcicleAuraController).GetField("scaleVelocity", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
    private static readonly FieldInfo AuraParticlesField = typeof(IcicleAuraController).GetField("auraParticles", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
    private static readonly FieldInfo ProcParticlesField = typeof(IcicleAuraController).GetField("procParticles", BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Public);
    /// <summary>
    /// Holds "instanceId:stageClearCount:sceneName" keys already paid, so repeated calls on the
    /// same stage give gold once.
    /// </summary>
    private static readonly HashSet<string> PaidStageGoldKeys = new();

    private static Material iceAuraSphereMaterial;

    /// <summary>
    /// Set only while an original purchase call runs, so ChestBehavior_ItemDrop can tell who bought
    /// the chest.
    /// </summary>
    private static CharacterBody currentChestOpener;
    private static GameObject icicleAuraPrefab;

    internal static void Register()
    {
        Stage.onServerStageBegin += Stage_onServerStageBegin;
        On.RoR2.CharacterBody.Start += CharacterBody_Start;
        On.RoR2.CharacterBody.OnInventoryChanged += CharacterBody_OnInventoryChanged;
        On.RoR2.PurchaseInteraction.OnInteractionBegin += PurchaseInteraction_OnInteractionBegin;
        On.RoR2.ChestBehavior.ItemDrop += ChestBehavior_ItemDrop;
        On.RoR2.IcicleAuraController.FixedUpdate += IcicleAuraController_FixedUpdate;
        On.RoR2.IcicleAuraController.LateUpdate += IcicleAuraController_LateUpdate;
    }

    internal static void Unregister()
    {
        Stage.onServerStageBegin -= Stage_onServerStageBegin;
        On.RoR2.CharacterBody.Start -= CharacterBody_Start;
        On.RoR2.CharacterBody.OnInventoryChanged -= CharacterBody_OnInventoryChanged;
        On.RoR2.PurchaseInteraction.OnInteractionBegin -= PurchaseInteraction_OnInteractionBegin;
        On.RoR2.ChestBehavior.ItemDrop -= ChestBehavior_ItemDrop;
        On.RoR2.IcicleAuraController.FixedUpdate -= IcicleAuraController_FixedUpdate;
        On.RoR2.IcicleAuraController.LateUpdate -= IcicleAuraController_LateUpdate;
        PaidStageGoldKeys.Clear();
        currentChestOpener = null;
    }

    /// <summary>
    /// Server only; does nothing when the summed StageStartGold effect is zero or negative.
    /// </summary>
    internal static void TryGiveStageGold(CharacterMaster master)
    {
        if (!NetworkServer.active || !master || !master.inventory || !Run.instance)
        {
            return;
        }

        var total = RelicCatalog.GetEffectTotal(master.inventory, RelicStatKind.StageStartGold);
        if (total <= 0f)
        {
            return;
        }

        // A master with instance id 5 on its third stage (stageClearCount 2) gets the key "5:2:"
        // followed by the scene name, or nothing after the last colon when no stage is loaded.
        var key = master.GetInstanceID() + ":" + Run.instance.stageClearCount + ":" + (Stage.instance && Stage.instance.sceneDef ? Stage.instance.sceneDef.cachedName : "");
        if (!PaidStageGoldKeys.Add(key))
        {
            return;
        }

        // Clamps to uint.MaxValue; the cast drops the fraction, so 12.7 pays 12.
        var gold = total >= uint.MaxValue ? uint.MaxValue : (uint)total;
        master.GiveMoney(gold);
    }

    /// <summary>
    /// Runs for every body, including ones without the relic; Refresh then returns at once or
    /// removes a leftover aura.
    /// </summary>
    internal static void SyncIceStorms(CharacterBody body)
    {
        if (!body)
        {
            return;
        }

        var behavior = body.GetComponent<RelicIceStormBehavior>();
        if (!behavior)
        {
            behavior = body.gameObject.AddComponent<RelicIceStormBehavior>();
        }

        behavior.Refresh();
    }

    private static void Stage_onServerStageBegin(Stage stage)
    {
        if (!NetworkServer.active)
        {
            return;
        }

        // Only player-controlled masters get stage gold and an ice storm refresh.
        foreach (var master in CharacterMaster.readOnlyInstancesList)
        {
            if (!master || !master.playerCharacterMasterController)
            {
                continue;
            }

            TryGiveStageGold(master);
            if (master.GetBody())
            {
                SyncIceStorms(master.GetBody());
            }
        }
    }

    private static void CharacterBody_Start(On.RoR2.CharacterBody.orig_Start orig, CharacterBody self)
    {
        // The original runs first so the body is set up before its storm stacks are counted.
        orig(self);
        SyncIceStorms(self);
    }

    private static void CharacterBody_OnInventoryChanged(On.RoR2.CharacterBody.orig_OnInventoryChanged orig, CharacterBody self)
    {
        orig(self);
        SyncIceStorms(self);
    }

    private static void PurchaseInteraction_OnInteractionBegin(On.RoR2.PurchaseInteraction.orig_OnInteractionBegin orig, PurchaseInteraction self, Interactor activator)
    {
        // The previous opener is restored in finally, so nested purchases and exceptions leave the
        // outer value intact.
        var previousOpener = currentChestOpener;
        currentChestOpener = activator ? activator.GetComponent<CharacterBody>() ?? activator.GetComponentInParent<CharacterBody>() : null;
        try
        {
            orig(self, activator);
        }
        finally
        {
            currentChestOpener = previousOpener;
        }
    }

    /// <summary>
    /// dropCount is raised before the original runs so the vanilla drop code spawns the extra
    /// items.
    /// </summary>
    private static void ChestBehavior_ItemDrop(On.RoR2.ChestBehavior.orig_ItemDrop orig, ChestBehavior self)
    {
        if (NetworkServer.active && self)
        {
            var purchaseInteraction = self.GetComponent<PurchaseInteraction>();
            if (purchaseInteraction && purchaseInteraction.saleStarCompatible)
            {
                var opener = currentChestOpener;
                // Falls back to the last activator when the drop happens outside a purchase call.
                if (!opener && purchaseInteraction.lastActivator)
                {
                    opener = purchaseInteraction.lastActivator.GetComponent<CharacterBody>() ?? purchaseInteraction.lastActivator.GetComponentInParent<CharacterBody>();
                }

                // The effect total is rounded, so a total of 1.4 adds one item; a missing opener
                // or inventory adds none.
                var bonus = opener && opener.inventory ? Mathf.RoundToInt(RelicCatalog.GetEffectTotal(opener.inventory, RelicStatKind.SaleStarExtraItem)) : 0;
                if (bonus > 0)
                {
                    self.dropCount += bonus;
                }
            }
        }

        orig(self);
    }


    /// <summary>
    /// The owner comes from RelicPersistentAura first, else from the controller's owner object.
    /// While that owner has storm stacks, the vanilla FixedUpdate never runs, so its own icicle and
    /// attack logic is replaced by the pinned state set here.
    /// </summary>
    private static void IcicleAuraController_FixedUpdate(On.RoR2.IcicleAuraController.orig_FixedUpdate orig, IcicleAuraController self)
    {
        var runtime = self ? self.GetComponent<RelicPersistentAura>() : null;
        var owner = runtime && runtime.Owner ? runtime.Owner : self && self.owner ? self.owner.GetComponent<CharacterBody>() : null;
        if (IceStormCount(owner) > 0)
        {
            PersistRelicIcicles(self, owner);
            ApplyStormVisuals(self, owner);
            return;
        }

        orig(self);
    }

    /// <summary>
    /// Same owner lookup as the FixedUpdate hook; while storm stacks exist, vanilla LateUpdate is
    /// skipped and the aura is kept on the owner instead.
    /// </summary>
    private static void IcicleAuraController_LateUpdate(On.RoR2.IcicleAuraController.orig_LateUpdate orig, IcicleAuraController self)
    {
        var runtime = self ? self.GetComponent<RelicPersistentAura>() : null;
        var owner = runtime && runtime.Owner ? runtime.Owner : self && self.owner ? self.owner.GetComponent<CharacterBody>() : null;
        if (IceStormCount(owner) > 0)
        {
            FollowOwner(self, owner);
            ApplyStormVisuals(self, owner);
            return;
        }

        orig(self);
    }

    /// <summary>
    /// Called from both update hooks, so radius, zero scale velocity, scale and ward radius are
    /// reapplied every frame and physics step.
    /// </summary>
    internal static void ApplyStormVisuals(IcicleAuraController aura, CharacterBody owner)
    {
        if (!aura)
        {
            return;
        }

        ActualRadiusField?.SetValue(aura, IceStormRadius);
        ScaleVelocityField?.SetValue(aura, 0f);
        aura.transform.localScale = Vector3.one * IceStormRadius;
        FollowOwner(aura, owner);
        if (aura.buffWard)
        {
            aura.buffWard.enabled = true;
            aura.buffWard.radius = IceStormRadius;
        }

        EnableFollowRingParticles(aura);
        EnsureIceSphere(aura.gameObject);
    }

    /// <summary>
    /// first is true only on the first call for an aura carrying RelicPersistentAura, so particles
    /// are cleared once; auras without that component are never cleared here.
    /// </summary>
    private static void EnableFollowRingParticles(IcicleAuraController aura)
    {
        if (!aura)
        {
            return;
        }

        var runtime = aura.GetComponent<RelicPersistentAura>();
        var first = runtime && !runtime.RingParticlesStarted;
        EnableParticles(AuraParticlesField?.GetValue(aura) as ParticleSystem[], first);
        EnableParticles(ProcParticlesField?.GetValue(aura) as ParticleSystem[], first);
        // Includes inactive children, so particle systems outside the two reflected arrays are
        // also started.
        foreach (var particle in aura.GetComponentsInChildren<ParticleSystem>(true))
        {
            EnableOneParticle(particle, first);
        }
        if (runtime)
        {
            runtime.RingParticlesStarted = true;
        }
    }

    private static void EnableParticles(ParticleSystem[] particles, bool first)
    {
        if (particles is null)
        {
            return;
        }

        for (var i = 0; i < particles.Length; i++)
        {
            EnableOneParticle(particles[i], first);
        }
    }

    /// <summary>
    /// Recenters each system and tilts it 90° on X; local simulation keeps particles moving with
    /// the aura, and Play is called only when stopped so running effects aren't restarted.
    /// </summary>
    private static void EnableOneParticle(ParticleSystem particle, bool first)
    {
        if (!particle)
        {
            return;
        }

        particle.transform.localPosition = Vector3.zero;
        particle.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        var main = particle.main;
        main.simulationSpace = ParticleSystemSimulationSpace.Local;
        main.loop = true;
        var emission = particle.emission;
        emission.enabled = true;
        if (first)
        {
            particle.Clear(true);
        }
        if (!particle.isPlaying)
        {
            particle.Play(true);
        }
    }

    /// <summary>
    /// Finds the sphere by child name; an existing one is only recentred and rescaled, so repeated
    /// calls add no duplicates.
    /// </summary>
    private static void EnsureIceSphere(GameObject auraObject)
    {
        if (!auraObject)
        {
            return;
        }

        var existing = auraObject.transform.Find("RelicIceStormSphere");
        if (existing)
        {
            existing.localPosition = Vector3.zero;
            existing.localScale = Vector3.one * 2f;
            return;
        }

        // Loaded once and cached; the second material is tried only if the first fails to load.
        if (!iceAuraSphereMaterial)
        {
            iceAuraSphereMaterial = Addressables.LoadAssetAsync<Material>(GameAssetPathsBetter.RoR2_Base_Icicle.matIceAuraSphere_mat).WaitForCompletion();
        }
        if (!iceAuraSphereMaterial)
        {
            iceAuraSphereMaterial = Addressables.LoadAssetAsync<Material>(GameAssetPathsBetter.RoR2_Base_Icicle.matIceAura_mat).WaitForCompletion();
        }

        var sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere.name = "RelicIceStormSphere";
        sphere.layer = auraObject.layer;
        sphere.transform.SetParent(auraObject.transform, false);
        sphere.transform.localPosition = Vector3.zero;
        sphere.transform.localRotation = Quaternion.identity;
        // Starts at 12 / 6 = 2, the same scale reapplied to an existing sphere.
        sphere.transform.localScale = Vector3.one * (IceStormVisualRadius / 6f);
        var collider = sphere.GetComponent<Collider>();
        if (collider)
        {
            // The primitive's collider is removed so the visual sphere takes no part in physics.
            UnityEngine.Object.Destroy(collider);
        }
        var renderer = sphere.GetComponent<MeshRenderer>();
        if (renderer)
        {
            renderer.enabled = true;
            if (iceAuraSphereMaterial)
            {
                renderer.sharedMaterial = iceAuraSphereMaterial;
            }
        }
    }

    /// <summary>
    /// With icicleCountOnFirstKill 2 and 3 stacks, desiredCount is 6; with baseIcicleMax 6 and
    /// icicleMaxPerStack 3, desiredMax is max(6 + 3·2, 6, 1) = 12, so 6 icicles stay. The lifetime
    /// list is grown or trimmed to that count and every entry reset to 9999.
    /// </summary>
    internal static void PersistRelicIcicles(IcicleAuraController aura, CharacterBody owner)
    {
        if (!aura || !owner)
        {
            return;
        }

        // At least one stack is assumed, so a caller with no stacks still gets one stack's
        // icicles.
        var stormCount = Mathf.Max(IceStormCount(owner), 1);
        var desiredCount = Mathf.Max(aura.icicleCountOnFirstKill, 1) * stormCount;
        var desiredMax = Mathf.Max(aura.baseIcicleMax + aura.icicleMaxPerStack * (stormCount - 1), desiredCount, 1);
        desiredCount = Mathf.Min(desiredCount, desiredMax);
        if (IcicleLifetimesField?.GetValue(aura) is List<float> lifetimes)
        {
            while (lifetimes.Count < desiredCount) lifetimes.Add(9999f);
            while (lifetimes.Count > desiredCount) lifetimes.RemoveAt(lifetimes.Count - 1);
            for (var i = 0; i < lifetimes.Count; i++) lifetimes[i] = 9999f;
        }
        AttackStopwatchField?.SetValue(aura, 999f);
        FollowOwner(aura, owner);
    }

    internal static void FollowOwner(IcicleAuraController aura, CharacterBody owner)
    {
        if (aura && owner)
        {
            aura.transform.position = owner.corePosition;
        }
    }

    /// <summary>
    /// Server only and only for bodies with storm stacks; an aura already recorded on the body's
    /// behavior is just refreshed instead of spawning another.
    /// </summary>
    internal static void EnsureVanillaIceAura(CharacterBody body)
    {
        if (!NetworkServer.active || !body)
        {
            return;
        }

        var hasIce = IceStormCount(body) > 0;
        if (!hasIce)
        {
            return;
        }

        var relicBehavior = body.GetComponent<RelicIceStormBehavior>();
        if (relicBehavior && relicBehavior.Aura && relicBehavior.AuraObject)
        {
            PersistRelicIcicles(relicBehavior.Aura, body);
            return;
        }

        // Runs IcicleBodyBehavior.Init through reflection when found, then prefers the prefab held
        // by the body's IcicleBodyBehavior over the cached Addressables one.
        typeof(IcicleBodyBehavior).GetMethod("Init", BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic)?.Invoke(null, null);
        var prefab = IcicleAuraPrefab();
        var icicleBehavior = body.GetComponent<IcicleBodyBehavior>();
        if (icicleBehavior)
        {
            prefab = typeof(IcicleBodyBehavior).GetField("icicleAuraPrefab", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic)?.GetValue(icicleBehavior) as GameObject ?? prefab;
        }
        if (!prefab)
        {
            Plugin.Log?.LogWarning("testf4: 氷の遺物オーラのプレハブが見つかりません。");
            return;
        }

        var auraObject = UnityEngine.Object.Instantiate(prefab, body.corePosition, Quaternion.identity);
        var aura = auraObject.GetComponent<IcicleAuraController>();
        if (!aura)
        {
            UnityEngine.Object.Destroy(auraObject);
            Plugin.Log?.LogWarning("testf4: IcicleAuraController がプレハブにありません。");
            return;
        }

        // This marker lets the update hooks find the owner and keeps the aura on the owner each
        // LateUpdate.
        var runtime = auraObject.AddComponent<RelicPersistentAura>();
        runtime.Owner = body;
        aura.Networkowner = body.gameObject;
        aura.owner = body.gameObject;
        // With NetworkTransform disabled, the aura's position comes only from the follow code.
        var networkTransform = auraObject.GetComponent<NetworkTransform>();
        if (networkTransform)
        {
            networkTransform.enabled = false;
        }
        NetworkServer.Spawn(auraObject);
        FollowOwner(aura, body);
        PersistRelicIcicles(aura, body);
        EnableFollowRingParticles(aura);
        EnsureIceSphere(auraObject);

        if (relicBehavior)
        {
            relicBehavior.Aura = aura;
            relicBehavior.AuraObject = auraObject;
        }
        Plugin.Log?.LogInfo("testf4: 氷の遺物と同じオーラを NetworkServer.Spawn しました。");
    }

    /// <summary>
    /// Loads lazily and blocks until the asset is ready; later calls reuse the cached prefab.
    /// </summary>
    internal static GameObject IcicleAuraPrefab()
    {
        if (!icicleAuraPrefab)
        {
            icicleAuraPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPaths.RoR2_Base_Icicle.IcicleAura_prefab).WaitForCompletion();
        }
        return icicleAuraPrefab;
    }

    /// <summary>
    /// Sums stacks over every owned relic with the PersistentIceStorm kind; two of one such relic
    /// and one of another give 3.
    /// </summary>
    internal static int IceStormCount(CharacterBody body)
    {
        var count = 0;
        if (!body || !body.inventory)
        {
            return 0;
        }
        RelicCatalog.ForEachOwned(body.inventory, (relic, relicCount) =>
        {
            if (relic.HasKind(RelicStatKind.PersistentIceStorm))
            {
                count += relicCount;
            }
        });

        return count;
    }

    /// <summary>
    /// Server only and only for a living body; each call is one blast at the core position with no
    /// falloff, its own crit roll and the Icicle proc-chain mark.
    /// </summary>
    internal static void FireIceStorm(CharacterBody body)
    {
        if (!NetworkServer.active || !body || !body.healthComponent || !body.healthComponent.alive)
        {
            return;
        }

        var attack = new BlastAttack
        {
            attacker = body.gameObject,
            inflictor = body.gameObject,
            teamIndex = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player,
            baseDamage = body.damage * IceStormDamageCoefficient,
            radius = IceStormRadius,
            falloffModel = BlastAttack.FalloffModel.None,
            procCoefficient = 0.2f,
            procChainMask = RelicProcChain.Mark(null, RelicProcChain.Icicle),
            position = body.corePosition,
            crit = Util.CheckRoll(body.crit, body.master),
            damageColorIndex = DamageColorIndex.Bleed,
            attackerFiltering = AttackerFiltering.NeverHitSelf
        };
        var result = attack.Fire();
        // With no hit points list, no slows are applied and no gold is tried.
        if (result.hitPoints == null)
        {
            return;
        }

        foreach (var hit in result.hitPoints)
        {
            if (hit.hurtBox && hit.hurtBox.healthComponent && hit.hurtBox.healthComponent.body)
            {
                var target = hit.hurtBox.healthComponent.body;
                // Slowness is checked before the buff is added, so gold is tried only for targets
                // that weren't already slowed; refreshing an existing slow pays nothing.
                var previouslySlowed = RelicSkillHooks.BodyIsSlowed(target);
                target.AddTimedBuff(RoR2Content.Buffs.Slow80, IceStormSlowDuration);
                if (!previouslySlowed)
                {
                    RelicSkillHooks.TryGoldOnSlow(body, body.corePosition);
                }
            }
        }
    }
}

/// <summary>
/// Marks an aura spawned for a relic: Owner is the body it follows, and RingParticlesStarted makes
/// the one-time particle clear happen only once.
/// </summary>
internal sealed class RelicPersistentAura : MonoBehaviour
{
    internal CharacterBody Owner;
    internal bool RingParticlesStarted;

    private void LateUpdate()
    {
        if (Owner)
        {
            transform.position = Owner.corePosition;
        }
    }
}

/// <summary>
/// One per body; caches the storm stack count and accumulates time toward blast ticks.
/// </summary>
internal sealed class RelicIceStormBehavior : MonoBehaviour
{
    internal IcicleAuraController Aura;
    internal GameObject AuraObject;
    private CharacterBody body;
    private float timer;
    private int stormCount;

    private void Awake()
    {
        body = GetComponent<CharacterBody>();
    }

    /// <summary>
    /// Recounts stacks; at zero any recorded aura is destroyed (through NetworkServer on the
    /// server) and both references cleared, otherwise the aura is spawned or refreshed.
    /// </summary>
    internal void Refresh()
    {
        if (!body)
        {
            body = GetComponent<CharacterBody>();
        }

        stormCount = RelicWorldHooks.IceStormCount(body);
        if (stormCount <= 0)
        {
            if (AuraObject)
            {
                if (NetworkServer.active)
                {
                    NetworkServer.Destroy(AuraObject);
                }
                else
                {
                    Destroy(AuraObject);
                }
                AuraObject = null;
                Aura = null;
            }
            return;
        }

        RelicWorldHooks.EnsureVanillaIceAura(body);
    }

    private void FixedUpdate()
    {
        if (!body)
        {
            return;
        }

        // While the count is zero it is recounted every physics step, so storms start as soon as
        // stacks appear.
        if (stormCount <= 0)
        {
            Refresh();
            if (stormCount <= 0)
            {
                return;
            }
        }

        if (AuraObject && body)
        {
            AuraObject.transform.position = body.corePosition;
        }

        if (!NetworkServer.active || !body.healthComponent || !body.healthComponent.alive)
        {
            return;
        }

        // With a 0.02 s step, the 13th step reaches 0.26, fires, and carries 0.01 forward;
        // subtracting instead of zeroing keeps the average rate at one tick per 0.25 s, with at
        // most one tick per step.
        timer += Time.fixedDeltaTime;
        if (timer < RelicWorldHooks.IceStormTick)
        {
            return;
        }
        timer -= RelicWorldHooks.IceStormTick;

        // Each stack fires its own blast with its own crit roll; 3 stacks give 3 blasts per tick.
        for (var i = 0; i < stormCount; i++)
        {
            RelicWorldHooks.FireIceStorm(body);
        }
    }
}
