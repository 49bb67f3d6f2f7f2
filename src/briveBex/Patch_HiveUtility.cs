/*
 * After the game counts a map's spawned hives with fogged ones filtered out, a result of zero
 * clears that map's hive flag in Watcher when the hive setting is on. The map is also returned to
 * normal area mode if its danger rating is below the threshold from Utility.GetThreshold. The flag
 * itself is set by the tunnel hive spawner patch.
 */
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace briveBex
{
    [HarmonyPatch(typeof(HiveUtility))]
    class Patch_HiveUtility
    {
        /// <summary>
        /// Lowest priority, so __result already reflects every other postfix.
        /// </summary>
        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(HiveUtility), "TotalSpawnedHivesCount")]
        private static void TotalSpawnedHivesCount_Postfix(Map map, bool filterFogged, int __result)
        {
            if (Setting.hive && filterFogged && __result == 0)
            {
                if (map?.dangerWatcher != null)
                {
                    if (Watcher.hiveDictionary == null) { Watcher.hiveDictionary = new Dictionary<int, bool>(); }
                    Watcher.hiveDictionary[map.uniqueID] = false;
                    if (map.dangerWatcher.DangerRating < Utility.GetThreshold(map))
                    {
                        Watcher.AllowedAreaChangeNormalMode(map);
                    }
                }
            }
        }
    }
}
