using System;
using BepInEx.Logging;
using SOD.Common.BepInEx;
using SOD.Common.Extensions;

namespace SideStreet.Core;

/// <summary>
/// Each side job's purpose gets a citizen evidence entry under an id built from the job. The
/// entry is recorded in the save so that it can be rebuilt after a load.
/// </summary>
internal static class TargetBriefings
{
    private const string IdPrefix = "SideStreetBriefing";

    // Set false by a load or a new game, so the recorded briefings are rebuilt on the next pass.
    private static bool restored = true;

    /// <summary>
    /// Whether this evidence is one of ours, by its id prefix.
    /// </summary>
    internal static bool Is(Evidence evidence) =>
        evidence != null && evidence.evID != null && evidence.evID.StartsWith(IdPrefix);

    /// <summary>
    /// The briefing for a job's purpose: the registered evidence when there is one, else created
    /// and recorded in the save. Null when the controller is not up yet or the job has no purpose.
    /// </summary>
    internal static Evidence For(SideJob job)
    {
        GameplayController gameplay = GameplayController.Instance;
        if (job?.purp == null || gameplay == null)
        {
            return null;
        }
        // One briefing per job: the id is fixed by the job id, so the same job always maps to the
        // same entry.
        string id = IdPrefix + job.jobID;

        // Already registered, for example after a restore, so nothing is created or recorded
        // twice.
        if (gameplay.evidenceDictionary.TryGetValue(id, out Evidence held))
        {
            return held;
        }

        Evidence fresh = Create(id, job.purp);
        if (fresh == null)
        {
            return null;
        }

        var recorded = SideStreetSaveData.State.Briefings;
        // The record may already exist when the evidence was lost but the save still lists it; it
        // is not added again.
        for (int i = 0; i < recorded.Count; i++)
        {
            if (recorded[i].EvidenceID == id)
            {
                return fresh;
            }
        }
        recorded.Add(new BriefingRecord { EvidenceID = id, HumanID = job.purp.humanID });
        return fresh;
    }

    private static Evidence Create(string id, Human who)
    {
        EvidenceCreator creator = EvidenceCreator.Instance;
        if (creator == null)
        {
            return null;
        }

        // The citizen is passed as subject, writer and receiver alike.
        Evidence evidence = creator.CreateEvidence(
            "citizen", id, who, who, who, null, null, true, null);
        if (evidence == null)
        {
            Plugin.Log.LogWarning($"Could not create the briefing evidence {id}");
        }
        return evidence;
    }

    /// <summary>
    /// Rebuild the briefings recorded in this save that are not registered yet, once the city
    /// and gameplay controllers are up.
    /// </summary>
    internal static void RestoreIfNeeded()
    {
        if (restored)
        {
            return;
        }
        CityData city = CityData.Instance;
        GameplayController gameplay = GameplayController.Instance;
        if (city == null || gameplay == null)
        {
            return;
        }

        // Set before the loop so a failing entry cannot make every later pass retry the whole
        // list.
        restored = true;
        var recorded = SideStreetSaveData.State.Briefings;
        for (int i = 0; i < recorded.Count; i++)
        {
            BriefingRecord entry = recorded[i];
            if (string.IsNullOrEmpty(entry.EvidenceID))
            {
                continue;
            }
            // Entries already registered are skipped, so a second pass never duplicates evidence.
            if (gameplay.evidenceDictionary.ContainsKey(entry.EvidenceID))
            {
                continue;
            }

            Human who = null;
            // A citizen no longer found in the city is skipped, and its record stays in the save.
            if (!city.GetHuman(entry.HumanID, ref who, true) || who == null)
            {
                continue;
            }
            Create(entry.EvidenceID, who);
        }
    }

    /// <summary>
    /// Called on load and on new game.
    /// </summary>
    internal static void Invalidate() => restored = false;
}
