/*
 * Holds the relic catalog. Each RelicInfo pairs an id, category, rank and effect list with its
 * ItemDef. RelicCatalog builds them from RelicTable, registers them as items with language
 * strings, and answers ownership and effect-total queries. The ItemIndex map is built lazily
 * because an ItemDef's index may still be None at registration, and it is rebuilt on every query
 * until it holds an entry. Ownership walks the inventory's acquisition order and then the equipped
 * loadout, visiting each item once. Per-category arrays of all relics and of unlocked relics are
 * cached, and RebuildUnlockIndex must run when unlock state changes.
 */
using System;
using System.Collections.Generic;
using R2API;
using RoR2;

namespace RoR2FirstMod.Relics
{
    internal sealed class RelicInfo
    {
        /// <summary>
        /// Key in ById, the fallback token prefix, and the name IsRelicItem compares with
        /// ItemDef.name.
        /// </summary>
        internal string Id;
        internal string DisplayName;
        internal RelicCategory Category;
        internal RelicRank Rank;
        internal RelicEffect[] Effects;
        internal bool UnlockedByDefault;
        internal ItemDef ItemDef;

        /// <summary>
        /// Uses the ItemDef's token when there is one, otherwise Id plus _NAME, so RELIC_X gives
        /// RELIC_X_NAME.
        /// </summary>
        internal string NameToken
        {
            get { return ItemDef ? ItemDef.nameToken : Id + "_NAME"; }
        }

        internal string DescriptionToken
        {
            get { return ItemDef ? ItemDef.descriptionToken : Id + "_DESC"; }
        }

        /// <summary>
        /// Linear scan; null Effects means the relic has no kinds.
        /// </summary>
        internal bool HasKind(RelicStatKind kind)
        {
            if (Effects == null)
                return false;
            for (int i = 0; i < Effects.Length; i++)
            {
                if (Effects[i].Kind == kind)
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Applies every effect with the same stack count; does nothing when Effects is null.
        /// </summary>
        internal void ApplyStats(CharacterBody body, RecalculateStatsAPI.StatHookEventArgs args, int count)
        {
            if (Effects == null)
                return;

            for (int i = 0; i < Effects.Length; i++)
                RelicEffects.Apply(Effects[i], args, count, body);
        }
    }

    internal static partial class RelicCatalog
    {
        /// <summary>
        /// Filled by EnsureIndexMap rather than Register, since indices may still be None at
        /// registration.
        /// </summary>
        private static readonly Dictionary<ItemIndex, RelicInfo> ByItemIndex = new Dictionary<ItemIndex, RelicInfo>();
        /// <summary>
        /// Ordinal, case-sensitive id lookup.
        /// </summary>
        private static readonly Dictionary<string, RelicInfo> ById = new Dictionary<string, RelicInfo>(StringComparer.Ordinal);
        private static readonly Dictionary<RelicCategory, RelicInfo[]> AllByCategory = new Dictionary<RelicCategory, RelicInfo[]>();
        private static readonly Dictionary<RelicCategory, RelicInfo[]> UnlockedByCategory = new Dictionary<RelicCategory, RelicInfo[]>();
        /// <summary>
        /// Becomes true once the map holds an entry; until then each query rebuilds the map.
        /// </summary>
        private static bool _itemIndexReady;

        internal static RelicInfo[] All { get; private set; }

        internal static void Register()
        {
            // Each blueprint becomes one RelicInfo, and ById is cleared first so a repeat Register
            // keeps no old ids.
            RelicBlueprint[] blueprints = RelicTable.Build();
            List<RelicInfo> built = new List<RelicInfo>(blueprints.Length);
            ById.Clear();

            for (int i = 0; i < blueprints.Length; i++)
            {
                RelicInfo info = Create(blueprints[i]);
                built.Add(info);
                // With a duplicate id, ById keeps the later entry, but All keeps both.
                ById[info.Id] = info;
            }
            All = built.ToArray();

            // カテゴリ別の一覧をあらかじめ作っておく（毎フレーム生成しない）
            BuildCategoryIndex();

            Plugin.Log.LogInfo(string.Format("Relic 登録数: {0}（{1}）", All.Length, RelicTable.ActiveList));

            // Language tokens are added before each item goes to ItemAPI; a failed add is only
            // logged, and the loop goes on.
            for (int i = 0; i < All.Length; i++)
            {
                RelicInfo relic = All[i];
                RegisterLanguage(relic);
                if (!ItemAPI.Add(new CustomItem(relic.ItemDef, new ItemDisplayRuleDict(null))))
                    Plugin.Log.LogError("Relic の登録に失敗しました: " + relic.Id);
            }
        }

        internal static RelicInfo Find(string id)
        {
            if (string.IsNullOrEmpty(id))
                return null;
            RelicInfo relic;
            return ById.TryGetValue(id, out relic) ? relic : null;
        }

        internal static bool IsRelicItem(ItemDef itemDef)
        {
            if (!itemDef)
                return false;
            // 登録直後（AgentsReady の前）も実体名で即答できるよう、
            // 必要になったタイミングで一度だけ引き直す。
            return IsRelicItemIndex(itemDef.itemIndex) ||
                   (All != null && Find(itemDef.name) != null);
        }

        /// <summary>
        /// ItemIndex から Relic か判定する。
        /// 索引の準備ができるまでは呼ばれるたびに作り直す。
        /// </summary>
        internal static bool IsRelicItemIndex(ItemIndex index)
        {
            // None never maps to a relic, so it skips the rebuild.
            if (index == ItemIndex.None)
                return false;
            EnsureIndexMap();
            return ByItemIndex.ContainsKey(index);
        }

        internal static void ForEachOwned(Inventory inventory, Action<RelicInfo, int> visitor)
        {
            if (!inventory || All == null || visitor == null)
                return;

            EnsureIndexMap();

            // Keeps a relic found both in the acquisition order and in the loadout from being
            // visited twice.
            HashSet<ItemIndex> seen = new HashSet<ItemIndex>();

            List<ItemIndex> acquisition = inventory.itemAcquisitionOrder;
            if (acquisition != null)
            {
                for (int i = 0; i < acquisition.Count; i++)
                    VisitOwned(inventory, acquisition[i], seen, visitor);
            }

            // Mull はアイテムが本当に無い事があるため、進行中ロードアウトの枠も拾う
            IReadOnlyList<RelicInfo> loadoutRelics = RoR2FirstMod.RelicLoadout.RelicLoadoutState.EquippedRelics;
            if (loadoutRelics != null)
            {
                for (int li = 0; li < loadoutRelics.Count; li++)
                {
                    RelicInfo relic = loadoutRelics[li];
                    // Loadout slots with no relic or no ItemDef are skipped.
                    if (relic == null || !relic.ItemDef)
                        continue;
                    VisitOwned(inventory, relic.ItemDef.itemIndex, seen, visitor);
                }
            }
        }

        private static void VisitOwned(Inventory inventory, ItemIndex index, HashSet<ItemIndex> seen, Action<RelicInfo, int> visitor)
        {
            // HashSet.Add returns false for an index already visited, which ends the visit.
            if (index == ItemIndex.None || !seen.Add(index))
                return;

            RelicInfo relic;
            // Items that are not relics are ignored.
            if (!ByItemIndex.TryGetValue(index, out relic))
                return;

            int count = GetOwnedCount(inventory, relic);
            // The visitor runs only for positive counts.
            if (count > 0)
                visitor(relic, count);
        }

        internal static int GetOwnedCount(Inventory inventory, RelicInfo relic)
        {
            if (!inventory || relic == null || !relic.ItemDef)
                return 0;

            // Mull などで有効表は減っても永続は残ることがある。全体集計は永続を優先する。
            int permanent = inventory.GetItemCountPermanent(relic.ItemDef);
            int effective = inventory.GetItemCountEffective(relic.ItemDef);
            // The larger count wins: permanent 2 and effective 0 gives 2.
            return permanent > effective ? permanent : effective;
        }

        /// <summary>
        /// 多重管制の子 Inventory 側に本体の Relic 数を渡す（集計は子だけ見るため）。
        /// 何度呼んでも不足分だけ足すので安定。
        /// </summary>
        internal static void CopyOwnedRelics(Inventory from, Inventory to)
        {
            if (!from || !to || ReferenceEquals(from, to))
                return;

            // Adds only the shortfall: source 3 and target 1 gives 2 more, and a target holding
            // more is left alone.
            ForEachOwned(from, delegate(RelicInfo relic, int count)
            {
                int have = GetOwnedCount(to, relic);
                int add = count - have;
                if (add > 0)
                    to.GiveItemPermanent(relic.ItemDef.itemIndex, add);
            });
        }

        internal static float GetEffectTotal(Inventory inventory, RelicStatKind kind)
        {
            float total = 0f;
            // Sums Value × count over every matching effect, so two stacks at 0.1 add 0.2, and two
            // effects of the same kind on one relic both add.
            ForEachOwned(inventory, delegate(RelicInfo relic, int count)
            {
                if (relic.Effects == null)
                    return;
                for (int i = 0; i < relic.Effects.Length; i++)
                {
                    if (relic.Effects[i].Kind == kind)
                        total += relic.Effects[i].Value * count;
                }
            });
            return total;
        }

        private static void EnsureIndexMap()
        {
            // Skips before Register, and once a non-empty map exists.
            if (All == null || (_itemIndexReady && ByItemIndex.Count > 0))
                return;

            ByItemIndex.Clear();
            for (int i = 0; i < All.Length; i++)
            {
                RelicInfo relic = All[i];
                // Relics whose item has no index yet are left out and retried on a later call.
                if (relic.ItemDef && relic.ItemDef.itemIndex != ItemIndex.None)
                    ByItemIndex[relic.ItemDef.itemIndex] = relic;
            }
            _itemIndexReady = ByItemIndex.Count > 0;
        }

        /// <summary>
        /// 解放状態が変わったらカテゴリ別のキャッシュを作り直す。
        /// </summary>
        internal static void RebuildUnlockIndex()
        {
            UnlockedByCategory.Clear();
            foreach (KeyValuePair<RelicCategory, RelicInfo[]> pair in AllByCategory)
            {
                // With unlock-all active, each category keeps its full array.
                if (RoR2FirstMod.RelicProgress.RelicUnlockSave.UnlockAllActive)
                {
                    UnlockedByCategory[pair.Key] = pair.Value;
                    continue;
                }

                List<RelicInfo> list = new List<RelicInfo>(pair.Value.Length);
                RelicInfo[] all = pair.Value;
                for (int i = 0; i < all.Length; i++)
                {
                    if (RoR2FirstMod.RelicProgress.RelicUnlockSave.IsUnlocked(all[i].Id))
                        list.Add(all[i]);
                }
                UnlockedByCategory[pair.Key] = list.ToArray();
            }
        }

        internal static IEnumerable<RelicInfo> UnlockedInCategory(RelicCategory category)
        {
            // Builds on first use; if AllByCategory is empty the cache stays empty and is rebuilt
            // on every call.
            if (UnlockedByCategory.Count == 0)
                RebuildUnlockIndex();

            RelicInfo[] list;
            // An unknown category gives an empty array, never null.
            return UnlockedByCategory.TryGetValue(category, out list) && list != null
                ? list
                : Array.Empty<RelicInfo>();
        }

        private static void BuildCategoryIndex()
        {
            AllByCategory.Clear();
            Dictionary<RelicCategory, List<RelicInfo>> temp = new Dictionary<RelicCategory, List<RelicInfo>>();
            // Seeds the three categories so each always has an entry, even an empty one; any other
            // category found in All is added when first seen.
            temp[RelicCategory.Light] = new List<RelicInfo>();
            temp[RelicCategory.Rain] = new List<RelicInfo>();
            temp[RelicCategory.Seed] = new List<RelicInfo>();

            if (All != null)
            {
                foreach (RelicInfo relic in All)
                {
                    List<RelicInfo> list;
                    if (!temp.TryGetValue(relic.Category, out list))
                        temp[relic.Category] = list = new List<RelicInfo>();
                    list.Add(relic);
                }
            }

            foreach (KeyValuePair<RelicCategory, List<RelicInfo>> pair in temp)
                AllByCategory[pair.Key] = pair.Value.ToArray();
        }

        private static void RegisterLanguage(RelicInfo relic)
        {
            // Default and ja share the display name; the descriptions are built once per language.
            LanguageAPI.Add(relic.NameToken, relic.DisplayName);
            LanguageAPI.Add(relic.NameToken, relic.DisplayName, "ja");

            string description = BuildDescription(relic, false);
            string descriptionJa = BuildDescription(relic, true);
            LanguageAPI.Add(relic.DescriptionToken, description);
            LanguageAPI.Add(relic.DescriptionToken, descriptionJa, "ja");
        }

        internal static string BuildDescription(RelicInfo relic, bool japanese)
        {
            if (relic.Effects == null || relic.Effects.Length == 0)
                return relic.DisplayName;

            List<string> lines = new List<string>(relic.Effects.Length);
            for (int i = 0; i < relic.Effects.Length; i++)
            {
                string line = RelicEffects.Describe(relic.Effects[i], japanese);
                // Empty lines are dropped, and the rest are joined with newlines.
                if (!string.IsNullOrEmpty(line))
                    lines.Add(line);
            }
            return string.Join("\n", lines.ToArray());
        }
    }
}
