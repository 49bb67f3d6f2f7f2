/*
 * Runs once at game startup. It applies every Harmony patch in this assembly. If the Hospitality
 * mod is active, it then uses reflection to find that mod's guest component type and its static
 * GetAllGuests(Map) method, wrapped as a delegate. Hospitality support is switched on only when
 * both lookups succeed.
 */
using System;
using System.Collections.Generic;
using Verse;
using HarmonyLib;
using System.Reflection;
using UnityEngine;

namespace briveBex
{
    [StaticConstructorOnStartup]
    public class Main
    {
        static Main()
        {
            var harmony = new Harmony("quanelin_AAAA.HarmonyPatch");
            harmony.PatchAll(Assembly.GetExecutingAssembly());


            //hospitality
            if (ModsConfig.IsActive("Orion.Hospitality".ToLower()))
            {
                Watcher.compGuest_Hospitality = AccessTools.TypeByName("Hospitality.CompGuest");
                Watcher.FuncGetAllGuests = AccessTools.MethodDelegate<Func<Map, IEnumerable<Pawn>>>(AccessTools.Method(AccessTools.TypeByName("Hospitality.Utilities.GuestUtility"), "GetAllGuests", new[] { typeof(Map) }));

                // Either lookup can come back null, so the guest code in the patches stays off
                // unless both resolved.
                if (Watcher.compGuest_Hospitality != null && Watcher.FuncGetAllGuests != null)
                {
                    Watcher.hospitalityIsActive = true;
                }
            }

        }
    }
}
