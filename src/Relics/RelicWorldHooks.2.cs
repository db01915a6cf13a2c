/*
 * Runs server-side relic effects and drives a persistent ice-storm aura. Register hooks stage
 * start, body start and inventory changes, chest purchases and drops, and the vanilla icicle
 * aura's update methods; Unregister removes them and resets the shared static state. Body hooks
 * route through SyncIceStorms to a per-body RelicIceStormBehavior, which spawns the aura via
 * EnsureVanillaIceAura and fires a blast every tick. While the owner holds the relic, the
 * icicle-aura hooks skip vanilla behaviour. Instead they pin icicles, radius, particles and a
 * sphere mesh in place. Purchase and drop hooks share currentChestOpener, which is only set during
 * a synchronous purchase call.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using R2API;
using RoR2;
using RoR2.Items;
using RoR2BepInExPack;
using RoR2FirstMod.RelicRuntime;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics;

internal static class RelicWorldHooks
{
    /// <summary>
    /// The visual radius and the blast radius are separate constants; both are 12 units, so the
    /// drawn aura matches the damage area.
    /// </summary>
    internal const float IceStormVisualRadius = 12f;
    private const float IceStormRadius = 12f;
    /// <summary>
    /// Seconds between storm blasts, read by RelicIceStormBehavior.FixedUpdate.
    /// </summary>
    internal const float IceStormTick = .25f;
    /// <summary>
    /// Multiplier on the body's damage stat, so each blast deals 900% of it.
    /// </summary>
    private const float IceStormDamageCoefficient = 9f;
    private const float IceStormSlowDuration = 1.5f;
    /// <summary>
    /// Private aura fields reached by reflection; each may be null if absent, so every use goes
    /// through ?. and silently does nothing then.
    /// </summary>
    private static readonly FieldInfo IcicleLifetimesField = typeof(IcicleAuraController).GetField("icicleLifetimes", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
    private static readonly FieldInfo AttackStopwatchField = typeof(IcicleAuraController).GetField("attackStopwatch", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
    private static readonly FieldInfo ActualRadiusField = typeof(IcicleAuraController).GetField("actualRadius", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
    private static readonly FieldInfo ScaleVelocityField = typeof(IcicleAuraController).GetField("scaleVelocity", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
    private static readonly FieldInfo AuraParticlesField = typeof(IcicleAuraController).GetField("auraParticles", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
    private static readonly FieldInfo ProcParticlesField = typeof(IcicleAuraController).GetField("procParticles", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
    /// <summary>
    /// Holds one key per master and stage already paid, so repeated stage-gold calls pay at most
    /// once.
    /// </summary>
    private static readonly HashSet<string> PaidStageGoldKeys = new();
    private static Material iceAuraSphereMaterial;
    /// <summary>
    /// Set only during a PurchaseInteraction.OnInteractionBegin call and read by the chest drop
    /// hook inside that call.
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
        // Clearing the paid keys means a later Register starts with no stage marked as paid.
        PaidStageGoldKeys.Clear();
        currentChestOpener = null;
    }

    private static void Stage_onServerStageBegin(Stage stage)
    {
        // Gold and aura spawning are server authority; clients get the results through networking.
        if (!NetworkServer.active) return;
        foreach (var master in CharacterMaster.readOnlyInstancesList)
            if (master && master.playerCharacterMasterController)
            {
                TryGiveStageGold(master);
                if (master.GetBody()) SyncIceStorms(master.GetBody());
            }
    }

    /// <summary>
    /// Pays the StageStartGold effect total once per master per stage, keyed by instance id,
    /// cleared-stage count and scene name.
    /// </summary>
    internal static void TryGiveStageGold(CharacterMaster master)
    {
        if (!NetworkServer.active || !master || !master.inventory || !Run.instance) return;
        var gold = RelicCatalog.GetEffectTotal(master.inventory, RelicStatKind.StageStartGold);
        // Zero or negative totals pay nothing and record no key.
        if (gold <= 0f) return;

        var key = master.GetInstanceID() + ":" + Run.instance.stageClearCount + ":" +
                  (Stage.instance && Stage.instance.sceneDef ? Stage.instance.sceneDef.cachedName : "");
        // HashSet.Add returns false for a key seen before, which blocks double payment when both
        // stage start and another caller run.
        if (!PaidStageGoldKeys.Add(key)) return;
        // Clamps before casting because a float above uint range has no defined cast; e.g. 25.7
        // truncates to 25.
        var money = gold >= uint.MaxValue ? uint.MaxValue : (uint)gold;
        master.GiveMoney(money);
    }

    private static void CharacterBody_Start(On.RoR2.CharacterBody.orig_Start orig, CharacterBody self)
    {
        // orig runs first so the inventory is current when the storm count is read.
        orig(self);
        SyncIceStorms(self);
    }

    private static void CharacterBody_OnInventoryChanged(On.RoR2.CharacterBody.orig_OnInventoryChanged orig, CharacterBody self)
    {
        orig(self);
        SyncIceStorms(self);
    }

    /// <summary>
    /// Gives the body a RelicIceStormBehavior if it lacks one, then recounts its relics; this runs
    /// for every body, with or without the relic.
    /// </summary>
    internal static void SyncIceStorms(CharacterBody body)
    {
        if (!body) return;
        var behavior = body.GetComponent<RelicIceStormBehavior>();
        if (!behavior) behavior = body.gameObject.AddComponent<RelicIceStormBehavior>();
        behavior.Refresh();
    }

    private static void PurchaseInteraction_OnInteractionBegin(On.RoR2.PurchaseInteraction.orig_OnInteractionBegin orig,
        PurchaseInteraction self, Interactor activator)
    {
        // Saves and restores the previous value so a nested purchase or a thrown exception leaves
        // the outer opener intact.
        var previous = currentChestOpener;
        currentChestOpener = activator ? activator.GetComponent<CharacterBody>() ?? activator.GetComponentInParent<CharacterBody>() : null;
        try { orig(self, activator); }
        finally { currentChestOpener = previous; }
    }

    /// <summary>
    /// Adds the SaleStarExtraItem effect total to dropCount before the vanilla drop runs, so the
    /// vanilla drop code works from the raised count.
    /// </summary>
    private static void ChestBehavior_ItemDrop(On.RoR2.ChestBehavior.orig_ItemDrop orig, ChestBehavior self)
    {
        if (NetworkServer.active && self)
        {
            var purchase = self.GetComponent<PurchaseInteraction>();
            if (purchase && purchase.saleStarCompatible)
            {
                var opener = currentChestOpener;
                // Falls back to the purchase's last activator when the drop happens outside a
                // tracked purchase call.
                if (!opener && purchase.lastActivator)
                    opener = purchase.lastActivator.GetComponent<CharacterBody>() ?? purchase.lastActivator.GetComponentInParent<CharacterBody>();
                var extra = opener && opener.inventory
                    ? Mathf.RoundToInt(RelicCatalog.GetEffectTotal(opener.inventory, RelicStatKind.SaleStarExtraItem))
                    : 0;
                if (extra > 0) self.dropCount += extra;
            }
        }
        orig(self);
    }

    private static void IcicleAuraController_FixedUpdate(On.RoR2.IcicleAuraController.orig_FixedUpdate orig,
        IcicleAuraController self)
    {
        // An aura spawned by this code carries RelicPersistentAura with its owner; a vanilla aura
        // falls back to its owner GameObject's body.
        var persistent = self ? self.GetComponent<RelicPersistentAura>() : null;
        var owner = persistent && persistent.Owner ? persistent.Owner
            : self && self.owner ? self.owner.GetComponent<CharacterBody>() : null;
        // With the relic held, vanilla FixedUpdate is skipped entirely, so icicles never expire or
        // shrink and the vanilla attack logic does not run.
        if (IceStormCount(owner) > 0)
        {
            PersistRelicIcicles(self, owner);
            ApplyStormVisuals(self, owner);
            return;
        }
        orig(self);
    }

    private static void IcicleAuraController_LateUpdate(On.RoR2.IcicleAuraController.orig_LateUpdate orig,
        IcicleAuraController self)
    {
        var persistent = self ? self.GetComponent<RelicPersistentAura>() : null;
        var owner = persistent && persistent.Owner ? persistent.Owner
            : self && self.owner ? self.owner.GetComponent<CharacterBody>() : null;
        // Skipping vanilla LateUpdate keeps it from overwriting the scale and position set here.
        if (IceStormCount(owner) > 0)
        {
            FollowOwner(self, owner);
            ApplyStormVisuals(self, owner);
            return;
        }
        orig(self);
    }

    internal static void ApplyStormVisuals(IcicleAuraController aura, CharacterBody owner)
    {
        if (!aura) return;
        // Fixes the radius at 12 and stops scale animation, so the aura does not grow or shrink
        // with icicle count.
        ActualRadiusField?.SetValue(aura, IceStormVisualRadius);
        ScaleVelocityField?.SetValue(aura, 0f);
        aura.transform.localScale = Vector3.one * IceStormVisualRadius;
        FollowOwner(aura, owner);
        if (aura.buffWard)
        {
            aura.buffWard.enabled = true;
            aura.buffWard.radius = IceStormVisualRadius;
        }
        EnableFollowRingParticles(aura);
        EnsureIceSphere(aura.gameObject);
    }

    /// <summary>
    /// Restarts every particle system on the aura; the first call for a persistent aura also clears
    /// old particles, and later calls only resume stopped ones.
    /// </summary>
    private static void EnableFollowRingParticles(IcicleAuraController aura)
    {
        if (!aura) return;
        var persistent = aura.GetComponent<RelicPersistentAura>();
        // Vanilla auras without RelicPersistentAura always get first = false, so their particles
        // are never cleared here.
        var first = persistent && !persistent.RingParticlesStarted;
        EnableParticles(AuraParticlesField?.GetValue(aura) as ParticleSystem[], first);
        EnableParticles(ProcParticlesField?.GetValue(aura) as ParticleSystem[], first);
        // Also walks all child systems, including inactive ones; systems already in the arrays are
        // handled twice, which only repeats idempotent settings.
        foreach (var particle in aura.GetComponentsInChildren<ParticleSystem>(true))
            EnableOneParticle(particle, first);
        if (persistent) persistent.RingParticlesStarted = true;
    }

    private static void EnableParticles(ParticleSystem[] particles, bool first)
    {
        if (particles == null) return;
        for (var i = 0; i < particles.Length; i++)
            EnableOneParticle(particles[i], first);
    }

    private static void EnableOneParticle(ParticleSystem particle, bool first)
    {
        if (!particle) return;
        particle.transform.localPosition = Vector3.zero;
        // The 90° X rotation and local simulation space lay the ring flat and make it move with
        // the aura instead of trailing in world space.
        particle.transform.localRotation = Quaternion.Euler(90f, 0f, 0f);
        var main = particle.main;
        main.simulationSpace = ParticleSystemSimulationSpace.Local;
        main.loop = true;
        var emission = particle.emission;
        emission.enabled = true;
        if (first) particle.Clear(true);
        if (!particle.isPlaying) particle.Play(true);
    }

    /// <summary>
    /// Adds one child sphere mesh named RelicIceStormSphere; the name lookup prevents duplicates on
    /// repeated calls.
    /// </summary>
    private static void EnsureIceSphere(GameObject auraObject)
    {
        if (!auraObject) return;
        var existing = auraObject.transform.Find("RelicIceStormSphere");
        if (existing)
        {
            existing.localPosition = Vector3.zero;
            existing.localScale = Vector3.one * 2f;
            return;
        }
        // The loaded material is cached statically; if the first asset fails to load, a second ice
        // material is tried.
        if (!iceAuraSphereMaterial)
            iceAuraSphereMaterial = Addressables.LoadAssetAsync<Material>(GameAssetPathsBetter.RoR2_Base_Icicle.matIceAuraSphere_mat).WaitForCompletion();
        if (!iceAuraSphereMaterial)
            iceAuraSphereMaterial = Addressables.LoadAssetAsync<Material>(GameAssetPathsBetter.RoR2_Base_Icicle.matIceAura_mat).WaitForCompletion();
        var sphere = GameObject.CreatePrimitive(PrimitiveType.Sphere);
        sphere.name = "RelicIceStormSphere";
        sphere.layer = auraObject.layer;
        sphere.transform.SetParent(auraObject.transform, false);
        sphere.transform.localPosition = Vector3.zero;
        sphere.transform.localRotation = Quaternion.identity;
        // A Unity sphere primitive has radius 0.5, so local scale 2 under an aura scaled 12 gives
        // a world radius of 12, matching IceStormVisualRadius.
        sphere.transform.localScale = Vector3.one * 2f;
        // The collider is removed so the visual sphere blocks nothing.
        var collider = sphere.GetComponent<Collider>(); if (collider) UnityEngine.Object.Destroy(collider);
        var renderer = sphere.GetComponent<MeshRenderer>();
        if (renderer)
        {
            renderer.enabled = true;
            if (iceAuraSphereMaterial) renderer.sharedMaterial = iceAuraSphereMaterial;
        }
    }

    /// <summary>
    /// Resizes the icicle lifetime list to the relic's count and sets every lifetime to 9999, so
    /// vanilla expiry never empties it.
    /// </summary>
    internal static void PersistRelicIcicles(IcicleAuraController aura, CharacterBody owner)
    {
        if (!aura || !owner) return;
        var stacks = Mathf.Max(IceStormCount(owner), 1);
        // E.g. icicleCountOnFirstKill 2 with 3 relic stacks gives 6 icicles; a 0 count is raised
        // to 1 first.
        var bonusIcicles = Mathf.Max(aura.icicleCountOnFirstKill, 1) * stacks;
        var maxIcicles = Mathf.Max(aura.baseIcicleMax + aura.icicleMaxPerStack * (stacks - 1), bonusIcicles, 1);
        bonusIcicles = Mathf.Min(bonusIcicles, maxIcicles);
        if (IcicleLifetimesField?.GetValue(aura) is List<float> lifetimes)
        {
            while (lifetimes.Count < bonusIcicles) lifetimes.Add(9999f);
            while (lifetimes.Count > bonusIcicles) lifetimes.RemoveAt(lifetimes.Count - 1);
            for (var i = 0; i < lifetimes.Count; i++) lifetimes[i] = 9999f;
        }
        // Writes 999 into the attack stopwatch on every call.
        AttackStopwatchField?.SetValue(aura, 999f);
        FollowOwner(aura, owner);
    }

    internal static void FollowOwner(IcicleAuraController aura, CharacterBody owner)
    {
        if (aura && owner) aura.transform.position = owner.corePosition;
    }

    /// <summary>
    /// Server-only: spawns one networked icicle aura per relic holder, or refreshes icicles on the
    /// existing one.
    /// </summary>
    internal static void EnsureVanillaIceAura(CharacterBody body)
    {
        if (!NetworkServer.active || !body) return;
        var count = IceStormCount(body);
        if (count <= 0) return;
        var behavior = body.GetComponent<RelicIceStormBehavior>();
        if (behavior && behavior.Aura && behavior.AuraObject)
        {
            PersistRelicIcicles(behavior.Aura, body);
            return;
        }
        // Calls IcicleBodyBehavior's static Init by reflection before the prefab lookup.
        typeof(IcicleBodyBehavior).GetMethod("Init", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Static)?.Invoke(null, null);
        var prefab = IcicleAuraPrefab();
        var vanilla = body.GetComponent<IcicleBodyBehavior>();
        if (vanilla)
        {
            var prefabField = typeof(IcicleBodyBehavior).GetField("icicleAuraPrefab", BindingFlags.NonPublic | BindingFlags.Public | BindingFlags.Instance);
            // A vanilla IcicleBodyBehavior's own prefab is preferred over the Addressables one
            // when present.
            prefab = prefabField?.GetValue(vanilla) as GameObject ?? prefab;
        }
        if (!prefab) { Plugin.Log?.LogWarning("testf4: 氷の遺物オーラのプレハブが見つかりません。"); return; }
        var auraObject = UnityEngine.Object.Instantiate(prefab, body.corePosition, Quaternion.identity);
        var aura = auraObject.GetComponent<IcicleAuraController>();
        if (!aura) { UnityEngine.Object.Destroy(auraObject); Plugin.Log?.LogWarning("testf4: IcicleAuraController がプレハブにありません。"); return; }
        var persistent = auraObject.AddComponent<RelicPersistentAura>();
        persistent.Owner = body;
        // Sets the owner through both the networked setter and the plain field, so the owner is
        // set on the spawned aura, not only in this server-side instance.
        aura.Networkowner = body.gameObject;
        aura.owner = body.gameObject;
        var networkTransform = auraObject.GetComponent<NetworkTransform>();
        // NetworkTransform is disabled because each peer positions the aura itself through
        // RelicPersistentAura and the follow calls.
        if (networkTransform) networkTransform.enabled = false;
        NetworkServer.Spawn(auraObject);
        FollowOwner(aura, body);
        PersistRelicIcicles(aura, body);
        EnableFollowRingParticles(aura);
        EnsureIceSphere(auraObject);
        // The aura is stored only when the body has a RelicIceStormBehavior; the check at 285
        // relies on this to avoid spawning a second aura.
        if (behavior) { behavior.Aura = aura; behavior.AuraObject = auraObject; }
        Plugin.Log?.LogInfo("testf4: 氷の遺物と同じオーラを NetworkServer.Spawn しました。");
    }

    /// <summary>
    /// Loads the vanilla icicle aura prefab once and caches it statically.
    /// </summary>
    internal static GameObject IcicleAuraPrefab()
    {
        if (!icicleAuraPrefab)
            icicleAuraPrefab = Addressables.LoadAssetAsync<GameObject>(GameAssetPaths.RoR2_Base_Icicle.IcicleAura_prefab).WaitForCompletion();
        return icicleAuraPrefab;
    }

    /// <summary>
    /// Sums the stack counts of every owned relic with the PersistentIceStorm kind; a null body or
    /// inventory yields 0.
    /// </summary>
    internal static int IceStormCount(CharacterBody body)
    {
        var count = 0;
        if (!body || !body.inventory) return 0;
        RelicCatalog.ForEachOwned(body.inventory, (relic, relicCount) =>
        { if (relic.HasKind(RelicStatKind.PersistentIceStorm)) count += relicCount; });
        return count;
    }

    /// <summary>
    /// Fires one 12-unit blast at the body's core with no falloff and applies an 80% slow for 1.5
    /// seconds to each hit body.
    /// </summary>
    internal static void FireIceStorm(CharacterBody body)
    {
        if (!NetworkServer.active || !body || !body.healthComponent || !body.healthComponent.alive) return;
        var attack = new BlastAttack
        {
            attacker = body.gameObject,
            inflictor = body.gameObject,
            teamIndex = body.teamComponent ? body.teamComponent.teamIndex : TeamIndex.Player,
            baseDamage = body.damage * IceStormDamageCoefficient,
            radius = IceStormRadius,
            falloffModel = BlastAttack.FalloffModel.None,
            procCoefficient = .2f,
            position = body.corePosition,
            crit = Util.CheckRoll(body.crit, body.master),
            damageColorIndex = DamageColorIndex.Bleed,
            attackerFiltering = AttackerFiltering.NeverHitSelf
        };
        var result = attack.Fire();
        if (result.hitPoints == null) return;
        foreach (var hit in result.hitPoints)
        {
            if (!hit.hurtBox || !hit.hurtBox.healthComponent || !hit.hurtBox.healthComponent.body) continue;
            var target = hit.hurtBox.healthComponent.body;
            // Slow state is read before the buff is added, so gold-on-slow triggers only for a
            // target that was not already slowed.
            var wasSlowed = RelicSkillHooks.BodyIsSlowed(target);
            target.AddTimedBuff(RoR2Content.Buffs.Slow80, IceStormSlowDuration);
            if (!wasSlowed) RelicSkillHooks.TryGoldOnSlow(body, body.corePosition);
        }
    }
}

/// <summary>
/// Keeps a spawned aura on its owner's core every rendered frame on each peer, and records whether
/// the ring particles were cleared once.
/// </summary>
internal sealed class RelicPersistentAura : MonoBehaviour
{
    internal CharacterBody Owner;
    internal bool RingParticlesStarted;

    private void LateUpdate()
    {
        if (Owner) transform.position = Owner.corePosition;
    }
}

/// <summary>
/// Per-body driver: caches the storm count, owns the spawned aura, and fires stormCount blasts each
/// tick on the server.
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

    internal void Refresh()
    {
        // Refresh can run before Awake on a component just added by SyncIceStorms, so the body is
        // fetched again if missing.
        if (!body) body = GetComponent<CharacterBody>();
        stormCount = RelicWorldHooks.IceStormCount(body);
        if (stormCount <= 0)
        {
            // Losing the last relic destroys the aura through the network on the server or locally
            // on a client, and clears both references.
            if (AuraObject)
            {
                if (NetworkServer.active) NetworkServer.Destroy(AuraObject);
                else UnityEngine.Object.Destroy(AuraObject);
                AuraObject = null;
                Aura = null;
            }
            return;
        }
        RelicWorldHooks.EnsureVanillaIceAura(body);
    }

    private void FixedUpdate()
    {
        if (!body) return;
        // With no storms cached, the count is re-read every physics step, so a relic gained
        // without an inventory-change hook still starts the storm.
        if (stormCount <= 0) { Refresh(); if (stormCount <= 0) return; }
        if (AuraObject && body) AuraObject.transform.position = body.corePosition;
        if (!NetworkServer.active || !body.healthComponent || !body.healthComponent.alive) return;
        timer += Time.fixedDeltaTime;
        if (timer < RelicWorldHooks.IceStormTick) return;
        // Subtracting the tick keeps the remainder, e.g. a timer of 0.30 fires once and keeps
        // 0.05; at most one tick fires per step.
        timer -= RelicWorldHooks.IceStormTick;
        // Each relic stack adds a full blast, so two relics fire two 900% blasts every 0.25
        // seconds.
        for (var i = 0; i < stormCount; i++) RelicWorldHooks.FireIceStorm(body);
    }
}
