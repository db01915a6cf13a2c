/*
 * Classifies relics for a filter: a fixed tag table maps each RelicStatKind to a group and a pair
 * of Japanese and English captions, and Matches combines optional rank, drawback, group and tag
 * criteria into one pass or fail check. Group membership is not stored anywhere. A relic belongs
 * to a group when any of its effects satisfies some tag row of that group, so adding a row widens
 * its group with no other change. Four kinds appear twice, as a plain stat and under Drawback, and
 * the sign of the effect value decides which side matches. Caption helpers pick the language from
 * a flag.
 */
using System;

namespace RoR2FirstMod.Relics
{
    internal static class RelicFilter
    {
        /// <summary>
        /// The specific groups in a fixed order. All is not listed because Matches, MatchesGroup,
        /// GroupCaption and TagCaption treat All (or a null tag) as "no restriction" rather than as
        /// a real group.
        /// </summary>
        internal static readonly RelicFilterGroup[] Groups =
        {
            RelicFilterGroup.BasicStats, RelicFilterGroup.Skill, RelicFilterGroup.OnHit,
            RelicFilterGroup.OnKill, RelicFilterGroup.Timed, RelicFilterGroup.Conditional,
            RelicFilterGroup.DroneSummon, RelicFilterGroup.StartItem, RelicFilterGroup.Equipment,
            RelicFilterGroup.Special, RelicFilterGroup.Summon, RelicFilterGroup.Drawback
        };

        /// <summary>
        /// Each row binds one group to one stat kind. RequireNegative is true only in the four
        /// Drawback rows, so DamagePct, HealthPct, MoveSpeedPct and GoldGainPct each have a
        /// positive row under BasicStats and a negative row under Drawback. MatchesGroup scans
        /// these rows in order and stops at the first hit, so row order affects speed but not
        /// results. The ja and en strings are what TagCaption returns. Adding a Drawback row for a
        /// new kind also requires adding that kind to IsDrawbackKind, or a negative value would
        /// still match its positive row.
        /// </summary>
        internal static readonly RelicFilterTag[] Tags =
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
            Tag(RelicFilterGroup.BasicStats, RelicStatKind.DamagePerDebuffType, false,
                "敵のデバフの種類数ごとに与ダメージ増加", "Damage per enemy debuff type"),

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
            Tag(RelicFilterGroup.Drawback, RelicStatKind.GoldGainPct, true, "取得ゴールド量減少", "Gold gained down")
        };

        /// <summary>
        /// The kinds whose sign splits them between a positive tag and a Drawback tag. This list
        /// must match the RequireNegative rows in Tags. HasDrawback and the positive branch of
        /// MatchesTag both rely on it, so a kind left out here is never reported as a drawback and
        /// matches its positive tag at any sign.
        /// </summary>
        internal static bool IsDrawbackKind(RelicStatKind kind)
        {
            return kind == RelicStatKind.DamagePct || kind == RelicStatKind.HealthPct
                || kind == RelicStatKind.MoveSpeedPct || kind == RelicStatKind.GoldGainPct;
        }

        /// <summary>
        /// True as soon as one effect has a drawback kind with a strictly negative value. A value
        /// of exactly 0 is not a drawback. A negative value of any other kind is ignored. Example:
        /// effects {Crit -5, MoveSpeedPct 0} give false, while adding {DamagePct -10} gives true. A
        /// null relic or a null effect list counts as having no drawback.
        /// </summary>
        internal static bool HasDrawback(RelicInfo relic)
        {
            if (relic == null || relic.Effects == null)
            {
                return false;
            }
            foreach (RelicEffect effect in relic.Effects)
            {
                if (IsDrawbackKind(effect.Kind) && effect.Value < 0f)
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Relics whose display name contains the fixed marker text, compared ignoring case, are
        /// kept out of every specific group by Matches but still appear under All. A null relic or
        /// an empty or null name is never uncategorized.
        /// </summary>
        internal static bool IsUncategorized(RelicInfo relic)
        {
            return relic != null && !string.IsNullOrEmpty(relic.DisplayName)
                && relic.DisplayName.IndexOf("testreign", StringComparison.OrdinalIgnoreCase) >= 0;
        }

        /// <summary>
        /// Each criterion is optional: a null rank, a null hasDrawback, group All and a null tag
        /// each mean "don't filter on this". Every criterion that is given must pass. Group and tag
        /// are checked independently, so a tag from a different group than the selected one yields
        /// only relics satisfying both. Example: rank null, hasDrawback false, group OnHit and tag
        /// null keeps relics that have no negative drawback value and at least one effect matching
        /// an OnHit row. A null relic always fails.
        /// </summary>
        internal static bool Matches(RelicInfo relic, RelicRank? rank, bool? hasDrawback, RelicFilterGroup group, RelicFilterTag tag)
        {
            if (relic == null)
            {
                return false;
            }
            if (rank.HasValue && relic.Rank != rank.Value)
            {
                return false;
            }
            // hasDrawback true keeps only relics with a negative drawback effect. False keeps only
            // relics without one.
            if (hasDrawback.HasValue && HasDrawback(relic) != hasDrawback.Value)
            {
                return false;
            }
            if (group != RelicFilterGroup.All)
            {
                // The uncategorized check is applied here, not in MatchesGroup. A marked relic is
                // rejected from a specific group even when its effects fit that group, and calling
                // MatchesGroup directly would not reject it.
                if (IsUncategorized(relic) || !MatchesGroup(relic, group))
                {
                    return false;
                }
            }
            if (tag != null && !MatchesTag(relic, tag))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Derives group membership by trying every Tags row of that group against the relic. The
        /// cost is the number of rows times the number of effects for each call. When Matches calls
        /// this for one relic, the tag checks are repeated from scratch.
        /// </summary>
        internal static bool MatchesGroup(RelicInfo relic, RelicFilterGroup group)
        {
            if (group == RelicFilterGroup.All)
            {
                return true;
            }
            // Rows of other groups are skipped by the Group comparison. The first row of the group
            // that MatchesTag accepts ends the scan.
            foreach (RelicFilterTag tag in Tags)
            {
                if (tag.Group == group && MatchesTag(relic, tag))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Looks for any effect of the tag's kind that falls on the tag's side of the sign rule.
        /// Effects of other kinds are skipped, and a mismatched sign only skips that effect, so the
        /// scan continues. Example: a relic with HealthPct +10 and HealthPct -20 matches both
        /// "Health" and the Drawback "Health" row. A relic with only HealthPct -20 matches only the
        /// Drawback row. A null relic, a null tag or a null effect list never matches.
        /// </summary>
        internal static bool MatchesTag(RelicInfo relic, RelicFilterTag tag)
        {
            if (relic == null || tag == null || relic.Effects == null)
            {
                return false;
            }
            foreach (RelicEffect effect in relic.Effects)
            {
                if (effect.Kind != tag.Kind)
                {
                    continue;
                }
                // Drawback rows accept only strictly negative values, the same test HasDrawback
                // uses.
                if (tag.RequireNegative)
                {
                    if (effect.Value < 0f)
                    {
                        return true;
                    }
                }
                else if (IsDrawbackKind(effect.Kind))
                {
                    // Positive rows of drawback kinds accept zero and above. Every value of these
                    // kinds therefore lands on exactly one side: 0 counts as positive, and -0.1
                    // counts as a drawback.
                    if (effect.Value >= 0f)
                    {
                        return true;
                    }
                }
                else
                {
                    // Kinds outside IsDrawbackKind match at any sign, including negative values.
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null-free lookup: All gets its own caption, and the switch default serves Drawback.
        /// Any group without an explicit case, Drawback included, receives the drawback caption. A
        /// newly added group therefore needs its own case in both the Japanese and the English
        /// switch.
        /// </summary>
        internal static string GroupCaption(RelicFilterGroup group, bool japanese)
        {
            if (group == RelicFilterGroup.All)
            {
                return japanese ? "すべて" : "All";
            }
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
        /// Every rank without its own case, not only the normal rank, falls to the default caption.
        /// The Japanese and English switches must list the same ranks.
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
        /// Reports whether choosing this tag could show anything. A catalog relic must both match
        /// the tag and be unlocked according to RelicUnlockSave, so tags whose relics are all still
        /// locked report false. The &amp;&amp; short-circuits: MatchesTag rejects null catalog
        /// entries before relic.Id is read. A null tag or a null catalog returns false without
        /// scanning.
        /// </summary>
        internal static bool TagExistsInCatalog(RelicFilterTag tag)
        {
            if (tag == null || RelicCatalog.All == null)
            {
                return false;
            }
            foreach (RelicInfo relic in RelicCatalog.All)
            {
                if (MatchesTag(relic, tag) && RoR2FirstMod.RelicProgress.RelicUnlockSave.IsUnlocked(relic.Id))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// A null tag means "no tag filter" and shares the All caption used by GroupCaption.
        /// Otherwise the stored caption for the requested language is returned as is.
        /// </summary>
        internal static string TagCaption(RelicFilterTag tag, bool japanese)
        {
            if (tag == null)
            {
                return japanese ? "すべて" : "All";
            }
            return japanese ? tag.Ja : tag.En;
        }

        /// <summary>
        /// Builds one table row. The only purpose is to keep each entry in Tags on a single call.
        /// </summary>
        private static RelicFilterTag Tag(RelicFilterGroup group, RelicStatKind kind, bool negative, string ja, string en)
        {
            return new RelicFilterTag { Group = group, Kind = kind, RequireNegative = negative, Ja = ja, En = en };
        }
    }
}
