using HarmonyLib;
using SideStreet.Core;

namespace SideStreet.Patches.SideJobPatches;

/// <summary>
/// Holds the set of open arrest warrants at a count that follows the city's size.
///
/// Before each job creation check, a board below the desired count picks one open recipe to
/// post, provided the board has a free slot; a board above it culls a standing recipe. The
/// frequency of an arrest warrant recipe then reads as its active job count, one more for the
/// chosen recipe and one fewer for the culled one.
/// </summary>
internal static class ArrestWarrantQuota
{
    /// <summary>
    /// Set only within one JobCreationCheck; both are cleared at the start of every check so an
    /// earlier choice never carries over.
    /// </summary>
    private static JobPreset chosenTier;
    private static JobPreset cullTier;

    [HarmonyPatch(typeof(SideJobController), nameof(SideJobController.JobCreationCheck))]
    internal static class ChooseTier
    {
        [HarmonyPrefix]
        static void Prefix(SideJobController __instance)
        {
            chosenTier = null;
            cullTier = null;
            if (__instance == null || __instance.jobTracking == null)
            {
                return;
            }

            int posted = ArrestWarrants.CountPosted(__instance);
            int desired = ArrestWarrants.DesiredTotal();

            if (posted > desired)
            {
                // Only one recipe is culled per check, so an excess shrinks by at most one each
                // time.
                cullTier = FirstStandingTier(__instance);
            }
            else if (posted < desired)
            {
                // Every arrest warrant recipe is gated by the first recipe's posting; a null
                // posting goes to FreePostingSlots as is.
                if (JobBoards.FreePostingSlots(FirstArrestPosting(__instance)) <= 0)
                {
                    return;
                }

                var open = new System.Collections.Generic.List<JobPreset>();
                for (int i = 0; i < __instance.jobTracking.Count; i++)
                {
                    SideJobController.JobTracking standing = __instance.jobTracking[i];
                    if (standing == null || !ArrestWarrants.IsArrestWarrant(standing.preset))
                    {
                        continue;
                    }
                    // Only recipes with no active job and a nonzero vanilla frequency can be
                    // chosen, so a recipe the game would never post is not forced.
                    if (standing.activeJobs.Count > 0 || VanillaFrequency(standing.preset) <= 0)
                    {
                        continue;
                    }
                    open.Add(standing.preset);
                }
                if (open.Count > 0)
                {
                    // Picks one open recipe at random; with open.Count 3 the index is 0 to 2.
                    chosenTier = open[Toolbox.Instance.Rand(0, open.Count)];
                }
            }
        }

        // The posting of the first arrest warrant recipe, whose free slots gate a new posting.
        private static InteractablePreset FirstArrestPosting(SideJobController controller)
        {
            for (int i = 0; i < controller.jobTracking.Count; i++)
            {
                SideJobController.JobTracking tracking = controller.jobTracking[i];
                if (tracking == null || !ArrestWarrants.IsArrestWarrant(tracking.preset))
                {
                    continue;
                }
                return tracking.preset.jobPosting;
            }
            return null;
        }

        private static JobPreset FirstStandingTier(SideJobController controller)
        {
            for (int i = 0; i < controller.jobTracking.Count; i++)
            {
                SideJobController.JobTracking tracking = controller.jobTracking[i];
                if (tracking == null || !ArrestWarrants.IsArrestWarrant(tracking.preset))
                {
                    continue;
                }
                if (tracking.activeJobs.Count > 0)
                {
                    return tracking.preset;
                }
            }
            return null;
        }

        private static int VanillaFrequency(JobPreset preset)
        {
            // Turns the postfix off so the vanilla frequency is read unchanged; the finally clears
            // the flag even if the call throws.
            ApplyTier.readingVanilla = true;
            try { return preset.GetFrequencyForSocialCreditLevel(); }
            finally { ApplyTier.readingVanilla = false; }
        }
    }

    // Applied in the return itself, so everything downstream reads the chosen number without a
    // second patch point.
    [HarmonyPatch(typeof(JobPreset), nameof(JobPreset.GetFrequencyForSocialCreditLevel))]
    internal static class ApplyTier
    {
        internal static bool readingVanilla;

        [HarmonyPostfix]
        static void Postfix(JobPreset __instance, ref int __result)
        {
            if (readingVanilla || !ArrestWarrants.IsArrestWarrant(__instance))
            {
                return;
            }

            SideJobController controller = SideJobController.Instance;
            if (controller == null || controller.jobTracking == null)
            {
                return;
            }

            int unarrested = 0;
            for (int i = 0; i < controller.jobTracking.Count; i++)
            {
                SideJobController.JobTracking tracking = controller.jobTracking[i];
                if (tracking == null || tracking.preset != __instance)
                {
                    continue;
                }
                // Only the first tracking entry for this preset counts.
                unarrested = tracking.activeJobs.Count;
                break;
            }

            if (__instance == chosenTier)
            {
                // For example two active jobs on the chosen recipe read as frequency 3, one more
                // than it holds.
                __result = unarrested + 1;
            }
            else if (__instance == cullTier)
            {
                // Clamped so a recipe with no active jobs never reads below zero.
                __result = unarrested > 0 ? unarrested - 1 : 0;
            }
            else
            {
                // Every other recipe reads as exactly what it holds, so nothing new is posted for
                // it.
                __result = unarrested;
            }
        }
    }
}
