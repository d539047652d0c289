using System;
using System.Collections.Generic;
using SOD.Common.Extensions;

namespace SideStreet.Core;

/// <summary>
/// Picks the sync disk a side job awards from a short list of disks themed on its case, and
/// only on the harder tiers. Disks the player already holds are never picked.
/// </summary>
internal static class SyncDiskThemes
{
    /// <summary>
    /// Jobs below this tier award a themed disk only when their case has no tier this hard.
    /// </summary>
    private const JobPreset.DifficultyTag MinimumForDisk = JobPreset.DifficultyTag.Unique;

    /// <summary>
    /// The hardest tier each case reaches, read from the loaded pool. Built once; null until the
    /// pool is there to read.
    /// </summary>
    private static Dictionary<string, int> hardestTierByCase;

    /// <summary>
    /// Only cases listed in ByCaseName are handled; every other case keeps the vanilla reward.
    /// </summary>
    internal static bool Handles(JobPreset preset) =>
        preset != null && !string.IsNullOrEmpty(preset.caseName) && ByCaseName.ContainsKey(preset.caseName);

    internal static string Choose(SideJob job)
    {
        if (job == null || !Handles(job.preset))
        {
            return null; // not a themed case, leave the vanilla draw alone
        }
        // A themed case on too easy a tier gets no disk rather than a vanilla one.
        if (!DifficultyAllowsDisk(job.preset))
        {
            return null;
        }
        // May still return null when every themed disk is disabled or already held.
        return PickFrom(ByCaseName[job.preset.caseName]);
    }

    private static bool DifficultyAllowsDisk(JobPreset preset)
    {
        if (preset.difficultyTag >= MinimumForDisk)
        {
            return true;
        }
        // A case whose hardest tier is below the minimum still awards a disk, so it is not left
        // out entirely. An unknown case, or a pool not loaded yet, reads as int.MaxValue and
        // awards nothing.
        return HardestTierFor(preset.caseName) < (int)MinimumForDisk;
    }

    private static int HardestTierFor(string caseName)
    {
        // A null result is not cached, so the index is tried again on each call until the pool is
        // loaded.
        hardestTierByCase ??= BuildTierIndex();
        return hardestTierByCase != null && hardestTierByCase.TryGetValue(caseName, out int tier)
            ? tier
            : int.MaxValue;
    }

    private static Dictionary<string, int> BuildTierIndex()
    {
        Toolbox toolbox = Toolbox.Instance;
        if (toolbox == null || toolbox.allSideJobs == null)
        {
            return null;
        }
        // Case-insensitive, matching ByCaseName, so both lookups agree on a case's spelling.
        var index = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        foreach (JobPreset preset in toolbox.allSideJobs)
        {
            if (preset == null || preset.disabled)
            {
                continue;
            }
            string name = preset.caseName;
            if (string.IsNullOrEmpty(name))
            {
                continue;
            }
            int tier = (int)preset.difficultyTag;
            // Keeps the maximum tier per case; for example tiers 1, 3 and 2 for one case leave 3.
            if (!index.TryGetValue(name, out int best) || tier > best)
            {
                index[name] = tier;
            }
        }
        return index;
    }

    private static string PickFrom(string[] themed)
    {
        Toolbox toolbox = Toolbox.Instance;
        if (toolbox == null || toolbox.allSyncDisks == null)
        {
            return null;
        }

        // Disabled disks and disks the player already holds are out.
        var eligible = new List<string>();
        foreach (SyncDiskPreset disk in toolbox.allSyncDisks)
        {
            if (disk == null || disk.disabled)
            {
                continue;
            }
            if (!IsThemed(themed, disk.name) || AlreadyHeld(disk))
            {
                continue;
            }
            eligible.Add(disk.name);
        }
        // The upper bound is exclusive here, so with three eligible disks the index is 0, 1 or 2.
        return eligible.Count > 0 ? eligible[toolbox.Rand(0, eligible.Count)] : null;
    }

    private static bool IsThemed(string[] themed, string name)
    {
        for (int i = 0; i < themed.Length; i++)
        {
            if (string.Equals(themed[i], name, StringComparison.OrdinalIgnoreCase))
            {
                return true;
            }
        }
        return false;
    }

    /// <summary>
    /// Installed upgrades and disks still carried in the inventory both count as held.
    /// </summary>
    private static bool AlreadyHeld(SyncDiskPreset disk)
    {
        UpgradesController upgrades = UpgradesController.Instance;
        if (upgrades != null && upgrades.upgrades != null)
        {
            // Compared by disk name, so installed upgrades and the preset must share the same
            // name.
            foreach (UpgradesController.Upgrades held in upgrades.upgrades)
            {
                if (held != null && held.upgrade == disk.name)
                {
                    return true;
                }
            }
        }

        FirstPersonItemController items = FirstPersonItemController.Instance;
        if (items != null && items.slots != null)
        {
            foreach (FirstPersonItemController.InventorySlot slot in items.slots)
            {
                // Empty slots give a null slot or a null interactable; both are skipped.
                Interactable item = slot?.GetInteractable();
                if (item == null || item.syncDisk == null)
                {
                    continue;
                }
                if (item.syncDisk.name == disk.name)
                {
                    return true;
                }
            }
        }
        return false;
    }

    // Keyed on caseName rather than preset name, so a case's branches share their parent's themes.
    private static readonly Dictionary<string, string[]> ByCaseName = new(StringComparer.OrdinalIgnoreCase)
    {
        ["Arrest"] = new[] { "BlackMarket-Infiltrator", "ElGen-Vigor", "Kensington-SpartanInsuranceSchemes" },
        ["Photograph"] = new[] { "Candor-Community", "Candor-PublicService", "Kaizen-DovePlus" },
        ["Theft"] = new[] { "Candor-Cartographer", "BlackMarket-Trespasser", "Kensington-AmbassadorScheme" },
        ["StealBriefcase"] = new[] { "BlackMarket-Interceptor", "ElGen-Constitution" },
        ["Vandalism"] = new[] { "ElGen-Physique", "ElGen-Tenacity" },
        ["InvestigateAffair"] = new[] { "ElGen-Beauty", "ElGen-Frame", "Kaizen-DovePlus" },
        ["Humiliate"] = new[] { "ElGen-Constitution", "Starch-BrandAmbassador" },
        ["StolenItem"] = new[] { "Candor-Cartographer", "BlackMarket-Trespasser" }
    };
}
