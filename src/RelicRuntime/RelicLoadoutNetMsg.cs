/*
 * Carries a relic loadout as one packed string through Unity networking messages, writing an empty
 * string whenever Packed is null.
 */
using R2API;
using RoR2;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.RelicRuntime;

public sealed class RelicLoadoutNetMsg : MessageBase
{
    public string Packed;
    public override void Serialize(NetworkWriter writer)
    {
        writer.Write(Packed ?? "");
    }

    public override void Deserialize(NetworkReader reader)
    {
        Packed = reader.ReadString();
    }
}
