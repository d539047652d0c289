using System.Collections.Generic;
using System.Reflection;
using BepInEx.Logging;
using HarmonyLib;
using SOD.Common.BepInEx;
using SideStreet.Core;

namespace SideStreet.Patches.SideJobPatches;

/// <summary>
/// A job's clues are chosen so they single out one target within the pool its difficulty can
/// reach, and on three tiers the starting leads are reshaped so the location comes from the pool.
/// </summary>
internal static class CaseDifficultyLeads
{
    [HarmonyPatch(typeof(SideJob), nameof(SideJob.PickPoolLeadOptions))]
    internal static class RewriteLeads
    {
        [HarmonyPostfix]
        static void Postfix(SideJob __instance)
        {
            CaseDesign.ChooseLeads(__instance);
        }
    }

    /// <summary>
    /// Once, before the first job info is acquired, reshapes the starting leads of the base
    /// presets on three tiers: the callback lead trades its vanilla keys for a new one, optionally
    /// with a fact to reveal, and the lead pinned to the vanilla evidence may be re-pinned with
    /// the address keys to merge. A preset whose leads are not in the expected shape is left alone.
    /// </summary>
    [HarmonyPatch]
    internal static class MatchLocationToPool
    {
        /// <summary>
        /// Lead lists are edited in place on the shared presets, so this runs once per session; a
        /// second pass would try the removals again.
        /// </summary>
        private static bool rewritten;

        private static IEnumerable<MethodBase> TargetMethods()
        {
            foreach (MethodInfo method in AccessTools.GetDeclaredMethods(typeof(SideJob)))
            {
                if (method.Name == "OnAcquireJobInfo")
                {
                    yield return method;
                }
            }
        }

        [HarmonyPrefix]
        static void Prefix()
        {
            // Left unset when the pool is not loaded, so a later call still rewrites.
            if (rewritten || Toolbox.Instance?.allSideJobs == null)
            {
                return;
            }
            rewritten = true;

            for (int index = 0; index < Toolbox.Instance.allSideJobs.Count; index++)
            {
                JobPreset preset = Toolbox.Instance.allSideJobs[index];
                // Presets with a subClass are branches and are left unchanged.
                if (preset?.informationAcquisitionLeads == null || !string.IsNullOrEmpty(preset.subClass))
                {
                    continue;
                }

                if (preset.difficultyTag == JobPreset.DifficultyTag.Hard)
                {
                    Rewrite(preset, new[] { Evidence.DataKey.livesOnFloor, Evidence.DataKey.livesInBuilding },
                        Evidence.DataKey.jobTitle, null,
                        JobPreset.LeadEvidence.AddressOfMurderer, JobPreset.LeadEvidence.CallsPhone);
                }
                else if (preset.difficultyTag == JobPreset.DifficultyTag.Expert)
                {
                    // The Expert pin is unchanged, so only the callback lead's keys and fact
                    // change.
                    Rewrite(preset, new[] { Evidence.DataKey.livesInBuilding }, Evidence.DataKey.livesOnFloor, "LivesOnFloor",
                        JobPreset.LeadEvidence.AddressOfMurderer, JobPreset.LeadEvidence.AddressOfMurderer);
                }
                else if (preset.difficultyTag == JobPreset.DifficultyTag.Extreme)
                {
                    Rewrite(preset, new[] { Evidence.DataKey.workHours }, Evidence.DataKey.worksAt, "WorksAt",
                        JobPreset.LeadEvidence.VictimWorkAddress, JobPreset.LeadEvidence.AddressVictim);
                }
            }
        }

        private static void Rewrite(JobPreset preset, Evidence.DataKey[] vanillaKeys, Evidence.DataKey newKey,
                                   string reveal, JobPreset.LeadEvidence vanillaPin, JobPreset.LeadEvidence newPin)
        {
            JobPreset.StartingLead callback = FindLead(preset, JobPreset.LeadEvidence.CallbackSuspect);
            JobPreset.StartingLead replaced = FindLead(preset, vanillaPin);
            // The edit goes ahead only if the callback lead holds every vanilla key and the pinned
            // lead exists; otherwise nothing is changed.
            bool shaped = callback?.keys != null && replaced != null;
            foreach (Evidence.DataKey vanilla in vanillaKeys) shaped = shaped && callback.keys.Contains(vanilla);

            if (!shaped)
            {
                Plugin.Log.LogWarning(
                    $"{preset.name} leads are not in vanilla's shape, location left as is");
                return;
            }

            foreach (Evidence.DataKey vanilla in vanillaKeys)
            {
                // The keys are removed only after the whole shape has been checked, so a preset is
                // never left half rewritten.
                callback.keys.Remove(vanilla);
            }
            // The contains checks keep keys and facts unique.
            if (!callback.keys.Contains(newKey)) callback.keys.Add(newKey);
            if (reveal != null)
            {
                callback.factsReveal ??= new Il2CppSystem.Collections.Generic.List<string>();
                if (!callback.factsReveal.Contains(reveal)) callback.factsReveal.Add(reveal);
            }

            if (newPin == vanillaPin)
            {
                return;
            }

            // The lead is re-pinned to the new evidence and made to merge residence and work
            // address.
            replaced.leadEvidence = newPin;
            replaced.mergeKeys ??= new Il2CppSystem.Collections.Generic.List<Evidence.DataKey>();
            if (!replaced.mergeKeys.Contains(Evidence.DataKey.residence)) replaced.mergeKeys.Add(Evidence.DataKey.residence);
            if (!replaced.mergeKeys.Contains(Evidence.DataKey.workAddress)) replaced.mergeKeys.Add(Evidence.DataKey.workAddress);
        }

        private static JobPreset.StartingLead FindLead(JobPreset preset, JobPreset.LeadEvidence evidence)
        {
            for (int index = 0; index < preset.informationAcquisitionLeads.Count; index++)
            {
                JobPreset.StartingLead lead = preset.informationAcquisitionLeads[index];
                if (lead != null && lead.leadEvidence == evidence) return lead;
            }
            return null;
        }
    }
}
