/*
 * Wraps the game's for-sale update so apartment listings are placed while the City Hall board is
 * held out. The prefix first deletes any sale note already sitting on the City Hall board, then
 * calls JobBoards.Restrict and keeps its return value in Harmony's __state. The finalizer passes
 * that value back to JobBoards.Restore, and it runs even when the original method throws.
 */
using System.Collections.Generic;
using HarmonyLib;
using SideStreet.Core;
using SOD.Common;
using SOD.Common.BepInEx;
using SOD.Common.Helpers;

namespace SideStreet.Patches.BoardPatches {
    
    // Apartment listings are placed with the City Hall board held out
    [HarmonyPatch(typeof(CitizenBehaviour), nameof(CitizenBehaviour.UpdateForSale))]
    internal static class ApartmentListingsOffCityHallBoard {
        [HarmonyPrefix]
        static void Prefix(ref Il2CppSystem.Collections.Generic.List<FurnitureLocation> __state) {
            EvictExistingListings();
            __state = JobBoards.Restrict(false);
        }

        [HarmonyFinalizer]
        static void Finalizer(ref Il2CppSystem.Collections.Generic.List<FurnitureLocation> __state) {
            JobBoards.Restore(__state);
            __state = null;
        }

        // Listings already on the City Hall board are removed so they can be placed again
        private static void EvictExistingListings() {
            GameplayController gameplay = GameplayController.Instance;
            if (gameplay == null || gameplay.forSale == null)
                return;

            for (int i = 0; i < gameplay.forSale.Count; i++) {
                NewAddress property = gameplay.forSale[i];
                if (property == null || property.saleNote == null)
                    continue;
                if (!JobBoards.IsCityHall(property.saleNote.furnitureParent))
                    continue;

                property.saleNote.Delete();
                // The property's reference is cleared along with the deleted note, so it no longer
                // points at the removed object.
                property.saleNote = null;
            }
        }
    }
}
