/*
 * Animates one mod's preview image in the mod list. It replaces the PreviewImage result with a
 * numbered frame texture chosen from the time elapsed since the image was first requested.
 */
using System;
using Verse;
using HarmonyLib;
using UnityEngine;
using RimWorld;

namespace briveBex
{
    [HarmonyPatch(typeof(ModMetaData))]
    class Patch_ModMetaData
    {
        /// <summary>
        /// Zero means not started yet, so the clock starts on the first request.
        /// </summary>
        static float startTime = 0;
        /// <summary>
        /// Each frame lasts 0.08 seconds, so 57 frames make a 4.56-second cycle, plus
        /// keepLastFrameSec for holding the last frame.
        /// </summary>
        static float keepSec = 0.08f;
        static int numberOfFrames = 57;
        static float keepLastFrameSec = 0;
        [HarmonyPostfix]
        [HarmonyPriority(int.MinValue)]
        [HarmonyPatch(typeof(ModMetaData), "PreviewImage", MethodType.Getter)]
        private static void PreviewImage_Postfix(ModMetaData __instance, ref Texture2D __result)
        {
            if (__instance != null && __instance.PackageId == "brilarel.no17".ToLower())
            {
                if (startTime == 0) { startTime = Time.time; }
                string texture2DName = null;
                // Example: 1.0 seconds after start, the remainder is 1.0, giving (int)(1.0 / 0.08
                // + 1) = 13, so the texture name is 013.
                float checkRemainder = (Time.time - startTime) % (keepSec * numberOfFrames + keepLastFrameSec);
                if (checkRemainder >= keepSec * numberOfFrames)
                {
                    texture2DName = numberOfFrames.ToString("D3");
                }
                else
                {
                    texture2DName = ((int)(checkRemainder / keepSec + 1)).ToString("D3");
                }
                // Passing true for reportFailure makes ContentFinder report an error when a frame
                // texture is missing.
                __result = ContentFinder<Texture2D>.Get("thumbnail/AAAAthumbnail" + texture2DName, true);
            }
        }
    }
}
