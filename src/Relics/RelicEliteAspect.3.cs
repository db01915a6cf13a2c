/*
 * Gives allied characters that own an elite-aspect relic the look and equipment display of that
 * elite, and makes Stygian ghosts raised by such characters join the owner's team. Register hooks
 * into the game's character model, summon and director spawn methods, and uses Harmony postfixes
 * on the ghost behaviour's CanSpawnGhost and CreateGhost, found by reflection. ChosenKind decides
 * the aspect, either from owned relics or from RelicMinionHooks for relic minions. The model hooks
 * then overwrite the model's elite index and re-create equipment displays. Stygian defs, the ghost
 * item and the reflected display method are looked up once, cached in static fields and reused by
 * every hook.
 */
using System;
using System.Reflection;
using HarmonyLib;
using RoR2;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2FirstMod.Relics
{
    /// <summary>
    /// エリートアスペクトのレリックを持つ味方の見た目をそのエリートのものにし、
    /// アスペクト装備の表示を付ける。Stygian の場合はバフと幽霊召喚の挙動も付与し、
    /// 生まれた幽霊を持ち主のチームに入れる。
    /// 複数持っても属性は最初に見つかった一種。
    /// </summary>
    internal static class RelicEliteAspect
    {
        /// <summary>
        /// Harmony instance that holds the Stygian ghost patches. It stays null when CanSpawnGhost
        /// cannot be found, so Unregister uses a null-conditional call and then clears it.
        /// </summary>
        static Harmony stygianHarmony;
        /// <summary>
        /// Cache for StygianBuff. A failed lookup leaves it null, so the catalog scan and asset
        /// load run again on the next call.
        /// </summary>
        static BuffDef stygianBuff;
        /// <summary>
        /// Cache for StygianEquipment. It is trusted only once its equipmentIndex is assigned;
        /// otherwise it is resolved again.
        /// </summary>
        static EquipmentDef stygianEquipment;
        /// <summary>
        /// Reflected CharacterModel.InstantiateDisplayRuleGroup. It is the first method found with
        /// that name, and it is resolved once on first use.
        /// </summary>
        static MethodInfo instantiateDisplayRuleGroup;
        /// <summary>
        /// Cache for the ghost-marker item. It is only set when a matching item exists, so a miss
        /// repeats the scan.
        /// </summary>
        static ItemDef eliteDeathGhostItem;

        /// <summary>
        /// True for the twelve aspect kinds that BuffFor maps. ChosenKind uses this to pick the
        /// relic effect that decides the elite.
        /// </summary>
        internal static bool IsAspectKind(RelicStatKind kind)
        {
            return kind == RelicStatKind.EliteAffixBlazing
                || kind == RelicStatKind.EliteAffixGlacial
                || kind == RelicStatKind.EliteAffixOverloading
                || kind == RelicStatKind.EliteAffixMalachite
                || kind == RelicStatKind.EliteAffixCelestine
                || kind == RelicStatKind.EliteAffixPerfected
                || kind == RelicStatKind.EliteAffixMending
                || kind == RelicStatKind.EliteAffixVoid
                || kind == RelicStatKind.EliteAffixGilded
                || kind == RelicStatKind.EliteAffixTwisted
                || kind == RelicStatKind.EliteAffixCollective
                || kind == RelicStatKind.EliteAffixStygian;
        }

        /// <summary>
        /// Installs the model hooks that force the elite look, the two spawn hooks that move
        /// Stygian ghosts onto the summoner's team, and the reflected Harmony patches. Unregister
        /// undoes the same set.
        /// </summary>
        internal static void Register()
        {
            On.RoR2.CharacterModel.UpdateMaterials += CharacterModel_UpdateMaterials;
            On.RoR2.CharacterModel.InstanceUpdate += CharacterModel_InstanceUpdate;
            On.RoR2.CharacterModel.OnInventoryChanged += CharacterModel_OnInventoryChanged;
            On.RoR2.CharacterModel.SetEquipmentDisplay += CharacterModel_SetEquipmentDisplay;
            On.RoR2.CharacterModel.Start += CharacterModel_Start;
            On.RoR2.MasterSummon.Perform += MasterSummon_Perform;
            On.RoR2.DirectorCore.TrySpawnObject += DirectorCore_TrySpawnObject;
            PatchStygianGhostTeam();
        }

        /// <summary>
        /// Removes the same handlers that Register added, then drops every Harmony patch made under
        /// this instance's ID.
        /// </summary>
        internal static void Unregister()
        {
            On.RoR2.CharacterModel.UpdateMaterials -= CharacterModel_UpdateMaterials;
            On.RoR2.CharacterModel.InstanceUpdate -= CharacterModel_InstanceUpdate;
            On.RoR2.CharacterModel.OnInventoryChanged -= CharacterModel_OnInventoryChanged;
            On.RoR2.CharacterModel.SetEquipmentDisplay -= CharacterModel_SetEquipmentDisplay;
            On.RoR2.CharacterModel.Start -= CharacterModel_Start;
            On.RoR2.MasterSummon.Perform -= MasterSummon_Perform;
            On.RoR2.DirectorCore.TrySpawnObject -= DirectorCore_TrySpawnObject;
            stygianHarmony?.UnpatchSelf();
            stygianHarmony = null;
        }

        /// <summary>
        /// この味方が持つエリートアスペクトの属性（無ければ null）。複数持っても属性は一種。
        /// </summary>
        internal static RelicStatKind? ChosenKind(CharacterBody body)
        {
            RelicStatKind? chosen = null;
            if (!body || !body.inventory)
            {
                return null;
            }
            // Relic minions get their aspect from RelicMinionHooks rather than from the relics in
            // their inventory.
            if (RelicMinionHooks.IsRelicMinion(body))
            {
                return RelicMinionHooks.EliteKindFor(body);
            }

            // ForEachOwned cannot be stopped early, so once a kind is found each later callback
            // returns at once. The first owned relic, in enumeration order, with a positive count
            // and an aspect effect wins. Example: relic A with effects [damage, EliteAffixGlacial]
            // followed by relic B with EliteAffixBlazing gives Glacial.
            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                if (chosen.HasValue || count <= 0 || relic.Effects == null)
                {
                    return;
                }
                foreach (var effect in relic.Effects)
                {
                    if (!IsAspectKind(effect.Kind))
                    {
                        continue;
                    }
                    chosen = effect.Kind;
                    return;
                }
            });

            return chosen;
        }

        /// <summary>
        /// Maps an aspect kind to the passive buff of that elite. A null or non-aspect kind falls
        /// to default and gives null.
        /// </summary>
        internal static BuffDef BuffFor(RelicStatKind? kind)
        {
            switch (kind)
            {
                case RelicStatKind.EliteAffixBlazing: return RoR2Content.Buffs.AffixRed;
                case RelicStatKind.EliteAffixGlacial: return RoR2Content.Buffs.AffixWhite;
                case RelicStatKind.EliteAffixOverloading: return RoR2Content.Buffs.AffixBlue;
                case RelicStatKind.EliteAffixMalachite: return RoR2Content.Buffs.AffixPoison;
                case RelicStatKind.EliteAffixCelestine: return RoR2Content.Buffs.AffixHaunted;
                case RelicStatKind.EliteAffixPerfected: return RoR2Content.Buffs.AffixLunar;
                case RelicStatKind.EliteAffixMending: return DLC1Content.Buffs.EliteEarth;
                case RelicStatKind.EliteAffixVoid: return DLC1Content.Buffs.EliteVoid;
                case RelicStatKind.EliteAffixGilded: return DLC2Content.Buffs.EliteAurelionite;
                case RelicStatKind.EliteAffixTwisted: return DLC2Content.Buffs.EliteBead;
                case RelicStatKind.EliteAffixCollective: return DLC3Content.Buffs.EliteCollective;
                // Stygian has no static content field here, so it is resolved at runtime through
                // the cached lookup.
                case RelicStatKind.EliteAffixStygian: return StygianBuff();
                default: return null;
            }
        }

        /// <summary>
        /// Maps an aspect kind to the elite's equipment. EliteAffixVoid has no case and returns
        /// null; EliteDefFor supplies the Void equipment itself.
        /// </summary>
        internal static EquipmentDef EquipmentFor(RelicStatKind? kind)
        {
            switch (kind)
            {
                case RelicStatKind.EliteAffixBlazing: return RoR2Content.Equipment.AffixRed;
                case RelicStatKind.EliteAffixGlacial: return RoR2Content.Equipment.AffixWhite;
                case RelicStatKind.EliteAffixOverloading: return RoR2Content.Equipment.AffixBlue;
                case RelicStatKind.EliteAffixMalachite: return RoR2Content.Equipment.AffixPoison;
                case RelicStatKind.EliteAffixCelestine: return RoR2Content.Equipment.AffixHaunted;
                case RelicStatKind.EliteAffixPerfected: return RoR2Content.Equipment.AffixLunar;
                // Mending goes through the Earth EliteDef, so an unloaded elite gives null rather
                // than throwing.
                case RelicStatKind.EliteAffixMending: return DLC1Content.Elites.Earth ? DLC1Content.Elites.Earth.eliteEquipmentDef : null;
                case RelicStatKind.EliteAffixGilded: return DLC2Content.Equipment.EliteAurelioniteEquipment;
                case RelicStatKind.EliteAffixTwisted: return DLC2Content.Equipment.EliteBeadEquipment;
                case RelicStatKind.EliteAffixCollective: return DLC3Content.Equipment.EliteCollectiveEquipment;
                case RelicStatKind.EliteAffixStygian: return StygianEquipment();
                default: return null;
            }
        }

        /// <summary>
        /// Resolves the Stygian buff in two steps: first a catalog scan by name fragments, then a
        /// blocking Addressables load. When an asset is loaded, the def registered in BuffCatalog
        /// under the same index replaces it, so later HasBuff and count checks use the catalog's
        /// instance.
        /// </summary>
        static BuffDef StygianBuff()
        {
            if (stygianBuff)
            {
                return stygianBuff;
            }
            stygianBuff = FindBuffByName("EliteDeath", "bdEliteDeath", "AffixDeath");
            if (!stygianBuff)
            {
                stygianBuff = Addressables
                    .LoadAssetAsync<BuffDef>("RoR2/DLC4/EliteDeath/bdEliteDeath.asset")
                    .WaitForCompletion();
                if (stygianBuff && stygianBuff.buffIndex != BuffIndex.None)
                {
                    var byIndex = BuffCatalog.GetBuffDef(stygianBuff.buffIndex);
                    if (byIndex)
                    {
                        stygianBuff = byIndex;
                    }
                }
            }
            return stygianBuff;
        }

        /// <summary>
        /// Resolves the same way as StygianBuff. An equipment whose index is still None does not
        /// count as cached, so a def found before catalog setup is looked up again later.
        /// </summary>
        static EquipmentDef StygianEquipment()
        {
            if (stygianEquipment && stygianEquipment.equipmentIndex != EquipmentIndex.None)
            {
                return stygianEquipment;
            }
            stygianEquipment = FindEquipmentByName("EliteDeathEquipment", "EliteDeath", "AffixDeath");
            if (!stygianEquipment || stygianEquipment.equipmentIndex == EquipmentIndex.None)
            {
                var loaded = Addressables
                    .LoadAssetAsync<EquipmentDef>("RoR2/DLC4/EliteDeath/EliteDeathEquipment.asset")
                    .WaitForCompletion();
                // A loaded asset with a real index is replaced by the catalog's def for that index
                // when one exists.
                if (loaded && loaded.equipmentIndex != EquipmentIndex.None)
                {
                    var byIndex = EquipmentCatalog.GetEquipmentDef(loaded.equipmentIndex);
                    stygianEquipment = byIndex ? byIndex : loaded;
                }
                else if (loaded)
                {
                    stygianEquipment = loaded;
                }
            }
            return stygianEquipment;
        }

        /// <summary>
        /// Linear scan over BuffCatalog by index; the first buff whose name contains any fragment
        /// wins. Because matching uses substrings, a name such as "bdEliteDeath" matches the
        /// "EliteDeath" fragment.
        /// </summary>
        static BuffDef FindBuffByName(params string[] names)
        {
            int count = BuffCatalog.buffCount;
            for (int i = 0; i < count; i++)
            {
                BuffDef buff = BuffCatalog.GetBuffDef((BuffIndex)i);
                if (NameMatches(buff ? buff.name : null, names))
                {
                    return buff;
                }
            }
            return null;
        }

        /// <summary>
        /// Same first-match substring scan as FindBuffByName, over EquipmentCatalog.
        /// </summary>
        static EquipmentDef FindEquipmentByName(params string[] names)
        {
            int count = EquipmentCatalog.equipmentCount;
            for (int i = 0; i < count; i++)
            {
                EquipmentDef equip = EquipmentCatalog.GetEquipmentDef((EquipmentIndex)i);
                if (NameMatches(equip ? equip.name : null, names))
                {
                    return equip;
                }
            }
            return null;
        }

        /// <summary>
        /// Case-insensitive substring test. A null or empty name, a null array or empty fragments
        /// never match. Example: "BDELITEDEATH" matches "EliteDeath".
        /// </summary>
        static bool NameMatches(string name, string[] names)
        {
            if (string.IsNullOrEmpty(name) || names == null)
            {
                return false;
            }
            for (int i = 0; i < names.Length; i++)
            {
                if (!string.IsNullOrEmpty(names[i])
                    && name.IndexOf(names[i], StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Finds the EliteDef by the aspect's equipment first and by its passive buff second.
        /// Either route can resolve the elite, even when one catalog mapping is absent.
        /// </summary>
        internal static EliteDef EliteDefFor(RelicStatKind? kind)
        {
            EquipmentDef equipment = EquipmentFor(kind);
            // EquipmentFor gives null for Void, so the Void equipment is taken from its EliteDef,
            // or from the content field when that def is absent.
            if (!equipment && kind == RelicStatKind.EliteAffixVoid)
            {
                equipment = DLC1Content.Elites.Void
                    ? DLC1Content.Elites.Void.eliteEquipmentDef
                    : DLC1Content.Equipment.EliteVoidEquipment;
            }
            if (equipment)
            {
                EliteDef byEquipment = EliteCatalog.GetEliteDefFromEquipmentIndex(equipment.equipmentIndex);
                if (byEquipment)
                {
                    return byEquipment;
                }
            }

            // Fallback path. The first EliteDef whose equipment carries this passive buff is
            // returned. This covers equipment that was not resolved or is not registered as elite
            // equipment.
            BuffDef buff = BuffFor(kind);
            if (!buff || EliteCatalog.eliteDefs == null)
            {
                return null;
            }
            foreach (EliteDef def in EliteCatalog.eliteDefs)
            {
                if (def && def.eliteEquipmentDef &&
                    def.eliteEquipmentDef.passiveBuffDef == buff)
                {
                    return def;
                }
            }
            return null;
        }

        /// <summary>
        /// 味方の見た目モデル（無ければ null）。
        /// </summary>
        internal static CharacterModel ModelFor(CharacterBody body)
        {
            // Each link in the chain is checked, so bodies with no model locator or transform give
            // null instead of throwing.
            if (!body || !body.modelLocator || !body.modelLocator.modelTransform)
            {
                return null;
            }
            return body.modelLocator.modelTransform.GetComponent<CharacterModel>();
        }

        /// <summary>
        /// エリート外見とアスペクト装備表示を再適用する。
        /// </summary>
        internal static void Sync(CharacterBody body)
        {
            if (!body)
            {
                return;
            }
            // Relic minions are skipped here; their look is applied through
            // AfterMinionEliteApplied and FinishMinionEliteVisual.
            if (RelicMinionHooks.IsRelicMinion(body))
            {
                return;
            }
            try
            {
                RelicStatKind? chosen = ChosenKind(body);
                var marker = body.GetComponent<RelicEliteAspectOverride>();
                // The override component is added only when an aspect exists, and it is destroyed
                // once none is left. Each body therefore has at most one, which this method adds
                // itself.
                if (chosen.HasValue && !marker)
                {
                    marker = body.gameObject.AddComponent<RelicEliteAspectOverride>();
                }
                if (chosen.HasValue && marker)
                {
                    marker.Apply(chosen);
                    // Only changes anything for Stygian on the server, by adding the buff and the
                    // behaviour that raises ghosts.
                    EnsureEliteItemBehavior(body);
                }
                else if (!chosen.HasValue && marker)
                {
                    UnityEngine.Object.Destroy(marker);
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"Relic エリート外見の同期に失敗しました: {ex}");
            }
        }

        /// <summary>
        /// Overwrites the model's elite index and shader ramp with those of the chosen aspect. It
        /// returns false and leaves the model untouched when there is no body or no EliteDef
        /// resolves.
        /// </summary>
        internal static bool TryForceEliteVisual(CharacterModel model)
        {
            if (!model || !model.body)
            {
                return false;
            }
            EliteDef elite = EliteDefFor(ChosenKind(model.body));
            if (!elite)
            {
                return false;
            }
            model.myEliteIndex = elite.eliteIndex;
            model.shaderEliteRampIndex = elite.shaderEliteRampIndex;
            return true;
        }

        /// <summary>
        /// Lets the body's override component rebuild its displays; bodies without the component
        /// are left alone.
        /// </summary>
        internal static void TryShowEquipmentDisplay(CharacterModel model)
        {
            if (!model || !model.body)
            {
                return;
            }
            try
            {
                var marker = model.body.GetComponent<RelicEliteAspectOverride>();
                if (marker)
                {
                    marker.RefreshDisplays();
                }
            }
            catch (Exception ex)
            {
                Plugin.Log?.LogError($"Relic エリート装備表示に失敗しました: {ex}");
            }
        }

        /// <summary>
        /// Calls the model's private display builder through reflection. Arguments are filled in by
        /// parameter type: the group, ItemIndex.None, the given equipment index, zero for any other
        /// enum, default for other value types and null for references. A different parameter list
        /// can still be invoked this way, as long as the method name stays the same.
        /// </summary>
        internal static void InstantiateEquipmentDisplay(
            CharacterModel model, DisplayRuleGroup group, EquipmentIndex equipmentIndex)
        {
            // An empty group or no equipment means there is nothing to build, so reflection is
            // skipped.
            if (!model || group.isEmpty || equipmentIndex == EquipmentIndex.None)
            {
                return;
            }
            if (instantiateDisplayRuleGroup == null)
            {
                foreach (var method in typeof(CharacterModel).GetMethods(
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    if (method.Name != "InstantiateDisplayRuleGroup")
                    {
                        continue;
                    }
                    instantiateDisplayRuleGroup = method;
                    break;
                }
            }
            if (instantiateDisplayRuleGroup == null)
            {
                Plugin.Log?.LogWarning("CharacterModel.InstantiateDisplayRuleGroup が見つかりません。");
                return;
            }

            ParameterInfo[] parameters = instantiateDisplayRuleGroup.GetParameters();
            object[] args = new object[parameters.Length];
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                if (type == typeof(DisplayRuleGroup))
                {
                    args[i] = group;
                }
                else if (type == typeof(ItemIndex))
                {
                    args[i] = ItemIndex.None;
                }
                else if (type == typeof(EquipmentIndex))
                {
                    args[i] = equipmentIndex;
                }
                else if (type.IsEnum)
                {
                    args[i] = Enum.ToObject(type, 0);
                }
                else
                {
                    args[i] = type.IsValueType ? Activator.CreateInstance(type) : null;
                }
            }
            instantiateDisplayRuleGroup.Invoke(model, args);
        }

        /// <summary>
        /// The elite index is forced before the original runs, so the rebuilt materials use the
        /// relic's elite ramp.
        /// </summary>
        static void CharacterModel_UpdateMaterials(On.RoR2.CharacterModel.orig_UpdateMaterials orig, CharacterModel self)
        {
            TryForceEliteVisual(self);
            orig(self);
        }

        static void CharacterModel_InstanceUpdate(On.RoR2.CharacterModel.orig_InstanceUpdate orig, CharacterModel self)
        {
            // The original runs first and may set the elite index back from buffs, so the index is
            // forced again afterwards.
            orig(self);
            if (!TryForceEliteVisual(self))
            {
                return;
            }
            // A rebuild happens only on a change. oldEliteIndex is updated after UpdateMaterials,
            // so the next frame sees equal values and skips it.
            if (self.oldEliteIndex == self.myEliteIndex)
            {
                return;
            }
            self.eliteChanged = true;
            self.materialsDirty = true;
            self.UpdateMaterials();
            self.oldEliteIndex = self.myEliteIndex;
            if (RelicMinionHooks.IsRelicMinion(self.body))
            {
                RefreshMinionEquipmentDisplay(self);
            }
        }

        static void CharacterModel_OnInventoryChanged(On.RoR2.CharacterModel.orig_OnInventoryChanged orig, CharacterModel self)
        {
            // The displays are refreshed after the original, so the aspect display is added back
            // after any changes the inventory causes.
            orig(self);
            TryShowEquipmentDisplay(self);
        }

        static void CharacterModel_SetEquipmentDisplay(On.RoR2.CharacterModel.orig_SetEquipmentDisplay orig, CharacterModel self, EquipmentIndex newEquipmentIndex)
        {
            orig(self, newEquipmentIndex);
            TryShowEquipmentDisplay(self);
        }

        static void CharacterModel_Start(On.RoR2.CharacterModel.orig_Start orig, CharacterModel self)
        {
            // The original Start runs first, so the model is set up before the elite look or
            // display is applied.
            orig(self);
            if (!self || !self.body)
            {
                return;
            }
            if (RelicMinionHooks.IsRelicMinion(self.body))
            {
                RefreshMinionEquipmentDisplay(self);
            }
            else
            {
                Sync(self.body);
            }
        }

        /// <summary>
        /// Sets the equipment display to None and then back to the current equipment, so the
        /// display is built again from scratch. The public field wasRecentlyCreated is set to true
        /// before each call. Afterwards the Stygian display is moved to its attach point.
        /// </summary>
        internal static void RefreshMinionEquipmentDisplay(CharacterModel model)
        {
            if (!model || !model.body || !model.body.inventory || !RelicMinionHooks.IsRelicMinion(model.body))
            {
                return;
            }
            var current = model.body.inventory.currentEquipmentIndex;
            if (current == EquipmentIndex.None)
            {
                return;
            }
            MarkInventoryRecentlyCreated(model.body.inventory, true);
            model.SetEquipmentDisplay(EquipmentIndex.None);
            MarkInventoryRecentlyCreated(model.body.inventory, true);
            model.SetEquipmentDisplay(current);
            StabilizeStygianDisplays(model);
        }

        /// <summary>
        /// Runs once a minion's elite is set. It applies the behaviour, the forced look and the
        /// display refresh, and adds RelicMinionEliteDisplayFix only if the body has none.
        /// </summary>
        internal static void AfterMinionEliteApplied(CharacterBody body)
        {
            if (!body || !RelicMinionHooks.IsRelicMinion(body))
            {
                return;
            }
            EnsureEliteItemBehavior(body);
            var model = ModelFor(body);
            TryForceEliteVisual(model);
            RefreshMinionEquipmentDisplay(model);
            if (!body.GetComponent<RelicMinionEliteDisplayFix>())
            {
                body.gameObject.AddComponent<RelicMinionEliteDisplayFix>();
            }
        }

        /// <summary>
        /// Same steps as AfterMinionEliteApplied, without the minion check at the start and without
        /// adding the display-fix component. RefreshMinionEquipmentDisplay still checks on its own.
        /// </summary>
        internal static void FinishMinionEliteVisual(CharacterBody body)
        {
            if (!body)
            {
                return;
            }
            EnsureEliteItemBehavior(body);
            var model = ModelFor(body);
            TryForceEliteVisual(model);
            RefreshMinionEquipmentDisplay(model);
        }

        internal static void EnsureEliteItemBehavior(CharacterBody body)
        {
            // Buffs and item behaviours are only changed on the server.
            if (!body || !NetworkServer.active)
            {
                return;
            }
            // Relic-derived kind first, then the minion's assigned kind. Only Stygian continues.
            RelicStatKind? chosen = ChosenKind(body) ?? RelicMinionHooks.EliteKindFor(body);
            if (chosen != RelicStatKind.EliteAffixStygian)
            {
                return;
            }

            BuffDef buff = StygianBuff();
            // Adds the Stygian buff with a count of exactly 1 when it is missing, and leaves an
            // existing stack as it is.
            if (buff && body.GetBuffCount(buff) < 1)
            {
                body.SetBuffCount(buff.buffIndex, 1);
            }

            // The behaviour type is looked up by name in the game assembly. A missing type, or an
            // existing instance on the body, stops here, so it is never added twice.
            Type behaviorType = typeof(CharacterBody).Assembly.GetType("RoR2.AffixDeathBehavior");
            if (behaviorType == null || body.GetComponent(behaviorType))
            {
                return;
            }
            // Calls the first generic public AddItemBehavior as
            // AddItemBehavior<AffixDeathBehavior>(1).
            foreach (MethodInfo method in typeof(CharacterBody).GetMethods(
                BindingFlags.Instance | BindingFlags.Public))
            {
                if (method.Name != "AddItemBehavior" || !method.IsGenericMethodDefinition)
                {
                    continue;
                }
                method.MakeGenericMethod(behaviorType).Invoke(body, new object[] { 1 });
                break;
            }
        }

        /// <summary>
        /// For Stygian relic minions only, moves the Stygian equipment display onto the transform
        /// named by its display rule, with the rule's local pose. When no rule exists for the
        /// Stygian equipment, the rule of the first base aspect that has one is borrowed. When no
        /// rule gives a transform, "Head" is used with an identity pose. If no display instance
        /// exists yet, one is built from the rule.
        /// </summary>
        static void StabilizeStygianDisplays(CharacterModel model)
        {
            if (!model || !model.body)
            {
                return;
            }
            var elite = RelicMinionHooks.EliteKindFor(model.body);
            if (elite != RelicStatKind.EliteAffixStygian)
            {
                return;
            }
            EquipmentDef equipment = StygianEquipment();
            if (!equipment || equipment.equipmentIndex == EquipmentIndex.None ||
                !model.childLocator)
            {
                return;
            }

            ItemDisplayRule rule = default;
            bool hasRule = TryFindEquipmentDisplayRule(
                model.itemDisplayRuleSet, equipment.equipmentIndex, out rule);
            if (!hasRule)
            {
                hasRule = TryFindFallbackEliteDisplayRule(model.itemDisplayRuleSet, out rule);
            }
            Transform head = null;
            Vector3 localPos = Vector3.zero;
            Quaternion localRot = Quaternion.identity;
            Vector3 localScale = Vector3.one;
            if (hasRule)
            {
                head = model.childLocator.FindChild(rule.childName);
                localPos = rule.localPos;
                localRot = Quaternion.Euler(rule.localAngles);
                localScale = rule.localScale;
            }
            // A rule whose child name does not resolve also falls back to "Head".
            if (!head)
            {
                head = model.childLocator.FindChild("Head");
            }
            if (!head)
            {
                return;
            }

            bool foundInStableContainer = false;
            if (model.parentedPrefabDisplays != null)
            {
                for (int i = 0; i < model.parentedPrefabDisplays.Count; i++)
                {
                    var display = model.parentedPrefabDisplays[i];
                    if (display.equipmentIndex != equipment.equipmentIndex || !display.instance)
                    {
                        continue;
                    }
                    // Reparenting without keeping world position, followed by explicit local
                    // values, places every matching instance at exactly the rule's pose.
                    display.instance.transform.SetParent(head, false);
                    display.instance.transform.SetLocalPositionAndRotation(localPos, localRot);
                    display.instance.transform.localScale = localScale;
                    foundInStableContainer = true;
                }
            }

            // A new display is built only when none exists and a rule exists, because without a
            // rule there is nothing to build.
            if (!foundInStableContainer && hasRule)
            {
                DisplayRuleGroup group = default;
                group.rules = new[] { rule };
                InstantiateEquipmentDisplay(model, group, equipment.equipmentIndex);
            }
        }

        /// <summary>
        /// Returns the first parented-prefab rule for this equipment in the model's rule set. A
        /// missing set or a None index gives false.
        /// </summary>
        static bool TryFindEquipmentDisplayRule(
            ItemDisplayRuleSet ruleSet, EquipmentIndex index, out ItemDisplayRule rule)
        {
            rule = default;
            if (!ruleSet || index == EquipmentIndex.None)
            {
                return false;
            }
            return FirstParentedRule(ruleSet.GetEquipmentDisplayRuleGroup(index), out rule);
        }

        /// <summary>
        /// Tries the six base aspect equipments in order and borrows the first parented rule found.
        /// Example: a model with rules only for AffixBlue and AffixLunar gets AffixBlue's rule.
        /// </summary>
        static bool TryFindFallbackEliteDisplayRule(ItemDisplayRuleSet ruleSet, out ItemDisplayRule rule)
        {
            EquipmentDef[] fallbackEquipments =
            {
                RoR2Content.Equipment.AffixRed,
                RoR2Content.Equipment.AffixWhite,
                RoR2Content.Equipment.AffixBlue,
                RoR2Content.Equipment.AffixPoison,
                RoR2Content.Equipment.AffixHaunted,
                RoR2Content.Equipment.AffixLunar
            };
            for (int i = 0; i < fallbackEquipments.Length; i++)
            {
                if (fallbackEquipments[i] &&
                    TryFindEquipmentDisplayRule(ruleSet, fallbackEquipments[i].equipmentIndex, out rule))
                {
                    return true;
                }
            }
            rule = default;
            return false;
        }

        /// <summary>
        /// Limb masks and other rule types are skipped, because only parented prefabs give a child
        /// name and a pose.
        /// </summary>
        static bool FirstParentedRule(DisplayRuleGroup group, out ItemDisplayRule rule)
        {
            rule = default;
            if (group.isEmpty || group.rules == null)
            {
                return false;
            }
            for (int i = 0; i < group.rules.Length; i++)
            {
                if (group.rules[i].ruleType != ItemDisplayRuleType.ParentedPrefab)
                {
                    continue;
                }
                rule = group.rules[i];
                return true;
            }
            return false;
        }

        /// <summary>
        /// Sets the public instance field wasRecentlyCreated by reflection. Nothing happens when
        /// the field is absent.
        /// </summary>
        static void MarkInventoryRecentlyCreated(Inventory inventory, bool value)
        {
            if (!inventory)
            {
                return;
            }
            FieldInfo field = typeof(Inventory).GetField("wasRecentlyCreated");
            if (field != null)
            {
                field.SetValue(inventory, value);
            }
        }

        static void PatchStygianGhostTeam()
        {
            // The ghost behaviour is found by name, so a missing type or method only logs a
            // warning and leaves the ghost patches out.
            Type behaviourType = typeof(CharacterBody).Assembly
                .GetType("RoR2.NetworkedAffixDeathBehaviour");
            MethodInfo canSpawn = behaviourType?.GetMethod(
                "CanSpawnGhost", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (canSpawn == null)
            {
                Plugin.Log?.LogWarning("NetworkedAffixDeathBehaviour.CanSpawnGhost が見つかりません。");
                return;
            }
            stygianHarmony = new Harmony("modauthor.Relics_of_Reign.stygian");
            stygianHarmony.Patch(
                canSpawn,
                postfix: new HarmonyMethod(typeof(RelicEliteAspect), nameof(CanSpawnGhostPostfix)));
            // The CreateGhost postfix is optional; without it, MasterSummon_Perform and
            // AdoptGhostAsAlly are the only paths that move ghosts onto the team.
            MethodInfo createGhost = behaviourType.GetMethod(
                "CreateGhost", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (createGhost != null)
            {
                stygianHarmony.Patch(
                    createGhost,
                    postfix: new HarmonyMethod(typeof(RelicEliteAspect), nameof(CreateGhostPostfix)));
            }
        }

        /// <summary>
        /// Before the summon, a ghost raised by a Stygian relic body gets the summoner's team and
        /// ignores the team member limit. After it, the new master is adopted as an ally.
        /// </summary>
        static CharacterMaster MasterSummon_Perform(On.RoR2.MasterSummon.orig_Perform orig, MasterSummon self)
        {
            CharacterBody summoner = BodyFromObject(self?.summonerBodyObject);
            if (IsRelicStygianGhostSummon(self, summoner) && summoner.teamComponent)
            {
                self.teamIndexOverride = summoner.teamComponent.teamIndex;
                self.ignoreTeamMemberLimit = true;
            }

            CharacterMaster master = orig(self);
            AdoptGhostAsAlly(master, summoner);
            return master;
        }

        static GameObject DirectorCore_TrySpawnObject(On.RoR2.DirectorCore.orig_TrySpawnObject orig, DirectorCore self, DirectorSpawnRequest request)
        {
            CharacterBody summoner = BodyFromObject(request?.summonerBodyObject);
            // Spawn requests from Stygian relic minions get the summoner's team and skip the team
            // limit before the director spawns the object.
            if (RelicMinionHooks.IsRelicMinion(summoner) &&
                IsRelicStygianMinion(summoner) &&
                summoner.teamComponent)
            {
                request.teamIndexOverride = summoner.teamComponent.teamIndex;
                request.ignoreTeamMemberLimit = true;
            }
            GameObject spawned = orig(self, request);
            CharacterMaster master = spawned ? spawned.GetComponent<CharacterMaster>() : null;
            AdoptGhostAsAlly(master, summoner);
            return spawned;
        }

        /// <summary>
        /// Reads the owner from the behaviour's attachedBody property through reflection, then
        /// moves the returned ghost's master onto that owner's team.
        /// </summary>
        static void CreateGhostPostfix(object __instance, CharacterBody victimBody, CharacterBody __result)
        {
            if (!__result || !__result.master)
            {
                return;
            }
            var property = __instance?.GetType().GetProperty("attachedBody");
            CharacterBody owner = property?.GetValue(__instance) as CharacterBody;
            AdoptGhostAsAlly(__result.master, owner);
        }

        /// <summary>
        /// Only summons whose setup callback comes from an AffixDeath type, made by a Stygian relic
        /// body, are treated as ghost summons.
        /// </summary>
        static bool IsRelicStygianGhostSummon(MasterSummon summon, CharacterBody summoner)
        {
            return summon != null &&
                   IsRelicStygianMinion(summoner) &&
                   IsAffixDeathCallback(summon.preSpawnSetupCallback);
        }

        /// <summary>
        /// Matches on the type name of the delegate's target object. A callback with no target,
        /// such as one bound to a static method, gives false.
        /// </summary>
        static bool IsAffixDeathCallback(Action<CharacterMaster> callback)
        {
            string targetName = callback?.Target?.GetType().Name;
            return !string.IsNullOrEmpty(targetName) &&
                   targetName.IndexOf("AffixDeath", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        static CharacterBody BodyFromObject(GameObject obj)
        {
            return obj ? obj.GetComponent<CharacterBody>() : null;
        }

        /// <summary>
        /// Server only, and only for masters carrying the ghost item whose owner is a Stygian relic
        /// body. Both the master and the live body switch team, and the AI's current enemy is
        /// cleared so it picks a new target on the new side.
        /// </summary>
        static void AdoptGhostAsAlly(CharacterMaster master, CharacterBody owner)
        {
            if (!NetworkServer.active || !master || !IsRelicStygianMinion(owner) ||
                !IsEliteDeathGhostMaster(master) || !owner.teamComponent)
            {
                return;
            }
            TeamIndex team = owner.teamComponent.teamIndex;
            master.teamIndex = team;
            CharacterBody ghostBody = master.GetBody();
            if (ghostBody && ghostBody.teamComponent)
            {
                ghostBody.teamComponent.teamIndex = team;
            }
            var ai = master.GetComponent<RoR2.CharacterAI.BaseAI>();
            if (ai)
            {
                ai.currentEnemy.Reset();
            }
        }

        /// <summary>
        /// Prefers Inventory.GetItemCountEffective(ItemDef) when it exists, and uses GetItemCount
        /// otherwise. A non-int result counts as zero.
        /// </summary>
        static bool IsEliteDeathGhostMaster(CharacterMaster master)
        {
            if (!master || !master.inventory)
            {
                return false;
            }
            ItemDef ghostItem = EliteDeathGhostItem();
            if (!ghostItem)
            {
                return false;
            }
            var byItemDef = typeof(Inventory).GetMethod("GetItemCountEffective", new[] { typeof(ItemDef) });
            if (byItemDef != null)
            {
                object value = byItemDef.Invoke(master.inventory, new object[] { ghostItem });
                return value is int count && count > 0;
            }
            return master.inventory.GetItemCount(ghostItem) > 0;
        }

        /// <summary>
        /// Cached first match among items whose name contains "EliteDeathGhost". A miss is not
        /// cached, so the scan runs again.
        /// </summary>
        static ItemDef EliteDeathGhostItem()
        {
            if (eliteDeathGhostItem)
            {
                return eliteDeathGhostItem;
            }
            int count = ItemCatalog.itemCount;
            for (int i = 0; i < count; i++)
            {
                var item = ItemCatalog.GetItemDef((ItemIndex)i);
                if (NameMatches(item ? item.name : null, new[] { "EliteDeathGhost" }))
                {
                    eliteDeathGhostItem = item;
                    break;
                }
            }
            return eliteDeathGhostItem;
        }

        /// <summary>
        /// Only ever turns a false result into true, and never blocks a ghost the game already
        /// allows. It applies only when the attached body is a Stygian relic body.
        /// </summary>
        static void CanSpawnGhostPostfix(object __instance, DamageReport damageReport, ref bool __result)
        {
            if (__result || __instance == null || damageReport == null)
            {
                return;
            }
            var property = __instance.GetType().GetProperty("attachedBody");
            var body = property?.GetValue(__instance) as CharacterBody;
            if (!IsRelicStygianMinion(body))
            {
                return;
            }
            __result = CanSpawnGhostForRelicStygian(__instance, damageReport, body);
        }

        static bool IsRelicStygianMinion(CharacterBody body)
        {
            return body && ChosenKind(body) == RelicStatKind.EliteAffixStygian;
        }

        /// <summary>
        /// Repeats the ghost conditions for relic bodies. The victim must be another body with a
        /// master that does not have the Stygian buff. The cooldown must have expired and the ghost
        /// count must be below the limit. The victim must be in range, must not be a drone, turret
        /// or blocked body, and must be hostile and not player-controlled.
        /// </summary>
        static bool CanSpawnGhostForRelicStygian(
            object behaviour, DamageReport damageReport, CharacterBody attachedBody)
        {
            CharacterBody victimBody = damageReport.victimBody;
            if (!victimBody || !damageReport.victimMaster || victimBody == attachedBody)
            {
                return false;
            }
            BuffDef buff = StygianBuff();
            if (buff && victimBody.HasBuff(buff))
            {
                return false;
            }

            var type = behaviour.GetType();
            var cooldown = type.GetField("_cooldownTimer", BindingFlags.Instance | BindingFlags.NonPublic);
            if (cooldown != null && (float)cooldown.GetValue(behaviour) > 0f)
            {
                return false;
            }
            // 2 ghosts and 60 units are used only when the behaviour's own fields cannot be read.
            int maxGhosts = 2;
            var maxField = type.GetField("maxAllowedGhosts");
            if (maxField != null)
            {
                maxGhosts = (int)maxField.GetValue(behaviour);
            }
            var countMethod = type.GetMethod(
                "GetGhostlyMinionCount", BindingFlags.Instance | BindingFlags.NonPublic);
            if (countMethod != null && (int)countMethod.Invoke(behaviour, null) >= maxGhosts)
            {
                return false;
            }
            float maxDistance = 60f;
            var distField = type.GetField("maxDistanceFromElite");
            if (distField != null)
            {
                maxDistance = (float)distField.GetValue(behaviour);
            }
            // Squared distances avoid a square root. Example: with 60 units the limit is 3600, so
            // a victim 50 units away (2500) passes and one 61 units away (3721) fails.
            if ((victimBody.footPosition - attachedBody.footPosition).sqrMagnitude
                > maxDistance * maxDistance)
            {
                return false;
            }
            if (HasGhostBlockedBodyFlags(victimBody) || HasDeathAffixBlacklist(victimBody.inventory))
            {
                return false;
            }

            TeamIndex victim = damageReport.victimTeamIndex;
            TeamIndex own = attachedBody.teamComponent
                ? attachedBody.teamComponent.teamIndex
                : TeamIndex.None;
            // Player-controlled victims are rejected, as are victims on the owner's team, the
            // Player team or the Neutral team.
            if (victimBody.isPlayerControlled || victim == own || victim == TeamIndex.Player
                || victim == TeamIndex.Neutral)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Builds the mask from flag names. Names the enum lacks are left out, and an empty mask
        /// never blocks.
        /// </summary>
        static bool HasGhostBlockedBodyFlags(CharacterBody body)
        {
            CharacterBody.BodyFlags blocked = 0;
            if (Enum.TryParse("Drone", out CharacterBody.BodyFlags drone))
            {
                blocked |= drone;
            }
            if (Enum.TryParse("Turret", out CharacterBody.BodyFlags turret))
            {
                blocked |= turret;
            }
            if (Enum.TryParse("DontLeaveGhostly", out CharacterBody.BodyFlags dontLeave))
            {
                blocked |= dontLeave;
            }
            return body && (body.bodyFlags & blocked) != 0;
        }

        /// <summary>
        /// Takes the item tag by name and calls Util.HasAnyItemWithTag by reflection. A missing tag
        /// or method, or a result that is not true, counts as not blacklisted.
        /// </summary>
        static bool HasDeathAffixBlacklist(Inventory inventory)
        {
            if (!inventory || !Enum.TryParse<ItemTag>("DeathAffixBlacklist", out var tag))
            {
                return false;
            }
            var method = typeof(Util).GetMethod(
                "HasAnyItemWithTag", BindingFlags.Public | BindingFlags.Static);
            return method != null && method.Invoke(null, new object[] { inventory, tag }) is true;
        }
    }
}
