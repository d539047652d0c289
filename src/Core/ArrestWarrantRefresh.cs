/*
 * Periodically ends unaccepted arrest warrants so the board turns over. An hourly game-time
 * callback compares the current game time with a timestamp kept in the mod's save state, and once
 * enough time has passed it scans the side job controller for warrant jobs. Each scan ends all
 * unaccepted warrants that have no posted note, and ends one other unaccepted warrant at random,
 * chosen from those whose note sits outside the player's current location. The timestamp only
 * advances when a warrant is actually retired, so a scan that finds nothing is retried on the next
 * hour.
 */
using System;
using System.Collections.Generic;
using SOD.Common;
using SOD.Common.BepInEx;
using SOD.Common.Helpers;
using UnityEngine;

namespace SideStreet.Core {
    // Retires one unaccepted arrest warrant every few game hours so the board
    // gets fresh targets, while accepted warrants are left alone.
    internal static class ArrestWarrantRefresh {
        /// <summary>
        /// Minimum gap in game time between two retirements: with a stored 100, a reading of 105
        /// returns early and 106 goes on to scan.
        /// </summary>
        private const float HoursBetweenRetirements = 6f;

        internal static void Enable() {
            // Subscribes a lambda that ignores the event arguments; there is no matching
            // unsubscribe here.
            Lib.Time.OnHourChanged += (sender, args) => CheckForRetirement();
        }

        private static void CheckForRetirement() {
            float now = SessionData.Instance.gameTime;
            SaveState state = SideStreetSaveData.State;

            // The first reading only starts the clock
            if (state.LastWarrantRetirement <= 0f) {
                state.LastWarrantRetirement = now;
                return;
            }
            if (now - state.LastWarrantRetirement < HoursBetweenRetirements)
                return;

            // A failed retirement leaves the timestamp as it is, so the next hourly event scans
            // again instead of waiting another full gap.
            if (RetireOneWarrant())
                state.LastWarrantRetirement = now;
        }

        private static bool RetireOneWarrant() {
            SideJobController controller = SideJobController.Instance;
            if (controller == null || controller.jobTracking == null)
                return false;

            // Unaccepted warrants without a posted note are all ended; of the rest,
            // one away from the player's current location is retired at random
            List<SideJob> retirees = new List<SideJob>();
            List<SideJob> stuck = new List<SideJob>();

            for (int t = 0; t < controller.jobTracking.Count; t++) {
                SideJobController.JobTracking tracking = controller.jobTracking[t];
                if (tracking == null || !ArrestWarrants.IsArrestWarrant(tracking.preset))
                    continue;

                for (int i = 0; i < tracking.activeJobs.Count; i++) {
                    SideJob entry = tracking.activeJobs[i];
                    if (entry == null || entry.accepted)
                        continue;
                    // Without a post there is no note whose location can be checked, so these are
                    // collected here and ended below whether or not a retiree is found.
                    if (entry.post == null) { stuck.Add(entry); continue; }
                    if (!CanRetire(entry))
                        continue;
                    retirees.Add(entry);
                }
            }

            foreach (SideJob active in stuck)
                active.End();
            if (stuck.Count > 0)
                Plugin.Log.LogWarning($"Cleared {stuck.Count} warrant(s) that could not be placed");

            if (retirees.Count == 0)
                return false;

            retirees[Toolbox.Instance.Rand(0, retirees.Count)].End();
            return true;
        }

        private static bool CanRetire(SideJob job) {
            // A post flagged rPl, or one with no node, is never retired.
            if (job.post.rPl || job.post.node is null)
                return false;

            Player player = Player.Instance;
            if (player == null || player.currentGameLocation == null)
                return false;

            // Warrants whose note is in the player's current game location are kept.
            return job.post.node.gameLocation != player.currentGameLocation;
        }
    }
}
