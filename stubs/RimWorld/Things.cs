// Stand-in for RimWorld's things and pawns (Thing, ThingWithComps, ThingComp, Pawn and its trackers, IntVec3, Faction).
using System;
using System.Collections.Generic;
using RimWorld;
using Verse;
using Verse.AI;

namespace Verse
{
    public class Thing
    {
        static int nextID;
        public int thingIDNumber = ++nextID;
        public string label;
        public ThingDef def;
        public Map Map;
        public IntVec3 Position;
        public Faction Faction;
        public Map MapHeld => Map;
        /// <summary>
        /// MapHeld and SpawnedParentOrMe give the thing's own map and the thing itself even when it
        /// is held, where RimWorld gives the holder's.
        /// </summary>
        public Thing SpawnedParentOrMe => this;
        public override string ToString() => label;
    }

    public class ThingComp
    {
    }

    public class ThingWithComps : Thing
    {
        public List<ThingComp> AllComps = new List<ThingComp>();
    }

    public interface IThingHolder
    {
        ThingOwner GetDirectlyHeldThings();
        void GetChildHolders(List<IThingHolder> outChildren);
    }

    public class ThingOwner : List<Thing>
    {
    }

    public struct LocalTargetInfo
    {
        public Thing Thing;

        public static implicit operator LocalTargetInfo(Thing t) => new LocalTargetInfo { Thing = t };
    }

    public class Pawn : ThingWithComps
    {
        public bool Drafted;
        public bool asleep;
        public RaceProperties RaceProps = new RaceProperties();
        public Pawn_PlayerSettings playerSettings = new Pawn_PlayerSettings();
        public Pawn_InteractionsTracker interactions = new Pawn_InteractionsTracker();
        public Pawn_MindState mindState = new Pawn_MindState();
        public Pawn_JobTracker jobs = new Pawn_JobTracker();
        public Pawn_HealthTracker health = new Pawn_HealthTracker();
    }

    public class RaceProperties
    {
        public bool predator;
    }

    public class Pawn_HealthTracker
    {
        public PawnCapacitiesTracker capacities = new PawnCapacitiesTracker();
    }

    public class PawnCapacitiesTracker
    {
    }

    public struct IntVec3
    {
        public int x, y, z;
        public static readonly IntVec3 Invalid = new IntVec3(-1000, -1000, -1000);

        public IntVec3(int x, int y, int z)
        {
            this.x = x;
            this.y = y;
            this.z = z;
        }

        public float LengthHorizontal => (float)Math.Sqrt(x * x + z * z);
        public static IntVec3 operator -(IntVec3 a, IntVec3 b) => new IntVec3(a.x - b.x, a.y - b.y, a.z - b.z);
        public static bool operator ==(IntVec3 a, IntVec3 b) => a.x == b.x && a.y == b.y && a.z == b.z;
        public static bool operator !=(IntVec3 a, IntVec3 b) => !(a == b);
        public override bool Equals(object obj) => obj is IntVec3 v && v == this;
        public override int GetHashCode() => (x * 397 ^ y) * 397 ^ z;
    }

    public static class GridsUtility
    {
        public static bool Fogged(this IntVec3 c, Map map) => map.fogged.Contains(c);
    }
}

namespace Verse.AI
{
    public enum JobCondition
    {
        InterruptForced
    }

    public class Job
    {
        public JobDef def;
        public LocalTargetInfo targetA;

        public Job(JobDef def, LocalTargetInfo targetA)
        {
            this.def = def;
            this.targetA = targetA;
        }
    }

    public class Pawn_MindState
    {
        public Thing enemyTarget;
        public PriorityWork priorityWork = new PriorityWork();
    }

    public class Pawn_JobTracker
    {
        public Job curJob;

        /// <summary>
        /// This stub just clears curJob and ignores its arguments. RimWorld also ends the job's
        /// driver and, with startNewJob, looks for a next job.
        /// </summary>
        public void EndCurrentJob(JobCondition condition, bool startNewJob = true, bool canReturnToPool = true) => curJob = null;
    }
}

namespace RimWorld
{
    public class Pawn_PlayerSettings
    {
        public bool SupportsAllowedAreas = true;
        public Area AreaRestrictionInPawnCurrentMap;
    }

    public class Pawn_InteractionsTracker
    {
        private int lastInteractionTime = -1;
    }

    public class PriorityWork
    {
        public void ClearPrioritizedWorkAndJobQueue()
        {
        }
    }

    public class Faction
    {
        public static Faction OfPlayer = new Faction();
        public List<Faction> enemies = new List<Faction>();

        /// <summary>
        /// This stub decides hostility by whether either faction lists the other in enemies, where
        /// RimWorld reads the relation between the two factions.
        /// </summary>
        public bool HostileTo(Faction other) => other != null && (enemies.Contains(other) || other.enemies.Contains(this));
    }

    public static class RestUtility
    {
        public static bool Awake(this Pawn p) => !p.asleep;

        public static void WakeUp(Pawn p, bool startNewJob = true) => p.asleep = false;
    }
}
