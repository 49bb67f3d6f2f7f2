/*
 * When a mechanoid cluster's defending lord is defeated and the cluster setting is on, clears the
 * map's mechanoid cluster flag in Watcher. It also returns the map to normal area mode if the
 * danger rating is below Utility.GetThreshold. This undoes the flag set when mechanoid drop pods
 * land.
 */
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;

namespace briveBex
{
    [HarmonyPatch(typeof(LordJob_MechanoidDefendBase))]
    class Patch_LordJob_MechanoidDefendBase
    {
        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(LordJob_MechanoidDefendBase), "OnDefeat")]
        private static void OnDefeat_Postfix(Lord ___lord)
        {
            if (Setting.mechanoidCluster)
            {
                if (___lord?.Map?.dangerWatcher != null)
                {
                    if (Watcher.mechanoidClusterDictionary == null) { Watcher.mechanoidClusterDictionary = new Dictionary<int, bool>(); }
                    Watcher.mechanoidClusterDictionary[___lord.Map.uniqueID] = false;
                    if (___lord.Map.dangerWatcher.DangerRating < Utility.GetThreshold(___lord.Map))
                    {
                        Watcher.AllowedAreaChangeNormalMode(___lord.Map);
                    }
                }
            }
        }
    }
}
