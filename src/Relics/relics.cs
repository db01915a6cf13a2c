/*
 * Sorts relics into filter groups and tags with Japanese and English captions, and registers two
 * replacement secondary skills. RelicFilter.Matches applies rank, drawback, group and tag filters
 * in turn, and both the group and tag checks end in MatchesTag, which reads the relic's effect
 * list. RelicFruitSkill and RelicHudSkill build their SkillDefs through RelicSecondaryReplace and
 * read each body's values from the relic effect chosen for it. RelicFruitFireState heals on the
 * server by the fruit value and then returns to the main state. Register must run before Skill or
 * SkillFor is read, because a failed registration leaves Skill null.
 */
using System;
using R2API;
using RoR2;
using RoR2.Navigation;
using RoR2.Skills;
using BepInEx.Configuration;
using EntityStates;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;
using RoR2BepInExPack.GameAssetPathsBetter;
using RoR2FirstMod.RelicProgress;

namespace RoR2FirstMod.Relics
{
    // ---------- フィルタタグ分類 ----------
    internal static class RelicFilter
    {
        /// <summary>
        /// Holds the twelve selectable groups and leaves out All. Here Special comes before Summon,
        /// but in Tags Summon comes first, so group order and tag order are not the same.
        /// </summary>
        internal static readonly RelicFilterGroup[] Groups = new[]
        {
            RelicFilterGroup.BasicStats, RelicFilterGroup.Skill, RelicFilterGroup.OnHit,
            RelicFilterGroup.OnKill, RelicFilterGroup.Timed, RelicFilterGroup.Conditional,
            RelicFilterGroup.DroneSummon, RelicFilterGroup.StartItem, RelicFilterGroup.Equipment,
            RelicFilterGroup.Special, RelicFilterGroup.Summon, RelicFilterGroup.Drawback,
        };

        /// <summary>
        /// Each entry links one group to one effect kind. The four kinds that can be positive or
        /// negative appear twice: once under BasicStats with RequireNegative false and once under
        /// Drawback with it true. MatchesTag uses the effect's sign to tell them apart. For
        /// example, a DamagePct effect of -0.1 matches "Base damage down" and not "Base damage".
        /// </summary>
        internal static readonly RelicFilterTag[] Tags = new[]
        {
            Tag(RelicFilterGroup.BasicStats, RelicStatKind.DamagePct, false, "ベースダメージ", "Base damage"),
            Tag(RelicFilterGroup.BasicStats, RelicStatKind.HealthPct, false, "ヘルス", "Health"),
            Tag(RelicFilterGroup.BasicStats, RelicStatKind.MoveSpeedPct, false, "移動速度", "Move speed"),
            Tag(RelicFilterGroup.BasicStats, RelicStatKind.GoldGainPct, false, "取得ゴールド量", "Gold gained"),
            Tag(RelicFilterGroup.BasicStats, RelicStatKind.AttackSpeedPct, false, "攻撃速度", "Attack speed"),
            Tag(RelicFilterGroup.BasicStats, RelicStatKind.Crit, false, "クリティカル率", "Crit chance"),
            Tag(RelicFilterGroup.BasicStats, RelicStatKind.CritDamagePct, false, "クリティカルダメージ", "Crit damage"),
            Tag(RelicFilterGroup.BasicStats, RelicStatKind.MaxHealthRegenPct, false, "毎秒ヘルス回復", "Health regen"),
            Tag(RelicFilterGroup.BasicStats, RelicStatKind.ShieldFromHealthPct, false, "シールド", "Shield"),
            Tag(RelicFilterGroup.BasicStats, RelicStatKind.ExtraJump, false, "ジャンプ回数", "Jump count"),
            Tag(RelicFilterGroup.BasicStats, RelicStatKind.BlockChance, false, "被ダメージブロック", "Damage block"),
            Tag(RelicFilterGroup.BasicStats, RelicStatKind.DamagePerDebuffType, false, "敵のデバフの種類数ごとに与ダメージ増加", "Damage per enemy debuff type"),

            Tag(RelicFilterGroup.Skill, RelicStatKind.PrimarySkillDamagePct, false, "プライマリースキルの与ダメージ", "Primary skill damage"),
            Tag(RelicFilterGroup.Skill, RelicStatKind.SecondarySkillDamagePct, false, "セカンダリスキルの与ダメージ", "Secondary skill damage"),
            Tag(RelicFilterGroup.Skill, RelicStatKind.SecondarySkillCooldownReduction, false, "セカンダリスキルのクールダウン", "Secondary skill cooldown"),
            Tag(RelicFilterGroup.Skill, RelicStatKind.SecondarySkillStock, false, "セカンダリスキルのチャージ数", "Secondary skill charges"),
            Tag(RelicFilterGroup.Skill, RelicStatKind.UtilitySkillDamagePct, false, "ユーティリティスキルの与ダメージ", "Utility skill damage"),
            Tag(RelicFilterGroup.Skill, RelicStatKind.UtilitySkillCooldownReduction, false, "ユーティリティスキルのクールダウン", "Utility skill cooldown"),
            Tag(RelicFilterGroup.Skill, RelicStatKind.UtilitySkillStock, false, "ユーティリティスキルのチャージ数", "Utility skill charges"),
            Tag(RelicFilterGroup.Skill, RelicStatKind.SpecialSkillDamagePct, false, "スペシャルスキルの与ダメージ", "Special skill damage"),
            Tag(RelicFilterGroup.Skill, RelicStatKind.SpecialSkillCooldownReduction, false, "スペシャルスキルのクールダウン", "Special skill cooldown"),
            Tag(RelicFilterGroup.Skill, RelicStatKind.SpecialSkillStock, false, "スペシャルスキルのチャージ数", "Special skill charges"),
            Tag(RelicFilterGroup.Skill, RelicStatKind.AllSkillDamagePct, false, "全スキルの与ダメージ", "All skill damage"),
            Tag(RelicFilterGroup.Skill, RelicStatKind.AllSkillCooldownReduction, false, "全スキルのクールダウン", "All skill cooldown"),
            Tag(RelicFilterGroup.Skill, RelicStatKind.EquipmentDamagePct, false, "装備品の与ダメージ", "Equipment damage"),

            Tag(RelicFilterGroup.OnHit, RelicStatKind.BleedOnHit, false, "攻撃時「出血」付与", "Bleed on hit"),
            Tag(RelicFilterGroup.OnHit, RelicStatKind.FrenzyOnBleed, false, "「出血」発生時、「フレンジー」獲得", "Frenzy on bleed"),
            Tag(RelicFilterGroup.OnHit, RelicStatKind.ExtraBleedOnBleeding, false, "「出血」中の敵に攻撃時、更に「出血」付与", "Extra bleed on bleeding"),
            Tag(RelicFilterGroup.OnHit, RelicStatKind.BurnOnHit, false, "攻撃時「炎上」付与", "Burn on hit"),
            Tag(RelicFilterGroup.OnHit, RelicStatKind.CloakOnBurn, false, "「炎上」発生時、「透明」獲得", "Cloak on ignite"),
            Tag(RelicFilterGroup.OnHit, RelicStatKind.CooldownOnBurn, false, "「炎上」発生時、全スキルのクールダウン短縮", "Cooldown on ignite"),
            Tag(RelicFilterGroup.OnHit, RelicStatKind.SlowOnHit, false, "攻撃時「移動速度減少」付与", "Slow on hit"),
            Tag(RelicFilterGroup.OnHit, RelicStatKind.GoldOnSlow, false, "「移動速度減少」発生時、金塊獲得", "Gold on slow"),
            Tag(RelicFilterGroup.OnHit, RelicStatKind.HealOnSlowedHit, false, "「移動速度減少」中の敵に攻撃時、ヘルス回復", "Heal on slowed hit"),
            Tag(RelicFilterGroup.OnHit, RelicStatKind.UkuleleOnCrit, false, "クリティカルヒット時、電撃で周囲にダメージ", "Lightning on crit"),
            Tag(RelicFilterGroup.OnHit, RelicStatKind.StunOnHit, false, "攻撃時「失神」付与", "Stun on hit"),
            Tag(RelicFilterGroup.OnHit, RelicStatKind.AtgMissileOnHit, false, "攻撃時、ミサイル発射", "Missile on hit"),
            Tag(RelicFilterGroup.OnHit, RelicStatKind.GasolineExplodeOnHit, false, "攻撃時、その敵が爆発", "Explode on hit"),

            Tag(RelicFilterGroup.OnKill, RelicStatKind.HealNovaOnKill, false, "キル時、回復ノヴァが発生", "Heal nova on kill"),
            Tag(RelicFilterGroup.OnKill, RelicStatKind.BlackHoleOnKill, false, "キル時、ブラックホールが発生", "Black hole on kill"),
            Tag(RelicFilterGroup.OnKill, RelicStatKind.FireworksOnKill, false, "キル時、低威力の花火が飛ぶ", "Fireworks on kill"),
            Tag(RelicFilterGroup.OnKill, RelicStatKind.FreezeDiscOnKill, false, "キル時、跳弾する凍結弾が発射", "Freeze disc on kill"),
            Tag(RelicFilterGroup.OnKill, RelicStatKind.CooldownOnKill, false, "キル時、全スキルのクールダウン短縮", "Cooldown on kill"),

            Tag(RelicFilterGroup.Timed, RelicStatKind.BarrierPulse, false, "10秒ごとに、バリア生成", "Barrier every 10s"),
            Tag(RelicFilterGroup.Timed, RelicStatKind.BlightNovaPulse, false, "5秒ごとに、周囲の敵に「疫病」付与", "Blight nearby every 5s"),
            Tag(RelicFilterGroup.Timed, RelicStatKind.SureProcPulse, false, "数秒ごとに、「祝福」獲得", "Blessing every few seconds"),
            Tag(RelicFilterGroup.Timed, RelicStatKind.FireworksPulse, false, "10秒ごとに、低威力の花火が飛ぶ", "Fireworks every 10s"),
            Tag(RelicFilterGroup.Timed, RelicStatKind.CooldownPulse, false, "5秒ごとに、全スキルのクールダウン短縮", "Cooldown every 5s"),
            Tag(RelicFilterGroup.Timed, RelicStatKind.DamageBuffPulse, false, "10秒ごとに、「ベースダメージ +100%」獲得", "Base damage +100% every 10s"),

            Tag(RelicFilterGroup.Conditional, RelicStatKind.AirborneMoveSpeed, false, "空中にいる間、移動速度増加", "Airborne move speed"),
            Tag(RelicFilterGroup.Conditional, RelicStatKind.AirborneCooldown, false, "空中にいる間、全スキルのクールダウン減少", "Airborne cooldown"),
            Tag(RelicFilterGroup.Conditional, RelicStatKind.GroundHealthRegen, false, "地上にいる間、毎秒ヘルス回復", "Grounded regen"),
            Tag(RelicFilterGroup.Conditional, RelicStatKind.GroundAcidOnHit, false, "地上にいる間、攻撃時、酸の空間を設置", "Grounded acid zone on hit"),
            Tag(RelicFilterGroup.Conditional, RelicStatKind.NearbyAttackSpeed, false, "敵が 13m以内にいる間、攻撃速度増加", "Nearby attack speed"),
            Tag(RelicFilterGroup.Conditional, RelicStatKind.NearbyBleedNova, false, "敵が 13m以内にいる間、「出血」ノヴァが発生", "Bleed nova while enemy nearby"),
            Tag(RelicFilterGroup.Conditional, RelicStatKind.FullHealthCrit, false, "ヘルスが最大の間、クリティカル率増加", "Full health crit"),
            Tag(RelicFilterGroup.Conditional, RelicStatKind.FullHealthIgniteExplode, false, "ヘルスが最大の間、攻撃時、その敵が炎上爆発", "Full health ignite explode on hit"),
            Tag(RelicFilterGroup.Conditional, RelicStatKind.HighDamageBarrier, false, "400%以上のダメージで、バリア生成", "Barrier on 400% damage"),
            Tag(RelicFilterGroup.Conditional, RelicStatKind.HighDamageFireworks, false, "400%以上のダメージで、低威力の花火が飛ぶ", "Fireworks on 400% damage"),
            Tag(RelicFilterGroup.Conditional, RelicStatKind.HighDamageCooldown, false, "400%以上のダメージで、全スキルのクールダウン短縮", "Cooldown on 400% damage"),

            Tag(RelicFilterGroup.DroneSummon, RelicStatKind.MinionDamagePct, false, "ドローンや召喚体のベースダメージ増加", "Drone/summon base damage"),
            Tag(RelicFilterGroup.DroneSummon, RelicStatKind.MinionHealthAndRegen, false, "ドローンや召喚体のヘルス増加・毎秒ヘルス回復", "Drone/summon health and regen"),
            Tag(RelicFilterGroup.DroneSummon, RelicStatKind.MinionStunOnHit, false, "ドローンや召喚体の攻撃時、「失神」付与", "Drone/summon stun on hit"),

            Tag(RelicFilterGroup.StartItem, RelicStatKind.StartMushroom, false, "開始時に「活力のキノコ」を取得", "Start with Bustling Fungus"),
            Tag(RelicFilterGroup.StartItem, RelicStatKind.StartFreeChest, false, "開始時に「配送要求表」を取得", "Start with Shipping Request Form"),
            Tag(RelicFilterGroup.StartItem, RelicStatKind.StartSaleStar, false, "開始時に「セールスター」を取得", "Start with Sale Star"),
            Tag(RelicFilterGroup.StartItem, RelicStatKind.StartChanceDoll, false, "開始時に「運の人形」を取得", "Start with Chance Doll"),
            Tag(RelicFilterGroup.StartItem, RelicStatKind.StartExtraLife, false, "開始時に「ディオの親友」を取得", "Start with Dio's Best Friend"),
            Tag(RelicFilterGroup.StartItem, RelicStatKind.StartTreasureCacheVoid, false, "開始時に「覆われた鍵」を取得", "Start with Encrusted Key"),

            Tag(RelicFilterGroup.Equipment, RelicStatKind.ReplaceSecondarySawmerang, false, "セカンダリを「調整版ソーメラン」に変更", "Replace secondary: Tuned Sawmerang"),
            Tag(RelicFilterGroup.Equipment, RelicStatKind.ReplaceSecondaryMolotov, false, "セカンダリを「調整版火炎瓶」に変更", "Replace secondary: Tuned Molotov"),
            Tag(RelicFilterGroup.Equipment, RelicStatKind.ReplaceSecondaryMissile, false, "セカンダリを「調整版ミサイルランチャー」に変更", "Replace secondary: Tuned Missile Launcher"),
            Tag(RelicFilterGroup.Equipment, RelicStatKind.ReplaceSecondaryCapacitor, false, "セカンダリを「調整版蓄電池」に変更", "Replace secondary: Tuned Capacitor"),
            Tag(RelicFilterGroup.Equipment, RelicStatKind.ReplaceSecondaryCaffeinator, false, "セカンダリを「調整版カフェイネーター」に変更", "Replace secondary: Tuned Caffeinator"),
            Tag(RelicFilterGroup.Equipment, RelicStatKind.ReplaceSecondaryEgg, false, "セカンダリを「調整版火山卵」に変更", "Replace secondary: Tuned Volcanic Egg"),
            Tag(RelicFilterGroup.Equipment, RelicStatKind.ReplaceSecondaryBackup, false, "セカンダリを「調整版バックアップ」に変更", "Replace secondary: Tuned Backup"),
            Tag(RelicFilterGroup.Equipment, RelicStatKind.ReplaceSecondaryCube, false, "セカンダリを「調整版根源の立方体」に変更", "Replace secondary: Tuned Primordial Cube"),
            Tag(RelicFilterGroup.Equipment, RelicStatKind.ReplaceSecondaryHud, false, "セカンダリを「調整版HUDメガネ」に変更", "Replace secondary: Tuned Ocular HUD"),
            Tag(RelicFilterGroup.Equipment, RelicStatKind.ReplaceSecondaryElephant, false, "セカンダリを「調整版ヒスイの象」に変更", "Replace secondary: Tuned Jade Elephant"),
            Tag(RelicFilterGroup.Equipment, RelicStatKind.ReplaceSecondaryOpus, false, "セカンダリを「調整版の芸術品」に変更", "Replace secondary: Tuned Opus"),
            Tag(RelicFilterGroup.Equipment, RelicStatKind.ReplaceSecondaryFruit, false, "セカンダリを「調整版謎の果実」に変更", "Replace secondary: Tuned Foreign Fruit"),
            Tag(RelicFilterGroup.Equipment, RelicStatKind.ReplaceSecondaryParry, false, "セカンダリを「調整版デウス エクス マキナ」に変更", "Replace secondary: Tuned Deus ex Machina"),

            Tag(RelicFilterGroup.Summon, RelicStatKind.LesserWispMinions, false, "レッサー ウィスプを召喚", "Summon Lesser Wisps"),
            Tag(RelicFilterGroup.Summon, RelicStatKind.LemurianMinions, false, "レムリアンを召喚", "Summon Lemurians"),
            Tag(RelicFilterGroup.Summon, RelicStatKind.BlindVerminMinions, false, "見境なき害虫を召喚", "Summon Blind Vermin"),
            Tag(RelicFilterGroup.Summon, RelicStatKind.HermitCrabMinions, false, "ヤドカリを召喚", "Summon Hermit Crabs"),
            Tag(RelicFilterGroup.Summon, RelicStatKind.ImpMinions, false, "インプを召喚", "Summon Imps"),
            Tag(RelicFilterGroup.Summon, RelicStatKind.AlloyVultureMinions, false, "合金のハゲワシを召喚", "Summon Alloy Vultures"),
            Tag(RelicFilterGroup.Summon, RelicStatKind.ChildMinions, false, "チャイルドを召喚", "Summon Children"),
            Tag(RelicFilterGroup.Summon, RelicStatKind.SolusProspectorMinions, false, "ソーラス プロスペクターを召喚", "Summon Solus Prospectors"),
            Tag(RelicFilterGroup.Summon, RelicStatKind.MiniMushrumMinions, false, "ミニ マッシュラムを召喚", "Summon Mini Mushrums"),
            Tag(RelicFilterGroup.Summon, RelicStatKind.BrassContraptionMinions, false, "真ちゅうのカラクリを召喚", "Summon Brass Contraptions"),
            Tag(RelicFilterGroup.Summon, RelicStatKind.BighornBisonMinions, false, "ビッグホーン バイソンを召喚", "Summon Bighorn Bison"),
            Tag(RelicFilterGroup.Summon, RelicStatKind.StoneGolemMinions, false, "ストーン ゴーレムを召喚", "Summon Stone Golems"),
            Tag(RelicFilterGroup.Summon, RelicStatKind.GreaterWispMinions, false, "グレーター ウィスプを召喚", "Summon Greater Wisps"),
            Tag(RelicFilterGroup.Summon, RelicStatKind.ClayApothecaryMinions, false, "粘土の薬屋を召喚", "Summon Clay Apothecaries"),
            Tag(RelicFilterGroup.Summon, RelicStatKind.GipMinions, false, "ギップを召喚", "Summon Gips"),
            Tag(RelicFilterGroup.Summon, RelicStatKind.LynxDeadeyeMinions, false, "リンクス族を召喚", "Summon Lynx Tribe"),

            Tag(RelicFilterGroup.Special, RelicStatKind.FlatDamageReduction, false, "ダメージを軽減", "Reduce damage"),
            Tag(RelicFilterGroup.Special, RelicStatKind.MissileFireworkExplode, false, "ミサイルや花火が爆発", "Missiles/fireworks explode"),
            Tag(RelicFilterGroup.Special, RelicStatKind.EquipmentActivateDamageBuff, false, "装備品を発動時、「与ダメージ増加」獲得", "Damage buff on equipment use"),
            Tag(RelicFilterGroup.Special, RelicStatKind.FreezeOnHit, false, "攻撃時、「凍結」付与", "Freeze on hit"),
            Tag(RelicFilterGroup.Special, RelicStatKind.ExposeOnHit, false, "攻撃時、「露出」付与", "Expose on hit"),
            Tag(RelicFilterGroup.Special, RelicStatKind.WeakOnHit, false, "攻撃時、「弱体化」付与", "Weaken on hit"),
            Tag(RelicFilterGroup.Special, RelicStatKind.BlightOnHit, false, "攻撃時、「疫病」付与", "Blight on hit"),
            Tag(RelicFilterGroup.Special, RelicStatKind.LunarRuinOnHit, false, "攻撃時、「ルナルイン」付与", "Lunar Ruin on hit"),
            Tag(RelicFilterGroup.Special, RelicStatKind.NanoBugOnHit, false, "攻撃時、「ナノバグ」付与", "Nanobug on hit"),
            Tag(RelicFilterGroup.Special, RelicStatKind.HauntOnHit, false, "攻撃時、「憑依」付与", "Haunt on hit"),
            Tag(RelicFilterGroup.Special, RelicStatKind.ChestItemOnKill, false, "キル時、アイテムドロップ", "Item drop on kill"),
            Tag(RelicFilterGroup.Special, RelicStatKind.TimedNullifyPulse, false, "10秒ごとに、「与ダメージ -100%」「移動速度減少」付与", "Every 10s, -100% damage and Slow"),
            Tag(RelicFilterGroup.Special, RelicStatKind.ForgiveMePulse, false, "数秒ごとに、キル時効果を発動", "Trigger on-kill effects every few seconds"),
            Tag(RelicFilterGroup.Special, RelicStatKind.AirborneIceBandOnHit, false, "空中にいる間、攻撃時、氷の追撃が発生", "Ice blast while airborne"),
            Tag(RelicFilterGroup.Special, RelicStatKind.GroundPearlOnKill, false, "地上にいる間、キル時、「輝く真珠」ドロップ", "Pearl drop on kill while grounded"),
            Tag(RelicFilterGroup.Special, RelicStatKind.NearbyReduceAndRetaliate, false, "敵が 13m以内にいる間、被ダメージ減少し反撃", "Nearby damage reduction and retaliation"),
            Tag(RelicFilterGroup.Special, RelicStatKind.FullHealthBlockDamageStacks, false, "ヘルスが最大の間、「被弾 1回無効、与ダメ増加」を獲得", "Full health Safer Spaces stacks"),
            Tag(RelicFilterGroup.Special, RelicStatKind.HighDamageLunarRuin, false, "400%以上のダメージで、「ルナルイン」付与", "Lunar Ruin on 400% damage"),
            Tag(RelicFilterGroup.Special, RelicStatKind.AllyCountDamagePct, false, "自分とドローンや召喚体の数だけ、与ダメージ増加", "Damage from self and minion count"),

            Tag(RelicFilterGroup.Drawback, RelicStatKind.DamagePct, true, "ベースダメージ減少", "Base damage down"),
            Tag(RelicFilterGroup.Drawback, RelicStatKind.HealthPct, true, "ヘルス減少", "Health down"),
            Tag(RelicFilterGroup.Drawback, RelicStatKind.MoveSpeedPct, true, "移動速度減少", "Move speed down"),
            Tag(RelicFilterGroup.Drawback, RelicStatKind.GoldGainPct, true, "取得ゴールド量減少", "Gold gained down"),
        };

        /// <summary>
        /// The negative flag becomes RequireNegative. MatchesTag then accepts only effects of that
        /// kind whose value is below zero.
        /// </summary>
        private static RelicFilterTag Tag(RelicFilterGroup group, RelicStatKind kind, bool negative, string ja, string en)
        {
            return new RelicFilterTag { Group = group, Kind = kind, RequireNegative = negative, Ja = ja, En = en };
        }

        /// <summary>
        /// These are the only kinds whose sign decides between bonus and penalty. Keep this list in
        /// step with the Drawback tags. If a kind had a Drawback tag but was missing here, its
        /// BasicStats tag would also match negative values, and HasDrawback would not see it.
        /// </summary>
        internal static bool IsDrawbackKind(RelicStatKind kind)
        {
            return kind == RelicStatKind.DamagePct ||
                   kind == RelicStatKind.HealthPct ||
                   kind == RelicStatKind.MoveSpeedPct ||
                   kind == RelicStatKind.GoldGainPct;
        }

        /// <summary>
        /// Returns true if any effect of a drawback kind is strictly negative. A value of zero does
        /// not count, and a null relic or null effect list gives false. For example, effects of
        /// HealthPct +0.2 and GoldGainPct -0.1 give true.
        /// </summary>
        internal static bool HasDrawback(RelicInfo relic)
        {
            if (relic == null || relic.Effects == null) return false;
            foreach (RelicEffect effect in relic.Effects)
                if (IsDrawbackKind(effect.Kind) && effect.Value < 0f) return true;
            return false;
        }

        /// <summary>
        /// Returns true when the display name contains the literal marker text, ignoring case. A
        /// null relic, or a null or empty name, gives false, so such relics are never treated as
        /// uncategorized.
        /// </summary>
        internal static bool IsUncategorized(RelicInfo relic)
        {
            return relic != null
                && !string.IsNullOrEmpty(relic.DisplayName)
                && relic.DisplayName.IndexOf("testreign", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        // 分類フィルタは各タグの効果種別で判定する。
        // グループ指定時は「未分類/テスト」枠を常に除外する。
        internal static bool Matches(RelicInfo relic, RelicRank? rank, bool? hasDrawback, RelicFilterGroup group, RelicFilterTag tag)
        {
            // A null relic fails every filter. Each null or All argument means that filter is not
            // applied.
            if (relic == null) return false;
            // A rank filter needs an exact match. With no rank, relics of every rank pass.
            if (rank.HasValue && relic.Rank != rank.Value) return false;
            // With hasDrawback false, only relics with no negative drawback-kind effect pass. With
            // it null, the check is skipped. For example, rank null, hasDrawback true, group All
            // and tag null keep every relic that has a drawback.
            if (hasDrawback.HasValue && HasDrawback(relic) != hasDrawback.Value) return false;
            // The uncategorized check runs only when a group is set. With group All, relics with
            // the marker name still pass.
            if (group != RelicFilterGroup.All && (IsUncategorized(relic) || !MatchesGroup(relic, group))) return false;
            // The tag is checked on its own and is not compared with the group. A tag from a
            // different group still narrows the result, and it can leave nothing.
            if (tag != null && !MatchesTag(relic, tag)) return false;
            return true;
        }

        /// <summary>
        /// Passes when any tag in the group matches, so a relic only needs one effect that fits. It
        /// does not exclude uncategorized relics; Matches does that. Its cost grows with the size
        /// of Tags for every relic.
        /// </summary>
        internal static bool MatchesGroup(RelicInfo relic, RelicFilterGroup group)
        {
            if (group == RelicFilterGroup.All) return true;
            foreach (RelicFilterTag tag in Tags)
                if (tag.Group == group && MatchesTag(relic, tag))
                    return true;
            return false;
        }

        /// <summary>
        /// Looks at effects in order and returns on the first one of the tag's kind that passes the
        /// sign rule. Effects that fail the rule are skipped, so a later effect of the same kind
        /// can still match. With effects [DamagePct -0.2, DamagePct +0.5], both the BasicStats and
        /// the Drawback damage tags match.
        /// </summary>
        internal static bool MatchesTag(RelicInfo relic, RelicFilterTag tag)
        {
            if (relic == null || tag == null || relic.Effects == null) return false;
            foreach (RelicEffect effect in relic.Effects)
            {
                if (effect.Kind != tag.Kind) continue;

                // Drawback tags accept only values strictly below zero.
                if (tag.RequireNegative)
                {
                    if (effect.Value < 0f) return true;
                    continue;
                }

                // For a non-drawback tag on a drawback kind, zero or positive values count as the
                // bonus side, so a value of 0 matches "Base damage" and not "Base damage down".
                if (IsDrawbackKind(effect.Kind))
                {
                    if (effect.Value >= 0f) return true;
                    continue;
                }

                // For all other kinds the sign is ignored, and any effect of the matching kind is
                // enough.
                return true;
            }
            return false;
        }

        /// <summary>
        /// All is handled first in both languages. The default branch covers Drawback and any group
        /// not listed, so an unlisted value is shown with the drawback caption.
        /// </summary>
        internal static string GroupCaption(RelicFilterGroup group, bool japanese)
        {
            if (group == RelicFilterGroup.All) return japanese ? "すべて" : "All";
            if (japanese)
            {
                switch (group)
                {
                    case RelicFilterGroup.BasicStats: return "基本ステータス系";
                    case RelicFilterGroup.Skill: return "スキル効果系";
                    case RelicFilterGroup.OnHit: return "攻撃時発動系";
                    case RelicFilterGroup.OnKill: return "キル時発動系";
                    case RelicFilterGroup.Timed: return "時間経過で発動系";
                    case RelicFilterGroup.Conditional: return "特定の状態で発動系";
                    case RelicFilterGroup.DroneSummon: return "ドローン・召喚体系";
                    case RelicFilterGroup.StartItem: return "アイテム取得系";
                    case RelicFilterGroup.Equipment: return "セカンダリ置換系";
                    case RelicFilterGroup.Summon: return "召喚系";
                    case RelicFilterGroup.Special: return "特殊効果系";
                    default: return "デメリット効果系";
                }
            }

            switch (group)
            {
                case RelicFilterGroup.BasicStats: return "Base stats";
                case RelicFilterGroup.Skill: return "Skill effects";
                case RelicFilterGroup.OnHit: return "On hit";
                case RelicFilterGroup.OnKill: return "On kill";
                case RelicFilterGroup.Timed: return "Over time";
                case RelicFilterGroup.Conditional: return "Conditional";
                case RelicFilterGroup.DroneSummon: return "Drones and summons";
                case RelicFilterGroup.StartItem: return "Starting items";
                case RelicFilterGroup.Equipment: return "Equipment effects";
                case RelicFilterGroup.Summon: return "Summon";
                case RelicFilterGroup.Special: return "Special";
                default: return "Drawbacks";
            }
        }

        /// <summary>
        /// The default branch covers Normal and any rank not listed, so an unlisted rank is shown
        /// as Normal.
        /// </summary>
        internal static string RankCaption(RelicRank rank, bool japanese)
        {
            if (japanese)
            {
                switch (rank)
                {
                    case RelicRank.Powerful: return "パワフル";
                    case RelicRank.Unique: return "ユニーク";
                    case RelicRank.Reign: return "レイン";
                    default: return "ノーマル";
                }
            }

            switch (rank)
            {
                case RelicRank.Powerful: return "Powerful";
                case RelicRank.Unique: return "Unique";
                case RelicRank.Reign: return "Reign";
                default: return "Normal";
            }
        }

        /// <summary>
        /// Returns true only if at least one relic in the catalog both matches the tag and is
        /// unlocked in the save. A tag whose relics are all locked counts as absent. A null tag or
        /// null catalog gives false. It scans the whole catalog on each call.
        /// </summary>
        internal static bool TagExistsInCatalog(RelicFilterTag tag)
        {
            if (tag == null || RelicCatalog.All == null) return false;
            foreach (RelicInfo relic in RelicCatalog.All)
                if (MatchesTag(relic, tag) && RelicUnlockSave.IsUnlocked(relic.Id))
                    return true;
            return false;
        }

        internal static string TagCaption(RelicFilterTag tag, bool japanese)
        {
            // A null tag means no tag filter, the same as in Matches, so it reads as All.
            if (tag == null) return japanese ? "すべて" : "All";
            return japanese ? tag.Ja : tag.En;
        }
    }
    // ============================================================================
    //  Tuned Foreign Fruit / 調整版謎の果実
    //  セカンダリ置換。発動時にヘルスを割合回復する。
    // ============================================================================
    internal static class RelicFruitSkill
    {
        /// <summary>
        /// Skill uses the 8-second cooldown and SkillShort uses the 4-second one. SkillFor chooses
        /// between them for each body.
        /// </summary>
        internal const float CooldownSeconds = 8f;
        internal const float CooldownSecondsShort = 4f;

        /// <summary>
        /// Both properties stay null until Register finishes creating them. If the entity state
        /// fails to register, they are never set.
        /// </summary>
        internal static SkillDef Skill { get; private set; }
        internal static SkillDef SkillShort { get; private set; }
        /// <summary>
        /// Cache for the heal visual. HealEffect fills it on first use.
        /// </summary>
        private static GameObject healEffect;

        /// <summary>
        /// The entity state is registered first because both SkillDefs point to it. The two defs
        /// share the state, the name and description tokens, and the icon, and differ only in skill
        /// name and cooldown.
        /// </summary>
        internal static void Register()
        {
            bool ok;
            var entityState = ContentAddition.AddEntityState<RelicFruitFireState>(out ok);
            if (!ok)
            {
                Plugin.Log?.LogError("調整版謎の果実の EntityState 登録に失敗しました。");
                return;
            }

            Sprite icon = LoadIcon();
            Skill = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicFruit", "TICK_RELIC_FRUIT_NAME", "TICK_RELIC_FRUIT_DESC", entityState,
                CooldownSeconds, icon, false);
            SkillShort = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicFruitShort", "TICK_RELIC_FRUIT_NAME", "TICK_RELIC_FRUIT_DESC", entityState,
                CooldownSecondsShort, icon, false);

            // Because || short-circuits, SkillShort is not added if adding Skill fails. One log
            // message covers both cases.
            if (!ContentAddition.AddSkillDef(Skill) || !ContentAddition.AddSkillDef(SkillShort))
                Plugin.Log?.LogError("調整版謎の果実の SkillDef 登録に失敗しました。");
        }

        /// <summary>
        /// Compares the code of the body's first fruit effect with two literal codes. Either one
        /// gives the 4-second SkillShort. Any other code gives the 8-second Skill.
        /// </summary>
        internal static SkillDef SkillFor(CharacterBody body)
        {
            string code = RelicSecondaryReplace.FirstEffectCode(body, RelicStatKind.ReplaceSecondaryFruit);
            return code == "testm11b" || code == "llb" ? SkillShort : Skill;
        }

        /// <summary>
        /// Returns true only when the replacement chosen for this body is the fruit. A null chosen
        /// kind compares as false.
        /// </summary>
        internal static bool OwnsReplacement(CharacterBody body)
        {
            RelicStatKind? kind = RelicSecondaryReplace.ChosenKind(body);
            return kind == RelicStatKind.ReplaceSecondaryFruit;
        }

        /// <summary>
        /// Returns the value of the body's first fruit effect, with 1 passed as the fallback.
        /// RelicFruitFireState uses the result as the fraction of full health to restore.
        /// </summary>
        internal static float HealFraction(CharacterBody body)
        {
            return RelicSecondaryReplace.FirstEffectValue(body, RelicStatKind.ReplaceSecondaryFruit, 1f);
        }

        /// <summary>
        /// Loads the prefab synchronously on first call; WaitForCompletion blocks until it is
        /// ready. The Unity null check also triggers a reload if the cached object has been
        /// destroyed.
        /// </summary>
        internal static GameObject HealEffect()
        {
            if (!healEffect)
                healEffect = Addressables.LoadAssetAsync<GameObject>(GameAssetPathsBetter.RoR2_Base_Fruit.FruitHealEffect_prefab).WaitForCompletion();
            return healEffect;
        }

        /// <summary>
        /// Uses the same kind-keyed icon lookup as the other replacement skills.
        /// </summary>
        private static Sprite LoadIcon()
        {
            return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryFruit);
        }
    }

    /// <summary>
    /// Heals once when the state is entered, then hands control back to the main state after a
    /// short fixed time. It allows any interruption.
    /// </summary>
    public class RelicFruitFireState : BaseSkillState
    {
        /// <summary>
        /// Static, so every instance uses the same 0.2-second length.
        /// </summary>
        public static float duration = 0.2f;

        public override void OnEnter()
        {
            base.OnEnter();
            // The heal and effect spawn run only where the network server is active, so the heal
            // happens once and not again on each client.
            if (NetworkServer.active)
                Heal();
        }

        public override void FixedUpdate()
        {
            base.FixedUpdate();
            // Only the authoritative instance ends the state, once 0.2 seconds have passed since
            // entry.
            if (base.isAuthority && base.fixedAge >= duration)
                outer.SetNextStateToMain();
        }

        /// <summary>
        /// With priority Any, any other state can replace this one straight away.
        /// </summary>
        public override InterruptPriority GetMinimumInterruptPriority()
        {
            return InterruptPriority.Any;
        }

        private void Heal()
        {
            // A body without a health component gets neither the heal nor the effect.
            if (!base.healthComponent) return;
            float fraction = RelicFruitSkill.HealFraction(base.characterBody);
            // Heals a fraction of full health with an empty proc chain mask. For example, a
            // fraction of 0.5 on 200 full health restores 100.
            base.healthComponent.HealFraction(fraction, default);
            GameObject effect = RelicFruitSkill.HealEffect();
            // If the prefab did not load, the heal has already been applied and only the visual is
            // skipped.
            if (!effect) return;

            // The effect is placed at the body's core position, and the final true sends it to
            // clients so they can see it.
            EffectManager.SpawnEffect(effect, new EffectData
            {
                origin = base.characterBody.corePosition,
                rotation = Quaternion.identity,
                scale = 1f
            }, true);
        }
    }

    // ============================================================================
    //  Tuned Ocular HUD / 調整版HUDメガネ
    //  セカンダリ置換。
    // ============================================================================
    internal static class RelicHudSkill
    {
        /// <summary>
        /// Single fixed cooldown. Unlike the fruit skill, there is no short variant.
        /// </summary>
        internal const float CooldownSeconds = 15f;

        internal static SkillDef Skill { get; private set; }

        /// <summary>
        /// Follows the same order as the fruit registration. If the entity state fails to register,
        /// it returns before creating Skill, so Skill stays null.
        /// </summary>
        internal static void Register()
        {
            bool ok;
            var entityState = ContentAddition.AddEntityState<RelicHudFireState>(out ok);
            if (!ok)
            {
                Plugin.Log?.LogError("調整版HUDメガネの EntityState 登録に失敗しました。");
                return;
            }

            Skill = RelicSecondaryReplace.CreateSecondarySkill(
                "TICK_RelicHud", "TICK_RELIC_HUD_NAME", "TICK_RELIC_HUD_DESC", entityState,
                CooldownSeconds, LoadIcon(), false);
            if (!ContentAddition.AddSkillDef(Skill))
                Plugin.Log?.LogError("調整版HUDメガネの SkillDef 登録に失敗しました。");
        }

        /// <summary>
        /// Returns true only when the replacement chosen for this body is the HUD kind. A null
        /// chosen kind gives false.
        /// </summary>
        internal static bool OwnsReplacement(CharacterBody body)
        {
            RelicStatKind? kind = RelicSecondaryReplace.ChosenKind(body);
            return kind == RelicStatKind.ReplaceSecondaryHud;
        }

        /// <summary>
        /// Returns the value of the body's first HUD effect, with 8 passed as the fallback.
        /// </summary>
        internal static float Duration(CharacterBody body)
        {
            return RelicSecondaryReplace.FirstEffectValue(body, RelicStatKind.ReplaceSecondaryHud, 8f);
        }

        /// <summary>
        /// Uses the same kind-keyed icon lookup as the fruit skill.
        /// </summary>
        private static Sprite LoadIcon()
        {
            return RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryHud);
        }
    }
}
