/*
 * Moves a pawn's allowed-area restriction to a matching "safe" area when danger arises, and stores
 * the previous area ID and the tick of the switch in Watcher dictionaries keyed by thingIDNumber,
 * presumably for a later restore. Colonists are switched through playerSettings; guests are
 * switched by reading and writing a field on a hospitality comp found by reflection. The safe area
 * is found by matching its label against the current area's label plus the suffix pattern from
 * GetSuffix. GetThreshold picks a per-map StoryDanger level from Watcher flags and settings. The
 * class also walks nested thing holders recursively and wraps Awake checks so exceptions are
 * caught.
 */
using HarmonyLib;
using RimWorld;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using Verse;
using Verse.AI;
using Verse.AI.Group;
using System.Text.RegularExpressions;
using Verse.Sound;
using UnityEngine;


namespace briveBex
{
    public static class Utility
    {
        /// <summary>
        /// Returns true only after the pawn has been moved to a safe area. It returns false with no
        /// state changed if any precondition fails: no resolvable map, no area manager or areas, no
        /// player settings or race, allowed areas unsupported, drafted, not among the storyteller's
        /// player pawns, no current restriction, or no matching safe area.
        /// </summary>
        internal static bool AllowedAreaChangeDangerModeForSingleColonist(Pawn pawn)
        {
            if (pawn is null) return false;

            // MapHeld comes first; the spawned parent's map is the fallback, so a pawn held inside
            // a spawned container can still resolve a map.
            Map map = pawn.MapHeld ?? (pawn.SpawnedParentOrMe is null ? null : pawn.SpawnedParentOrMe.Map);

            if (map is null) return false;
            else if (map.areaManager is null) return false;
            else if (map.areaManager.AllAreas is null) return false;
            else if (pawn.playerSettings is null) return false;
            else if (pawn.RaceProps is null) return false;
            else if (!pawn.playerSettings.SupportsAllowedAreas) return false;
            else if (pawn.Drafted) return false;
            else if (!Find.World.PlayerPawnsForStoryteller.Any(x => x != null && x.thingIDNumber == pawn.thingIDNumber)) return false;// colonists
            else
            {
                // A null restriction means the pawn is unrestricted, so there is no label to build
                // the safe-area pattern from and nothing is switched.
                Area area_AllowedBefore = pawn.playerSettings.AreaRestrictionInPawnCurrentMap;

                if (area_AllowedBefore is null) return false;
                else
                {
                    // The safe zone is the first Area_Allowed whose label is the current zone's
                    // label followed by the suffix, case-insensitive. The current label is escaped
                    // and anchored, so a label "Home" with default suffix gives the pattern
                    // "^Home#safe$", which does not match "MyHome#safe".
                    Area_Allowed i = map.areaManager.AllAreas// Area
                        .Where(x => x is Area_Allowed && Regex.IsMatch(x.Label, "^" + Regex.Escape(area_AllowedBefore.Label) + GetSuffix, RegexOptions.IgnoreCase | RegexOptions.ECMAScript))
                        .Cast<Area_Allowed>()
                        .FirstOrDefault();

                    if (i is null) return false;
                    else
                    {
                        // The pre-switch area is recorded before it is overwritten. If an entry
                        // already exists it is replaced, so only the most recent previous area is
                        // kept.
                        if (!Watcher.backupAreaDictionary.ContainsKey(pawn.thingIDNumber)) Watcher.backupAreaDictionary.Add(pawn.thingIDNumber, area_AllowedBefore.ID);
                        else Watcher.backupAreaDictionary[pawn.thingIDNumber] = area_AllowedBefore.ID;
                        pawn.playerSettings.AreaRestrictionInPawnCurrentMap = i;

                        // pawn.Map is null when the pawn is not spawned, so the bubble is shown
                        // only for spawned pawns. It reuses the texture path of the
                        // colonist-fleeing mote.
                        if (Setting.emotes && pawn.Map is not null)
                        {
                            MoteMaker.MakeSpeechBubble(pawn, ContentFinder<Texture2D>.Get(ThingDefOf.Mote_ColonistFleeing.graphicData.texPath, true));
                        }
                        else { }

                        if (Setting.soundEffect)
                        {
                            AAAA_DefOf.AAAA_Surprise.PlayOneShotOnCamera(null);
                        }
                        else { }

                        // Resets the pawn's interaction timer right after the switch.
                        ShutUp(pawn);

                        // The switch tick is stored under the same key as the area backup, so both
                        // dictionaries describe the same switch.
                        if (!Watcher.backupTickDictionary.ContainsKey(pawn.thingIDNumber)) Watcher.backupTickDictionary.Add(pawn.thingIDNumber, Find.TickManager.TicksGame);
                        else Watcher.backupTickDictionary[pawn.thingIDNumber] = Find.TickManager.TicksGame;

                        return true;
                    }
                }
            }
        }

        /// <summary>
        /// Guest version of the colonist switch. The area lives in a private "guestArea_int" field
        /// of the first comp whose type is Watcher.compGuest_Hospitality or a subclass of it.
        /// Unlike the colonist path, it also interrupts the guest's jobs, refreshes lord duties and
        /// wakes a sleeping guest. It returns true only when the field was rewritten.
        /// </summary>
        internal static bool AllowedAreaChangeDangerModeForSingleGuest(Pawn guest)
        {
            if (Watcher.compGuest_Hospitality is null) return false;//no harmony patch

            if (guest is null) return false;
            else
            {
                Map map = guest.MapHeld ?? (guest.SpawnedParentOrMe is null ? null : guest.SpawnedParentOrMe.Map);

                if (map is null) return false;
                else if (map.areaManager is null) return false;
                else if (map.areaManager.AllAreas is null) return false;
                else if (guest.AllComps is null) return false;
                else
                {
                    // IsAssignableFrom also accepts subclasses of the resolved comp type. Null
                    // comps are skipped.
                    ThingComp x_Hospitality = guest.AllComps
                        .Where(x => x != null && Watcher.compGuest_Hospitality.IsAssignableFrom(x.GetType()))
                        .FirstOrDefault();

                    if (x_Hospitality is null) return false;
                    else
                    {
                        // The field is looked up by name on each call. If the lookup fails, the
                        // method returns false before anything is changed.
                        FieldInfo f = AccessTools.Field(Watcher.compGuest_Hospitality, "guestArea_int");

                        if (f is null) return false;
                        else
                        {
                            // The "as" cast gives null when the field holds no Area, and the
                            // method then ends with false.
                            Area area_AllowedBefore = f.GetValue(x_Hospitality) as Area;

                            if (area_AllowedBefore is null) return false;
                            else
                            {
                                Area_Allowed i = map.areaManager.AllAreas
                                    .Where(x => x is Area_Allowed && Regex.IsMatch(x.Label, "^" + Regex.Escape(area_AllowedBefore.Label) + GetSuffix, RegexOptions.IgnoreCase | RegexOptions.ECMAScript))
                                    .Cast<Area_Allowed>()
                                    .FirstOrDefault();

                                if (i is null) return false;
                                else
                                {
                                    if (!Watcher.backupAreaDictionary.ContainsKey(guest.thingIDNumber)) Watcher.backupAreaDictionary.Add(guest.thingIDNumber, area_AllowedBefore.ID);
                                    else Watcher.backupAreaDictionary[guest.thingIDNumber] = area_AllowedBefore.ID;
                                    // The value is written straight into the field through
                                    // reflection, so no property setter on the comp is run.
                                    f.SetValue(x_Hospitality, i);

                                    if (Setting.emotes && guest.Map is not null)
                                    {
                                        MoteMaker.MakeSpeechBubble(guest, ContentFinder<Texture2D>.Get(ThingDefOf.Mote_ColonistFleeing.graphicData.texPath, true));
                                    }
                                    else { }

                                    if (Setting.soundEffect)
                                    {
                                        AAAA_DefOf.AAAA_Surprise.PlayOneShotOnCamera(null);
                                    }
                                    else { }

                                    ShutUp(guest);

                                    if (!Watcher.backupTickDictionary.ContainsKey(guest.thingIDNumber)) Watcher.backupTickDictionary.Add(guest.thingIDNumber, Find.TickManager.TicksGame);
                                    else Watcher.backupTickDictionary[guest.thingIDNumber] = Find.TickManager.TicksGame;

                                    // Queued priority work is cleared and the current job is ended
                                    // by force, so the guest picks new work under the new area
                                    // instead of finishing a job elsewhere.
                                    if (guest.mindState is not null && guest.mindState.priorityWork is not null && guest.jobs is not null)
                                    {
                                        guest.mindState.priorityWork.ClearPrioritizedWorkAndJobQueue();
                                        guest.jobs.EndCurrentJob(JobCondition.InterruptForced, true, true);
                                    }
                                    else { }

                                    Lord lord = guest.GetLord();
                                    // Lord duties are rebuilt so a guest driven by a lord toil
                                    // gets duties recalculated after the area change.
                                    if (lord?.CurLordToil is not null)
                                    {
                                        lord.CurLordToil.UpdateAllDuties();
                                    }
                                    else { }

                                    // WakeUp runs only when the awake check completed normally and
                                    // reported the guest asleep.
                                    if (guest.health is not null && guest.health.capacities is not null && !AwakeSafe(guest, out bool threwException) && !threwException)//If there is no value, Awake method may cause NullPointerException. So if it happens, do not excute WakeUp method.
                                    {
                                        RestUtility.WakeUp(guest);
                                    }
                                    else { }

                                    return true;
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sets the private lastInteractionTime field of the pawn's interaction tracker to the
        /// current game tick, found by reflection on each call. Nothing happens if the pawn, its
        /// tracker or the field is missing.
        /// </summary>
        internal static void ShutUp(Pawn pawn)
        {
            if (pawn is not null && pawn.interactions is not null)
            {
                FieldInfo f_lastInteractionTime = AccessTools.Field(typeof(Pawn_InteractionsTracker), "lastInteractionTime");
                if (f_lastInteractionTime is not null)
                {
                    f_lastInteractionTime.SetValue(pawn.interactions, Find.TickManager.TicksGame);
                }
                else { }
            }
            else { }
        }

        /// <summary>
        /// Returns StoryDanger.None when the map is flagged in the mechanoid-cluster or hive
        /// dictionary. Otherwise it returns Low in high-sensitivity mode and High when not in that
        /// mode. For example, if hiveDictionary[3] is true, map 3 gets None whatever the
        /// sensitivity setting. Missing dictionaries are created empty, and a missing key counts as
        /// false.
        /// </summary>
        internal static StoryDanger GetThreshold(Map map)
        {
            if (Watcher.mechanoidClusterDictionary is null) Watcher.mechanoidClusterDictionary = new Dictionary<int, bool>();
            else { }
            // The map is looked up by uniqueID, and a present key must also hold true for the
            // check to apply.
            if (Watcher.mechanoidClusterDictionary.ContainsKey(map.uniqueID) && Watcher.mechanoidClusterDictionary[map.uniqueID])
            {
                return StoryDanger.None;
            }
            else { }

            if (Watcher.hiveDictionary is null) Watcher.hiveDictionary = new Dictionary<int, bool>();
            else { }
            if (Watcher.hiveDictionary.ContainsKey(map.uniqueID) && Watcher.hiveDictionary[map.uniqueID])
            {
                return StoryDanger.None;
            }
            else { }

            if (!IsHighSensitivityMode(map))
            {
                return StoryDanger.High;
            }
            else
            {
                return StoryDanger.Low;
            }
        }

        /// <summary>
        /// The global setting takes precedence over per-map flags. Without it, the result is true
        /// only for a non-null map whose uniqueID maps to true in highSensitivityDictionary.
        /// </summary>
        private static bool IsHighSensitivityMode(this Map map)
        {
            if (Setting.highSensitivityMode)
            {
                return true;
            }
            else
            {
                if (Watcher.highSensitivityDictionary is null) Watcher.highSensitivityDictionary = new Dictionary<int, bool>();
                else { }

                if (map is not null && Watcher.highSensitivityDictionary.ContainsKey(map.uniqueID) && Watcher.highSensitivityDictionary[map.uniqueID])
                {
                    return true;
                }
                else { }

                return false;
            }
        }


        /// <summary>
        /// Cache for the suffix regex. It is built on the first read of GetSuffix, and this getter
        /// never clears it, so later changes to Setting.suffix are picked up only if
        /// processedSuffix is reset to null or empty.
        /// </summary>
        internal static string processedSuffix;
        internal static string GetSuffix
        {
            get
            {
                // Escaping turns every character of the configured suffix into a literal, and "$"
                // anchors it to the end of the label. For example, a suffix "+safe" becomes
                // "\+safe$".
                if (processedSuffix.NullOrEmpty())
                {
                    if (Setting.suffix.NullOrEmpty())
                    {
                        processedSuffix = "#safe$";
                    }
                    else
                    {
                        processedSuffix = Regex.Escape(Setting.suffix) + "$";
                    }
                }
                else { }

                return processedSuffix;
            }
        }


        #region reply

        /// <summary>
        /// Dispatches on the holder's runtime type. IThingHolder is tested first, so a
        /// ThingWithComps that is also an IThingHolder goes to GateA. Any other object yields an
        /// empty sequence, and an error is logged only for value types.
        /// </summary>
        public static IEnumerable<T> GetCorrectNestedThings<T>(object holder, Func<T, bool> conditionGetter = null, bool isRootOnly = false, bool distinct = true) where T : Thing
        {
            if (holder is IThingHolder iThingHolder)
            {
                return GetCorrectNestedThingsGateA(iThingHolder, conditionGetter, isRootOnly, distinct);
            }
            else if (holder is ThingWithComps thingWithComps)
            {
                return GetCorrectNestedThingsGateB(thingWithComps, conditionGetter, isRootOnly, distinct);
            }
            else
            {
                if (holder.GetType().IsValueType) Log.Error($"[quanelin mod] GetCorrectNestedThings method cannot process value types. Please provide an object that implements IThingHolder or ThingWithComps interface.");
                return Enumerable.Empty<T>();
            }
        }

        /// <summary>
        /// An iterator, so the collection runs only when the result is first enumerated, and again
        /// on each new enumeration. Holder comps are searched before the holder itself.
        /// </summary>
        private static IEnumerable<T> GetCorrectNestedThingsGateA<T>(IThingHolder holder, Func<T, bool> conditionGetter = null, bool isRootOnly = false, bool distinct = true) where T : Thing
        {
            List<T> things = new List<T>();

            if (holder is ThingWithComps thingWithComps)
            {
                foreach (ThingComp comp in thingWithComps.AllComps.Where(x => x is IThingHolder))
                {
                    GetCorrectNestedThingsImpl(comp as IThingHolder, things, conditionGetter, isRootOnly);
                }
            }
            else { }

            if (holder is not null)
            {
                GetCorrectNestedThingsImpl(holder, things, conditionGetter, isRootOnly);
            }
            else { }

            if (things.Any())
            {
                IEnumerable<T> r;
                // The same thing can be reached more than once, for example through a comp and
                // again through child holders. Distinct removes such repeats under default
                // equality, keeping first-seen order.
                if (distinct) r = things.Distinct();
                else r = things;

                foreach (T thing in r)
                {
                    yield return thing;
                }
            }
            else { }

            yield break;
        }

        /// <summary>
        /// Things from every holder comp are collected first, then yielded once.
        /// </summary>
        private static IEnumerable<T> GetCorrectNestedThingsGateB<T>(ThingWithComps thingWithCompsWithIThingHolder, Func<T, bool> conditionGetter = null, bool isRootOnly = false, bool distinct = true) where T : Thing
        {
            // A null holder yields an empty sequence.
            if (thingWithCompsWithIThingHolder is not null)
            {
                List<T> things = new List<T>();

                foreach (ThingComp comp in thingWithCompsWithIThingHolder.AllComps.Where(x => x is IThingHolder))
                {
                    GetCorrectNestedThingsImpl(comp as IThingHolder, things, conditionGetter, isRootOnly);
                }

                if (things.Any())
                {
                    IEnumerable<T> r;
                    if (distinct) r = things.Distinct();
                    else r = things;

                    foreach (T thing in r)
                    {
                        yield return thing;
                    }
                }
                else { }

                yield break;
            }
            else { }
        }

        /// <summary>
        /// Recursive walk that appends to the shared list. It first adds the holder's direct things
        /// that are of type T and pass the condition, then descends into those things, then into
        /// the holder's own holder comps, then into its child holders. Only the top call can pass
        /// isRootOnly as true. The flag stops the walk only when the root had at least one direct
        /// match; otherwise comps and child holders are still searched.
        /// </summary>
        private static void GetCorrectNestedThingsImpl<T>(IThingHolder holder, List<T> things, Func<T, bool> conditionGetter, bool isRootOnly) where T : Thing
        {
            IEnumerable<Thing> r1_myThings = holder?.GetDirectlyHeldThings()?.Where(x => x is T && (conditionGetter is null || conditionGetter((T)x)));

            if (r1_myThings is not null && r1_myThings.Any())
            {
                // Cast is lazy, so each enumeration of myThings re-runs the filter and the
                // conditionGetter calls.
                IEnumerable<T> myThings = r1_myThings.Cast<T>();
                things.AddRange(myThings);

                if (isRootOnly) { return; }
                else { }

                // Descent through this branch happens only through things that already matched T
                // and the condition. Non-matching things are reached only through the comp or
                // child-holder steps below.
                foreach (T childHolder in myThings.Where(x => x is IThingHolder || x is ThingWithComps))
                {
                    //this for "not ThingWithComps.IThingHolder".
                    if (childHolder is IThingHolder holder2)
                    {
                        GetCorrectNestedThingsImpl(holder2, things, conditionGetter, false);
                    }
                    else if (childHolder is ThingWithComps thingWithComps)
                    {
                        foreach (IThingHolder compHolder in thingWithComps.AllComps.OfType<IThingHolder>())
                        {
                            GetCorrectNestedThingsImpl(compHolder, things, conditionGetter, false);
                        }
                    }
                }
            }
            else { }


            //this for "not ThingWithComps.IThingHolder".
            if (holder is ThingWithComps thingWithComps2)
            {
                foreach (ThingComp comp in thingWithComps2.AllComps.Where(x => x is IThingHolder))
                {
                    GetCorrectNestedThingsImpl(comp as IThingHolder, things, conditionGetter, false);
                }
            }
            else { }

            List<IThingHolder> extraChildHolders = new List<IThingHolder>();
            // GetChildHolders fills the supplied list, and each child holder gets a full recursive
            // pass.
            holder.GetChildHolders(extraChildHolders);

            if (extraChildHolders is not null && extraChildHolders.Any())
            {
                foreach (IThingHolder childHolder in extraChildHolders)
                {
                    GetCorrectNestedThingsImpl(childHolder, things, conditionGetter, false);
                }
            }
            else { }
        }

        #endregion


        #region Helper
        /// <summary>
        /// Treats a pawn whose Awake call throws as awake. The exception is logged as a warning,
        /// and true is returned.
        /// </summary>
        public static bool AwakeSafe(this Pawn pawn)
        {
            try
            {
                if (pawn.Awake()) return true;
            }
            catch (Exception ex)
            {
                Log.Warning(pawn + " threw exception in RestUtility.Awake " + pawn.def.defName + ": " + ex.ToString());
                return true;
            }

            return false;
        }

        /// <summary>
        /// Same rule as the overload above, but threwException lets a caller tell a real "awake"
        /// result from one caused by an exception. For example, the guest switch uses it to avoid
        /// waking a pawn whose awake check failed.
        /// </summary>
        public static bool AwakeSafe(this Pawn pawn, out bool threwException)
        {
            try
            {
                if (pawn.Awake())
                {
                    threwException = false;
                    return true;
                }
            }
            catch (Exception ex)
            {
                Log.Warning(pawn + " threw exception in RestUtility.Awake " + pawn.def.defName + ": " + ex.ToString());
                threwException = true;
                return true;
            }

            threwException = false;
            return false;
        }
        #endregion
    }
}
