// The mod's settings that the patches and the Watcher read: plain defaults, no settings window.
namespace briveBex
{
    public static class Setting
    {
        public static bool mechanoidCluster = true;
        public static bool dropPod = true;
        public static bool hive = true;
        public static bool meleeAttack = true;
        public static bool predatorHunt = true;
        public static bool emotes = true;
        public static bool soundEffect = true;
        public static bool highSensitivityMode = false;
        public static string suffix = "";
    }
}
