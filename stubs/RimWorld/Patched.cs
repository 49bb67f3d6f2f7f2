// Stand-in for the RimWorld methods that the mod patches, each doing the plain thing and kept out of inlining so the patches run.
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using UnityEngine;
using Verse;
using Verse.AI;
using Verse.AI.Group;

namespace RimWorld
{
    public class DropPodIncoming : Thing, IThingHolder
    {
        public ThingOwner innerContainer = new ThingOwner();

        public ThingOwner GetDirectlyHeldThings() => innerContainer;

        public void GetChildHolders(List<IThingHolder> outChildren)
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void SpawnThings()
        {
            foreach (var thing in innerContainer)
            {
                thing.Map = Map;
                thing.Position = Position;
                Map.listerThings.AllThings.Add(thing);
            }
            innerContainer.Clear();
        }
    }

    public class TunnelHiveSpawner : Thing
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Spawn(Map map, IntVec3 loc) => map.listerThings.AllThings.Add(new Thing { def = new ThingDef { defName = "Hive" }, Map = map, Position = loc });
    }

    public static class HiveUtility
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static int TotalSpawnedHivesCount(Map map, bool filterFogged = false) => map.listerThings.AllThings.Count(t => t.def?.defName == "Hive" && !(filterFogged && t.Position.Fogged(map)));
    }

    public class IncidentParms
    {
        public object target;
    }

    public class IncidentWorker_AggressiveAnimals
    {
        /// <summary>
        /// This stub only reports success for a map target and turns no animals manhunter, unlike
        /// RimWorld.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool TryExecuteWorker(IncidentParms parms) => parms.target is Map;
    }

    public class JobGiver_AIFightEnemy
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Job TryGiveJob(Pawn pawn) => pawn.mindState.enemyTarget == null ? null : new Job(JobDefOf.AttackMelee, pawn.mindState.enemyTarget);
    }

    public class JobGiver_GetFood
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Job TryGiveJob(Pawn pawn)
        {
            // This stub makes any predator, hungry or not, hunt the nearest other pawn on the map,
            // where RimWorld checks hunger and how suitable the prey is.
            var prey = pawn.RaceProps.predator ? pawn.Map.listerThings.AllThings.OfType<Pawn>().Where(p => p != pawn).OrderBy(p => (p.Position - pawn.Position).LengthHorizontal).FirstOrDefault() : null;
            return prey == null ? null : new Job(JobDefOf.PredatorHunt, prey);
        }
    }

    public class LordJob_MechanoidDefendBase : LordJob
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void OnDefeat() => lord.Map.lordManager.lords.Remove(lord);
    }
}

namespace Verse
{
    public class ModMetaData
    {
        public string PackageId;
        public Texture2D previewImage;

        public Texture2D PreviewImage
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get { return previewImage; }
        }
    }
}
