// Stand-in for the one member of the loader's Harmony build that Lib.Harmony lacks; it hands on to
// Lib.Harmony.
namespace HarmonyLib
{
    public static class HarmonyExtensions
    {
        /// <summary>
        /// Removes every patch that this instance's id applied, and no other plug-in's.
        /// </summary>
        public static void UnpatchSelf(this Harmony harmony)
        {
            harmony.UnpatchAll(harmony.Id);
        }
    }
}
