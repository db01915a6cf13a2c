// Stand-in for the game's own content loading: makes and registers the vanilla defs that the content classes hold.
using System;
using System.Reflection;
using UnityEngine;

namespace RoR2
{
    /// <summary>
    /// Fills every def field of the content classes (RoR2Content.Buffs, DLC1Content.Items, ...) with a
    /// registered def named after the field, once, before any catalog is read, and links the elite
    /// aspects (elite, its equipment and that equipment's passive buff).
    /// </summary>
    internal static class VanillaContent
    {
        private static bool loaded;

        private static readonly Type[] ContentClasses =
        {
            typeof(RoR2Content.Buffs), typeof(RoR2Content.Items), typeof(RoR2Content.Equipment),
            typeof(DLC1Content.Buffs), typeof(DLC1Content.Items), typeof(DLC1Content.Equipment), typeof(DLC1Content.Elites),
            typeof(DLC2Content.Buffs), typeof(DLC2Content.Items), typeof(DLC2Content.Equipment),
            typeof(DLC3Content.Buffs), typeof(DLC3Content.Equipment),
        };

        internal static void EnsureLoaded()
        {
            if (loaded) return;
            loaded = true;
            foreach (Type type in ContentClasses)
                foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.Static))
                    if (field.GetValue(null) == null) field.SetValue(null, Make(field.FieldType, field.Name));

            DotController.CreateDotDefs();

            // The game's buffs that no content field holds; the mod finds them by name in the catalog.
            foreach (string name in new[] { "bdParrying", "bdMissedParry", "bdSureProc" })
                Make<BuffDef>(name);
            // The Stygian elite, which no content field holds either: its aspect, and the item that marks the ghosts it raises.
            Aspect(Make<EquipmentDef>("EliteDeathEquipment"), Make<BuffDef>("bdEliteDeath"), null);
            Make<ItemDef>("EliteDeathGhost");
            // The void fog's buffs, which the mod loads by address: the loaded asset is the registered def, as in the game.
            foreach (string name in new[] { "bdVoidFogMild", "bdVoidFogStrong" })
                HostStandIn.BlankAssets.Set("RoR2/Base/Common/" + name + ".asset", Make<BuffDef>(name));
            // The one vanilla item held here that a chest's drop table draws, with the game's tier.
            RoR2Content.Items.ExtraLife.tier = ItemTier.Tier3;

            foreach (BuffDef debuff in new[] { RoR2Content.Buffs.BeetleJuice, RoR2Content.Buffs.ClayGoo, RoR2Content.Buffs.Cripple,
                RoR2Content.Buffs.DeathMark, RoR2Content.Buffs.HealingDisabled, RoR2Content.Buffs.MercExpose, RoR2Content.Buffs.Slow50,
                RoR2Content.Buffs.Slow60, RoR2Content.Buffs.Slow80, RoR2Content.Buffs.Weak, DLC2Content.Buffs.lunarruin, DLC3Content.Buffs.NanoBug })
                debuff.isDebuff = true;
            foreach (BuffDef stacking in new[] { DLC2Content.Buffs.lunarruin, DLC3Content.Buffs.NanoBug })
                stacking.canStack = true;

            Aspect(RoR2Content.Equipment.AffixRed, RoR2Content.Buffs.AffixRed, null);
            Aspect(RoR2Content.Equipment.AffixWhite, RoR2Content.Buffs.AffixWhite, null);
            Aspect(RoR2Content.Equipment.AffixBlue, RoR2Content.Buffs.AffixBlue, null);
            Aspect(RoR2Content.Equipment.AffixPoison, RoR2Content.Buffs.AffixPoison, null);
            Aspect(RoR2Content.Equipment.AffixHaunted, RoR2Content.Buffs.AffixHaunted, null);
            Aspect(RoR2Content.Equipment.AffixLunar, RoR2Content.Buffs.AffixLunar, null);
            Aspect(Make<EquipmentDef>("EliteEarthEquipment"), DLC1Content.Buffs.EliteEarth, DLC1Content.Elites.Earth);
            Aspect(DLC1Content.Equipment.EliteVoidEquipment, DLC1Content.Buffs.EliteVoid, DLC1Content.Elites.Void);
            Aspect(DLC2Content.Equipment.EliteAurelioniteEquipment, DLC2Content.Buffs.EliteAurelionite, null);
            Aspect(DLC2Content.Equipment.EliteBeadEquipment, DLC2Content.Buffs.EliteBead, null);
            Aspect(DLC3Content.Equipment.EliteCollectiveEquipment, DLC3Content.Buffs.EliteCollective, null);
        }

        private static T Make<T>(string name) where T : ScriptableObject => (T)Make(typeof(T), name);

        private static ScriptableObject Make(Type type, string name)
        {
            ScriptableObject def = ScriptableObject.CreateInstance(type);
            def.name = name;
            switch (def)
            {
                case BuffDef b: BuffCatalog.Register(b); break;
                case ItemDef i: ItemCatalog.Register(i); break;
                case EquipmentDef e: EquipmentCatalog.Register(e); break;
                case EliteDef el: EliteCatalog.Register(el); break;
            }
            return def;
        }

        /// <summary>Links an elite aspect: the elite (made here when no content field holds it) wears the equipment, which carries the buff.</summary>
        private static void Aspect(EquipmentDef equipment, BuffDef buff, EliteDef elite)
        {
            elite = elite ?? Make<EliteDef>(equipment.name + "Elite");
            elite.eliteEquipmentDef = equipment;
            equipment.passiveBuffDef = buff;
            buff.eliteDef = elite;
        }
    }
}
