using System.Collections.Generic;
using HarmonyLib;
using SideStreet.Core;
using SOD.Common;
using SOD.Common.BepInEx;

namespace SideStreet.Patches.CasePatches {
    
    /// <summary>
    /// Puts the target's briefing card on the case board in place of the target, uses it
    /// in the acquisition facts, and links the other leads pinned with it to the card.
    /// </summary>
    internal static class TargetBriefingCards {
        /// <summary>
        /// Flags set by prefixes and cleared by finalizers, so the patches below only act inside
        /// those calls even when they throw.
        /// </summary>
        private static bool applyingLeads;
        private static bool creatingJobFacts;
        // The briefing pinned during the current ApplyLeads pass, and its keys
        private static Evidence pinnedBriefing;
        private static Il2CppSystem.Collections.Generic.List<Evidence.DataKey> briefingKeys;

        /// <summary>
        /// One other lead pinned in the pass, waiting to be linked to the briefing.
        /// </summary>
        private class PinnedLead {
            internal Evidence Evidence;
            internal Il2CppSystem.Collections.Generic.List<Evidence.DataKey> Keys;
            internal string FactName;
        }

        /// <summary>
        /// Joins keys with "+", giving "(none)" for a null or empty list.
        /// </summary>
        private static string DescribeKeys(Il2CppSystem.Collections.Generic.List<Evidence.DataKey> keys) {
            if (keys == null || keys.Count == 0)
                return "(none)";
            string joined = keys[0].ToString();
            for (int i = 1; i < keys.Count; i++)
                joined += "+" + keys[i].ToString();
            return joined;
        }

        // The target's workplace building gets its own fact, anything else a custom link
        private static string RelationshipFact(SideJob job, Evidence ev) {
            Human purp = job?.purp;
            // Compared by evID so a different wrapper of the same evidence still matches.
            if (purp?.job?.employer?.address?.building?.evidenceEntry != null
                && ev.evID == purp.job.employer.address.building.evidenceEntry.evID)
                return "WorksAtBuilding";

            return "CustomLink";
        }

        // Other leads pinned during the ApplyLeads pass, linked to the briefing afterwards
        private static readonly System.Collections.Generic.List<PinnedLead> alsoPinned
            = new System.Collections.Generic.List<PinnedLead>();

        [HarmonyPatch(typeof(SideJob), "ApplyLeads")]
        internal static class WhileApplyingLeads {
            [HarmonyPrefix]
            static void Prefix() {
                // State from a previous pass is cleared so links never cross between jobs.
                applyingLeads = true;
                pinnedBriefing = null;
                briefingKeys = null;
                alsoPinned.Clear();
            }

            [HarmonyFinalizer]
            static void Finalizer() {
                applyingLeads = false;
                // Runs after the flag is cleared, so pins made while linking are not recorded.
                LinkBriefingToItsLeads();
            }

            // Creates a fact from the briefing card to every other lead pinned in the pass
            private static void LinkBriefingToItsLeads() {
                // With no briefing pinned, the noted leads are left unlinked.
                if (pinnedBriefing == null || alsoPinned.Count == 0)
                    return;
                EvidenceCreator creator = EvidenceCreator.Instance;
                if (creator == null)
                    return;
                for (int i = 0; i < alsoPinned.Count; i++) {
                    Evidence left = alsoPinned[i].Evidence;
                    // Facts are built only between found evidence, so the lead is marked found
                    // first.
                    if (!left.isFound)
                        left.SetFound(true);
                    creator.CreateFact(alsoPinned[i].FactName, pinnedBriefing, left, null, null, true, null, briefingKeys, alsoPinned[i].Keys, true);
                }
                alsoPinned.Clear();
            }
        }

        [HarmonyPatch(typeof(SideJob), "CreateAcqusitionFacts")]
        internal static class WhileCreatingJobFacts {
            [HarmonyPrefix]
            static void Prefix() => creatingJobFacts = true;

            [HarmonyFinalizer]
            static void Finalizer() => creatingJobFacts = false;
        }

        // While the acquisition facts are built, the target lead resolves to the briefing
        [HarmonyPatch(typeof(SideJob), "GetEvidence")]
        internal static class SubstituteTargetInFacts {
            [HarmonyPostfix]
            static void Postfix(SideJob __instance, JobPreset.LeadEvidence lead, ref Evidence __result) {
                // Other leads, and lookups outside fact creation, keep the target.
                if (!creatingJobFacts || lead != JobPreset.LeadEvidence.Target || __result == null)
                    return;
                Evidence briefing = TargetBriefings.For(__instance);
                if (briefing != null)
                    __result = briefing;
            }
        }

        // During ApplyLeads the target's pin becomes its briefing card and every
        // other pin is noted for linking; a briefing already on the board is not pinned again
        [HarmonyPatch(typeof(CasePanelController), "PinToCasePanel", new System.Type[] { typeof(Case), typeof(Evidence), typeof(Il2CppSystem.Collections.Generic.List<Evidence.DataKey>), typeof(bool), typeof(UnityEngine.Vector2), typeof(bool) })]
        internal static class PinBriefing {
            [HarmonyPrefix]
            static bool Prefix(Case toCase, ref Evidence ev, Il2CppSystem.Collections.Generic.List<Evidence.DataKey> evKeys) {
                if (ev == null || toCase == null)
                    return true;
                SideJob job = toCase.job;
                // Substitution only happens inside ApplyLeads for jobs with a target that has
                // evidence.
                bool substituting = applyingLeads
                    && job?.purp != null
                    && job.purp.evidenceEntry != null;
                if (substituting) {
                    // Other leads are pinned as usual and linked to the briefing afterwards
                    if (ev.evID != job.purp.evidenceEntry.evID) {
                        alsoPinned.Add(new PinnedLead { Evidence = ev, Keys = evKeys, FactName = RelationshipFact(job, ev) });
                    } else {
                        Evidence briefing = TargetBriefings.For(job);
                        if (briefing != null) {
                            // On hard cases the briefing is pinned with its description shown.
                            // This adds to the caller's key list itself.
                            if (job.preset != null && job.preset.difficultyTag == JobPreset.DifficultyTag.Hard && !evKeys.Contains(Evidence.DataKey.description)) {
                                evKeys.Add(Evidence.DataKey.description);
                            }
                            // ev is by ref, so the game pins the briefing in place of the target.
                            ev = briefing;
                            pinnedBriefing = briefing;
                            // Kept so the facts link from the same keys the card was pinned with.
                            briefingKeys = evKeys;
                        }
                    }
                }
                // Returning false skips the vanilla pin when the briefing is already on this case.
                return !AlreadyOnTheBoard(toCase, ev);
            }

            private static bool AlreadyOnTheBoard(Case toCase, Evidence ev) {
                // Only briefing cards are checked for duplicates; other evidence pins as vanilla
                // does.
                if (!TargetBriefings.Is(ev) || toCase.caseElements == null)
                    return false;
                for (int i = 0; i < toCase.caseElements.Count; i++) {
                    Case.CaseElement element = toCase.caseElements[i];
                    if (element != null && element.id == ev.evID)
                        return true;
                }
                return false;
            }
        }

        [HarmonyPatch(typeof(CasePanelController), "UpdatePinned")]
        internal static class RestoreBeforeBoard {
            /// <summary>
            /// Briefings are restored before the board or saved links refer to them.
            /// </summary>
            [HarmonyPrefix]
            static void Prefix() => TargetBriefings.RestoreIfNeeded();
        }

        [HarmonyPatch(typeof(EvidenceCreator), "CreateFactFromSerializedString")]
        internal static class RestoreBeforeLinks {
            [HarmonyPrefix]
            static void Prefix() => TargetBriefings.RestoreIfNeeded();
        }

        // Briefing cards are kept out of the history
        [HarmonyPatch(typeof(GameplayController), "AddHistory")]
        internal static class NoHistoryForBriefings {
            [HarmonyPrefix]
            static bool Prefix(Evidence entry) => !TargetBriefings.Is(entry);
        }
    }
}
