/*
 * Builds the relic catalog from RelicTable's blueprints: it registers each relic as an item with
 * English and Japanese text and keeps indexes by id, item index and category. The item-index map
 * is filled lazily, because item indices become valid only after the game assigns them. It is
 * retried until at least one relic has an index. Ownership queries combine inventory acquisition
 * order with the equipped loadout, count each item once, and are used for effect totals and for
 * copying relics between inventories. Unlock filtering is cached per category and rebuilt on
 * demand.
 */
using System;
using System.Collections.Generic;
using R2API;
using RoR2;
using RoR2FirstMod.RelicProgress;
using UnityEngine;

namespace RoR2FirstMod.Relics
{
    internal sealed class RelicInfo
    {
        internal string Id;
        internal string DisplayName;
        internal RelicCategory Category;
        internal RelicRank Rank;
        internal RelicEffect[] Effects;
        internal bool UnlockedByDefault;
        internal ItemDef ItemDef;

        /// <summary>
        /// If no ItemDef is attached, the tokens are derived from the id, for example "X" gives
        /// "X_NAME" and "X_DESC".
        /// </summary>
        internal string NameToken { get { return ItemDef ? ItemDef.nameToken : Id + "_NAME"; } }
        internal string DescriptionToken { get { return ItemDef ? ItemDef.descriptionToken : Id + "_DESC"; } }

        internal bool HasKind(RelicStatKind kind)
        {
            if (Effects == null)
            {
                return false;
            }

            foreach (RelicEffect effect in Effects)
            {
                if (effect.Kind == kind)
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Passes every effect, with the stack count, to RelicEffects.Apply. A null effect list
        /// adds nothing.
        /// </summary>
        internal void ApplyStats(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args, int count)
        {
            if (Effects == null)
            {
                return;
            }

            foreach (RelicEffect effect in Effects)
            {
                RelicEffects.Apply(effect, args, count, body);
            }
        }
    }

    internal static partial class RelicCatalog
    {
        private static readonly Dictionary<ItemIndex, RelicInfo> ByItemIndex = new Dictionary<ItemIndex, RelicInfo>();
        /// <summary>
        /// Ids are matched with ordinal, case-sensitive comparison.
        /// </summary>
        private static readonly Dictionary<string, RelicInfo> ById = new Dictionary<string, RelicInfo>(StringComparer.Ordinal);
        private static readonly Dictionary<RelicCategory, RelicInfo[]> AllByCategory = new Dictionary<RelicCategory, RelicInfo[]>();
        private static readonly Dictionary<RelicCategory, RelicInfo[]> UnlockedByCategory = new Dictionary<RelicCategory, RelicInfo[]>();
        private static bool _itemIndexReady;

        internal static RelicInfo[] All { get; private set; }

        internal static void Register()
        {
            RelicBlueprint[] blueprints = RelicTable.Build();
            List<RelicInfo> relics = new List<RelicInfo>(blueprints.Length);
            ById.Clear();
            foreach (RelicBlueprint bp in blueprints)
            {
                RelicInfo info = Create(bp);
                relics.Add(info);
                // With duplicate ids, the later blueprint wins in ById, but both entries stay in
                // All.
                ById[info.Id] = info;
            }

            All = relics.ToArray();
            BuildCategoryIndex();

            Plugin.Log.LogInfo($"Relic 登録数: {All.Length}（{RelicTable.ActiveList}）");
            foreach (RelicInfo relic in All)
            {
                RegisterLanguage(relic);
                // Registered with null display rules. A failure is logged, and the relic stays in
                // the catalog.
                if (!ItemAPI.Add(new CustomItem(relic.ItemDef, new ItemDisplayRuleDict((ItemDisplayRule[])null))))
                {
                    Plugin.Log.LogError("Relic の登録に失敗しました: " + relic.Id);
                }
            }
        }

        internal static RelicInfo Find(string id)
        {
            if (string.IsNullOrEmpty(id))
            {
                return null;
            }

            return ById.TryGetValue(id, out RelicInfo value) ? value : null;
        }

        internal static bool IsRelicItem(ItemDef itemDef)
        {
            if (!itemDef)
            {
                return false;
            }

            // The name lookup catches ItemDefs whose name equals a relic id, including before the
            // index map can be built.
            return IsRelicItemIndex(itemDef.itemIndex) ||
                   (All != null && Find(itemDef.name) != null);
        }

        internal static bool IsRelicItemIndex(ItemIndex index)
        {
            if (index == ItemIndex.None)
            {
                return false;
            }

            // Builds the index map if it is not ready yet. Before item indices are assigned, this
            // finds nothing and returns false.
            EnsureIndexMap();
            return ByItemIndex.ContainsKey(index);
        }

        internal static void ForEachOwned(Inventory inventory, Action<RelicInfo, int> visitor)
        {
            if (!inventory || All == null || visitor == null)
            {
                return;
            }

            EnsureIndexMap();
            // The seen set makes sure each item index is visited at most once across both passes.
            HashSet<ItemIndex> seen = new HashSet<ItemIndex>();
            List<ItemIndex> order = inventory.itemAcquisitionOrder;
            if (order != null)
            {
                for (int i = 0; i < order.Count; i++)
                {
                    VisitOwned(inventory, order[i], seen, visitor);
                }
            }

            // Equipped loadout relics are visited after the acquisition order, so only ones that
            // were not already seen get added.
            IReadOnlyList<RelicInfo> equipped = RoR2FirstMod.RelicLoadout.RelicLoadoutState.EquippedRelics;
            if (equipped != null)
            {
                for (int i = 0; i < equipped.Count; i++)
                {
                    RelicInfo equippedRelic = equipped[i];
                    if (equippedRelic == null || !equippedRelic.ItemDef)
                    {
                        continue;
                    }

                    VisitOwned(inventory, equippedRelic.ItemDef.itemIndex, seen, visitor);
                }
            }
        }

        private static void VisitOwned(Inventory inventory, ItemIndex index, HashSet<ItemIndex> seen, Action<RelicInfo, int> visitor)
        {
            // HashSet.Add returns false for an index already visited, which skips duplicates.
            if (index == ItemIndex.None || !seen.Add(index))
            {
                return;
            }

            if (!ByItemIndex.TryGetValue(index, out RelicInfo relic))
            {
                return;
            }

            int count = GetOwnedCount(inventory, relic);
            // Relics with a zero count are never passed to the visitor.
            if (count > 0)
            {
                visitor(relic, count);
            }
        }

        internal static int GetOwnedCount(Inventory inventory, RelicInfo relic)
        {
            if (!inventory || relic == null || !relic.ItemDef)
            {
                return 0;
            }

            int permanent = inventory.GetItemCountPermanent(relic.ItemDef);
            int effective = inventory.GetItemCountEffective(relic.ItemDef);
            // Takes the larger of the permanent and effective counts. For example, permanent 2 and
            // effective 1 gives 2.
            return permanent > effective ? permanent : effective;
        }

        internal static void CopyOwnedRelics(Inventory from, Inventory to)
        {
            if (!from || !to || from == to)
            {
                return;
            }

            // Only tops the target up and never removes anything. For example, a source count of 3
            // against an existing count of 1 gives 2; an existing count of 3 or more gives
            // nothing.
            ForEachOwned(from, (relic, count) =>
            {
                int existing = GetOwnedCount(to, relic);
                int delta = count - existing;
                if (delta > 0)
                {
                    to.GiveItemPermanent(relic.ItemDef.itemIndex, delta);
                }
            });
        }

        internal static float GetEffectTotal(Inventory inventory, RelicStatKind kind)
        {
            float total = 0f;
            ForEachOwned(inventory, (relic, count) =>
            {
                if (relic.Effects == null)
                {
                    return;
                }

                foreach (RelicEffect effect in relic.Effects)
                {
                    if (effect.Kind == kind)
                    {
                        // Sums the value times the stack count over every matching effect. For
                        // example, two stacks of a relic with one matching effect of 0.1 add 0.2.
                        total += effect.Value * count;
                    }
                }
            });

            return total;
        }

        private static void EnsureIndexMap()
        {
            // Returns early only when nothing is registered or the map is already filled. While it
            // is still empty, every call rebuilds it.
            if (All == null || (_itemIndexReady && ByItemIndex.Count > 0))
            {
                return;
            }

            ByItemIndex.Clear();
            foreach (RelicInfo relic in All)
            {
                if (relic.ItemDef && relic.ItemDef.itemIndex != ItemIndex.None)
                {
                    ByItemIndex[relic.ItemDef.itemIndex] = relic;
                }
            }

            // Readiness is set only if at least one relic had a valid item index.
            _itemIndexReady = ByItemIndex.Count > 0;
        }

        internal static void RebuildUnlockIndex()
        {
            UnlockedByCategory.Clear();
            foreach (KeyValuePair<RelicCategory, RelicInfo[]> pair in AllByCategory)
            {
                // When unlock-all is active, a category shares the full array from AllByCategory,
                // with no filtering.
                if (RelicUnlockSave.UnlockAllActive)
                {
                    UnlockedByCategory[pair.Key] = pair.Value;
                    continue;
                }

                List<RelicInfo> unlocked = new List<RelicInfo>(pair.Value.Length);
                foreach (RelicInfo relic in pair.Value)
                {
                    if (RelicUnlockSave.IsUnlocked(relic.Id))
                    {
                        unlocked.Add(relic);
                    }
                }

                UnlockedByCategory[pair.Key] = unlocked.ToArray();
            }
        }

        internal static IEnumerable<RelicInfo> UnlockedInCategory(RelicCategory category)
        {
            // An empty cache triggers a rebuild. If AllByCategory is also empty, this happens
            // again on every call.
            if (UnlockedByCategory.Count == 0)
            {
                RebuildUnlockIndex();
            }

            if (UnlockedByCategory.TryGetValue(category, out RelicInfo[] relics) && relics != null)
            {
                return relics;
            }

            // Unknown categories return an empty array, never null.
            return System.Array.Empty<RelicInfo>();
        }

        private static void BuildCategoryIndex()
        {
            AllByCategory.Clear();
            Dictionary<RelicCategory, List<RelicInfo>> grouped = new Dictionary<RelicCategory, List<RelicInfo>>();
            // These three categories always exist in the index, even when no relic belongs to
            // them.
            foreach (RelicCategory category in new[] { RelicCategory.Light, RelicCategory.Rain, RelicCategory.Seed })
            {
                grouped[category] = new List<RelicInfo>();
            }

            if (All != null)
            {
                foreach (RelicInfo relic in All)
                {
                    // Categories outside the three seeded ones get a bucket when first seen.
                    if (!grouped.TryGetValue(relic.Category, out List<RelicInfo> bucket))
                    {
                        bucket = new List<RelicInfo>();
                        grouped[relic.Category] = bucket;
                    }

                    bucket.Add(relic);
                }
            }

            foreach (KeyValuePair<RelicCategory, List<RelicInfo>> pair in grouped)
            {
                AllByCategory[pair.Key] = pair.Value.ToArray();
            }
        }

        private static void RegisterLanguage(RelicInfo relic)
        {
            LanguageAPI.Add(relic.NameToken, relic.DisplayName);
            // The same display name is registered for both the default language and Japanese.
            LanguageAPI.Add(relic.NameToken, relic.DisplayName, "ja");

            string en = BuildDescription(relic, false);
            string ja = BuildDescription(relic, true);
            LanguageAPI.Add(relic.DescriptionToken, en);
            LanguageAPI.Add(relic.DescriptionToken, ja, "ja");
        }

        internal static string BuildDescription(RelicInfo relic, bool japanese)
        {
            if (relic.Effects == null || relic.Effects.Length == 0)
            {
                // A relic with no effects is described by its display name alone.
                return relic.DisplayName;
            }

            List<string> lines = new List<string>(relic.Effects.Length);
            for (int i = 0; i < relic.Effects.Length; i++)
            {
                string line = RelicEffects.Describe(relic.Effects[i], japanese);
                // Effects that describe to null or empty text are left out of the joined
                // description.
                if (!string.IsNullOrEmpty(line))
                {
                    lines.Add(line);
                }
            }

            return string.Join("\n", lines);
        }
    }
}
