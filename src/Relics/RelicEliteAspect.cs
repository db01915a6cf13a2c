/*
 * Gives characters that carry relics the look of an elite aspect and, for the Stygian aspect, the
 * ability to raise ghosts that fight on their side. ChosenKind picks an aspect kind from a body's
 * relics, or asks RelicMinionHooks when the body is a relic minion. BuffFor, EquipmentFor and
 * EliteDefFor turn that kind into game definitions. Register installs On hooks that force the
 * elite index and ramp on CharacterModel, rebuild equipment displays and re-team ghost summons,
 * plus Harmony postfixes on the death-affix behaviour found by reflection. The Stygian buff,
 * equipment and ghost item are looked up by name when first needed and cached in static fields;
 * Unregister removes the hooks and the patches.
 */
using System;
using System.Reflection;
using BepInEx;
using BepInEx.Configuration;
using HarmonyLib;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using RoR2;
using RoR2.UI;
using R2API;

namespace RoR2FirstMod.Relics
{
    internal static class RelicEliteAspect
    {
        /// <summary>
        /// Created only in PatchStygianGhostTeam and only when CanSpawnGhost is found, so it can
        /// still be null when Unregister runs.
        /// </summary>
        private static Harmony stygianHarmony;
        /// <summary>
        /// Lazy caches filled by StygianBuff, StygianEquipment and EliteDeathGhostItem; a null
        /// entry makes the next call search again.
        /// </summary>
        private static BuffDef stygianBuff;
        private static EquipmentDef stygianEquipment;
        /// <summary>
        /// Cached reflection handle for CharacterModel.InstantiateDisplayRuleGroup, resolved on the
        /// first InstantiateEquipmentDisplay call.
        /// </summary>
        private static MethodInfo instantiateDisplayRuleGroup;
        private static ItemDef eliteDeathGhostItem;

        /// <summary>
        /// True for exactly the twelve EliteAffix kinds below; ChosenKind uses it to skip a relic's
        /// other stat effects.
        /// </summary>
        internal static bool IsAspectKind(RelicStatKind kind)
        {
            return kind == RelicStatKind.EliteAffixBlazing || kind == RelicStatKind.EliteAffixGlacial
                || kind == RelicStatKind.EliteAffixOverloading || kind == RelicStatKind.EliteAffixMalachite
                || kind == RelicStatKind.EliteAffixCelestine || kind == RelicStatKind.EliteAffixPerfected
                || kind == RelicStatKind.EliteAffixMending || kind == RelicStatKind.EliteAffixVoid
                || kind == RelicStatKind.EliteAffixGilded || kind == RelicStatKind.EliteAffixTwisted
                || kind == RelicStatKind.EliteAffixCollective || kind == RelicStatKind.EliteAffixStygian;
        }

        /// <summary>
        /// Each += adds one more delegate, so calling this twice without Unregister in between
        /// would run every handler twice per event.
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
            // Unlike the On hooks, this patches through Harmony and can do nothing at all, logging
            // a warning, when the target type is absent.
            PatchStygianGhostTeam();
        }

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
        /// Returns null for a missing body or inventory. For a relic minion the kind comes from
        /// RelicMinionHooks alone, without looking at relics. Otherwise it returns the first aspect
        /// effect of the first owned relic, in the order ForEachOwned yields them, so a body owning
        /// a Blazing relic and a Glacial relic gets whichever comes first.
        /// </summary>
        internal static RelicStatKind? ChosenKind(CharacterBody body)
        {
            RelicStatKind? chosen = null;
            if (!body || !body.inventory)
            {
                return null;
            }

            if (RelicMinionHooks.IsRelicMinion(body))
            {
                return RelicMinionHooks.EliteKindFor(body);
            }

            RelicCatalog.ForEachOwned(body.inventory, (relic, count) =>
            {
                // The callback cannot stop ForEachOwned, so once a kind is chosen every later
                // relic is skipped here. Relics with a zero or negative count, or with no effects,
                // are ignored.
                if (chosen.HasValue || count <= 0 || relic.Effects == null)
                {
                    return;
                }

                foreach (RelicEffect effect in relic.Effects)
                {
                    if (IsAspectKind(effect.Kind))
                    {
                        chosen = effect.Kind;
                        // Leaves only the lambda, which stops scanning this relic's effects; the
                        // outer iteration moves on but is cut short by the check above.
                        return;
                    }
                }
            });

            return chosen;
        }

        /// <summary>
        /// Maps an aspect kind to the buff that marks it. A null kind, or any kind not listed,
        /// gives null. Stygian is resolved lazily because it is found by name at run time rather
        /// than through a static content field.
        /// </summary>
        internal static BuffDef BuffFor(RelicStatKind? kind)
        {
            if (kind.HasValue)
            {
                switch (kind.Value)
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
                    case RelicStatKind.EliteAffixStygian: return StygianBuff();
                }
            }
            return null;
        }

        /// <summary>
        /// Void has no case here, so it falls through to null; EliteDefFor supplies the Void
        /// equipment itself. Mending reads the equipment from the Earth elite def and gives null
        /// when that def is missing.
        /// </summary>
        internal static EquipmentDef EquipmentFor(RelicStatKind? kind)
        {
            if (kind.HasValue)
            {
                switch (kind.Value)
                {
                    case RelicStatKind.EliteAffixBlazing: return RoR2Content.Equipment.AffixRed;
                    case RelicStatKind.EliteAffixGlacial: return RoR2Content.Equipment.AffixWhite;
                    case RelicStatKind.EliteAffixOverloading: return RoR2Content.Equipment.AffixBlue;
                    case RelicStatKind.EliteAffixMalachite: return RoR2Content.Equipment.AffixPoison;
                    case RelicStatKind.EliteAffixCelestine: return RoR2Content.Equipment.AffixHaunted;
                    case RelicStatKind.EliteAffixPerfected: return RoR2Content.Equipment.AffixLunar;
                    case RelicStatKind.EliteAffixMending: return DLC1Content.Elites.Earth ? DLC1Content.Elites.Earth.eliteEquipmentDef : null;
                    case RelicStatKind.EliteAffixGilded: return DLC2Content.Equipment.EliteAurelioniteEquipment;
                    case RelicStatKind.EliteAffixTwisted: return DLC2Content.Equipment.EliteBeadEquipment;
                    case RelicStatKind.EliteAffixCollective: return DLC3Content.Equipment.EliteCollectiveEquipment;
                    case RelicStatKind.EliteAffixStygian: return StygianEquipment();
                }
            }
            return null;
        }

        /// <summary>
        /// The cache counts as a hit whenever the def is non-null. A miss first scans BuffCatalog
        /// by name and then loads the addressable asset; when that asset already has a catalog
        /// index, the catalog's own instance replaces it.
        /// </summary>
        private static BuffDef StygianBuff()
        {
            if (stygianBuff)
            {
                return stygianBuff;
            }

            stygianBuff = FindBuffByName("EliteDeath", "bdEliteDeath", "AffixDeath");
            if (!stygianBuff)
            {
                stygianBuff = Addressables.LoadAssetAsync<BuffDef>("RoR2/DLC4/EliteDeath/bdEliteDeath.asset").WaitForCompletion();
                if (stygianBuff && stygianBuff.buffIndex != BuffIndex.None)
                {
                    BuffDef catalogBuff = BuffCatalog.GetBuffDef(stygianBuff.buffIndex);
                    if (catalogBuff)
                    {
                        stygianBuff = catalogBuff;
                    }
                }
            }
            return stygianBuff;
        }

        /// <summary>
        /// A cached def is reused only if it already has a catalog index. A def loaded from
        /// Addressables before the catalog assigned one is still returned, but the lookup runs
        /// again on the next call until a def with an index turns up.
        /// </summary>
        private static EquipmentDef StygianEquipment()
        {
            if (stygianEquipment && stygianEquipment.equipmentIndex != EquipmentIndex.None)
            {
                return stygianEquipment;
            }

            stygianEquipment = FindEquipmentByName("EliteDeathEquipment", "EliteDeath", "AffixDeath");
            if ((!stygianEquipment || stygianEquipment.equipmentIndex == EquipmentIndex.None))
            {
                // When the loaded asset has an index, the catalog instance is preferred and the
                // loaded one is the fallback. An asset with no index is kept as it is rather than
                // discarded.
                EquipmentDef adressable = Addressables.LoadAssetAsync<EquipmentDef>("RoR2/DLC4/EliteDeath/EliteDeathEquipment.asset").WaitForCompletion();
                if (adressable && adressable.equipmentIndex != EquipmentIndex.None)
                {
                    EquipmentDef catalogEquipment = EquipmentCatalog.GetEquipmentDef(adressable.equipmentIndex);
                    stygianEquipment = catalogEquipment ? catalogEquipment : adressable;
                }
                else if (adressable)
                {
                    stygianEquipment = adressable;
                }
            }
            return stygianEquipment;
        }

        /// <summary>
        /// A linear scan in catalog-index order that returns the first buff whose name contains any
        /// of the given fragments. The order of the fragments therefore does not decide which buff
        /// wins; the lowest catalog index does.
        /// </summary>
        private static BuffDef FindBuffByName(params string[] names)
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
        /// Same scan as FindBuffByName, over EquipmentCatalog.
        /// </summary>
        private static EquipmentDef FindEquipmentByName(params string[] names)
        {
            int count = EquipmentCatalog.equipmentCount;
            for (int i = 0; i < count; i++)
            {
                EquipmentDef equipment = EquipmentCatalog.GetEquipmentDef((EquipmentIndex)i);
                if (NameMatches(equipment ? equipment.name : null, names))
                {
                    return equipment;
                }
            }
            return null;
        }

        /// <summary>
        /// Substring test that ignores case: a name "bdEliteDeath" matches the fragment
        /// "EliteDeath". Null or empty names never match, and null or empty fragments are skipped
        /// rather than matching everything.
        /// </summary>
        private static bool NameMatches(string name, string[] names)
        {
            if (string.IsNullOrEmpty(name) || names == null)
            {
                return false;
            }

            for (int i = 0; i < names.Length; i++)
            {
                if (!string.IsNullOrEmpty(names[i]) && name.IndexOf(names[i], StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Tries three routes in order. First the aspect's equipment, looked up in EliteCatalog by
        /// equipment index. For Void, whose EquipmentFor result is always null, the Void elite's
        /// equipment or the DLC1 Void equipment is used. Last, it scans every elite for one whose
        /// equipment has the aspect buff as its passive buff. A null kind fails all three and gives
        /// null.
        /// </summary>
        internal static EliteDef EliteDefFor(RelicStatKind? kind)
        {
            EquipmentDef equipment = EquipmentFor(kind);
            if (!equipment && kind == RelicStatKind.EliteAffixVoid)
            {
                equipment = DLC1Content.Elites.Void ? DLC1Content.Elites.Void.eliteEquipmentDef : DLC1Content.Equipment.EliteVoidEquipment;
            }
            if (equipment)
            {
                EliteDef fromEquipment = EliteCatalog.GetEliteDefFromEquipmentIndex(equipment.equipmentIndex);
                if (fromEquipment)
                {
                    return fromEquipment;
                }
            }

            BuffDef buff = BuffFor(kind);
            if (!buff || EliteCatalog.eliteDefs == null)
            {
                return null;
            }

            foreach (EliteDef elite in EliteCatalog.eliteDefs)
            {
                if (elite && elite.eliteEquipmentDef && elite.eliteEquipmentDef.passiveBuffDef == buff)
                {
                    return elite;
                }
            }
            return null;
        }

        /// <summary>
        /// Null when any link from body to model transform is missing.
        /// </summary>
        internal static CharacterModel ModelFor(CharacterBody body)
        {
            if (!body || !body.modelLocator || !body.modelLocator.modelTransform)
            {
                return null;
            }
            return body.modelLocator.modelTransform.GetComponent<CharacterModel>();
        }

        /// <summary>
        /// Relic minions are skipped because their look is driven through AfterMinionEliteApplied
        /// and FinishMinionEliteVisual instead. For other bodies, the RelicEliteAspectOverride
        /// component is created when a kind is chosen and removed when none is, so the component is
        /// present exactly while the body owns an aspect relic.
        /// </summary>
        internal static void Sync(CharacterBody body)
        {
            if (!body || RelicMinionHooks.IsRelicMinion(body))
            {
                return;
            }
            try
            {
                RelicStatKind? desired = ChosenKind(body);
                RelicEliteAspectOverride marker = body.GetComponent<RelicEliteAspectOverride>();
                if (desired.HasValue && !marker)
                {
                    marker = body.gameObject.AddComponent<RelicEliteAspectOverride>();
                }
                if (desired.HasValue && marker)
                {
                    marker.Apply(desired);
                    // Runs after Apply so a Stygian body also gets its buff and death behaviour,
                    // not only the look.
                    EnsureEliteItemBehavior(body);
                }
                else if (!desired.HasValue && marker)
                {
                    // Unity's Destroy takes effect at the end of the frame, so the component can
                    // still be found until then.
                    UnityEngine.Object.Destroy(marker);
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and swallowed so the CharacterModel hook that called Sync
                // still completes.
                Plugin.Log?.LogError($"Relic エリート外見の同期に失敗しました: {ex}");
            }
        }

        /// <summary>
        /// Overwrites the model's elite index and shader ramp with the chosen aspect's values. It
        /// returns false, and leaves the model untouched, when no model, body or elite def is
        /// available.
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
        /// Only bodies that already carry the override component get their displays refreshed;
        /// others are left to the game's own display logic.
        /// </summary>
        internal static void TryShowEquipmentDisplay(CharacterModel model)
        {
            if (!model || !model.body)
            {
                return;
            }
            try
            {
                RelicEliteAspectOverride marker = model.body.GetComponent<RelicEliteAspectOverride>();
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
        /// Calls CharacterModel's own display builder through reflection. The method is matched by
        /// name alone, so the first overload found is cached and used for every later call. Empty
        /// groups and EquipmentIndex.None do nothing.
        /// </summary>
        internal static void InstantiateEquipmentDisplay(CharacterModel model, DisplayRuleGroup group, EquipmentIndex equipmentIndex)
        {
            if (!model || group.isEmpty || equipmentIndex == EquipmentIndex.None)
            {
                return;
            }
            if (instantiateDisplayRuleGroup == null)
            {
                MethodInfo[] methods = typeof(CharacterModel).GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
                for (int i = 0; i < methods.Length; i++)
                {
                    if (methods[i].Name != "InstantiateDisplayRuleGroup")
                    {
                        continue;
                    }
                    instantiateDisplayRuleGroup = methods[i];
                    break;
                }
            }
            if (instantiateDisplayRuleGroup == null)
            {
                Plugin.Log?.LogWarning("CharacterModel.InstantiateDisplayRuleGroup が見つかりません。");
                return;
            }

            ParameterInfo[] parameters = instantiateDisplayRuleGroup.GetParameters();
            object[] arguments = new object[parameters.Length];
            // Each parameter is filled by its type: the rule group, ItemIndex.None, the given
            // equipment index, zero for any other enum, the default for other value types and null
            // for references. A signature (DisplayRuleGroup, ItemIndex, EquipmentIndex) would
            // receive (group, None, equipmentIndex).
            for (int i = 0; i < parameters.Length; i++)
            {
                Type type = parameters[i].ParameterType;
                if (type == typeof(DisplayRuleGroup))
                {
                    arguments[i] = group;
                }
                else if (type == typeof(ItemIndex))
                {
                    arguments[i] = ItemIndex.None;
                }
                else if (type == typeof(EquipmentIndex))
                {
                    arguments[i] = equipmentIndex;
                }
                else if (type.IsEnum)
                {
                    arguments[i] = Enum.ToObject(type, 0);
                }
                else
                {
                    arguments[i] = type.IsValueType ? Activator.CreateInstance(type) : null;
                }
            }
            instantiateDisplayRuleGroup.Invoke(model, arguments);
        }

        /// <summary>
        /// Forces the indices before the original runs, so the materials it builds use the relic
        /// aspect's ramp.
        /// </summary>
        private static void CharacterModel_UpdateMaterials(On.RoR2.CharacterModel.orig_UpdateMaterials orig, CharacterModel self)
        {
            TryForceEliteVisual(self);
            orig(self);
        }

        /// <summary>
        /// Runs after the original so the forced index is what remains after this update.
        /// </summary>
        private static void CharacterModel_InstanceUpdate(On.RoR2.CharacterModel.orig_InstanceUpdate orig, CharacterModel self)
        {
            orig(self);
            if (!TryForceEliteVisual(self))
            {
                return;
            }
            // Comparing against oldEliteIndex and then storing it makes this block run once for
            // each change rather than every frame. UpdateMaterials is called at once, with both
            // dirty flags set, so the new ramp shows on the same frame.
            if (self.oldEliteIndex != self.myEliteIndex)
            {
                self.eliteChanged = true;
                self.materialsDirty = true;
                self.UpdateMaterials();
                self.oldEliteIndex = self.myEliteIndex;
                if (RelicMinionHooks.IsRelicMinion(self.body))
                {
                    RefreshMinionEquipmentDisplay(self);
                }
            }
        }

        /// <summary>
        /// Runs after the original so the override's displays are rebuilt after any changes the
        /// game makes to them.
        /// </summary>
        private static void CharacterModel_OnInventoryChanged(On.RoR2.CharacterModel.orig_OnInventoryChanged orig, CharacterModel self)
        {
            orig(self);
            TryShowEquipmentDisplay(self);
        }

        /// <summary>
        /// Same ordering as the inventory hook: the override refreshes after the game sets its own
        /// equipment display.
        /// </summary>
        private static void CharacterModel_SetEquipmentDisplay(On.RoR2.CharacterModel.orig_SetEquipmentDisplay orig, CharacterModel self, EquipmentIndex newEquipmentIndex)
        {
            orig(self, newEquipmentIndex);
            TryShowEquipmentDisplay(self);
        }

        /// <summary>
        /// Relic minions only get their equipment display rebuilt here; every other body is synced,
        /// which adds or removes the override component.
        /// </summary>
        private static void CharacterModel_Start(On.RoR2.CharacterModel.orig_Start orig, CharacterModel self)
        {
            orig(self);
            if (!self || !self.body)
            {
                return;
            }
            if (RelicMinionHooks.IsRelicMinion(self.body))
            {
                RefreshMinionEquipmentDisplay(self);
                return;
            }
            Sync(self.body);
        }

        /// <summary>
        /// Rebuilds a relic minion's equipment display by clearing it to None and then setting the
        /// current equipment again. The inventory's wasRecentlyCreated field is set to true before
        /// each of the two calls. Minions with no equipment are left as they are.
        /// </summary>
        internal static void RefreshMinionEquipmentDisplay(CharacterModel model)
        {
            if (!model || !model.body || !model.body.inventory || !RelicMinionHooks.IsRelicMinion(model.body))
            {
                return;
            }
            EquipmentIndex currentEquipment = model.body.inventory.currentEquipmentIndex;
            if (currentEquipment == EquipmentIndex.None)
            {
                return;
            }
            MarkInventoryRecentlyCreated(model.body.inventory, true);
            model.SetEquipmentDisplay(EquipmentIndex.None);
            MarkInventoryRecentlyCreated(model.body.inventory, true);
            model.SetEquipmentDisplay(currentEquipment);
            // Runs last so it can re-parent the Stygian display instances that the second
            // SetEquipmentDisplay call just created.
            StabilizeStygianDisplays(model);
        }

        /// <summary>
        /// Runs the same three steps as FinishMinionEliteVisual, but only for relic minions, and
        /// also attaches RelicMinionEliteDisplayFix once per body.
        /// </summary>
        internal static void AfterMinionEliteApplied(CharacterBody body)
        {
            if (!body || !RelicMinionHooks.IsRelicMinion(body))
            {
                return;
            }

            EnsureEliteItemBehavior(body);
            CharacterModel model = ModelFor(body);
            TryForceEliteVisual(model);
            RefreshMinionEquipmentDisplay(model);

            if (!body.GetComponent<RelicMinionEliteDisplayFix>())
            {
                body.gameObject.AddComponent<RelicMinionEliteDisplayFix>();
            }
        }

        /// <summary>
        /// Unlike AfterMinionEliteApplied, this does not check that the body is a relic minion.
        /// RefreshMinionEquipmentDisplay still refuses bodies that are not.
        /// </summary>
        internal static void FinishMinionEliteVisual(CharacterBody body)
        {
            if (!body)
            {
                return;
            }

            EnsureEliteItemBehavior(body);
            CharacterModel model = ModelFor(body);
            TryForceEliteVisual(model);
            RefreshMinionEquipmentDisplay(model);
        }

        /// <summary>
        /// Server-only. The kind comes from ChosenKind and, when that is null, from
        /// RelicMinionHooks. Only the Stygian kind goes on: the body gets one stack of the Stygian
        /// buff if it has none, and RoR2.AffixDeathBehavior is added through the generic
        /// AddItemBehavior with a stack of 1 if it is not already attached.
        /// </summary>
        internal static void EnsureEliteItemBehavior(CharacterBody body)
        {
            if (!body || !NetworkServer.active)
            {
                return;
            }

            RelicStatKind? kind = ChosenKind(body);
            if ((kind ?? RelicMinionHooks.EliteKindFor(body)) != RelicStatKind.EliteAffixStygian)
            {
                return;
            }

            BuffDef buff = StygianBuff();
            if (buff && body.GetBuffCount(buff) < 1)
            {
                body.SetBuffCount(buff.buffIndex, 1);
            }

            // The behaviour type is resolved by name; when it does not exist, only the buff is
            // applied.
            Type behaviourType = typeof(CharacterBody).Assembly.GetType("RoR2.AffixDeathBehavior");
            if (behaviourType == null || body.GetComponent(behaviourType))
            {
                return;
            }
            // The first public generic method named AddItemBehavior is used, and the loop stops
            // after that one call.
            foreach (MethodInfo method in typeof(CharacterBody).GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                if (method.Name != "AddItemBehavior" || !method.IsGenericMethodDefinition)
                {
                    continue;
                }
                method.MakeGenericMethod(behaviourType).Invoke(body, new object[] { 1 });
                break;
            }
        }

        /// <summary>
        /// Applies only to bodies whose minion elite kind is Stygian. It picks a parented rule from
        /// the Stygian equipment's own display rules, otherwise from the first of the six original
        /// affixes that has one, and places the display on that rule's child bone. With no rule it
        /// uses the "Head" child at a zero offset, identity rotation and unit scale.
        /// </summary>
        private static void StabilizeStygianDisplays(CharacterModel model)
        {
            if (!model || !model.body || RelicMinionHooks.EliteKindFor(model.body) != RelicStatKind.EliteAffixStygian)
            {
                return;
            }

            EquipmentDef equipment = StygianEquipment();
            if (!equipment || equipment.equipmentIndex == EquipmentIndex.None || !model.childLocator)
            {
                return;
            }

            ItemDisplayRule rule;
            bool hasRule = TryFindEquipmentDisplayRule(model.itemDisplayRuleSet, equipment.equipmentIndex, out rule);
            if (!hasRule)
            {
                hasRule = TryFindFallbackEliteDisplayRule(model.itemDisplayRuleSet, out rule);
            }

            Transform parent = null;
            Vector3 localPosition = Vector3.zero;
            Quaternion localRotation = Quaternion.identity;
            Vector3 localScale = Vector3.one;
            if (hasRule)
            {
                parent = model.childLocator.FindChild(rule.childName);
                localPosition = rule.localPos;
                localRotation = Quaternion.Euler(rule.localAngles);
                localScale = rule.localScale;
            }
            // Also covers a rule whose child bone is missing; the display then goes on "Head" but
            // keeps that rule's offsets.
            if (!parent)
            {
                parent = model.childLocator.FindChild("Head");
            }
            if (!parent)
            {
                return;
            }

            // Every existing display instance for the Stygian equipment is moved under the chosen
            // parent, not just the first one found.
            bool repaired = false;
            if (model.parentedPrefabDisplays != null)
            {
                for (int i = 0; i < model.parentedPrefabDisplays.Count; i++)
                {
                    CharacterModel.ParentedPrefabDisplay display = model.parentedPrefabDisplays[i];
                    if (display.equipmentIndex != equipment.equipmentIndex || !display.instance)
                    {
                        continue;
                    }
                    display.instance.transform.SetParent(parent, false);
                    display.instance.transform.SetLocalPositionAndRotation(localPosition, localRotation);
                    display.instance.transform.localScale = localScale;
                    repaired = true;
                }
            }
            // A new display is created only when nothing was moved and a rule exists. The Head
            // fallback alone never creates an instance.
            if (!repaired && hasRule)
            {
                DisplayRuleGroup group = default(DisplayRuleGroup);
                group.rules = new ItemDisplayRule[] { rule };
                InstantiateEquipmentDisplay(model, group, equipment.equipmentIndex);
            }
        }

        /// <summary>
        /// Returns the first ParentedPrefab rule for the equipment; rules of other types are
        /// ignored.
        /// </summary>
        private static bool TryFindEquipmentDisplayRule(ItemDisplayRuleSet ruleSet, EquipmentIndex index, out ItemDisplayRule rule)
        {
            rule = default(ItemDisplayRule);
            if (!ruleSet || index == EquipmentIndex.None)
            {
                return false;
            }
            return FirstParentedRule(ruleSet.GetEquipmentDisplayRuleGroup(index), out rule);
        }

        /// <summary>
        /// The array order sets priority, so AffixRed's rule wins whenever that equipment has one.
        /// Missing defs are skipped.
        /// </summary>
        private static bool TryFindFallbackEliteDisplayRule(ItemDisplayRuleSet ruleSet, out ItemDisplayRule rule)
        {
            EquipmentDef[] fallbacks =
            {
                RoR2Content.Equipment.AffixRed, RoR2Content.Equipment.AffixWhite,
                RoR2Content.Equipment.AffixBlue, RoR2Content.Equipment.AffixPoison,
                RoR2Content.Equipment.AffixHaunted, RoR2Content.Equipment.AffixLunar
            };
            for (int i = 0; i < fallbacks.Length; i++)
            {
                if (!fallbacks[i])
                {
                    continue;
                }
                if (TryFindEquipmentDisplayRule(ruleSet, fallbacks[i].equipmentIndex, out rule))
                {
                    return true;
                }
            }
            rule = default(ItemDisplayRule);
            return false;
        }

        /// <summary>
        /// Picks the first ParentedPrefab rule. An empty group, or one with null rules, gives false
        /// along with a default rule.
        /// </summary>
        private static bool FirstParentedRule(DisplayRuleGroup group, out ItemDisplayRule rule)
        {
            rule = default(ItemDisplayRule);
            if (group.isEmpty || group.rules == null)
            {
                return false;
            }
            for (int i = 0; i < group.rules.Length; i++)
            {
                if (group.rules[i].ruleType == ItemDisplayRuleType.ParentedPrefab)
                {
                    rule = group.rules[i];
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Public instance field looked up by name each call; does nothing when the inventory or
        /// the field is missing.
        /// </summary>
        private static void MarkInventoryRecentlyCreated(Inventory inventory, bool value)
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

        /// <summary>
        /// Both targets are on RoR2.NetworkedAffixDeathBehaviour, found by name. Without
        /// CanSpawnGhost no Harmony instance is created; CreateGhost is patched only when it also
        /// exists.
        /// </summary>
        private static void PatchStygianGhostTeam()
        {
            Type behaviourType = typeof(CharacterBody).Assembly.GetType("RoR2.NetworkedAffixDeathBehaviour");
            MethodInfo canSpawnGhost = behaviourType?.GetMethod("CanSpawnGhost", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (canSpawnGhost == null)
            {
                Plugin.Log?.LogWarning("NetworkedAffixDeathBehaviour.CanSpawnGhost が見つかりません。");
                return;
            }
            stygianHarmony = new Harmony("tick.Relics_of_Reign.stygian");
            stygianHarmony.Patch(canSpawnGhost,
                postfix: new HarmonyMethod(typeof(RelicEliteAspect), nameof(CanSpawnGhostPostfix)));
            MethodInfo createGhost = behaviourType.GetMethod("CreateGhost", BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            if (createGhost != null)
            {
                stygianHarmony.Patch(createGhost, postfix: new HarmonyMethod(typeof(RelicEliteAspect), nameof(CreateGhostPostfix)));
            }
        }

        /// <summary>
        /// For a summon from a relic Stygian body whose setup callback comes from an AffixDeath
        /// type, the spawn takes the summoner's team and ignores the team member limit. The result
        /// is then re-teamed again in case the summon did not take.
        /// </summary>
        private static CharacterMaster MasterSummon_Perform(On.RoR2.MasterSummon.orig_Perform orig, MasterSummon self)
        {
            CharacterBody owner = BodyFromObject(self != null ? self.summonerBodyObject : null);
            if (IsRelicStygianGhostSummon(self, owner) && owner.teamComponent)
            {
                self.teamIndexOverride = owner.teamComponent.teamIndex;
                self.ignoreTeamMemberLimit = true;
            }
            CharacterMaster result = orig(self);
            AdoptGhostAsAlly(result, owner);
            return result;
        }

        /// <summary>
        /// Director spawns are redirected for any Stygian relic minion summoner, with no callback
        /// check as in MasterSummon_Perform. AdoptGhostAsAlly still only touches masters that hold
        /// the ghost item.
        /// </summary>
        private static GameObject DirectorCore_TrySpawnObject(On.RoR2.DirectorCore.orig_TrySpawnObject orig, DirectorCore self, DirectorSpawnRequest request)
        {
            CharacterBody owner = BodyFromObject(request != null ? request.summonerBodyObject : null);
            if (RelicMinionHooks.IsRelicMinion(owner) && IsRelicStygianMinion(owner) && owner.teamComponent)
            {
                request.teamIndexOverride = owner.teamComponent.teamIndex;
                request.ignoreTeamMemberLimit = true;
            }
            GameObject result = orig(self, request);
            AdoptGhostAsAlly(result ? result.GetComponent<CharacterMaster>() : null, owner);
            return result;
        }

        /// <summary>
        /// The owner is read from the behaviour's attachedBody property; when that property is
        /// missing the owner is null and AdoptGhostAsAlly does nothing.
        /// </summary>
        private static void CreateGhostPostfix(object __instance, CharacterBody victimBody, CharacterBody __result)
        {
            if (!__result || !__result.master)
            {
                return;
            }
            PropertyInfo prop = __instance?.GetType().GetProperty("attachedBody");
            CharacterBody owner = prop?.GetValue(__instance) as CharacterBody;
            AdoptGhostAsAlly(__result.master, owner);
        }

        private static bool IsRelicStygianGhostSummon(MasterSummon summon, CharacterBody summoner)
        {
            return summon != null && IsRelicStygianMinion(summoner)
                && IsAffixDeathCallback(summon.preSpawnSetupCallback);
        }

        /// <summary>
        /// Matches on the runtime type name of the delegate's Target object. A null callback, or a
        /// delegate with no Target, never matches.
        /// </summary>
        private static bool IsAffixDeathCallback(Action<CharacterMaster> callback)
        {
            object target = callback?.Target;
            string typeName = target?.GetType().Name;
            return !string.IsNullOrEmpty(typeName) && typeName.IndexOf("AffixDeath", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        private static CharacterBody BodyFromObject(GameObject obj)
        {
            return obj ? obj.GetComponent<CharacterBody>() : null;
        }

        /// <summary>
        /// Server-only. Moves a ghost master, and its body if spawned, onto the owner's team, then
        /// clears the AI's current enemy so it picks a target again. It needs a Stygian relic owner
        /// with a team component and a master holding the ghost item.
        /// </summary>
        private static void AdoptGhostAsAlly(CharacterMaster master, CharacterBody owner)
        {
            if (!NetworkServer.active || !master || !IsRelicStygianMinion(owner) || !IsEliteDeathGhostMaster(master)
                || !owner.teamComponent)
            {
                return;
            }
            TeamIndex team = owner.teamComponent.teamIndex;
            master.teamIndex = team;
            CharacterBody body = master.GetBody();
            if (body && body.teamComponent)
            {
                body.teamComponent.teamIndex = team;
            }
            RoR2.CharacterAI.BaseAI ai = master.GetComponent<RoR2.CharacterAI.BaseAI>();
            if (ai)
            {
                ai.currentEnemy.Reset();
            }
        }

        /// <summary>
        /// Uses GetItemCountEffective, found by reflection with an ItemDef parameter, when that
        /// method exists, and falls back to GetItemCount otherwise. Without the ghost item def
        /// nothing counts as a ghost.
        /// </summary>
        private static bool IsEliteDeathGhostMaster(CharacterMaster master)
        {
            if (!master || !master.inventory)
            {
                return false;
            }

            ItemDef item = EliteDeathGhostItem();
            if (!item)
            {
                return false;
            }

            MethodInfo effective = typeof(Inventory).GetMethod("GetItemCountEffective", new Type[] { typeof(ItemDef) });
            if (effective != null)
            {
                object value = effective.Invoke(master.inventory, new object[] { item });
                return value is int && (int)value > 0;
            }
            return master.inventory.GetItemCount(item) > 0;
        }

        /// <summary>
        /// Cached after the first match; while none is found, each call scans the whole ItemCatalog
        /// again.
        /// </summary>
        private static ItemDef EliteDeathGhostItem()
        {
            if (eliteDeathGhostItem)
            {
                return eliteDeathGhostItem;
            }

            int count = ItemCatalog.itemCount;
            for (int i = 0; i < count; i++)
            {
                ItemDef item = ItemCatalog.GetItemDef((ItemIndex)i);
                if (NameMatches(item ? item.name : null, new[] { "EliteDeathGhost" }))
                {
                    eliteDeathGhostItem = item;
                    break;
                }
            }
            return eliteDeathGhostItem;
        }

        /// <summary>
        /// Can only turn a false result into true, never the reverse, so vanilla Stygian elites
        /// keep their own behaviour. The relic rules apply only when the attached body is a relic
        /// Stygian body.
        /// </summary>
        private static void CanSpawnGhostPostfix(object __instance, DamageReport damageReport, ref bool __result)
        {
            if (__result || __instance == null || damageReport == null)
            {
                return;
            }
            PropertyInfo prop = __instance.GetType().GetProperty("attachedBody");
            CharacterBody attached = prop?.GetValue(__instance) as CharacterBody;
            if (!IsRelicStygianMinion(attached))
            {
                return;
            }
            __result = CanSpawnGhostForRelicStygian(__instance, damageReport, attached);
        }

        private static bool IsRelicStygianMinion(CharacterBody body)
        {
            return body && ChosenKind(body) == RelicStatKind.EliteAffixStygian;
        }

        /// <summary>
        /// Returns true only when every check passes. The victim must be a real body with a master,
        /// other than the attached body, and must lack the Stygian buff. The cooldown must have run
        /// out and the ghost count must be under the maximum. The victim must also be within range,
        /// not drone-like or blacklisted, not player-controlled, and on a team other than the
        /// owner's, Player or Neutral.
        /// </summary>
        private static bool CanSpawnGhostForRelicStygian(object behaviour, DamageReport damageReport, CharacterBody attachedBody)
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

            FieldInfo cooldownField = behaviour.GetType().GetField("_cooldownTimer", BindingFlags.Instance | BindingFlags.NonPublic);
            if (cooldownField != null && (float)cooldownField.GetValue(behaviour) > 0f)
            {
                return false;
            }

            // Default of 2 applies only when the behaviour has no public maxAllowedGhosts field.
            // With 2, a third ghost is refused once GetGhostlyMinionCount reports 2.
            int maxAllowed = 2;
            FieldInfo maxAllowedField = behaviour.GetType().GetField("maxAllowedGhosts");
            if (maxAllowedField != null)
            {
                maxAllowed = (int)maxAllowedField.GetValue(behaviour);
            }
            MethodInfo getCount = behaviour.GetType().GetMethod("GetGhostlyMinionCount", BindingFlags.Instance | BindingFlags.NonPublic);
            if (getCount != null && (int)getCount.Invoke(behaviour, null) >= maxAllowed)
            {
                return false;
            }

            float maxDistance = 60f;
            FieldInfo distField = behaviour.GetType().GetField("maxDistanceFromElite");
            if (distField != null)
            {
                maxDistance = (float)distField.GetValue(behaviour);
            }
            // Distances are compared squared: with the default 60, a victim 50 units away gives
            // 2500, within 3600, while one 70 away gives 4900 and is rejected.
            if ((victimBody.footPosition - attachedBody.footPosition).sqrMagnitude > maxDistance * maxDistance)
            {
                return false;
            }

            if (HasGhostBlockedBodyFlags(victimBody) || HasDeathAffixBlacklist(victimBody.inventory))
            {
                return false;
            }

            TeamIndex victimTeam = damageReport.victimTeamIndex;
            TeamIndex attachedTeam = attachedBody.teamComponent ? attachedBody.teamComponent.teamIndex : TeamIndex.None;
            if (victimBody.isPlayerControlled || victimTeam == attachedTeam || victimTeam == TeamIndex.Player || victimTeam == TeamIndex.Neutral)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds the mask from whichever of the three flag names exist in the enum; names that are
        /// missing add nothing. If none exist the mask is zero and no body is blocked.
        /// </summary>
        private static bool HasGhostBlockedBodyFlags(CharacterBody body)
        {
            CharacterBody.BodyFlags blocked = default(CharacterBody.BodyFlags);
            if (Enum.TryParse("Drone", out CharacterBody.BodyFlags drone))
            {
                blocked |= drone;
            }
            if (Enum.TryParse("Turret", out CharacterBody.BodyFlags turret))
            {
                blocked |= turret;
            }
            if (Enum.TryParse("DontLeaveGhostly", out CharacterBody.BodyFlags dontLeaveGhostly))
            {
                blocked |= dontLeaveGhostly;
            }
            return body && (body.bodyFlags & blocked) != 0;
        }

        /// <summary>
        /// Resolves both the tag and Util.HasAnyItemWithTag by name, and treats either one missing
        /// as no blacklist.
        /// </summary>
        private static bool HasDeathAffixBlacklist(Inventory inventory)
        {
            if (!inventory || !Enum.TryParse("DeathAffixBlacklist", out ItemTag blacklist))
            {
                return false;
            }
            MethodInfo hasTag = typeof(Util).GetMethod("HasAnyItemWithTag", BindingFlags.Public | BindingFlags.Static);
            return hasTag != null && hasTag.Invoke(null, new object[] { inventory, blacklist }) is bool value && value;
        }

    }
}
