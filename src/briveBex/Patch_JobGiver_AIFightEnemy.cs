/*
 * With the melee setting on, reacts after an AI pawn is given a fight job by putting the pawn it
 * targets into danger mode. This is skipped when the map's danger rating is already High. The
 * target is tried first as a colonist. Only when that reports false, and Hospitality support is
 * on, is it tried as a guest.
 */
using HarmonyLib;
using RimWorld;
using UnityEngine;
using Verse;
using Verse.AI;

namespace briveBex
{
    [HarmonyPatch(typeof(JobGiver_AIFightEnemy))]
    class Patch_JobGiver_AIFightEnemy
    {
        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(JobGiver_AIFightEnemy), "TryGiveJob")]
        private static void TryGiveJob_Postfix(Job __result, Pawn pawn)
        {
            if (Setting.meleeAttack == true && __result != null)
            {
                if (pawn?.MapHeld?.dangerWatcher != null && pawn.MapHeld.dangerWatcher.DangerRating != StoryDanger.High)
                {
                    if (pawn?.mindState?.enemyTarget is Pawn targetPawn)
                    {
                        // True means the target was handled as a colonist, so the guest path is
                        // not tried.
                        if (Utility.AllowedAreaChangeDangerModeForSingleColonist(targetPawn)) { return; }
                        if (Watcher.hospitalityIsActive)
                        {
                            Utility.AllowedAreaChangeDangerModeForSingleGuest(targetPawn);
                        }
                    }
                }
            }
        }
    }
}
