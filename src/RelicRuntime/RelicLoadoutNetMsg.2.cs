/*
 * Defines a network message that carries one packed string, written as an empty string when null
 * and read back as sent.
 */
using RoR2;
using RoR2.Skills;
using RoR2FirstMod.Relics;
using UnityEngine;
using UnityEngine.Networking;

namespace RoR2FirstMod.RelicRuntime
{
    public sealed class RelicLoadoutNetMsg : MessageBase
    {
        public string Packed;

        public override void Serialize(NetworkWriter writer) => writer.Write(Packed ?? "");

        public override void Deserialize(NetworkReader reader) => Packed = reader.ReadString();
    }
}
