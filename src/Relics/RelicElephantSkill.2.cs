/*
 * Adds a secondary skill that, once activated, grants the user a timed elephant armor buff.
 * Register builds the SkillDef with the shared helper, and RelicElephantFireState applies the buff
 * on the server, then returns to the main state shortly after.
 */
using RoR2;
using UnityEngine;

namespace RoR2FirstMod.Relics
{
internal static class RelicElephantSkill
{
    internal const float CooldownSeconds = 9f;

    internal static RoR2.Skills.SkillDef Skill { get; private set; }

    internal static void Register()
    {
        bool ok;
        // If this registration fails, Skill stays null and no SkillDef is created.
        var state = R2API.ContentAddition.AddEntityState<RelicElephantFireState>(out ok);
        if (!ok) {
            Plugin.Log?.LogError("調整版ヒスイの象の EntityState 登録に失敗しました。");
            return;
        }

        Skill = RelicSecondaryReplace.CreateSecondarySkill(
            "TICK_RelicElephant",
            "TICK_RELIC_ELEPHANT_NAME",
            "TICK_RELIC_ELEPHANT_DESC",
            state,
            CooldownSeconds,
            LoadIcon(),
            canceledFromSprinting: false);

        if (!R2API.ContentAddition.AddSkillDef(Skill))
            Plugin.Log?.LogError("調整版ヒスイの象の SkillDef 登録に失敗しました。");
    }

    internal static bool OwnsReplacement(CharacterBody body)
        => RelicSecondaryReplace.ChosenKind(body) == RelicStatKind.ReplaceSecondaryElephant;

    /// <summary>
    /// The buff length comes from the relic's first effect value, with 5 seconds passed as the
    /// default.
    /// </summary>
    internal static float Duration(CharacterBody body)
        => RelicSecondaryReplace.FirstEffectValue(body, RelicStatKind.ReplaceSecondaryElephant, 5f);

    static Sprite LoadIcon()
        => RelicSecondaryReplace.IconFor(RelicStatKind.ReplaceSecondaryElephant);
}

public class RelicElephantFireState : EntityStates.BaseSkillState
{
    public static float duration = 0.2f;

    public override void OnEnter()
    {
        base.OnEnter();
        // Timed buffs are added only on the server, and only when a body exists.
        if (UnityEngine.Networking.NetworkServer.active && characterBody)
            characterBody.AddTimedBuff(RoR2.RoR2Content.Buffs.ElephantArmorBoost, RelicElephantSkill.Duration(characterBody));
    }

    public override void FixedUpdate()
    {
        base.FixedUpdate();
        if (isAuthority && fixedAge >= duration)
            outer.SetNextStateToMain();
    }

    /// <summary>
    /// Any priority lets other states interrupt this one, unlike the egg skill, which can only be
    /// stopped by death.
    /// </summary>
    public override EntityStates.InterruptPriority GetMinimumInterruptPriority()
        => EntityStates.InterruptPriority.Any;
}
}
