/*
 * With the predator hunt setting on, reacts when a pawn is given a predator hunting job by putting
 * its prey into danger mode. The prey is tried first as a colonist, then as a guest when
 * Hospitality support is on.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace briveBex
{
    [HarmonyPatch(typeof(JobGiver_GetFood))]
    class Patch_JobGiver_GetFood
    {
        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(JobGiver_GetFood), "TryGiveJob")]
        private static void TryGiveJob_Postfix(Job __result)
        {
            if (Setting.predatorHunt == true && __result != null && __result.def == JobDefOf.PredatorHunt)
            {
                // If the hunt target is not a pawn, the cast yields null, and that null is what
                // the Utility helpers receive.
                Pawn targetHuntee = __result.targetA.Thing as Pawn;
                if (Utility.AllowedAreaChangeDangerModeForSingleColonist(targetHuntee)) { return; }
                if (Watcher.hospitalityIsActive)
                {
                    Utility.AllowedAreaChangeDangerModeForSingleGuest(targetHuntee);
                }
            }
        }
    }
}
