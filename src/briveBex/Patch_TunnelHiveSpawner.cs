/*
 * With the hive setting on, runs after a tunnel hive spawner spawns: it sets that map's hive flag
 * in Watcher and switches the map to danger mode. The hive count patch clears the flag again once
 * no unfogged hives remain.
 */
using System.Collections.Generic;
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace briveBex
{
    [HarmonyPatch(typeof(TunnelHiveSpawner))]
    class Patch_TunnelHiveSpawner
    {
        /// <summary>
        /// Tick of the last handled spawn, shared by all maps. Further spawns in the same tick,
        /// even on another map, are skipped.
        /// </summary>
        internal static int hiveSpawnTick = 0;
        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(TunnelHiveSpawner), "Spawn")]
        private static void Spawn_Postfix(Map map)
        {
            if (Setting.hive && map != null && Find.TickManager.TicksGame != hiveSpawnTick)
            {
                hiveSpawnTick = Find.TickManager.TicksGame;
                if (Watcher.hiveDictionary == null) { Watcher.hiveDictionary = new Dictionary<int, bool>(); }
                Watcher.hiveDictionary[map.uniqueID] = true;
                Watcher.AllowedAreaChangeDangerMode(map);
            }
        }
    }
}
