/*
 * Exercises the character select screen end to end: relic panel layout, category slots and
 * filters, choosing and saving relics, My Sets slots and the icon size setting. Each test opens a
 * fresh screen with OpenCharacterSelect, finds controls by their visible labels or hierarchy
 * paths, clicks them through onClick.Invoke and reads the results back from RelicLoadoutState, the
 * save files and the list's row texts. SaveState wraps the tests that write saves, so unlocks and
 * My Sets written by one test are undone before the next. Ranger and Brawler are built once and
 * registered in the catalogs for every test.
 */
using System;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using HostStandIn;
using RoR2;
using RoR2.Skills;
using RoR2.UI;
using RoR2FirstMod.RelicLoadout;
using RoR2FirstMod.RelicProgress;
using RoR2FirstMod.Relics;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

namespace RoR2FirstMod.Tests
{
    /// <summary>
    /// Character select: the relic screen, choosing relics and My Sets, on the stand-in screen that
    /// the mod's Awake hook dresses. The survivors come from the stand-in's catalogs.
    /// </summary>
    [Collection("Mod")]
    public class CharacterSelectTests
    {
        /// <summary>
        /// Built in static initializers, so both survivors are registered once and shared by every
        /// test in the class.
        /// </summary>
        private static readonly SurvivorDef Ranger = Survivor("CsTestRanger");
        private static readonly SurvivorDef Brawler = Survivor("CsTestBrawler");

        [Fact]
        public void TheRelicsButtonLeftOfReadyOpensThePanelWhoseSlotsSwitchCategoryAndWhoseFiltersNarrowTheList()
        {
            // SaveState puts the relic and My Sets saves back when the test ends, so the unlocks
            // below don't carry into other tests.
            using var saves = new SaveState();
            // A Powerful and a Unique Light relic are unlocked so the rank filter below has
            // something to narrow.
            RelicInfo powerful = Unlock(RelicCategory.Light, r => r.Rank == RelicRank.Powerful);
            Unlock(RelicCategory.Light, r => r.Rank == RelicRank.Unique);
            CharacterSelectController css = OpenCharacterSelect();
            PickSurvivor(css, Ranger);

            Button open = ButtonLabelled(css.gameObject, "Relics");
            // With the corner order of Corners, ready[0].x - button[3].x is the gap from the
            // button's right edge to Ready's left edge, which must be 1 to 16 units.
            Vector3[] button = Corners(open), ready = Corners(css.readyButton);
            Assert.InRange(ready[0].x - button[3].x, 1f, 16f);
            // Bottom plus top y is twice each vertical centre, so this checks that both buttons
            // are centred at the same height, to one decimal place.
            Assert.Equal(ready[0].y + ready[1].y, button[0].y + button[1].y, 1);

            open.onClick.Invoke();
            GameObject panel = Panel("RelicSelectOverlay");
            Button[] slots = panel.transform.Find("EquippedDetail").GetComponentsInChildren<Button>();
            // EquippedDetail holds three slot buttons, one per category; slot 0 is Light and slot
            // 1 is Rain, as the switches below show.
            Assert.Equal(3, slots.Length);
            Assert.Equal(4, panel.transform.Find("EquippedDetail/IconRow").GetComponentsInChildren<Image>().Count(i => i.enabled && i.sprite));
            // With no slot clicked the list opens on Light, showing each unlocked Light relic's
            // first effect line.
            Assert.Equal(Lines(UnlockedIn(RelicCategory.Light)), Listed(panel));

            slots[1].onClick.Invoke();
            Assert.Equal(Lines(UnlockedIn(RelicCategory.Rain)), Listed(panel));
            slots[0].onClick.Invoke();
            // Back on Light, the パワフル filter leaves only the Powerful relic unlocked above.
            ButtonLabelled(panel, "パワフル").onClick.Invoke();
            Assert.Equal(Lines(powerful), Listed(panel));
        }

        [Fact]
        public void GroupAndDetailNarrowTheListAndReignLocksThemUntilItIsPickedAgain()
        {
            using var saves = new SaveState();
            // Unlocks a Light relic without a DamagePct effect and a Reign one, so the
            // damage-filtered list and the レイン list differ from the full one.
            Unlock(RelicCategory.Light, r => r.Effects.All(e => e.Kind != RelicStatKind.DamagePct));
            Unlock(RelicCategory.Light, r => r.Rank == RelicRank.Reign);
            RelicInfo[] light = UnlockedIn(RelicCategory.Light);
            // Expected result of the group and detail filters: unlocked Light relics with a
            // DamagePct effect of zero or more.
            string[] damage = Lines(light.Where(r => r.Effects.Any(e => e.Kind == RelicStatKind.DamagePct && e.Value >= 0f)).ToArray());
            CharacterSelectController css = OpenCharacterSelect();
            ButtonLabelled(css.gameObject, "Relics").onClick.Invoke();
            GameObject panel = Panel("RelicSelectOverlay");

            // Found with First before any menu opens; once a group is picked only the detail
            // button keeps the すべて label, so ButtonLabelled can then find that button by it.
            Button group = panel.GetComponentsInChildren<Button>().First(b => Labels(b).Contains("すべて"));
            group.onClick.Invoke();
            ButtonLabelled(panel, "基本ステータス系").onClick.Invoke();
            ButtonLabelled(panel, "すべて").onClick.Invoke();
            // The detail choice is looked up inside TagMenu, the menu the detail button opens.
            ButtonLabelled(panel.transform.Find("TagMenu").gameObject, "ベースダメージ").onClick.Invoke();
            Assert.Equal(damage, Listed(panel));

            // Picking レイン lists only the Reign relics, greys out the group button and shows its
            // label as すべて.
            ButtonLabelled(panel, "レイン").onClick.Invoke();
            Assert.Equal(Lines(light.Where(r => r.Rank == RelicRank.Reign).ToArray()), Listed(panel));
            Assert.False(group.interactable);
            Assert.Equal("すべて", Labels(group).Single());

            // Picking レイン again restores both the earlier group label and the damage-filtered
            // list.
            ButtonLabelled(panel, "レイン").onClick.Invoke();
            Assert.Equal(damage, Listed(panel));
            Assert.Equal("基本ステータス系", Labels(group).Single());
        }

        [Fact]
        public void ClickingARowChoosesOneUnlockedRelicPerCategorySavesTheChoiceAndTheNextStartRestoresIt()
        {
            using var saves = new SaveState();
            // Taken before anything is unlocked here; it stays locked, so TrySelect must refuse
            // it.
            RelicInfo locked = RelicCatalog.All.First(r => !RelicUnlockSave.IsUnlocked(r.Id));
            Unlock(RelicCategory.Light, r => r.Rank == RelicRank.Powerful);
            RelicInfo[] light = UnlockedIn(RelicCategory.Light), rain = UnlockedIn(RelicCategory.Rain);
            CharacterSelectController css = OpenCharacterSelect();
            ButtonLabelled(css.gameObject, "Relics").onClick.Invoke();
            GameObject panel = Panel("RelicSelectOverlay");
            Button[] slots = panel.transform.Find("EquippedDetail").GetComponentsInChildren<Button>();

            // The rows are taken to run in catalog order: clicking row 1 after row 0 leaves
            // light[1] chosen, since a category holds one relic.
            Rows(panel)[0].onClick.Invoke();
            Rows(panel)[1].onClick.Invoke();
            // Slot 1 switches the list to Rain before row 0 picks rain[0].
            slots[1].onClick.Invoke();
            Rows(panel)[0].onClick.Invoke();
            Assert.Equal((light[1].Id, rain[0].Id), (RelicLoadoutState.GetSelected(RelicCategory.Light), RelicLoadoutState.GetSelected(RelicCategory.Rain)));
            Assert.Equal(light[1].DisplayName, slots[0].transform.Find("Name").GetComponent<HGTextMeshProUGUI>().text);
            Assert.False(RelicLoadoutState.TrySelect(locked.Id));
            Assert.False(RelicLoadoutState.TrySelect("TICK_RELIC_NO_SUCH_ID"));

            // The save file must hold exactly the two chosen ids, compared in sorted order.
            string[] saved = JsonUtility.FromJson<RelicSaveData>(File.ReadAllText(RelicUnlockSave.FilePath)).lastSelectedIds;
            Assert.Equal(new[] { light[1].Id, rain[0].Id }.OrderBy(s => s), saved.OrderBy(s => s));
            // A locked id and an unknown id are added to the saved list, the in-memory choice is
            // cleared and the save reloaded; LoadLastSelection must restore only the two valid
            // relics.
            RelicUnlockSave.SetLastSelected(saved.Concat(new[] { locked.Id, "TICK_RELIC_NO_SUCH_ID" }).ToList());
            RelicLoadoutState.SelectedByCategory.Clear();
            RelicUnlockSave.Load();
            RelicLoadoutState.LoadLastSelection();
            Assert.Equal(new[] { light[1], rain[0] }, RelicLoadoutState.EquippedRelics.OrderBy(r => r.Category));

            // The list still shows Rain, so row 0 is rain[0], already chosen, and clicking it
            // clears the Rain choice.
            Rows(panel)[0].onClick.Invoke();
            Assert.Null(RelicLoadoutState.GetSelected(RelicCategory.Rain));
        }

        [Fact]
        public void MySetsSavesSurvivorSkillsSkinAndRelicsIntoASlotAndLoadsThemBackWhileSwitchingIsAllowedButNotFromAnEmptySlot()
        {
            using var saves = new SaveState();
            CharacterSelectController css = OpenCharacterSelect();
            // The steps below toggle characterSwitchingAllowed on this controller to decide
            // whether Load may switch survivors.
            PreGameController preGame = new GameObject("PreGame").AddComponent<PreGameController>();
            RelicInfo light = UnlockedIn(RelicCategory.Light)[0], rain = UnlockedIn(RelicCategory.Rain)[0];
            PickSurvivor(css, Ranger);
            SetLoadout(css, 1);
            // Light and Rain relics chosen and the third id empty; the slot stores that third id
            // as seedId.
            RelicLoadoutState.ApplyIds(light.Id, rain.Id, "");
            ButtonLabelled(css.gameObject, "My Sets").onClick.Invoke();
            GameObject panel = Panel("MySetOverlay");
            // The My Sets list offers 20 slots; My Set 3 is saved into index 2 of the file's
            // zero-based slots.
            Assert.Equal(20, panel.transform.Find("Viewport/Content").childCount);
            ButtonLabelled(panel, "My Set 3").onClick.Invoke();
            ButtonLabelled(panel, "Save").onClick.Invoke();

            MySetSlotData slot = JsonUtility.FromJson<MySetFile>(File.ReadAllText(MySetSave.FilePath)).slots[2];
            // Ranger's loadout choice 1 is saved as skin 1 and as variant 1 in both skill slots.
            Assert.Equal((true, "CsTestRanger", 1u, light.Id, rain.Id, ""), (slot.filled, slot.survivorName, slot.skinIndex, slot.lightId, slot.rainId, slot.seedId));
            Assert.Equal(new uint[] { 1, 1 }, slot.skillVariants);

            PickSurvivor(css, Brawler);
            // SetLoadout always writes Ranger's body, so choice 0 resets Ranger's skin and skills
            // while Brawler is shown.
            SetLoadout(css, 0);
            RelicLoadoutState.ApplyIds("", "", "");
            preGame.characterSwitchingAllowed = false;
            // With switching refused, Load must only log the warning: the survivor, Ranger's skin
            // and the empty relic set stay as they were.
            string log = Logged(() => { ButtonLabelled(panel, "Load").onClick.Invoke(); Host.Tick(0.1f); });
            Assert.Contains("[Warning: Relics_of_Reign] いまはキャラクターを切り替えられません。", log);
            Assert.Equal((Brawler, 0u, 0), (css.currentSurvivorDef, Profile(css).GetSkinIndex(RangerBody), RelicLoadoutState.EquippedRelics.Count));

            preGame.characterSwitchingAllowed = true;
            ButtonLabelled(panel, "Load").onClick.Invoke();
            // The survivor changes at once; Ranger's skin still reads 0 after one tick and skills
            // and skin read 1 after the second, so the loadout lands two frames after Load.
            Assert.Same(Ranger, css.currentSurvivorDef);
            Host.Tick();
            Assert.Equal(0u, Profile(css).GetSkinIndex(RangerBody));
            Host.Tick();
            Assert.Equal((1u, 1u, 1u), (Profile(css).GetSkillVariant(RangerBody, 0), Profile(css).GetSkillVariant(RangerBody, 1), Profile(css).GetSkinIndex(RangerBody)));
            Assert.Equal(new[] { light, rain }, RelicLoadoutState.EquippedRelics.OrderBy(r => r.Category));

            PickSurvivor(css, Brawler);
            // My Set 20 was never saved: loading it logs nothing and changes neither the survivor
            // nor the two equipped relics.
            ButtonLabelled(panel, "My Set 20").onClick.Invoke();
            Assert.Empty(Logged(() => { ButtonLabelled(panel, "Load").onClick.Invoke(); Host.Tick(0.1f); }));
            Assert.Equal((Brawler, 2), (css.currentSurvivorDef, RelicLoadoutState.EquippedRelics.Count));
        }

        [Theory]
        [InlineData(22f)]
        [InlineData(30f)]
        public void TheUnitSettingSizesTheRelicIconsOnBothScreens(float unit)
        {
            string path = Path.Combine(ModHost.ConfigDir, "unit-" + unit + ".cfg");
            // Invariant formatting keeps the number in the file independent of the current
            // culture.
            File.WriteAllText(path, FormattableString.Invariant($"[UI]\nUnit = {unit}\n"));
            // Binding a new file overwrites these static settings, so they are saved here and put
            // back in finally.
            var saved = (RelicModConfig.ActiveRelicList, RelicModConfig.DebugUnlockAll, RelicModConfig.DebugUnlockOnly, RelicModConfig.UiUnit);
            try
            {
                RelicModConfig.Bind(new ConfigFile(path, true));
                CharacterSelectController css = OpenCharacterSelect();
                ButtonLabelled(css.gameObject, "Relics").onClick.Invoke();
                Transform relics = Panel("RelicSelectOverlay").transform;
                ButtonLabelled(css.gameObject, "My Sets").onClick.Invoke();
                Transform mySets = Panel("MySetOverlay").transform;

                // Two icons on the relic panel and one on My Sets must each be three units square,
                // e.g. 66 by 66 for a unit of 22.
                foreach (Transform icon in new[] { relics.Find("EquippedDetail/IconRow/Icon0"), relics.Find("Viewport/Content/RelicRow/Body/Icon"), mySets.Find("CurrentDetail/IconRow/Icon0") })
                    Assert.Equal(new Vector2(unit * 3f, unit * 3f), ((RectTransform)icon).sizeDelta);
            }
            finally
            {
                (RelicModConfig.ActiveRelicList, RelicModConfig.DebugUnlockAll, RelicModConfig.DebugUnlockOnly, RelicModConfig.UiUnit) = saved;
                // Clearing the scene drops the screens built with this test's unit size.
                Scene.Clear();
            }
        }

        /// <summary>A survivor whose body has two skill slots of two variants each and two skins, all with icons.</summary>
        private static SurvivorDef Survivor(string name)
        {
            // The prefab is named with Body appended, while the survivor keeps the bare name,
            // which My Sets saves as survivorName.
            GameObject prefab = GameObject.CreateAsset(name + "Body");
            prefab.AddComponent<CharacterBody>().portraitIcon = new Texture2D(4, 4, TextureFormat.ARGB32, false);
            // Two GenericSkills of two variants each give skill slots 0 and 1 with choices 0 and
            // 1, the range SetLoadout writes.
            for (int slot = 0; slot < 2; slot++)
            {
                var family = ScriptableObject.CreateInstance<SkillFamily>();
                family.variants = new[] { Variant(), Variant() };
                prefab.AddComponent<GenericSkill>()._skillFamily = family;
            }
            var def = ScriptableObject.CreateInstance<SurvivorDef>();
            (def.bodyPrefab, def.cachedName) = (prefab, name);
            SurvivorCatalog.Register(def);
            // Two skins per body let skin index 1 be saved and restored.
            SkinCatalog.SetBodySkinDefs(prefab.GetComponent<CharacterBody>().bodyIndex, new[] { Skin(), Skin() });
            return def;
        }

        private static SkillFamily.Variant Variant() { var s = ScriptableObject.CreateInstance<SkillDef>(); s.icon = Icon(); return new SkillFamily.Variant { skillDef = s }; }

        private static SkinDef Skin() { var s = ScriptableObject.CreateInstance<SkinDef>(); s.icon = Icon(); return s; }

        private static Sprite Icon() => Sprite.Create(new Texture2D(4, 4, TextureFormat.ARGB32, false), new Rect(0f, 0f, 4f, 4f), new Vector2(0.5f, 0.5f), 100f);

        /// <summary>A fresh character select screen of a local user with a profile, its first frames run.</summary>
        private static CharacterSelectController OpenCharacterSelect()
        {
            // Clearing first keeps earlier screens from staying alongside this one; Panel and
            // ButtonLabelled expect a single match.
            Scene.Clear();
            var css = new GameObject("CharacterSelect").AddComponent<CharacterSelectController>();
            css.localUser = new LocalUser { userProfile = new UserProfile() };
            // A 0.1 s tick runs the screen's first frames so the mod's buttons exist before the
            // test looks for them.
            Host.Tick(0.1f);
            return css;
        }

        private static void PickSurvivor(CharacterSelectController css, SurvivorDef survivor) =>
            css.GetComponentInChildren<CharacterSelectBarController>().PickIconBySurvivorDef(survivor);

        private static BodyIndex RangerBody => Ranger.bodyPrefab.GetComponent<CharacterBody>().bodyIndex;

        private static Loadout.BodyLoadoutManager Profile(CharacterSelectController css) => css.localUser.userProfile.loadout.bodyLoadoutManager;

        /// <summary>Writes Ranger's skills and skin, all the given choice, into the profile.</summary>
        private static void SetLoadout(CharacterSelectController css, uint choice)
        {
            var loadout = new Loadout();
            // Every skill slot and the skin get the same choice, always on Ranger's body whichever
            // survivor is shown.
            for (int slot = 0; slot < 2; slot++) loadout.bodyLoadoutManager.SetSkillVariant(RangerBody, slot, choice);
            loadout.bodyLoadoutManager.SetSkinIndex(RangerBody, choice);
            css.localUser.userProfile.SetLoadout(loadout);
        }

        /// <summary>Unlocks the first locked relic of the category that fits, as a run end does.</summary>
        private static RelicInfo Unlock(RelicCategory category, Func<RelicInfo, bool> fits)
        {
            // First throws when no locked relic of the category fits, failing the test at setup.
            RelicInfo relic = RelicCatalog.All.First(r => r.Category == category && !RelicUnlockSave.IsUnlocked(r.Id) && fits(r));
            RelicUnlockSave.Unlock(relic.Id);
            return relic;
        }

        private static RelicInfo[] UnlockedIn(RelicCategory category) =>
            RelicCatalog.All.Where(r => r.Category == category && RelicUnlockSave.IsUnlocked(r.Id)).ToArray();

        /// <summary>The first effect line of each relic, as its row shows it.</summary>
        private static string[] Lines(params RelicInfo[] relics) =>
            relics.Select(r => r.Effects.Select(e => RelicEffects.Describe(e, true)).First(s => !string.IsNullOrEmpty(s))).ToArray();

        /// <summary>The rows the relic list shows, top to bottom.</summary>
        private static Button[] Rows(GameObject panel) =>
            panel.transform.Find("Viewport/Content").GetComponentsInChildren<Button>().OrderByDescending(b => ((RectTransform)b.transform).anchoredPosition.y).ToArray();

        /// <summary>
        /// Reads each row's Body/Line0 text in Rows' top-to-bottom order, to compare with Lines.
        /// </summary>
        private static string[] Listed(GameObject panel) =>
            Rows(panel).Select(b => b.transform.Find("Body/Line0").GetComponent<HGTextMeshProUGUI>().text).ToArray();

        /// <summary>
        /// Inactive canvases are searched too; Single fails unless exactly one overlay has the
        /// name, and its first child is the panel.
        /// </summary>
        private static GameObject Panel(string overlay) =>
            UnityEngine.Object.FindObjectsOfType<Canvas>(true).Single(c => c.name == overlay).transform.GetChild(0).gameObject;

        /// <summary>
        /// Includes inactive texts, so a button also matches labels that are hidden at the moment.
        /// </summary>
        private static string[] Labels(Button button) => button.GetComponentsInChildren<HGTextMeshProUGUI>(true).Select(t => t.text).ToArray();

        /// <summary>
        /// Single throws when no button or more than one carries the label, so each lookup needs a
        /// label unique at that moment.
        /// </summary>
        private static Button ButtonLabelled(GameObject root, string label) => root.GetComponentsInChildren<Button>().Single(b => Labels(b).Contains(label));

        /// <summary>
        /// GetWorldCorners fills bottom-left, top-left, top-right, bottom-right, in that order.
        /// </summary>
        private static Vector3[] Corners(Component rect) { var c = new Vector3[4]; ((RectTransform)rect.transform).GetWorldCorners(c); return c; }

        /// <summary>
        /// Captures everything written to Console.Out during the action; finally restores the
        /// writer even if the action throws.
        /// </summary>
        private static string Logged(Action action)
        {
            var log = new StringWriter();
            TextWriter console = Console.Out;
            Console.SetOut(log);
            try { action(); } finally { Console.SetOut(console); }
            return log.ToString();
        }

        /// <summary>Keeps the relic and My Sets save files; disposing puts them, and the state read from them, back.</summary>
        private sealed class SaveState : IDisposable
        {
            /// <summary>
            /// Field initializers take the snapshot at construction: the relic save through
            /// Scene.KeepRelicSave and the My Sets file text, null when the file is absent.
            /// </summary>
            private readonly IDisposable relics = Scene.KeepRelicSave();
            private readonly string mySets = File.Exists(MySetSave.FilePath) ? File.ReadAllText(MySetSave.FilePath) : null;

            public void Dispose()
            {
                Scene.Clear();
                relics.Dispose();
                if (mySets == null) File.Delete(MySetSave.FilePath);
                else File.WriteAllText(MySetSave.FilePath, mySets);
                // Rereading the restored file brings MySetSave's in-memory slots back in line with
                // it.
                MySetSave.Load();
            }
        }
    }
}
