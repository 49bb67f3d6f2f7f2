/*
 * When an aggressive animals incident succeeds against a map, marks that map as high sensitivity
 * in Watcher and switches the whole map to danger mode.
 */
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace briveBex
{
    [HarmonyPatch(typeof(IncidentWorker_AggressiveAnimals))]
    class Patch_IncidentWorker_AggressiveAnimals
    {
        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(IncidentWorker_AggressiveAnimals), "TryExecuteWorker")]
        private static void TryExecuteWorker_Postfix(IncidentParms parms, bool __result)
        {
            if (__result == true)
            {
                // Incident targets that are not maps are ignored.
                if (parms.target is Map map)
                {
                    // The dictionary is created on first use, and its entries are keyed by map
                    // uniqueID.
                    if (Watcher.highSensitivityDictionary == null) { Watcher.highSensitivityDictionary = new Dictionary<int, bool>(); }
                    Watcher.highSensitivityDictionary[map.uniqueID] = true;
                    Watcher.AllowedAreaChangeDangerMode(map);
                }
            }
        }
    }
}
