// The mod's jobs, with the mod joined to the stand-in game as the example joins it and each patch set off by calling the game's method.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Example;
using HarmonyLib;
using Hospitality;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI.Group;
using Verse.Sound;
using Xunit;

namespace briveBex.Tests
{
    /// <summary>
    /// xUnit builds a new instance for every test, so this constructor rebuilds the map and pawns
    /// before each one, while the mod's static state is reset separately by Restart.
    /// </summary>
    public class ModTests
    {
        /// <summary>
        /// Expected values of Zones, in the order near, far, guest: all three in the shelter zone,
        /// or all three back in Home.
        /// </summary>
        const string Safe3 = "Home#safe,Home#safe,Home#safe", Home3 = "Home,Home,Home";
        readonly Map map;
        /// <summary>
        /// The third argument of AddColonist and AddPawn places each pawn: near at 10, guest at 12
        /// and far at 50. The drop-pod, melee and predator tests rely on far being the distant one
        /// and near and guest being close together.
        /// </summary>
        readonly Pawn near, far, guest;
        readonly Faction visitors = new Faction(), raiders = new Faction();

        public ModTests()
        {
            // Static fields of the mod outlive a test instance, so they are cleared before the
            // game is built; hospitality is on by default.
            Restart(true);
            map = ModHost.NewGame("Home", "Home#safe");
            near = ModHost.AddColonist(map, "Near", 10, "Home");
            far = ModHost.AddColonist(map, "Far", 50, "Home");
            guest = ModHost.AddPawn(map, "Guest", 12, visitors);
            // Giving the guest a CompGuest makes Zone read its GuestArea instead of a colonist
            // area restriction.
            guest.AllComps.Add(new CompGuest { GuestArea = ModHost.Zone(map, "Home") });
            // Raiders are hostile to both the player and the visitors, so their attacks and pods
            // also count for the guest.
            raiders.enemies.AddRange(new[] { Faction.OfPlayer, visitors });
            ModHost.StartGame();
        }

        /// <summary>
        /// Starts the mod with or without the hospitality package and removes everything patched
        /// under the mod's Harmony id. Each top-level, non-DefOf type then has its writable static
        /// fields cleared and its type initializer run again. OrderBy puts false before true, so
        /// Main comes last, after every other type has been reset.
        /// </summary>
        static void Restart(bool hospitality)
        {
            ModHost.Start(ModHost.FindModDir(), hospitality ? new[] { "orion.hospitality" } : new string[0]);
            new Harmony("tests").UnpatchAll("quanelin_AAAA.HarmonyPatch");
            foreach (var type in ModHost.Mod.GetTypes().Where(t => !t.IsNested && !t.IsDefined(typeof(DefOfAttribute))).OrderBy(t => t == typeof(Main)))
            {
                type.GetFields(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic).Where(f => !f.IsLiteral).ToList().ForEach(f => f.SetValue(null, null));
                type.TypeInitializer?.Invoke(null, null);
            }
            // These recorders are static and would otherwise carry sounds, bubbles and errors from
            // one test into the next.
            SoundStarter.played.Clear();
            MoteMaker.speechBubbles.Clear();
            Log.errors.Clear();
        }

        /// <summary>
        /// Uses the guest area for a pawn with a CompGuest and the area restriction otherwise,
        /// returning only the label for comparison.
        /// </summary>
        static string Zone(Pawn p) => (p.AllComps.OfType<CompGuest>().FirstOrDefault()?.GuestArea ?? p.playerSettings.AreaRestrictionInPawnCurrentMap).Label;

        string Zones => string.Join(",", Zone(near), Zone(far), Zone(guest));

        /// <summary>
        /// Setting the rating alone changes no zones, as the melee and cluster tests show; the 100
        /// ticks let the mod's ticking react before anything is asserted.
        /// </summary>
        void SetDanger(StoryDanger danger)
        {
            map.dangerWatcher.DangerRating = danger;
            ModHost.Tick(100);
        }

        /// <summary>
        /// Only the def name and the arrivals' faction vary. A null faction leaves the pod empty,
        /// and calling SpawnThings runs the patched method.
        /// </summary>
        void Pod(string def, Faction arrivals)
        {
            var pod = new DropPodIncoming { def = new ThingDef { defName = def }, Map = map, Position = new IntVec3(10, 0, 20) };
            if (arrivals != null)
            {
                pod.innerContainer.Add(new Pawn { Faction = arrivals });
            }
            pod.SpawnThings();
        }

        /// <summary>
        /// The raider stands at 0 and targets the given pawn; TryGiveJob is the patched entry
        /// point.
        /// </summary>
        void Attack(Pawn target)
        {
            var raider = ModHost.AddPawn(map, "Raider", 0, raiders);
            raider.mindState.enemyTarget = target;
            new JobGiver_AIFightEnemy().TryGiveJob(raider);
        }

        /// <summary>
        /// The predator has no faction, and the race flag marks it as a predator before the patched
        /// food job giver runs.
        /// </summary>
        void Hunt(int x)
        {
            var predator = ModHost.AddPawn(map, "Predator", x);
            predator.RaceProps.predator = true;
            new JobGiver_GetFood().TryGiveJob(predator);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void StartUpPatchesAndTurnsGuestsOnOnlyWithHospitality(bool hospitality)
        {
            // Names are sorted ordinally so the comparison does not depend on patch order. The
            // same eight methods are expected in both rows; only the hospitality flag differs.
            Restart(hospitality);
            var patched = Harmony.GetAllPatchedMethods().Where(m => Harmony.GetPatchInfo(m).Owners.Contains("quanelin_AAAA.HarmonyPatch")).Select(m => m.DeclaringType.Name + "." + m.Name).OrderBy(n => n, StringComparer.Ordinal);
            Assert.Equal(new[] { "DropPodIncoming.SpawnThings", "HiveUtility.TotalSpawnedHivesCount", "IncidentWorker_AggressiveAnimals.TryExecuteWorker", "JobGiver_AIFightEnemy.TryGiveJob", "JobGiver_GetFood.TryGiveJob", "LordJob_MechanoidDefendBase.OnDefeat", "ModMetaData.get_PreviewImage", "TunnelHiveSpawner.Spawn" }, patched);
            Assert.Equal(hospitality, Watcher.hospitalityIsActive);
        }

        [Theory]
        [InlineData(StoryDanger.High, false, null, "Home#safe")]
        [InlineData(StoryDanger.Low, false, null, "Home")]
        [InlineData(StoryDanger.Low, true, null, "Home#safe")]
        [InlineData(StoryDanger.High, false, "cluster", "Home")]
        [InlineData(StoryDanger.High, false, "hive", "Home")]
        public void DangerCrossingTheThresholdSwitchesTheMapAndFallingRestoresIt(StoryDanger danger, bool highSensitivity, string flag, string zone)
        {
            // At Low, the map switches only in high-sensitivity mode. A map already flagged for a
            // cluster or hive is not switched when danger reaches High. A null flag writes false
            // into the hive dictionary.
            Setting.highSensitivityMode = highSensitivity;
            (flag == "cluster" ? Watcher.mechanoidClusterDictionary : Watcher.hiveDictionary)[map.uniqueID] = flag != null;
            SetDanger(danger);
            Assert.Equal(string.Join(",", zone, zone, zone), Zones);
            SetDanger(StoryDanger.None);
            Assert.Equal(Home3, Zones);
        }

        [Fact]
        public void DraftedColonistStays()
        {
            // A drafted colonist keeps its zone while far and the guest move to the shelter.
            near.Drafted = true;
            SetDanger(StoryDanger.High);
            Assert.Equal("Home,Home#safe,Home#safe", Zones);
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void PawnSwitchedAloneReturns2500TicksLaterOnceSafe(bool colonist)
        {
            // An attack moves only its target. After 2500 ticks that pawn is still sheltered; a
            // map-wide rise and fall then brings all three back to Home.
            var pawn = colonist ? near : guest;
            Attack(pawn);
            ModHost.Tick(2500);
            Assert.Equal("Home#safe", Zone(pawn));
            SetDanger(StoryDanger.High);
            Assert.Equal(Safe3, Zones);
            SetDanger(StoryDanger.None);
            Assert.Equal(Home3, Zones);
        }

        [Fact]
        public void RecordsOfPawnsGoneFromTheGameArePrunedEvery2500Ticks()
        {
            // far is removed from the map and the storyteller list, but its record remains. The
            // next call moves the game to tick 2499 whatever has passed, so one more tick lands
            // exactly on 2500.
            SetDanger(StoryDanger.High);
            map.listerThings.AllThings.Remove(far);
            Find.World.PlayerPawnsForStoryteller.Remove(far);
            ModHost.Tick(2499 - Find.TickManager.TicksGame);
            Assert.Contains(far.thingIDNumber, Watcher.backupAreaDictionary.Keys);
            ModHost.Tick(1);
            Assert.Equal(new[] { near.thingIDNumber, guest.thingIDNumber }, Watcher.backupAreaDictionary.Keys.OrderBy(k => k));
        }

        [Fact]
        public void ExposeDataSavesAndLoadsAndLoadedGameDropsFeaturesTurnedOff()
        {
            // Fills several dictionaries so that a save has something in each.
            Attack(near);
            SetDanger(StoryDanger.High);
            Watcher.mechanoidClusterDictionary[map.uniqueID] = true;
            Watcher.hiveDictionary[map.uniqueID] = true;
            // The watcher is the only game component.
            var watcher = ModHost.Game.components.Single();
            var saved = State();
            Scribe.mode = LoadSaveMode.Saving;
            watcher.ExposeData();
            // Restart clears every static dictionary, so the equal State afterwards can only come
            // from the saved data.
            Restart(true);
            Scribe.mode = LoadSaveMode.LoadingVars;
            watcher.ExposeData();
            Scribe.mode = LoadSaveMode.Inactive;
            Assert.Equal(saved, State());
            // With hive turned off, LoadedGame empties the hive records but keeps the cluster
            // flag.
            Setting.hive = false;
            watcher.LoadedGame();
            Assert.Empty(Watcher.hiveDictionary);
            Assert.True(Watcher.mechanoidClusterDictionary[map.uniqueID]);
            // Reloading from a save without the tick entry leaves backupTickDictionary empty even
            // after ticking.
            Scribe.saved.Remove("backupTickDictionary");
            Scribe.mode = LoadSaveMode.LoadingVars;
            watcher.ExposeData();
            Scribe.mode = LoadSaveMode.Inactive;
            watcher.LoadedGame();
            ModHost.Tick(100);
            Assert.Empty(Watcher.backupTickDictionary);
        }

        /// <summary>
        /// Flattens the seven dictionaries in a fixed order into "key=value" lists joined by ";",
        /// so two states compare as plain strings.
        /// </summary>
        static string State() => string.Join(";", new IDictionary[] { Watcher.backupAreaDictionary, Watcher.backupTickDictionary, Watcher.storyDangersCache, Watcher.evacuatingDictionary, Watcher.highSensitivityDictionary, Watcher.mechanoidClusterDictionary, Watcher.hiveDictionary }
            .Select(d => string.Join(",", d.Keys.Cast<object>().Zip(d.Values.Cast<object>(), (k, v) => k + "=" + v))));

        [Theory]
        [InlineData("DropPodIncomingMechanoid", null, Safe3)]
        [InlineData("DropPodIncoming", "raiders", "Home#safe,Home,Home#safe")]
        [InlineData("DropPodIncoming", "pirates", "Home#safe,Home,Home")]
        [InlineData("DropPodIncoming", "traders", Home3)]
        public void DropPodSwitchesByKindHostilityAndDistance(string def, string arrivals, string zones)
        {
            // A null arrivals row still passes a new neutral faction; its def alone makes it a
            // mechanoid pod. Pirates are hostile to the player only, so the guest stays in Home.
            // Raiders are hostile to visitors too, so the guest moves; far at 50 stays in both
            // cases.
            Pod(def, arrivals == "raiders" ? raiders : arrivals == "pirates" ? new Faction { enemies = { Faction.OfPlayer } } : new Faction());
            Assert.Equal(zones, Zones);
            // Only the mechanoid row flags the map as having a cluster.
            Assert.Equal(arrivals == null, Watcher.mechanoidClusterDictionary.TryGetValue(map.uniqueID, out var flagged) && flagged);
        }

        [Fact]
        public void TunnelHiveFlagsAndSwitchesTheMapUntilNoHiveIsVisible()
        {
            // The hive at (30,0,0) flags the map and switches all three. Once its cell is fogged,
            // the count call clears the flag and restores Home.
            new TunnelHiveSpawner().Spawn(map, new IntVec3(30, 0, 0));
            HiveUtility.TotalSpawnedHivesCount(map, true);
            Assert.True(Watcher.hiveDictionary[map.uniqueID]);
            Assert.Equal(Safe3, Zones);
            map.fogged.Add(new IntVec3(30, 0, 0));
            HiveUtility.TotalSpawnedHivesCount(map, true);
            Assert.False(Watcher.hiveDictionary[map.uniqueID]);
            Assert.Equal(Home3, Zones);
        }

        [Fact]
        public void AggressiveAnimalsFlagHighSensitivityAndSwitchTheMap()
        {
            // The incident flags the map as high-sensitivity and switches everyone without any
            // ticking.
            new IncidentWorker_AggressiveAnimals().TryExecuteWorker(new IncidentParms { target = map });
            Assert.True(Watcher.highSensitivityDictionary[map.uniqueID]);
            Assert.Equal(Safe3, Zones);
        }

        [Theory]
        [InlineData(StoryDanger.None, Home3)]
        [InlineData(StoryDanger.High, Safe3)]
        public void MechanoidClusterDefeatClearsTheFlagAndRestoresTheMapIfSafe(StoryDanger danger, string zones)
        {
            // OnDefeat clears the cluster flag, but the map returns to Home only when the rating,
            // set here without ticking, is None.
            Pod("DropPodIncomingMechanoid", null);
            map.dangerWatcher.DangerRating = danger;
            new LordJob_MechanoidDefendBase { lord = new Lord { Map = map } }.OnDefeat();
            Assert.False(Watcher.mechanoidClusterDictionary[map.uniqueID]);
            Assert.Equal(zones, Zones);
        }

        [Theory]
        [InlineData(true, StoryDanger.None, "Home#safe,Home,Home")]
        [InlineData(false, StoryDanger.None, "Home,Home,Home#safe")]
        [InlineData(true, StoryDanger.High, Home3)]
        public void MeleeTargetSwitchesUnlessTheMapIsAtHigh(bool colonist, StoryDanger danger, string zones)
        {
            // The rating is set without ticking, so at High nothing moves and the attack changes
            // no zone. At None only the target is switched.
            map.dangerWatcher.DangerRating = danger;
            Attack(colonist ? near : guest);
            Assert.Equal(zones, Zones);
        }

        [Theory]
        [InlineData(9, "Home#safe,Home,Home")]
        [InlineData(13, "Home,Home,Home#safe")]
        public void PredatorHuntSwitchesItsPrey(int x, string zones)
        {
            // With near at 10 and guest at 12, x of 9 or 13 puts the predator beside one of them,
            // and the expected zones name that pawn.
            Hunt(x);
            Assert.Equal(zones, Zones);
        }

        [Fact]
        public void PreviewShowsTheFrameForTheTimeElapsedOnlyForThisMod()
        {
            // Only the mod whose PackageId matches gets animated frames; another mod's own preview
            // texture is returned as is.
            var other = new ModMetaData { PackageId = "someone.else", previewImage = new Texture2D() };
            var mod = new ModMetaData { PackageId = "brilarel.no17" };
            Time.time = 100f;
            Assert.Same(other.previewImage, other.PreviewImage);
            Assert.Equal("thumbnail/AAAAthumbnail001", mod.PreviewImage.name);
            // The 57 samples sit 0.08 seconds apart, from 100.04 (i = 0) to 104.52 (i = 56). The
            // expected names run from 001 to 057 in step with them.
            var frames = Enumerable.Range(0, 57).Select(i => { Time.time = 100.04f + i * 0.08f; return mod.PreviewImage.name; }).ToList();
            Assert.Equal(Enumerable.Range(1, 57).Select(i => "thumbnail/AAAAthumbnail" + i.ToString("D3")), frames);
            Assert.Empty(Log.errors);
        }

        [Theory]
        [InlineData("mechanoidCluster")]
        [InlineData("dropPod")]
        [InlineData("hive")]
        [InlineData("meleeAttack")]
        [InlineData("predatorHunt")]
        public void FeatureSwitchedOffDoesNothing(string feature)
        {
            // The feature name is both the Setting field to turn off and the key of the action
            // that would otherwise switch zones.
            typeof(Setting).GetField(feature).SetValue(null, false);
            new Dictionary<string, Action>
            {
                ["mechanoidCluster"] = () => Pod("DropPodIncomingMechanoid", null),
                ["dropPod"] = () => Pod("DropPodIncoming", raiders),
                ["hive"] = () => new TunnelHiveSpawner().Spawn(map, new IntVec3(30, 0, 0)),
                ["meleeAttack"] = () => Attack(near),
                ["predatorHunt"] = () => Hunt(9),
            }[feature]();
            Assert.Equal(Home3, Zones);
        }

        [Theory]
        [InlineData(true, false)]
        [InlineData(false, true)]
        public void EmotesAndSoundFollowTheirSwitches(bool emotes, bool sound)
        {
            // With emotes on, exactly one speech bubble with an icon appears over near. With sound
            // on, a single sound def named AAAA_Surprise is played.
            Setting.emotes = emotes;
            Setting.soundEffect = sound;
            Attack(near);
            Assert.Equal(emotes ? 1 : 0, MoteMaker.speechBubbles.Count(b => b.pawn == near && b.icon != null));
            Assert.Equal(sound ? new[] { "AAAA_Surprise" } : new string[0], SoundStarter.played.Select(d => d.defName));
        }

        [Fact]
        public void SuffixNamesTheShelterZone()
        {
            // The shelter is found by the zone label plus the suffix, so "Home" with " (safe)"
            // matches this added zone.
            map.areaManager.AllAreas.Add(new Area_Allowed { ID = 9, Label = "Home (safe)" });
            Setting.suffix = " (safe)";
            SetDanger(StoryDanger.High);
            Assert.Equal("Home (safe)", Zone(near));
        }

        [Fact]
        public void ShelterZoneLabelIsTheWholeZoneLabelThenTheSuffix()
        {
            // "MyHome#safe" comes first but is not taken for Home, and the guest's "Home (2)"
            // finds "Home (2)#safe". The match uses the whole zone label followed by the suffix.
            map.areaManager.AllAreas.Insert(0, new Area_Allowed { ID = 7, Label = "MyHome#safe" });
            map.areaManager.AllAreas.Add(new Area_Allowed { ID = 8, Label = "Home (2)" });
            map.areaManager.AllAreas.Add(new Area_Allowed { ID = 9, Label = "Home (2)#safe" });
            guest.AllComps.OfType<CompGuest>().Single().GuestArea = ModHost.Zone(map, "Home (2)");
            Attack(near);
            Attack(guest);
            Assert.Equal("Home#safe,Home,Home (2)#safe", Zones);
        }
    }
}
