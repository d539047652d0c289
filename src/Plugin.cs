/*
 * Mod entry point. On load, each feature's Harmony patch class is applied only when its config
 * switch is on. After that, the save data and the hourly warrant refresh are started whatever the
 * switches say. A feature can hold its patches on the outer class or on nested classes, and
 * PatchIfEnabled processes both.
 */
using BepInEx;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using SideStreet.Patches.SideJobPatches;
using SOD.Common;
using SOD.Common.BepInEx;

namespace SideStreet {
    
    [BepInPlugin(PLUGIN_GUID, PLUGIN_NAME, PLUGIN_VERSION)]
    [BepInDependency("Venomaus.SOD.Common", BepInDependency.DependencyFlags.HardDependency)]
    public class Plugin : PluginController<Plugin, IPluginBindings> {
        public const string PLUGIN_GUID = "Ralteren.SideStreet";
        public const string PLUGIN_NAME = "SideStreet";
        public const string PLUGIN_VERSION = "0.3.1";

        public override void Load() {
            PatchIfEnabled(typeof(ArrestWarrantsAtCityHall), Config.PatchEnableArrestWarrantsAtCityHall);
            PatchIfEnabled(typeof(Patches.BoardPatches.ApartmentListingsOffCityHallBoard), Config.PatchEnableApartmentListingsOffCityHallBoard);
            PatchIfEnabled(typeof(ArrestWarrantQuota), Config.PatchEnableArrestWarrantQuota);
            PatchIfEnabled(typeof(SideJobRewards), Config.PatchEnableSideJobRewards);
            PatchIfEnabled(typeof(Patches.CasePatches.TargetBriefingCards), Config.PatchEnableTargetBriefingCards);
           
            PatchIfEnabled(typeof(Patches.CasePatches.CardNamesNeedProof), Config.PatchEnableCardNamesNeedProof);
            PatchIfEnabled(typeof(CaseDifficultyLeads), Config.PatchEnableCaseDifficultyLeads);
            PatchIfEnabled(typeof(HardTiers), Config.PatchEnableHardTiers);

            // The warrant refresh started next reads SideStreetSaveData.State on every game hour.
            Core.SideStreetSaveData.Enable();
            Core.ArrestWarrantRefresh.Enable();

            Log.LogInfo($"Plugin {PLUGIN_GUID} v{PLUGIN_VERSION} is loaded!");
        }

        private void PatchIfEnabled(System.Type patchType, bool enabled) {
            // A disabled feature is skipped entirely, so none of its patch methods are applied.
            if (!enabled)
                return;

            // The outer type plus every nested patching class living inside it
            Harmony.CreateClassProcessor(patchType).Patch();
            // GetNestedTypes returns only directly nested types, so a class nested two levels deep
            // is not processed.
            foreach (System.Type nested in patchType.GetNestedTypes(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.NonPublic))
                Harmony.CreateClassProcessor(nested).Patch();
        }
    }
}
