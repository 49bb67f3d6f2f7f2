// Stand-in for RimWorld's game state and services: Find, TickManager, World, PawnsFinder, GameComponent, Log, ModsConfig, Scribe, ContentFinder.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using RimWorld;
using Verse;
using UnityEngine;

namespace Verse
{
    public static class Find
    {
        public static TickManager TickManager;
        public static World World;
        public static List<Map> Maps;
    }

    public class TickManager
    {
        public int TicksGame;
    }

    public class World
    {
        public List<Pawn> PlayerPawnsForStoryteller = new List<Pawn>();
    }

    public class Game
    {
        public List<GameComponent> components = new List<GameComponent>();
    }

    public abstract class GameComponent
    {
        public virtual void FinalizeInit()
        {
        }

        public virtual void LoadedGame()
        {
        }

        public virtual void GameComponentTick()
        {
        }

        public virtual void ExposeData()
        {
        }
    }

    public static class Log
    {
        public static List<string> errors = new List<string>();

        public static void Warning(string text) => Console.Error.WriteLine("Warning: " + text);

        public static void Error(string text)
        {
            errors.Add(text);
            Console.Error.WriteLine("Error: " + text);
        }
    }

    public static class ModsConfig
    {
        public static HashSet<string> active = new HashSet<string>();

        public static bool IsActive(string packageId) => active.Contains(packageId.ToLower());
    }

    public enum LookMode
    {
        Value
    }

    public enum LoadSaveMode
    {
        Inactive,
        Saving,
        LoadingVars
    }

    public static class Scribe
    {
        public static LoadSaveMode mode;
        public static Dictionary<string, object> saved = new Dictionary<string, object>();
    }

    public static class Scribe_Collections
    {
        /// <summary>
        /// Keeps the pairs in Scribe.saved under the label instead of writing RimWorld's XML, and
        /// ignores the look modes, the working lists and the flags.
        /// </summary>
        public static void Look<K, V>(ref Dictionary<K, V> dict, string label, LookMode keyLookMode, LookMode valueLookMode, ref List<K> keysWorkingList, ref List<V> valuesWorkingList, bool logNullErrors = true, bool saveDestroyedKeys = false, bool saveDestroyedValues = false)
        {
            if (Scribe.mode == LoadSaveMode.Saving)
            {
                Scribe.saved[label] = dict?.ToList();
            }
            else if (Scribe.mode == LoadSaveMode.LoadingVars)
            {
                dict = Scribe.saved.TryGetValue(label, out var pairs) && pairs != null ? ((List<KeyValuePair<K, V>>)pairs).ToDictionary(p => p.Key, p => p.Value) : null;
            }
        }
    }

    public static class ContentFinder<T> where T : class
    {
        public static string modFolder;

        public static T Get(string itemPath, bool reportFailure = true)
        {
            // Looks only in this one mod folder for a PNG and returns a texture carrying just its
            // path as name, where RimWorld searches the loaded content of the active mods.
            if (File.Exists(Path.Combine(modFolder, "Textures", itemPath + ".png")))
            {
                return new Texture2D { name = itemPath } as T;
            }
            if (reportFailure)
            {
                Log.Error("Could not load " + typeof(T).Name + " at " + itemPath);
            }
            return null;
        }
    }
}

namespace RimWorld
{
    public static class PawnsFinder
    {
        public static IEnumerable<Pawn> AllMaps_Spawned => Find.Maps.SelectMany(m => m.listerThings.AllThings.OfType<Pawn>());
        public static IEnumerable<Pawn> AllMapsWorldAndTemporary_AliveOrDead => AllMaps_Spawned.Union(Find.World.PlayerPawnsForStoryteller);
    }
}

namespace UnityEngine
{
    public class Texture2D
    {
        public string name;
    }

    public static class Time
    {
        public static float time;
    }
}
