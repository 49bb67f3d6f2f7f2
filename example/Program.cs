// The example: starts the mod as the game would and plays a short game in which danger rises and falls.
using System;
using RimWorld;

namespace Example
{
    static class Program
    {
        static void Main(string[] args)
        {
            ModHost.Start(args.Length > 0 ? args[0] : ModHost.FindModDir());
            var map = ModHost.NewGame("Home", "Home#safe");
            var colonists = new[] { ModHost.AddColonist(map, "Alice", 10, "Home"), ModHost.AddColonist(map, "Bob", 20, "Home") };
            ModHost.StartGame();
            foreach (var danger in new[] { StoryDanger.High, StoryDanger.None })
            {
                map.dangerWatcher.DangerRating = danger;
                ModHost.Tick(200);
                Console.WriteLine("Danger " + danger + ":");
                foreach (var colonist in colonists)
                {
                    Console.WriteLine("  " + colonist + " is in " + colonist.playerSettings.AreaRestrictionInPawnCurrentMap.Label);
                }
            }
        }
    }
}
