/*
 * Gives hard side job presets a building lead and removes jobs flagged for rejection during
 * generation. Before each JobCreationCheck, a one-time pass adds an auto-pinned building_known
 * lead to every hard preset that has an empty subClass, a leads list and no building lead yet.
 * After JobCreationCheck, any active job whose ID is in CaseDesign.PendingReject is ended, removed
 * from the controller's job dictionary and from every tracking list, and then the pending set is
 * cleared.
 */
using System.Collections.Generic;
using HarmonyLib;
using SideStreet.Core;
using SOD.Common;
using SOD.Common.BepInEx;
using SOD.Common.Helpers;

namespace SideStreet.Patches.SideJobPatches {

    // Adds a building lead to every hard preset without a subclass that lacks one.
    // Written as a generator lead so CreateStartingLeads builds it like any other lead.
    internal static class HardTiers {
        /// <summary>
        /// Stays false while the preset list is unavailable, so a later call retries. Once set, the
        /// pass never runs again, which keeps repeated JobCreationCheck calls from adding duplicate
        /// leads.
        /// </summary>
        private static bool injected;

        private static void InjectD5Generator() {
            if (injected || Toolbox.Instance?.allSideJobs == null)
                return;
            injected = true;

            for (int i = 0; i < Toolbox.Instance.allSideJobs.Count; i++) {
                JobPreset preset = Toolbox.Instance.allSideJobs[i];
                if (preset == null || preset.difficultyTag != JobPreset.DifficultyTag.Hard)
                    continue;
                if (!string.IsNullOrEmpty(preset.subClass) || preset.informationAcquisitionLeads == null)
                    continue;
                if (HasBuildingLead(preset))
                    continue;

                JobPreset.StartingLead lead = new JobPreset.StartingLead();
                lead.leadEvidence = JobPreset.LeadEvidence.Building;
                lead.autoPin = true;
                lead.keys = new Il2CppSystem.Collections.Generic.List<Evidence.DataKey>();
                lead.keys.Add(Evidence.DataKey.building_known);
                // Il2CppSystem.List defaults to null, so CreateStartingLeads won't construct these
                lead.mergeKeys = new Il2CppSystem.Collections.Generic.List<Evidence.DataKey>();
                lead.factsReveal = new Il2CppSystem.Collections.Generic.List<string>();
                lead.discoveryApplication = new Il2CppSystem.Collections.Generic.List<Evidence.Discovery>();
                lead.addDialogOptions = new Il2CppSystem.Collections.Generic.List<DialogPreset>();
                // The lead is added to the preset itself, so it applies to every job built from
                // that preset afterwards.
                preset.informationAcquisitionLeads.Add(lead);
            }
        }

        /// <summary>
        /// Returns true on the first building lead found; an empty list yields false.
        /// </summary>
        private static bool HasBuildingLead(JobPreset preset) {
            for (int i = 0; i < preset.informationAcquisitionLeads.Count; i++)
                if (preset.informationAcquisitionLeads[i].leadEvidence == JobPreset.LeadEvidence.Building)
                    return true;
            return false;
        }

        [HarmonyPatch(typeof(SideJobController), nameof(SideJobController.JobCreationCheck))]
        internal static class RejectUnfitTargets {
            [HarmonyPrefix]
            static void Prefix() => InjectD5Generator();

            // Tear down any case that claimed an Unfit-class victim during generation
            [HarmonyPostfix]
            static void Postfix(SideJobController __instance) {
                // With no flagged IDs there is nothing to do; if the controller has no tracking
                // list, the pending set is left for a later call.
                if (CaseDesign.PendingReject.Count == 0 || __instance?.jobTracking == null)
                    return;

                // Matches are gathered first and handled afterwards, because the removals below
                // change the very activeJobs lists being scanned.
                List<SideJob> doomed = new List<SideJob>();
                for (int t = 0; t < __instance.jobTracking.Count; t++) {
                    SideJobController.JobTracking tracking = __instance.jobTracking[t];
                    if (tracking?.activeJobs == null)
                        continue;
                    for (int i = 0; i < tracking.activeJobs.Count; i++) {
                        SideJob job = tracking.activeJobs[i];
                        if (job != null && CaseDesign.PendingReject.Contains(job.jobID))
                            doomed.Add(job);
                    }
                }

                for (int i = 0; i < doomed.Count; i++) {
                    SideJob job = doomed[i];
                    job.End();
                    // The job is taken out of the dictionary and out of both the active and ended
                    // lists of every tracking entry, so it is gone from the controller whichever
                    // list it sits in after End.
                    __instance.allJobsDictionary.Remove(job.jobID);
                    for (int t = 0; t < __instance.jobTracking.Count; t++) {
                        SideJobController.JobTracking tracking = __instance.jobTracking[t];
                        if (tracking == null)
                            continue;
                        tracking.activeJobs?.Remove(job);
                        tracking.endedJobs?.Remove(job);
                    }
                }

                // Cleared once all jobs are handled, so IDs that matched no job are dropped as
                // well.
                CaseDesign.PendingReject.Clear();
            }
        }
    }
}
