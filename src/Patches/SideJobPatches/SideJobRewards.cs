/*
 * Reshapes side job rewards with a themed sync disk roll, payouts for optional clues and a chance
 * of a sync disk upgrade vial. After GenerateResolveQuestions picks the vanilla reward, SetReward
 * may replace the disk with a themed one. It rescales clue payouts whenever a disk was or is
 * involved, and records the job ID in the saved VialJobs set when no disk is given. GiveVial
 * consumes that record when the job is rewarded and places the vial in a mailbox, on the hand-in
 * desk or in the player's hands, adding a pickup objective. ShowVial reads the same set to add the
 * vial to the job's reward text.
 */
using SideStreet.Core;
using HarmonyLib;
using System.Collections.Generic;
using UnityEngine;
using SOD.Common;
using SOD.Common.BepInEx;
using SOD.Common.Helpers;

namespace SideStreet.Patches.SideJobPatches {
    
    static class SideJobRewards {
        /// <summary>
        /// Chance that a handled preset gets a themed disk, checked against Rand(0f, 1f).
        /// </summary>
        private const float DiskChance = 0.3f;
        /// <summary>
        /// Chance of a vial, rolled only when the job ends up with no disk.
        /// </summary>
        private const float VialChance = 0.28f;
        /// <summary>
        /// Payout step: every adjusted clue reward is either zero or a positive multiple of this.
        /// </summary>
        private const int RoundTo = 50;
        /// <summary>
        /// Serves both as the lookup key in missions.postings and as the fallback text when that
        /// key has no entry.
        /// </summary>
        private const string VialText = "a sync disk upgrade vial";

        // Ratio of the rewarded clues' payout to their midpoint payout
        private static float SurvivingScale(SideJob job) {
            // Example: paid clues of 200 and 150 with midpoints 200 and 300 give 350 / 500 = 0.7.
            // Unpaid clues count toward neither sum, and the scale is 1 when no clue pays.
            float surviving = 0f;
            float possible = 0f;
            for (int i = 0; i < job.resolveQuestions.Count; i++) {
                Case.ResolveQuestion question = job.resolveQuestions[i];
                if (question == null || question.reward <= 0)
                    continue;
                surviving += question.reward;
                possible += Midpoint(question);
            }
            return possible > 0f ? surviving / possible : 1f;
        }

        private static float Midpoint(Case.ResolveQuestion question) {
            // For example, a range of 100 to 300 gives 200.
            return (question.rewardRange.x + question.rewardRange.y) * 0.5f;
        }

        private static int RoundToStep(float value) {
            if (value <= 0f)
                return 0;

            // Rounds to the nearest multiple of 50 using Unity's RoundToInt, where halves go to
            // the even integer: 130 becomes 150, and 125 becomes 100 because 2.5 rounds to 2. A
            // positive value that would round to 0, such as 20, becomes 50.
            int rounded = Mathf.RoundToInt(value / RoundTo) * RoundTo;
            return rounded > 0 ? rounded : RoundTo;
        }

        // Postfix so vanilla picks its reward first; the disk and the vial are rolled here
        [HarmonyPatch(typeof(SideJob), nameof(SideJob.GenerateResolveQuestions))]
        internal static class SetReward {
            [HarmonyPostfix]
            static void Postfix(SideJob __instance, bool setRewardType) {
                // Acts only on the call that sets the reward type; other calls leave the questions
                // untouched.
                if (!setRewardType || __instance?.resolveQuestions == null)
                    return;

                // Records whether vanilla chose a disk before that choice may be overwritten.
                bool hadDisk = !string.IsNullOrEmpty(__instance.rewardSyncDisk);
                string theme;
                // With thematic disks on and the preset handled, vanilla's disk is discarded: a
                // themed disk is given with DiskChance, and otherwise none at all. In every other
                // case vanilla's disk stands.
                if (Plugin.Instance.Config.PatchEnableThematicSyncDisks && SyncDiskThemes.Handles(__instance.preset))
                    theme = Toolbox.Instance.Rand(0f, 1f) < DiskChance ? SyncDiskThemes.Choose(__instance) : null;
                else
                    theme = __instance.rewardSyncDisk;
                __instance.rewardSyncDisk = theme;
                bool hasDisk = !string.IsNullOrEmpty(theme);

                // Only touch the payout when a disk was or is part of the reward
                if (hadDisk || hasDisk)
                    AdjustQuestions(__instance, hasDisk);

                // Rolled only for disk-free jobs, so a job never carries both. The ID goes into
                // SideStreetSaveData, where GiveVial and ShowVial look it up later.
                if (!hasDisk && Toolbox.Instance.Rand(0f, 1f) < VialChance)
                    SideStreetSaveData.State.VialJobs.Add(__instance.jobID);
            }

            // Unpaid optional clues get a payout scaled like the paid ones.
            // Disk cases pay half on every clue.
            private static void AdjustQuestions(SideJob job, bool keepDisk) {
                // The scale is computed before any question changes, so newly filled optional
                // payouts do not feed into it.
                float scale = SurvivingScale(job);
                int total = 0;
                for (int i = 0; i < job.resolveQuestions.Count; i++) {
                    Case.ResolveQuestion question = job.resolveQuestions[i];
                    if (question == null)
                        continue;
                    // Only unpaid optional clues are filled. For example, a midpoint of 300 at
                    // scale 0.7 gives 210, which rounds to 200.
                    if (question.reward <= 0 && question.isOptional) {
                        question.reward = RoundToStep(Midpoint(question) * scale);
                    }
                    // Halving runs after filling and covers every clue, including the ones just
                    // filled. A 200 becomes 100, a 50 halves to 25 and RoundToStep lifts it back
                    // to 50, and a 0 stays 0.
                    if (keepDisk)
                        question.reward = RoundToStep(question.reward * 0.5f);
                    total += question.reward;
                }
                // The job's total becomes the sum of the adjusted clue rewards.
                job.reward = total;
            }
        }

        [HarmonyPatch(typeof(SideJob), nameof(SideJob.OnRewarded))]
        internal static class GiveVial {
            [HarmonyPostfix]
            static void Postfix(SideJob __instance) {
                if (__instance == null)
                    return;
                // Remove both checks for the flag and consumes it, so a recorded job yields the
                // vial at most once.
                if (!SideStreetSaveData.State.VialJobs.Remove(__instance.jobID))
                    return;

                InteractablePreset vial = null;
                // If the SyncDiskUpgrade preset cannot be loaded, no vial is given, and the flag
                // has already been removed.
                if (!Toolbox.Instance.LoadDataFromResources<InteractablePreset>("SyncDiskUpgrade", ref vial)
                    || vial == null) {
                    Plugin.Log.LogWarning("Could not find the SyncDiskUpgrade preset, no vial awarded");
                    return;
                }

                // A mailbox is tried only for the two mailbox reward locations: the poster's or
                // the player's.
                JobPreset.RewardLocation location = __instance.preset.physicalRewardLocation;
                Interactable placed = null;
                if (location == JobPreset.RewardLocation.PostersPersonalMailbox)
                    placed = PlaceInMailbox(__instance, vial, __instance.poster);
                else if (location == JobPreset.RewardLocation.RatsPersonalMailbox)
                    placed = PlaceInMailbox(__instance, vial, Player.Instance);

                // Otherwise (no mailbox, or None) hand it over on an in-game desk
                if (placed == null) {
                    // Switched to OnHand so the objective text names where the vial actually went.
                    location = JobPreset.RewardLocation.OnHand;
                    placed = PlaceOnHandInDesk(__instance, vial);
                }

                if (placed != null) {
                    // The text uses the enum name, for example "Pick up your reward OnHand".
                    MarkForPickup(__instance, placed, "Pick up your reward " + location.ToString());
                } else {
                    // No reward slot on a hand-in desk - put it in the player's hands
                    placed = GiveToHands(vial);
                    // An objective is added only when the vial did not land in the inventory,
                    // meaning it was left loose in the world.
                    if (placed != null && placed.inInventory == null)
                        MarkForPickup(__instance, placed, "Pick up your reward");
                }
            }

            // The poster, or the player themselves, can be the mail owner
            private static Interactable PlaceInMailbox(SideJob job, InteractablePreset vial, Human owner) {
                Interactable mailbox = Toolbox.Instance.GetMailbox(owner);
                if (mailbox?.node?.gameLocation == null)
                    return null;

                mailbox.SetLockedState(false, null, false, true);
                // The object is placed through the mailbox's game location, and its owner is then
                // set to the player.
                Interactable placed = mailbox.node.gameLocation.PlaceObject(vial, job.poster, job.poster, Player.Instance, out _);
                placed?.SetOwner(Player.Instance, true);
                return placed;
            }

            // Prefer an unused MissionReward slot on the closest hand-in desk, falling
            // back to any MissionReward slot; null when the desk has none
            private static Interactable PlaceOnHandInDesk(SideJob job, InteractablePreset vial) {
                // A missing case, hand-in, furniture or sub-object list all lead to null, which
                // sends the caller on to GiveToHands.
                FurnitureLocation desk = job.thisCase?.GetClosestHandIn()?.furnitureParent;
                if (desk?.furniture?.subObjects == null)
                    return null;

                List<FurniturePreset.SubObject> free = new List<FurniturePreset.SubObject>();
                List<FurniturePreset.SubObject> any = new List<FurniturePreset.SubObject>();
                for (int i = 0; i < desk.furniture.subObjects.Count; i++) {
                    FurniturePreset.SubObject slot = desk.furniture.subObjects[i];
                    if (slot?.preset == null || slot.preset.name != "MissionReward")
                        continue;
                    any.Add(slot);
                    if (!IsTaken(desk, slot))
                        free.Add(slot);
                }

                // Free slots are preferred; when every MissionReward slot is occupied, one is
                // still picked from all of them.
                List<FurniturePreset.SubObject> candidates = free.Count > 0 ? free : any;
                if (candidates.Count == 0)
                    return null;

                Interactable placed = InteractableCreator.Instance.CreateFurnitureSpawnedInteractable(vial,
                    desk, candidates[Toolbox.Instance.Rand(0, candidates.Count)], Player.Instance);
                placed?.SetOwner(Player.Instance, true);
                return placed;
            }

            /// <summary>
            /// A slot counts as taken when an interactable spawned on the desk refers to the same
            /// native sub-object. Pointer compares the underlying Il2Cpp objects rather than the
            /// managed wrappers.
            /// </summary>
            private static bool IsTaken(FurnitureLocation desk, FurniturePreset.SubObject slot) {
                if (desk.spawnedInteractables == null)
                    return false;
                for (int i = 0; i < desk.spawnedInteractables.Count; i++) {
                    Interactable existing = desk.spawnedInteractables[i];
                    if (existing?.subObject != null && existing.subObject.Pointer == slot.Pointer)
                        return true;
                }
                return false;
            }

            // Spawn it at the player and pick it up; if that fails it drops loose
            private static Interactable GiveToHands(InteractablePreset vial) {
                Interactable vialInteractable = InteractableCreator.Instance.CreateWorldInteractable(vial,
                    Player.Instance, null, null, Player.Instance.transform.position, Vector3.zero);
                if (vialInteractable == null)
                    return null;

                vialInteractable.SetOwner(Player.Instance, true);
                vialInteractable.SetSpawnPositionRelevent(false);
                // If the first-person controller cannot pick it up, the vial is left as an active
                // physics object at the player's position.
                if (!FirstPersonItemController.Instance.PickUpItem(vialInteractable))
                    vialInteractable.ForcePhysicsActive(false, false, default, ForceMode.VelocityChange);
                return vialInteractable;
            }

            private static void MarkForPickup(SideJob job, Interactable item, string entry) {
                Objective.ObjectiveTrigger trigger = new Objective.ObjectiveTrigger(
                    Objective.ObjectiveTriggerType.OnPickupSpecificInteractable, "", false, 0f, null, item);
                job.AddObjective(entry, trigger, true, item.GetWorldPosition(), InterfaceControls.Icon.WorldMarker,
                    Objective.OnCompleteAction.DestroySelfOnly);
            }
        }

        // Adds the vial to the reward text of a job that carries one
        [HarmonyPatch(typeof(Strings), nameof(Strings.GetContainedValue))]
        internal static class ShowVial {
            [HarmonyPostfix]
            static void Postfix(string withinScope, string newValue, object inputObject, ref string __result) {
                // Only the reward value in the sidejob scope, for a job with a recorded vial, is
                // changed; everything else passes through unchanged.
                if (withinScope == null || newValue == null)
                    return;
                if (!withinScope.Equals("sidejob", System.StringComparison.OrdinalIgnoreCase))
                    return;
                if (!newValue.Equals("reward", System.StringComparison.OrdinalIgnoreCase))
                    return;

                SideJob job = inputObject as SideJob;
                if (job == null || !SideStreetSaveData.State.VialJobs.Contains(job.jobID))
                    return;

                string vialText = ResolveVialText();
                if (string.IsNullOrEmpty(vialText))
                    return;

                // The vial is put first: with the default text, a reward of "$500" becomes "a sync
                // disk upgrade vial & $500", and an empty reward becomes just the vial text.
                __result = string.IsNullOrEmpty(__result) ? vialText : vialText + " & " + __result;
            }

            // Uses the game's text when it has one, otherwise registers the default text
            private static string ResolveVialText() {
                string existing = Strings.Get("missions.postings", VialText);
                if (!string.IsNullOrEmpty(existing))
                    return existing;

                // Registers the default under missions.postings through SOD.Common's DdsStrings,
                // so the entry exists for later lookups.
                Lib.DdsStrings["missions.postings", VialText] = VialText;
                return VialText;
            }
        }
    }
}
