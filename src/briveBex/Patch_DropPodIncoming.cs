/*
 * Runs before a drop pod unloads and decides which nearby pawns go into danger-mode area
 * restrictions. A mechanoid pod sets the map's mechanoid cluster flag in Watcher and switches the
 * whole map to danger mode, at most once per game tick. With the drop pod setting on, any other
 * pod is checked for pawns inside. If any of them belongs to a faction hostile to the player,
 * every player pawn on that map within 31 cells is switched. With Hospitality support on, guests
 * within range whose faction an arriving faction is hostile to are switched too. Exceptions are
 * only logged, so the original spawn still runs.
 */
using System;
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using System.Linq;

namespace briveBex
{
    [HarmonyPatch(typeof(DropPodIncoming))]
    class Patch_DropPodIncoming
    {
        /// <summary>
        /// Game tick of the last mechanoid pod handled; -1 means none yet. It is shared by all
        /// maps, and a second mechanoid pod in the same tick falls through to the ordinary drop pod
        /// branch.
        /// </summary>
        internal static int mechanoidClusterArrivalTick = -1;
        /// <summary>
        /// Highest priority, so this prefix runs ahead of other prefixes while the pawns are still
        /// inside the pod's container.
        /// </summary>
        [HarmonyPrefix]
        [HarmonyPriority(int.MaxValue)]
        [HarmonyPatch(typeof(DropPodIncoming), "SpawnThings")]
        private static void SpawnThings_Prefix(DropPodIncoming __instance)
        {
            try
            {
                if (__instance?.Map != null && __instance.Position != IntVec3.Invalid && __instance.innerContainer != null)
                {
                    if (Setting.mechanoidCluster && Find.TickManager.TicksGame != mechanoidClusterArrivalTick && __instance.def?.defName == "DropPodIncomingMechanoid")
                    {
                        mechanoidClusterArrivalTick = Find.TickManager.TicksGame;
                        if (Watcher.mechanoidClusterDictionary == null) { Watcher.mechanoidClusterDictionary = new Dictionary<int, bool>(); }
                        Watcher.mechanoidClusterDictionary[__instance.Map.uniqueID] = true;
                        Watcher.AllowedAreaChangeDangerMode(__instance.Map);
                    }
                    else if (Setting.dropPod)
                    {
                        List<Pawn> allPawns = new List<Pawn>();
                        allPawns.AddRange(Utility.GetCorrectNestedThings<Pawn>(__instance));
                        if (allPawns.Any())
                        {
                            // This is a lazy query, so each Any call below enumerates the arriving
                            // pawns again.
                            IEnumerable<Faction> factions = allPawns.Where(x => x.Faction != null).Select(y => y.Faction);
                            // Keeps only player pawns currently held on the pod's map, matched by
                            // the map's uniqueID.
                            List<Pawn> pawnList = Find.World.PlayerPawnsForStoryteller.Where(x => x != null && x.MapHeld != null && x.MapHeld.uniqueID == __instance.Map.uniqueID).ToList();
                            for (int i = pawnList.Count - 1; i >= 0; i--)
                            {
                                // The hostility test does not depend on i, so either every
                                // colonist in range is switched or none is.
                                if (factions.Any(x => x.HostileTo(Faction.OfPlayer)))
                                {
                                    // Example: a colonist 20 cells from the pod gives
                                    // LengthHorizontal 20 <= 31 and is switched; a colonist 40
                                    // cells away is not.
                                    if ((__instance.Position - pawnList[i].Position).LengthHorizontal <= 31f)
                                    {
                                        Utility.AllowedAreaChangeDangerModeForSingleColonist(pawnList[i]);
                                    }
                                }
                            }
                            if (Watcher.hospitalityIsActive)
                            {
                                // Guests without a faction are dropped, since hostility is tested
                                // against each guest's own faction.
                                List<Pawn> guests = Watcher.FuncGetAllGuests(__instance.Map).Where(x => x != null && x.MapHeld != null && x.Faction != null).ToList();
                                for (int j = guests.Count - 1; j >= 0; j--)
                                {
                                    // Unlike the colonist loop, this test uses the guest's faction
                                    // rather than the player faction.
                                    if (factions.Any(x => x.HostileTo(guests[j].Faction)))
                                    {
                                        if ((__instance.Position - guests[j].Position).LengthHorizontal <= 31f)
                                        {
                                            Utility.AllowedAreaChangeDangerModeForSingleGuest(guests[j]);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                Log.Warning($" threw exception in Patch_DropPodIncoming.SpawnThings_Prefix {e.ToString()}");
            }

        }
    }
}
