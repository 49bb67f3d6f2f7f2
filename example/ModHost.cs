// The game's part: loads a mod from its folder, starts it, sets up a map with pawns and ticks the mod's game components.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Xml.Linq;
using RimWorld;
using UnityEngine;
using Verse;

namespace Example
{
    public static class ModHost
    {
        /// <summary>
        /// Set by Start to the mod's one assembly that references the defs' assembly. StartGame
        /// reads it, so Start must run first.
        /// </summary>
        public static Assembly Mod;
        /// <summary>
        /// Set by StartGame. Tick reads its components, so StartGame must come before any Tick.
        /// </summary>
        public static Game Game;

        public static string FindModDir()
        {
            // Walks up from the program's folder, one parent at a time, and takes the first folder
            // holding src/briveBex/About/About.xml. Passing the file system root without a match
            // throws.
            for (var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory); dir != null; dir = dir.Parent)
            {
                var modDir = Path.Combine(dir.FullName, "src", "briveBex");
                if (File.Exists(Path.Combine(modDir, "About", "About.xml")))
                {
                    return modDir;
                }
            }
            throw new DirectoryNotFoundException("src/briveBex with About/About.xml");
        }

        public static Assembly Start(string modDir, params string[] otherMods)
        {
            var packageId = XDocument.Load(Path.Combine(modDir, "About", "About.xml")).Root.Element("packageId").Value;
            // The ids are lowercased because IsActive lowercases what it is asked, so
            // "Orion.Hospitality" given in otherMods still matches. The mod's own packageId is
            // always added.
            ModsConfig.active = new HashSet<string>(otherMods.Append(packageId).Select(id => id.ToLower()));
            if (ModsConfig.IsActive("orion.hospitality"))
            {
                // The Hospitality assembly is loaded only when orion.hospitality is among the
                // active ids.
                Assembly.Load("Hospitality");
            }
            ContentFinder<Texture2D>.modFolder = modDir;
            // Every DLL in the mod's Assemblies folder is loaded, not only the mod's own one.
            var assemblies = Directory.GetFiles(Path.Combine(modDir, "Assemblies"), "*.dll").Select(Assembly.LoadFrom).ToList();
            // Single throws when no loaded DLL, or more than one, references the assembly that
            // defines Def.
            Mod = assemblies.Single(a => a.GetReferencedAssemblies().Any(n => n.Name == typeof(Def).Assembly.GetName().Name));
            // Each child of the root element in every XML file under Defs, in any subfolder,
            // becomes one def. The element's name picks the def type.
            var defs = Directory.GetFiles(Path.Combine(modDir, "Defs"), "*.xml", SearchOption.AllDirectories).SelectMany(f => XDocument.Load(f).Root.Elements()).Select(MakeDef).ToList();
            foreach (var field in Mod.GetTypes().Where(t => t.IsDefined(typeof(DefOfAttribute))).SelectMany(t => t.GetFields(BindingFlags.Public | BindingFlags.Static)))
            {
                // First throws if no def has the field's name and fits the field's type, so every
                // public static field of the mod's DefOf classes needs such a def.
                field.SetValue(null, defs.First(d => d.defName == field.Name && field.FieldType.IsInstanceOfType(d)));
            }
            foreach (var type in Mod.GetTypes().Where(t => t.IsDefined(typeof(StaticConstructorOnStartupAttribute))))
            {
                // Static constructors run only after the DefOf fields are filled, so they can read
                // those defs.
                RuntimeHelpers.RunClassConstructor(type.TypeHandle);
            }
            return Mod;
        }

        static Def MakeDef(XElement element)
        {
            // Single throws unless exactly one type in Def's assembly has the element's name. The
            // element must also hold a defName child, or the next line throws.
            var def = (Def)Activator.CreateInstance(typeof(Def).Assembly.GetTypes().Single(t => t.Name == element.Name.LocalName));
            def.defName = element.Element("defName").Value;
            return def;
        }

        public static Map NewGame(params string[] zones)
        {
            var map = new Map { uniqueID = 1 };
            // Each label's position becomes the area's ID. Only "Home" gives an Area_Home; every
            // other label gives an Area_Allowed. For example, NewGame("Home", "Home#safe") makes
            // Area_Home ID 0 and Area_Allowed ID 1.
            map.areaManager.AllAreas.AddRange(zones.Select((label, i) => label == "Home" ? (Area)new Area_Home { ID = i, Label = label } : new Area_Allowed { ID = i, Label = label }));
            // The game clock starts at 1, so the first Tick sees 2.
            Find.TickManager = new TickManager { TicksGame = 1 };
            Find.World = new World();
            Find.Maps = new List<Map> { map };
            return map;
        }

        public static Pawn AddPawn(Map map, string label, int x, Faction faction = null)
        {
            var pawn = new Pawn { label = label, Map = map, Position = new IntVec3(x, 0, 0), Faction = faction };
            // Listing the pawn in the map's things is what lets PawnsFinder.AllMaps_Spawned find
            // it.
            map.listerThings.AllThings.Add(pawn);
            return pawn;
        }

        public static Pawn AddColonist(Map map, string label, int x, string zone)
        {
            var pawn = AddPawn(map, label, x, Faction.OfPlayer);
            // Zone throws unless exactly one area carries that label.
            pawn.playerSettings.AreaRestrictionInPawnCurrentMap = Zone(map, zone);
            // The pawn also goes into the world's storyteller list, so it appears twice in
            // AllMapsWorldAndTemporary_AliveOrDead before Union drops the duplicate.
            Find.World.PlayerPawnsForStoryteller.Add(pawn);
            return pawn;
        }

        public static Area Zone(Map map, string label) => map.areaManager.AllAreas.Single(a => a.Label == label);

        public static void StartGame()
        {
            Game = new Game();
            // Every concrete GameComponent subclass in the mod is created with the Game as its
            // constructor argument, so each one needs a constructor taking a Game.
            foreach (var type in Mod.GetTypes().Where(t => t.IsSubclassOf(typeof(GameComponent)) && !t.IsAbstract))
            {
                Game.components.Add((GameComponent)Activator.CreateInstance(type, Game));
            }
            // FinalizeInit is called only after all components exist, in the order they were
            // added.
            Game.components.ForEach(c => c.FinalizeInit());
        }

        public static void Tick(int ticks)
        {
            for (var i = 0; i < ticks; i++)
            {
                // The tick counter rises before the components tick, so they see the new value.
                Find.TickManager.TicksGame++;
                Game.components.ForEach(c => c.GameComponentTick());
            }
        }
    }
}
