// Stand-in for the Hospitality mod (orion.hospitality): the guest comp holding a guest's area, and the list of a map's guests.
using System.Collections.Generic;
using System.Linq;
using Verse;

namespace Hospitality
{
    public class CompGuest : ThingComp
    {
        private Area guestArea_int;

        public Area GuestArea { get => guestArea_int; set => guestArea_int = value; }
    }
}

namespace Hospitality.Utilities
{
    public static class GuestUtility
    {
        public static IEnumerable<Pawn> GetAllGuests(Map map) => map.listerThings.AllThings.OfType<Pawn>().Where(p => p.AllComps.OfType<CompGuest>().Any());
    }
}
