/*
 * Moves player colonists, and guests when the hospitality hooks are active, into shelter zones
 * when a map's danger rating rises to a threshold. It moves them back to their earlier zones when
 * the rating falls below it. GameComponentTick samples each map's rating every 100 ticks and
 * compares it with the value cached in storyDangersCache, so only a crossing of
 * Utility.GetThreshold calls AllowedAreaChangeDangerMode or AllowedAreaChangeNormalMode. Each
 * moved pawn's earlier zone is kept by thing ID in backupAreaDictionary. Pawns with a
 * backupTickDictionary entry are skipped by both mode changes; the tick loop restores them once
 * the entry is over 2500 ticks old and the map is calm. Every 2500 ticks, records for pawns and
 * maps that no longer exist are pruned.
 */
using HarmonyLib;
using RimWorld;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using Verse.Sound;

namespace briveBex
{
    /// <summary>
    /// There is one instance per game, but all records and both mode-change helpers are static, so
    /// they can be called without the instance. The helpers read backupAreaDictionary and
    /// backupTickDictionary without null checks, so both must exist before any call.
    /// </summary>
    [StaticConstructorOnStartup]
    public class Watcher : GameComponent
    {
        /// <summary>
        /// Static fields outlive a single game within one process, so without this reset a new game
        /// would inherit the previous game's pawn and map IDs.
        /// </summary>
        public Watcher(Game game)
        {
            // Each game starts from empty records; a loaded game then fills them in ExposeData.
            backupAreaDictionary = new Dictionary<int, int>();
            backupTickDictionary = new Dictionary<int, int>();
            storyDangersCache = new Dictionary<int, StoryDanger>();
            evacuatingDictionary = new Dictionary<int, bool>();
            highSensitivityDictionary = new Dictionary<int, bool>();
            mechanoidClusterDictionary = new Dictionary<int, bool>();
            hiveDictionary = new Dictionary<int, bool>();
        }

        /// <summary>
        /// Runs after a save has loaded, when ExposeData has already filled or nulled the static
        /// dictionaries.
        /// </summary>
        public override void LoadedGame()
        {
            base.LoadedGame();

            // Both patch classes keep these ticks in static fields; setting them to -1 keeps a
            // value recorded in an earlier game from carrying into this one.
            Patch_DropPodIncoming.mechanoidClusterArrivalTick = -1;
            Patch_TunnelHiveSpawner.hiveSpawnTick = -1;

            // A save without the backup records loads them as null, and every tick reads them.
            if (backupAreaDictionary == null)
            {
                backupAreaDictionary = new Dictionary<int, int>();
            }

            if (backupTickDictionary == null)
            {
                backupTickDictionary = new Dictionary<int, int>();
            }

            // With the mechanoid cluster feature off, saved per-map cluster flags are discarded at
            // once rather than waiting for the 2500-tick pruning. The null guard covers saves that
            // lacked this dictionary.
            if (!Setting.mechanoidCluster)
            {
                if (mechanoidClusterDictionary == null)
                {
                    mechanoidClusterDictionary = new Dictionary<int, bool>();
                }

                mechanoidClusterDictionary.Clear();
            }

            // Same as for mechanoid clusters: with the hive feature off, saved hive flags are
            // dropped on load.
            if (!Setting.hive)
            {
                if (hiveDictionary == null)
                {
                    hiveDictionary = new Dictionary<int, bool>();
                }

                hiveDictionary.Clear();
            }
        }

        public override void GameComponentTick()
        {
            base.GameComponentTick();

            // Danger checks and delayed restores run on every tick that is a multiple of 100.
            // Ticks that are multiples of 2500 run this block first and then the pruning block
            // below.
            if (Find.TickManager.TicksGame % 100 == 0)
            {
                foreach (var map in Find.Maps.Where(x => x != null && x.dangerWatcher != null))
                {
                    // A map seen for the first time is only cached. So a map that first appears
                    // already in danger triggers nothing until its rating drops below the
                    // threshold, which runs normal mode, and then rises again.
                    if (!storyDangersCache.ContainsKey(map.uniqueID))
                    {
                        storyDangersCache[map.uniqueID] = map.dangerWatcher.DangerRating;
                    }
                    else
                    {
                        // Only a crossing counts. For example, a cached rating below the threshold
                        // and a current one at or above it switch the map to danger mode once.
                        // Later checks compare against the new cached value, so a rating that
                        // stays high triggers nothing more.
                        if (map.dangerWatcher.DangerRating >= Utility.GetThreshold(map) && storyDangersCache[map.uniqueID] < Utility.GetThreshold(map))
                        {
                            AllowedAreaChangeDangerMode(map);
                        }
                        else if (map.dangerWatcher.DangerRating < Utility.GetThreshold(map) && storyDangersCache[map.uniqueID] >= Utility.GetThreshold(map))
                        {
                            AllowedAreaChangeNormalMode(map);
                        }

                        // The rating is cached after the comparison on every check, so the next
                        // check treats it as the previous rating.
                        storyDangersCache[map.uniqueID] = map.dangerWatcher.DangerRating;
                    }
                }

                // Collects entries whose stored tick is more than 2500 ticks old. A tick stored as
                // 10000 qualifies only once TicksGame exceeds 12500, so the first check to pick it
                // up is at 12600. The keys are copied to a list because the loop removes entries.
                var keys = backupTickDictionary.Where(x => x.Value + 2500 < Find.TickManager.TicksGame).Select(x => x.Key).ToList();

                for (var i = keys.Count() - 1; i >= 0; i--)
                {
                    // Each key is first tried as a player pawn counted for the storyteller; if no
                    // such pawn is found, it falls through to the guest lookup.
                    var pawn = Find.World.PlayerPawnsForStoryteller.Where(x => x != null && x.thingIDNumber == keys[i]).FirstOrDefault();

                    if (pawn != null)
                    {
                        // The map comes from MapHeld, or failing that from the spawned thing that
                        // holds the pawn.
                        var map = pawn.MapHeld ?? (pawn.SpawnedParentOrMe != null ? pawn.SpawnedParentOrMe.Map : null);

                        if (map == null)
                        {
                            // A player pawn with no map skips this key entirely, including the
                            // guest lookup, and its entries stay for a later check.
                            continue;
                        }

                        // The restore waits until the pawn's map is below the threshold. An
                        // expired entry on a map still in danger stays until the map calms down.
                        if (map.areaManager != null && map.areaManager.AllAreas != null && pawn.playerSettings != null && pawn.RaceProps != null && pawn.playerSettings.SupportsAllowedAreas && map.dangerWatcher != null && map.dangerWatcher.DangerRating < Utility.GetThreshold(map) && backupAreaDictionary.ContainsKey(pawn.thingIDNumber))
                        {
                            var area = map.areaManager.AllAreas.Where(x => x != null && x.ID == backupAreaDictionary[pawn.thingIDNumber]).FirstOrDefault();

                            // Only an allowed area or the home area is restored. If the saved area
                            // ID no longer exists, area is null, the entries remain, and the key
                            // is tried again on later checks.
                            if ((area is Area_Allowed) || area is Area_Home)
                            {
                                pawn.playerSettings.AreaRestrictionInPawnCurrentMap = area;

                                // Removing both entries ends the delay: danger mode no longer
                                // skips this pawn, and the tick loop stops revisiting it.
                                backupAreaDictionary.Remove(keys[i]);
                                backupTickDictionary.Remove(keys[i]);

                                // Skips the guest lookup for a key already handled as a player
                                // pawn.
                                continue;
                            }
                        }
                    }

                    // Keys not restored as player pawns are tried as guests, meaning a spawned
                    // pawn on any map that carries the guest comp type.
                    if (hospitalityIsActive)
                    {
                        pawn = PawnsFinder.AllMaps_Spawned.Where(x => x != null && x.thingIDNumber == keys[i]).FirstOrDefault();

                        if (pawn != null)
                        {
                            var map = pawn.MapHeld ?? (pawn.SpawnedParentOrMe != null ? pawn.SpawnedParentOrMe.Map : null);

                            if (map != null && map.areaManager != null && map.areaManager.AllAreas != null && map.dangerWatcher != null && map.dangerWatcher.DangerRating < Utility.GetThreshold(map) && pawn.AllComps != null)
                            {
                                // The comp is matched with IsAssignableFrom, so subclasses of
                                // compGuest_Hospitality match as well.
                                var thingComp = pawn.AllComps.Where(x => x != null && compGuest_Hospitality.IsAssignableFrom(x.GetType())).FirstOrDefault();

                                if (thingComp != null && backupAreaDictionary.ContainsKey(pawn.thingIDNumber))
                                {
                                    var area = map.areaManager.AllAreas.Where(x => x != null && x.ID == backupAreaDictionary[pawn.thingIDNumber]).FirstOrDefault();

                                    // The guest's area lives in a comp field named guestArea_int,
                                    // which is read and written by reflection. If the field is not
                                    // found, the entries stay.
                                    var fieldInfo = AccessTools.Field(compGuest_Hospitality, "guestArea_int");

                                    if (fieldInfo != null)
                                    {
                                        if ((area is Area_Allowed) || area is Area_Home)
                                        {
                                            fieldInfo.SetValue(thingComp, area);

                                            backupAreaDictionary.Remove(keys[i]);
                                            backupTickDictionary.Remove(keys[i]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Pruning pass. Each loop copies the keys first because it removes entries from the
            // dictionary it walks.
            if (Find.TickManager.TicksGame % 2500 == 0)
            {
                if (backupAreaDictionary == null)
                {
                    backupAreaDictionary = new Dictionary<int, int>();
                }
                else
                {
                    var keys = backupAreaDictionary.Keys.ToList();

                    for (var i = keys.Count() - 1; i >= 0; i--)
                    {
                        // A pawn entry is kept while its thing ID belongs to any pawn, alive or
                        // dead, that PawnsFinder.AllMapsWorldAndTemporary_AliveOrDead returns.
                        // Only a pawn gone from all of these loses its entry.
                        if (!PawnsFinder.AllMapsWorldAndTemporary_AliveOrDead.Any(x => x != null && x.thingIDNumber == keys[i]))
                        {
                            backupAreaDictionary.Remove(keys[i]);
                        }
                    }
                }

                if (backupTickDictionary == null)
                {
                    backupTickDictionary = new Dictionary<int, int>();
                }
                else
                {
                    var keys = backupTickDictionary.Keys.ToList();

                    for (var i = keys.Count() - 1; i >= 0; i--)
                    {
                        if (!PawnsFinder.AllMapsWorldAndTemporary_AliveOrDead.Any(x => x != null && x.thingIDNumber == keys[i]))
                        {
                            backupTickDictionary.Remove(keys[i]);
                        }
                    }
                }

                if (evacuatingDictionary == null)
                {
                    evacuatingDictionary = new Dictionary<int, bool>();
                }
                else
                {
                    var keys = evacuatingDictionary.Keys.ToList();

                    for (var i = keys.Count() - 1; i >= 0; i--)
                    {
                        // Per-map flags are dropped once no current map has that uniqueID.
                        if (Find.Maps?.Where(x => x != null && x.uniqueID == keys[i]).FirstOrDefault() == null)
                        {
                            evacuatingDictionary.Remove(keys[i]);
                        }
                    }
                }

                if (highSensitivityDictionary == null)
                {
                    highSensitivityDictionary = new Dictionary<int, bool>();
                }
                else
                {
                    var keys = highSensitivityDictionary.Keys.ToList();

                    for (var i = keys.Count() - 1; i >= 0; i--)
                    {
                        if (Find.Maps?.Where(x => x != null && x.uniqueID == keys[i]).FirstOrDefault() == null)
                        {
                            highSensitivityDictionary.Remove(keys[i]);
                        }
                    }
                }

                if (mechanoidClusterDictionary == null)
                {
                    mechanoidClusterDictionary = new Dictionary<int, bool>();
                }
                else
                {
                    var keys = mechanoidClusterDictionary.Keys.ToList();

                    for (var i = keys.Count() - 1; i >= 0; i--)
                    {
                        if (Find.Maps?.Where(x => x != null && x.uniqueID == keys[i]).FirstOrDefault() is Map map)
                        {
                            // The cluster flag is dropped when the map's lords list exists but no
                            // lord has a LordJob whose ToString text contains Mechanoid; the match
                            // is case-sensitive. If the lords list itself is null, the flag is
                            // kept.
                            if (map.lordManager?.lords is List<Lord> lords && !lords.Any(x => x?.LordJob != null && Regex.IsMatch(x.LordJob.ToString(), "Mechanoid")))
                            {
                                Log.Warning("[AAAA] Since there is no LordJob for Meccanoid in this Map, delete the hiveDictionary page.");

                                mechanoidClusterDictionary.Remove(keys[i]);
                            }
                        }
                        else
                        {
                            // The map with this uniqueID no longer exists, so its flag goes.
                            mechanoidClusterDictionary.Remove(keys[i]);
                        }
                    }
                }

                if (hiveDictionary == null)
                {
                    hiveDictionary = new Dictionary<int, bool>();
                }
                else
                {
                    var keys = hiveDictionary.Keys.ToList();

                    for (var i = keys.Count() - 1; i >= 0; i--)
                    {
                        if (Find.Maps?.Where(x => x != null && x.uniqueID == keys[i]).FirstOrDefault() is Map map)
                        {
                            // While a TunnelHiveSpawner is still on the map, the hive flag stays.
                            // Otherwise the flag is dropped only if no unfogged thing with defName
                            // Hive remains.
                            if (map.listerThings?.AllThings == null || !map.listerThings.AllThings.Any(x => x is TunnelHiveSpawner))
                            {
                                // A null thing list yields an empty hive list here, so the flag
                                // for such a map is dropped.
                                var hives = map.listerThings?.AllThings?.Where(x => x?.def?.defName == "Hive" && x.Map != null && !x.Position.Fogged(map))?.ToList() ?? new List<Thing>();

                                if (hives.Count() == 0)
                                {
                                    Log.Warning("[AAAA] Since there are no insect hives in this Map, delete the hiveDictionary page.");

                                    hiveDictionary.Remove(keys[i]);
                                }
                            }
                        }
                        else
                        {
                            hiveDictionary.Remove(keys[i]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Seeds the rating cache for maps not yet in it and keeps entries loaded from a save. The
        /// first 100-tick check then compares against a real earlier rating, so it can detect a
        /// crossing instead of only caching.
        /// </summary>
        public override void FinalizeInit()
        {
            if (storyDangersCache == null)
            {
                storyDangersCache = new Dictionary<int, StoryDanger>();
            }

            foreach (var map in Find.Maps.Where(x => x != null && x.dangerWatcher != null))
            {
                if (!storyDangersCache.ContainsKey(map.uniqueID))
                {
                    storyDangersCache[map.uniqueID] = map.dangerWatcher.DangerRating;
                }
            }
        }

        /// <summary>
        /// Switches each eligible pawn on the map to its shelter zone and records the zone it had
        /// before.
        /// </summary>
        internal static void AllowedAreaChangeDangerMode(Map map)
        {
            if (map == null)
            {
                return;
            }

            if (evacuatingDictionary == null)
            {
                evacuatingDictionary = new Dictionary<int, bool>();
            }

            var pawns = Find.World.PlayerPawnsForStoryteller;

            // mapUniqueID is reset for each pawn, so a pawn with no map keeps -1 instead of
            // inheriting the previous pawn's map ID.
            var mapUniqueID = -1;

            foreach (var pawn in pawns)
            {
                if (pawn != null)
                {
                    mapUniqueID = -1;

                    if (pawn.MapHeld == null)
                    {
                        if (pawn.SpawnedParentOrMe != null && pawn.SpawnedParentOrMe.Map != null)
                        {
                            mapUniqueID = pawn.SpawnedParentOrMe.Map.uniqueID;
                        }
                    }
                    else
                    {
                        mapUniqueID = pawn.MapHeld.uniqueID;
                    }

                    // Drafted pawns are left alone here. A pawn whose area restriction is null is
                    // never moved, because there is no label to build a shelter name from.
                    if (map.uniqueID == mapUniqueID && map.areaManager != null && map.areaManager.AllAreas != null && pawn.playerSettings != null && pawn.RaceProps != null && pawn.playerSettings.SupportsAllowedAreas && !pawn.Drafted)
                    {
                        var area_AllowedBefore = pawn.playerSettings.AreaRestrictionInPawnCurrentMap;

                        if (area_AllowedBefore != null)
                        {
                            // The shelter zone is the first allowed area whose label matches the
                            // whole current label followed by Utility.GetSuffix, compared
                            // case-insensitively. The label is escaped, so it matches literally.
                            var area_AllowedAfter = map.areaManager.AllAreas.Where(x => x is Area_Allowed && Regex.IsMatch(x.Label, "^" + Regex.Escape(area_AllowedBefore.Label) + Utility.GetSuffix, RegexOptions.ECMAScript | RegexOptions.IgnoreCase)).Cast<Area_Allowed>().FirstOrDefault();

                            // A pawn with a backupTickDictionary entry is skipped. An existing
                            // backup is overwritten, so the saved area is always the one the pawn
                            // had at this switch.
                            if (area_AllowedAfter != null && !backupTickDictionary.ContainsKey(pawn.thingIDNumber))
                            {
                                if (!backupAreaDictionary.ContainsKey(pawn.thingIDNumber))
                                {
                                    backupAreaDictionary.Add(pawn.thingIDNumber, area_AllowedBefore.ID);
                                }
                                else
                                {
                                    backupAreaDictionary[pawn.thingIDNumber] = area_AllowedBefore.ID;
                                }

                                pawn.playerSettings.AreaRestrictionInPawnCurrentMap = area_AllowedAfter;

                                if (Setting.emotes && pawn.Map != null)
                                {
                                    // The bubble uses the fleeing mote's texture and is made only
                                    // for a spawned pawn, one whose Map is non-null.
                                    MoteMaker.MakeSpeechBubble(pawn, ContentFinder<Texture2D>.Get(ThingDefOf.Mote_ColonistFleeing.graphicData.texPath, true));
                                }

                                if (Setting.soundEffect)
                                {
                                    // The sound plays once for each moved colonist, not once per
                                    // map.
                                    AAAA_DefOf.AAAA_Surprise.PlayOneShotOnCamera(null);
                                }

                                Utility.ShutUp(pawn);
                            }
                        }
                    }
                }
            }

            // Guests go through the same shelter lookup, but their area is read from and written
            // to the comp's guestArea_int field instead of playerSettings.
            if (hospitalityIsActive && map.areaManager != null && map.areaManager.AllAreas != null)
            {
                foreach (var guest in FuncGetAllGuests.Invoke(map))
                {
                    if (guest != null && guest.AllComps != null)
                    {
                        var thingComp = guest.AllComps.Where(x => x != null && compGuest_Hospitality.IsAssignableFrom(x.GetType())).FirstOrDefault();

                        if (thingComp != null)
                        {
                            var fieldInfo = AccessTools.Field(compGuest_Hospitality, "guestArea_int");

                            if (fieldInfo != null)
                            {
                                var area_AllowedBefore = fieldInfo.GetValue(thingComp) as Area;

                                if (area_AllowedBefore != null)
                                {
                                    // Same case-insensitive shelter label lookup as for colonists,
                                    // built from the guest's current area label.
                                    var area_AllowedAfter = map.areaManager.AllAreas.Where(x => x is Area_Allowed && Regex.IsMatch(x.Label, "^" + Regex.Escape(area_AllowedBefore.Label) + Utility.GetSuffix, RegexOptions.ECMAScript | RegexOptions.IgnoreCase)).Cast<Area_Allowed>().FirstOrDefault();

                                    if (area_AllowedAfter != null && !backupTickDictionary.ContainsKey(guest.thingIDNumber))
                                    {
                                        if (!backupAreaDictionary.ContainsKey(guest.thingIDNumber))
                                        {
                                            backupAreaDictionary.Add(guest.thingIDNumber, area_AllowedBefore.ID);
                                        }
                                        else
                                        {
                                            backupAreaDictionary[guest.thingIDNumber] = area_AllowedBefore.ID;
                                        }

                                        fieldInfo.SetValue(thingComp, area_AllowedAfter);

                                        if (Setting.emotes && guest.Map != null)
                                        {
                                            MoteMaker.MakeSpeechBubble(guest, ContentFinder<Texture2D>.Get(ThingDefOf.Mote_ColonistFleeing.graphicData.texPath, true));
                                        }

                                        // For guests, the sound plays only when the map already
                                        // has an evacuating entry set to false, which happens
                                        // after an earlier run of normal mode. On a map's first
                                        // danger switch, or while it is marked evacuating, guests
                                        // make no sound.
                                        if (Setting.soundEffect && evacuatingDictionary.ContainsKey(map.uniqueID) && evacuatingDictionary[map.uniqueID] == false)
                                        {
                                            AAAA_DefOf.AAAA_Surprise.PlayOneShotOnCamera(null);
                                        }

                                        Utility.ShutUp(guest);

                                        // Clearing queued work and forcibly ending the current job
                                        // makes the guest pick a new job under the new area
                                        // instead of finishing one outside it.
                                        if (guest.mindState != null && guest.mindState.priorityWork != null && guest.jobs != null)
                                        {
                                            guest.mindState.priorityWork.ClearPrioritizedWorkAndJobQueue();
                                            guest.jobs.EndCurrentJob(JobCondition.InterruptForced, true, true);
                                        }

                                        var lord = LordUtility.GetLord(guest);

                                        if (lord?.CurLordToil != null)
                                        {
                                            // The lord's duties are rebuilt after the area change.
                                            lord.CurLordToil.UpdateAllDuties();
                                        }

                                        if (guest.health != null && guest.health.capacities != null && !guest.Awake())
                                        {
                                            // A sleeping guest is woken so that it can move to the
                                            // shelter zone.
                                            RestUtility.WakeUp(guest, true);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Set after both loops, even when no pawn was moved.
            evacuatingDictionary[map.uniqueID] = true;
        }

        /// <summary>
        /// Puts back the areas that danger mode saved, for pawns on this map.
        /// </summary>
        internal static void AllowedAreaChangeNormalMode(Map map)
        {
            if (map == null)
            {
                return;
            }

            if (evacuatingDictionary == null)
            {
                evacuatingDictionary = new Dictionary<int, bool>();
            }

            if (highSensitivityDictionary == null)
            {
                highSensitivityDictionary = new Dictionary<int, bool>();
            }

            var pawns = Find.World.PlayerPawnsForStoryteller;

            var mapUniqueID = -1;

            foreach (var pawn in pawns)
            {
                if (pawn != null)
                {
                    mapUniqueID = -1;

                    if (pawn.MapHeld == null)
                    {
                        if (pawn.SpawnedParentOrMe != null && pawn.SpawnedParentOrMe.Map != null)
                        {
                            mapUniqueID = pawn.SpawnedParentOrMe.Map.uniqueID;
                        }
                    }
                    else
                    {
                        mapUniqueID = pawn.MapHeld.uniqueID;
                    }

                    // Unlike danger mode, this also restores drafted pawns.
                    if (map.uniqueID == mapUniqueID && map.areaManager != null && map.areaManager.AllAreas != null && pawn.playerSettings != null && pawn.RaceProps != null && pawn.playerSettings.SupportsAllowedAreas)
                    {
                        // Pawns with a backupTickDictionary entry are left to the tick loop's
                        // delayed restore. Only the backupAreaDictionary entry is removed here. If
                        // the saved area was deleted, the backup stays until pruning finds the
                        // pawn gone.
                        if (backupAreaDictionary.ContainsKey(pawn.thingIDNumber) && !backupTickDictionary.ContainsKey(pawn.thingIDNumber))
                        {
                            var area = map.areaManager.AllAreas.Where(x => x != null && x.ID == backupAreaDictionary[pawn.thingIDNumber]).FirstOrDefault();

                            if ((area is Area_Allowed) || area is Area_Home)
                            {
                                pawn.playerSettings.AreaRestrictionInPawnCurrentMap = area;

                                backupAreaDictionary.Remove(pawn.thingIDNumber);
                            }
                        }
                    }
                }
            }

            if (hospitalityIsActive && map.areaManager != null && map.areaManager.AllAreas != null)
            {
                foreach (var guest in FuncGetAllGuests.Invoke(map))
                {
                    if (guest != null && guest.AllComps != null)
                    {
                        var thingComp = guest.AllComps.Where(x => x != null && compGuest_Hospitality.IsAssignableFrom(x.GetType())).FirstOrDefault();

                        if (thingComp != null)
                        {
                            if (backupAreaDictionary.ContainsKey(guest.thingIDNumber) && !backupTickDictionary.ContainsKey(guest.thingIDNumber))
                            {
                                var area = map.areaManager.AllAreas.Where(x => x != null && x.ID == backupAreaDictionary[guest.thingIDNumber]).FirstOrDefault();

                                // The guest's saved area is written back through the same
                                // reflected guestArea_int field that danger mode changed.
                                var fieldInfo = AccessTools.Field(compGuest_Hospitality, "guestArea_int");

                                if (fieldInfo != null)
                                {
                                    if ((area is Area_Allowed) || area is Area_Home)
                                    {
                                        fieldInfo.SetValue(thingComp, area);

                                        backupAreaDictionary.Remove(guest.thingIDNumber);
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Both flags are written even for maps not yet in the dictionaries. A false evacuating
            // entry is what enables the guest sound on the next danger switch.
            evacuatingDictionary[map.uniqueID] = false;
            highSensitivityDictionary[map.uniqueID] = false;
        }

        /// <summary>
        /// Saves and loads the static records through this instance. The labels storyDangersCash
        /// and hiveDictionar are the keys in the save file, so changing them would stop existing
        /// saves from finding these entries.
        /// </summary>
        public override void ExposeData()
        {
            Scribe_Collections.Look(ref backupAreaDictionary, "backupAreaDictionary", LookMode.Value, LookMode.Value, ref backupAreaKeys, ref backupAreaValues, true, false, false);
            Scribe_Collections.Look(ref backupTickDictionary, "backupTickDictionary", LookMode.Value, LookMode.Value, ref backupTickKeys, ref backupTickValues, true, false, false);
            Scribe_Collections.Look(ref storyDangersCache, "storyDangersCash", LookMode.Value, LookMode.Value, ref storyDangersKeys, ref storyDangersValues, true, false, false);
            Scribe_Collections.Look(ref evacuatingDictionary, "evacuatingDictionary", LookMode.Value, LookMode.Value, ref evacuatingKeys, ref evacuatingValues, true, false, false);
            Scribe_Collections.Look(ref highSensitivityDictionary, "highSensitivityDictionary", LookMode.Value, LookMode.Value, ref highSensitivityKeys, ref highSensitivityValues, true, false, false);
            Scribe_Collections.Look(ref mechanoidClusterDictionary, "mechanoidClusterDictionary", LookMode.Value, LookMode.Value, ref mechanoidClusterKeys, ref mechanoidClusterValues, true, false, false);
            Scribe_Collections.Look(ref hiveDictionary, "hiveDictionar", LookMode.Value, LookMode.Value, ref hiveKeys, ref hiveValues, true, false, false);
        }

        /// <summary>
        /// These are static, and the constructor empties them for each game. Their contents come
        /// from ExposeData when a save loads, and LoadedGame clears the feature dictionaries that
        /// are turned off.
        /// </summary>
        internal static Dictionary<int, int> backupAreaDictionary = new Dictionary<int, int>();
        /// <summary>
        /// Maps a pawn thing ID to a game tick. Pawns listed here are skipped by both mode changes,
        /// and GameComponentTick restores them once the tick is more than 2500 ticks past.
        /// </summary>
        internal static Dictionary<int, int> backupTickDictionary = new Dictionary<int, int>();
        /// <summary>
        /// Maps a map uniqueID to the danger rating seen at the previous 100-tick check.
        /// </summary>
        internal static Dictionary<int, StoryDanger> storyDangersCache = new Dictionary<int, StoryDanger>();
        /// <summary>
        /// Maps a map uniqueID to whether danger mode last ran on it.
        /// </summary>
        internal static Dictionary<int, bool> evacuatingDictionary = new Dictionary<int, bool>();
        /// <summary>
        /// A per-map flag that normal mode sets to false.
        /// </summary>
        internal static Dictionary<int, bool> highSensitivityDictionary = new Dictionary<int, bool>();
        /// <summary>
        /// Per-map flags, pruned every 2500 ticks when the map lacks mechanoid lords, and cleared
        /// on load when the feature is off.
        /// </summary>
        internal static Dictionary<int, bool> mechanoidClusterDictionary = new Dictionary<int, bool>();
        /// <summary>
        /// Per-map flags, pruned every 2500 ticks when the map has no spawner and no visible hive,
        /// and cleared on load when the feature is off.
        /// </summary>
        internal static Dictionary<int, bool> hiveDictionary = new Dictionary<int, bool>();

        /// <summary>
        /// When true, compGuest_Hospitality and FuncGetAllGuests are used without null checks, so
        /// both must be set before this is turned on.
        /// </summary>
        internal static bool hospitalityIsActive = false;
        internal static Type compGuest_Hospitality = null;
        /// <summary>
        /// Returns the guests of a map to include in shelter moves and restores.
        /// </summary>
        internal static Func<Map, IEnumerable<Pawn>> FuncGetAllGuests = null;

        /// <summary>
        /// Scratch lists that Scribe_Collections uses for keys and values while it saves and loads
        /// the dictionaries.
        /// </summary>
        private List<int> backupAreaKeys = null;
        private List<int> backupAreaValues = null;
        private List<int> backupTickKeys = null;
        private List<int> backupTickValues = null;
        private List<int> storyDangersKeys = null;
        private List<StoryDanger> storyDangersValues = null;
        private List<int> evacuatingKeys = null;
        private List<bool> evacuatingValues = null;
        private List<int> highSensitivityKeys = null;
        private List<bool> highSensitivityValues = null;
        private List<int> mechanoidClusterKeys = null;
        private List<bool> mechanoidClusterValues = null;
        private List<int> hiveKeys = null;
        private List<bool> hiveValues = null;
    }
}
