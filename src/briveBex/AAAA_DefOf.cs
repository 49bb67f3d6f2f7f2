/*
 * Exposes one sound def, filled in by RimWorld's DefOf loader by field name.
 */
using RimWorld;
using UnityEngine;
using Verse;
using Verse.Sound;

namespace briveBex
{
    [DefOf]
    public static class AAAA_DefOf
    {
        public static SoundDef AAAA_Surprise;
    }
}
