/*
 * Captures the current character-select state (survivor, per-slot skill variants, skin and the
 * three selected relic ids) into a MySetSlotData, and replays such a snapshot through a coroutine.
 * Both directions resolve the local user and survivor through the same fallbacks. A survivor is
 * stored under the key from SurvivorKey and found again by FindSurvivor, and skill slots are
 * matched by index against the body prefab's skill slots. Portrait builds and caches sprites from
 * body portrait textures. The two CollectLoadoutIcons overloads fill a caller-owned list with
 * skill and skin icons, either from a live Loadout or from a saved snapshot.
 */
using System.Collections;
using System.Collections.Generic;
using RoR2;
using RoR2.UI;
using RoR2FirstMod.RelicLoadout;
using RoR2FirstMod.RelicProgress;
using RoR2FirstMod.Relics;
using UnityEngine;
using UnityEngine.EventSystems;

namespace RoR2FirstMod.RelicUI
{
    // Shared lookups for survivor, loadout and icons used by the character-select screens.
    internal static class MySetSnapshot
    {
        /// <summary>
        /// Keyed by the portrait texture's instance id; entries are never removed, and a cached
        /// sprite that Unity reports as destroyed is rebuilt on the next request.
        /// </summary>
        private static readonly Dictionary<int, Sprite> PortraitCache = new Dictionary<int, Sprite>();

        // The controller's own user, else the event system's user, else the first local user.
        internal static LocalUser ResolveLocalUser(CharacterSelectController css)
        {
            // Unity's overloaded bool check treats a destroyed controller like null, so a
            // torn-down screen falls through to the other sources.
            if (css && css.localUser != null)
                return css.localUser;
            MPEventSystem eventSystem = EventSystem.current as MPEventSystem;
            if (eventSystem != null && eventSystem.localUser != null)
                return eventSystem.localUser;
            return LocalUserManager.GetFirstLocalUser();
        }

        /// <summary>
        /// Prefers the survivor currently shown on the controller, otherwise the network user's
        /// stored survivor preference, and returns null when no network user is found.
        /// </summary>
        internal static SurvivorDef CurrentSurvivor(CharacterSelectController css)
        {
            if (css && css.currentSurvivorDef)
                return css.currentSurvivorDef;
            NetworkUser networkUser = ResolveLocalUser(css)?.currentNetworkUser;
            if (!networkUser)
                return null;
            return networkUser.GetSurvivorPreference();
        }

        /// <summary>
        /// Returns a fresh copy of the profile's loadout, so callers can read or edit it without
        /// touching the profile; returns null when there is no user or profile.
        /// </summary>
        internal static Loadout CurrentLoadout(CharacterSelectController css, LocalUser localUser)
        {
            if (localUser?.userProfile == null)
                return null;
            Loadout loadout = new Loadout();
            localUser.userProfile.CopyLoadout(loadout);
            return loadout;
        }

        /// <summary>
        /// Returns null when no survivor can be resolved. Skill variants are read per slot index of
        /// the survivor's body prefab. If there is no loadout or the body index is None, the array
        /// keeps its length but holds zeros and the skin index stays 0. Missing relic selections
        /// become empty strings rather than null.
        /// </summary>
        internal static MySetSlotData Capture(CharacterSelectController css)
        {
            SurvivorDef survivor = CurrentSurvivor(css);
            if (!survivor)
                return null;
            LocalUser localUser = ResolveLocalUser(css);
            Loadout loadout = CurrentLoadout(css, localUser);
            BodyIndex bodyIndex = SurvivorCatalog.GetBodyIndexFromSurvivorIndex(survivor.survivorIndex);

            uint[] skillVariants;
            uint skinIndex = 0u;
            GenericSkill[] skillSlots = BodyCatalog.GetBodyPrefabSkillSlots(bodyIndex);
            // The array is sized to the body's slot count, so four slots give a four-element array
            // and an unknown body gives an empty one.
            skillVariants = new uint[skillSlots != null ? skillSlots.Length : 0];
            if (loadout != null && loadout.bodyLoadoutManager != null && bodyIndex != BodyIndex.None)
            {
                for (int i = 0; i < skillVariants.Length; i++)
                    skillVariants[i] = loadout.bodyLoadoutManager.GetSkillVariant(bodyIndex, i);
                skinIndex = loadout.bodyLoadoutManager.GetSkinIndex(bodyIndex);
            }

            return new MySetSlotData
            {
                filled = true,
                survivorName = SurvivorKey(survivor),
                skillVariants = skillVariants,
                skinIndex = skinIndex,
                lightId = RelicLoadoutState.GetSelected(RelicCategory.Light) ?? "",
                rainId = RelicLoadoutState.GetSelected(RelicCategory.Rain) ?? "",
                seedId = RelicLoadoutState.GetSelected(RelicCategory.Seed) ?? ""
            };
        }

        /// <summary>
        /// Coroutine for the caller to start. It stops without changes when the input is missing or
        /// unfilled, when the survivor or user cannot be resolved, or when the pre-game controller
        /// forbids switching characters. Otherwise it selects the survivor through the carousel,
        /// waits, then writes the saved loadout and relics.
        /// </summary>
        internal static IEnumerator Apply(CharacterSelectController css, MySetSlotData data)
        {
            if (css == null || data == null || !data.filled)
                yield break;
            SurvivorDef survivor = FindSurvivor(data.survivorName);
            LocalUser localUser = ResolveLocalUser(css);
            if (!survivor || localUser == null)
            {
                Plugin.Log.LogWarning("マイセットのキャラクターを適用できませんでした。");
                yield break;
            }
            if (PreGameController.instance && !PreGameController.instance.IsCharacterSwitchingCurrentlyAllowed())
            {
                Plugin.Log.LogWarning("いまはキャラクターを切り替えられません。");
                yield break;
            }

            // The search includes inactive children; without a carousel the survivor is not
            // switched, but the loadout overlay and relics are still applied.
            CharacterSelectBarController carousel = css.GetComponentInChildren<CharacterSelectBarController>(true);
            if (carousel)
            {
                carousel.PickIconBySurvivorDef(survivor);
                css.SetSurvivorInfoPanelActive(true);
            }
            // Resumes two frames later, so the loadout below is copied only after the carousel
            // pick has had those frames to run.
            yield return null;
            yield return null;

            // Overlay the saved skill variants and skin onto the profile's loadout.
            if (localUser.userProfile != null)
            {
                Loadout loadout = new Loadout();
                localUser.userProfile.CopyLoadout(loadout);
                BodyIndex bodyIndex = SurvivorCatalog.GetBodyIndexFromSurvivorIndex(survivor.survivorIndex);
                if (loadout.bodyLoadoutManager != null && bodyIndex != BodyIndex.None)
                {
                    GenericSkill[] skillSlots = BodyCatalog.GetBodyPrefabSkillSlots(bodyIndex);
                    // Only slots present on both sides are written: a body with four slots and a
                    // snapshot with three variants updates slots 0 to 2 and leaves slot 3 as it is
                    // in the profile.
                    int count = Mathf.Min(skillSlots != null ? skillSlots.Length : 0, data.skillVariants != null ? data.skillVariants.Length : 0);
                    for (int i = 0; i < count; i++)
                        loadout.bodyLoadoutManager.SetSkillVariant(bodyIndex, i, data.skillVariants[i]);
                    loadout.bodyLoadoutManager.SetSkinIndex(bodyIndex, data.skinIndex);
                }
                // The profile changes only here, by storing the whole edited copy.
                localUser.userProfile.SetLoadout(loadout);
            }

            // Relics are applied even when the user has no profile and the loadout step is
            // skipped.
            RelicLoadoutState.ApplyIds(data.lightId, data.rainId, data.seedId);
        }

        /// <summary>
        /// Compares the stored name against each survivor's key, cached name and body prefab object
        /// name in catalog order, and returns the first survivor that matches any of them.
        /// </summary>
        internal static SurvivorDef FindSurvivor(string name)
        {
            if (string.IsNullOrEmpty(name))
                return null;
            foreach (SurvivorDef s in SurvivorCatalog.orderedSurvivorDefs)
            {
                if (!s)
                    continue;
                if (SurvivorKey(s) == name || s.cachedName == name)
                    return s;
                if (s.bodyPrefab && s.bodyPrefab.name == name)
                    return s;
            }
            return null;
        }

        /// <summary>
        /// Produces the name saved in a snapshot: the cached name when set, else the body prefab's
        /// object name; an empty string for a missing survivor.
        /// </summary>
        internal static string SurvivorKey(SurvivorDef survivor)
        {
            if (!survivor)
                return "";
            if (!string.IsNullOrEmpty(survivor.cachedName))
                return survivor.cachedName;
            return survivor.bodyPrefab ? survivor.bodyPrefab.name : survivor.cachedName;
        }

        /// <summary>
        /// Returns null when the survivor has no body, the body has no portrait, or the portrait is
        /// not a Texture2D. The sprite covers the whole texture with a centred pivot and 100 pixels
        /// per unit.
        /// </summary>
        internal static Sprite Portrait(SurvivorDef survivor)
        {
            Texture portrait = null;
            if (survivor && survivor.bodyPrefab)
            {
                CharacterBody body = survivor.bodyPrefab.GetComponent<CharacterBody>();
                if (body)
                    portrait = body.portraitIcon;
            }
            if (!portrait)
                return null;
            int key = portrait.GetInstanceID();
            if (PortraitCache.TryGetValue(key, out Sprite cached) && cached)
                return cached;
            if (!(portrait is Texture2D tex))
                return null;
            Sprite sprite = Sprite.Create(
                tex,
                new Rect(0f, 0f, tex.width, tex.height),
                new Vector2(0.5f, 0.5f),
                100f);
            PortraitCache[key] = sprite;
            return sprite;
        }

        // Icons for a loadout: each skill slot's active variant icon, then the body skin icon.
        internal static void CollectLoadoutIcons(SurvivorDef survivor, Loadout loadout, List<Sprite> dest)
        {
            // The list is cleared first, so on any early return the caller gets an empty list.
            dest.Clear();
            if (!survivor)
                return;
            BodyIndex bodyIndex = SurvivorCatalog.GetBodyIndexFromSurvivorIndex(survivor.survivorIndex);
            GenericSkill[] skillSlots = BodyCatalog.GetBodyPrefabSkillSlots(bodyIndex);
            // When no slots or loadout are available, the skill part is skipped entirely and adds
            // no placeholders.
            if (skillSlots != null && loadout != null && loadout.bodyLoadoutManager != null && bodyIndex != BodyIndex.None)
            {
                for (int i = 0; i < skillSlots.Length; i++)
                {
                    GenericSkill slot = skillSlots[i];
                    if (!slot || slot.skillFamily == null || slot.skillFamily.variants == null)
                    {
                        // A null entry keeps positions aligned with slot indices, so entry i stays
                        // slot i's icon.
                        dest.Add(null);
                        continue;
                    }
                    uint variantIndex = loadout.bodyLoadoutManager.GetSkillVariant(bodyIndex, i);
                    // A stored variant past the end of the family, such as index 3 in a
                    // three-variant family, yields null instead of indexing out of range.
                    if (variantIndex >= slot.skillFamily.variants.Length)
                    {
                        dest.Add(null);
                        continue;
                    }
                    RoR2.Skills.SkillDef skillDef = slot.skillFamily.variants[variantIndex].skillDef;
                    dest.Add(skillDef ? skillDef.icon : null);
                }
            }
            SkinDef[] skins = SkinCatalog.GetBodySkinDefs(bodyIndex);
            if (skins != null && skins.Length > 0 && loadout != null && loadout.bodyLoadoutManager != null && bodyIndex != BodyIndex.None)
            {
                uint skinIndex = loadout.bodyLoadoutManager.GetSkinIndex(bodyIndex);
                // The skin icon is appended only when the index is valid, so the list may end
                // right after the skill icons.
                if (skinIndex < skins.Length && skins[skinIndex])
                    dest.Add(skins[skinIndex].icon);
            }
        }

        // Same, but from a captured loadout (no profile needed).
        internal static void CollectLoadoutIcons(MySetSlotData data, List<Sprite> dest)
        {
            dest.Clear();
            SurvivorDef survivor = FindSurvivor(data != null ? data.survivorName : null);
            if (!survivor || data == null)
                return;
            BodyIndex bodyIndex = SurvivorCatalog.GetBodyIndexFromSurvivorIndex(survivor.survivorIndex);
            GenericSkill[] skillSlots = BodyCatalog.GetBodyPrefabSkillSlots(bodyIndex);
            if (skillSlots != null)
            {
                for (int i = 0; i < skillSlots.Length; i++)
                {
                    GenericSkill slot = skillSlots[i];
                    // Slots beyond the snapshot's array fall back to variant 0, so a three-element
                    // array on a four-slot body shows the first variant for slot 3.
                    uint variantIndex = data.skillVariants != null && i < data.skillVariants.Length ? data.skillVariants[i] : 0u;
                    if (!slot || slot.skillFamily == null || slot.skillFamily.variants == null || variantIndex >= slot.skillFamily.variants.Length)
                    {
                        dest.Add(null);
                        continue;
                    }
                    RoR2.Skills.SkillDef skillDef = slot.skillFamily.variants[variantIndex].skillDef;
                    dest.Add(skillDef ? skillDef.icon : null);
                }
            }
            SkinDef[] skins = SkinCatalog.GetBodySkinDefs(bodyIndex);
            // The stored skin index is checked directly against the body's skins, and the uint
            // cast keeps the comparison unsigned.
            if (skins != null && skins.Length > 0 && data.skinIndex < (uint)skins.Length && skins[data.skinIndex])
                dest.Add(skins[data.skinIndex].icon);
        }
    }
}
