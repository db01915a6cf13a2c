/*
 * Declares RelicEffect, an immutable value pairing a relic stat kind with a number and a string
 * code; the tracker reads Kind and Value.
 */
using System;
using RoR2;
using RoR2.Artifacts;
using UnityEngine;
using Sprite = UnityEngine.Sprite;
using Object = UnityEngine.Object;

namespace RoR2FirstMod.Relics
{
    /// <summary>レリックの静的効果 (種類・値・コード)。</summary>
    internal readonly struct RelicEffect
    {
        internal RelicEffect(RelicStatKind kind, float value, string code) { Kind = kind; Value = value; Code = code; }
        internal RelicStatKind Kind { get; }
        internal float Value { get; }
        internal string Code { get; }
    }
}
