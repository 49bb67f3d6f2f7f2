// Stand-in for RimWorld's defs (Def, ThingDef, SoundDef, JobDef), their DefOf classes, the start-up attributes, and sound and mote effects.
using System;
using System.Collections.Generic;
using RimWorld;
using Verse;
using UnityEngine;

namespace Verse
{
    [AttributeUsage(AttributeTargets.Class)]
    public class StaticConstructorOnStartupAttribute : Attribute
    {
    }

    public class Def
    {
        public string defName;
    }

    public class ThingDef : Def
    {
        public GraphicData graphicData;
    }

    public class GraphicData
    {
        public string texPath;
    }

    public class SoundDef : Def
    {
    }

    public class JobDef : Def
    {
    }

    public static class GenText
    {
        public static bool NullOrEmpty(this string s) => string.IsNullOrEmpty(s);
    }
}

namespace Verse.Sound
{
    public static class SoundStarter
    {
        public static List<SoundDef> played = new List<SoundDef>();

        /// <summary>
        /// Records the def in played instead of playing a sound, as RimWorld does.
        /// </summary>
        public static void PlayOneShotOnCamera(this SoundDef soundDef, Map onlyThisMap = null) => played.Add(soundDef);
    }
}

namespace RimWorld
{
    [AttributeUsage(AttributeTargets.Class)]
    public class DefOfAttribute : Attribute
    {
    }

    public static class ThingDefOf
    {
        /// <summary>
        /// This stub builds a fixed def here, while RimWorld fills its DefOf fields from the loaded
        /// defs at start-up.
        /// </summary>
        public static ThingDef Mote_ColonistFleeing = new ThingDef { defName = "Mote_ColonistFleeing", graphicData = new GraphicData { texPath = "Things/Mote/ColonistFleeing" } };
    }

    public static class JobDefOf
    {
        public static JobDef AttackMelee = new JobDef { defName = "AttackMelee" };
        public static JobDef PredatorHunt = new JobDef { defName = "PredatorHunt" };
    }

    public static class MoteMaker
    {
        public static List<(Pawn pawn, Texture2D icon)> speechBubbles = new List<(Pawn, Texture2D)>();

        public static void MakeSpeechBubble(Pawn pawn, Texture2D icon) => speechBubbles.Add((pawn, icon));
    }
}
