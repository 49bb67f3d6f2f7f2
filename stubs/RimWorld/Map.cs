// Stand-in for RimWorld's map and what it holds: areas, danger rating, things, fog and lords.
using System.Collections.Generic;
using System.Linq;
using RimWorld;
using Verse.AI.Group;

namespace Verse
{
    public class Map
    {
        public int uniqueID;
        public DangerWatcher dangerWatcher = new DangerWatcher();
        public AreaManager areaManager = new AreaManager();
        public ListerThings listerThings = new ListerThings();
        public LordManager lordManager = new LordManager();
        /// <summary>
        /// A plain set of fogged cells, read by GridsUtility.Fogged. RimWorld keeps fog in the
        /// map's FogGrid instead.
        /// </summary>
        public HashSet<IntVec3> fogged = new HashSet<IntVec3>();
    }

    public class AreaManager
    {
        public List<Area> AllAreas = new List<Area>();
    }

    public class ListerThings
    {
        public List<Thing> AllThings = new List<Thing>();
    }

    public abstract class Area
    {
        public int ID;
        public string Label;
    }

    public class Area_Allowed : Area
    {
    }

    public class Area_Home : Area
    {
    }
}

namespace RimWorld
{
    public enum StoryDanger
    {
        None,
        Low,
        High
    }

    public class DangerWatcher
    {
        public StoryDanger DangerRating;
    }
}

namespace Verse.AI.Group
{
    public class LordManager
    {
        public List<Lord> lords = new List<Lord>();
    }

    public class Lord
    {
        public Map Map;
        public LordJob LordJob;
        public LordToil CurLordToil;
        public List<Pawn> ownedPawns = new List<Pawn>();
    }

    public class LordJob
    {
        public Lord lord;
    }

    public class LordToil
    {
        public void UpdateAllDuties()
        {
        }
    }

    public static class LordUtility
    {
        public static Lord GetLord(this Pawn p) => p.Map?.lordManager.lords.FirstOrDefault(l => l.ownedPawns.Contains(p));
    }
}
