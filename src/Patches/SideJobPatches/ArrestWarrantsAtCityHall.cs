/*
 * Restricts where an arrest warrant is posted. Before SideJob.PostJob runs, the prefix calls
 * JobBoards.Restrict with whether the job is a warrant and stores the result in __state. The
 * finalizer restores it afterwards, even if PostJob throws.
 */
using System.Collections.Generic;
using HarmonyLib;
using SideStreet.Core;
using SOD.Common;
using SOD.Common.BepInEx;

namespace SideStreet.Patches.SideJobPatches {
    
    [HarmonyPatch(typeof(SideJob), nameof(SideJob.PostJob))]
    static class ArrestWarrantsAtCityHall {
        [HarmonyPrefix]
        static void Prefix(SideJob __instance, ref Il2CppSystem.Collections.Generic.List<FurnitureLocation> __state) {
            // Set first, so a null instance leaves the finalizer with nothing to restore.
            __state = null;

            if (__instance == null)
                return;

            bool isWarrant = ArrestWarrants.IsArrestWarrant(__instance.preset);
            __state = JobBoards.Restrict(isWarrant);

            // A null result for a warrant is only logged, and PostJob still runs; for other jobs a
            // null passes silently.
            if (__state == null && isWarrant) {
                Plugin.Log.LogError("No City Hall job board found - falling back to vanilla placement for this warrant");
            }
        }

        [HarmonyFinalizer]
        static void Finalizer(ref Il2CppSystem.Collections.Generic.List<FurnitureLocation> __state) {
            JobBoards.Restore(__state);
            __state = null;
        }
    }
}
