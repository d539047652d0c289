/*
 * Declares the plugin's settings: an interface of on/off module toggles, each bound through a
 * Binding attribute carrying its default, its description and a key under the shared
 * "_PatchEnable." prefix, plus the constants that identify the plugin.
 */
using BepInEx.Logging;
using SOD.Common.BepInEx;
using SOD.Common.BepInEx.Configuration;

namespace SideStreet;

/// <summary>
/// Module toggles only. One flag per module, named so the config reads as a list of behaviours.
/// </summary>
public interface IPluginBindings
{
    [Binding(true, "Post arrest warrants only at City Hall",
        "_PatchEnable.ArrestWarrantsAtCityHall")]
    bool PatchEnableArrestWarrantsAtCityHall { get; set; }

    [Binding(true, "Keep apartment listings off the City Hall board",
        "_PatchEnable.ApartmentListingsOffCityHallBoard")]
    bool PatchEnableApartmentListingsOffCityHallBoard { get; set; }

    /// <summary>
    /// The key matches the ArrestWarrantQuota patch class, which posts or culls at most one warrant
    /// per job creation check to approach the desired total.
    /// </summary>
    [Binding(true, "Scale arrest warrant count to city population",
        "_PatchEnable.ArrestWarrantQuota")]
    bool PatchEnableArrestWarrantQuota { get; set; }

    [Binding(true, "Sync disks form part of the pay, and jobs can award upgrade vials",
        "_PatchEnable.SideJobRewards")]
    bool PatchEnableSideJobRewards { get; set; }

    /// <summary>
    /// The description makes this toggle depend on SideJobRewards, so the two should be changed
    /// together.
    /// </summary>
    [Binding(true, "Sync disks suit the job, and only the harder tiers award one (needs SideJobRewards)",
        "_PatchEnable.ThematicSyncDisks")]
    bool PatchEnableThematicSyncDisks { get; set; }

    [Binding(true, "A job's target card stays as briefed and never identifies the suspect for you",
        "_PatchEnable.TargetBriefingCards")]
    bool PatchEnableTargetBriefingCards { get; set; }

    [Binding(true, "A citizen card only shows a name once that person is identified",
        "_PatchEnable.CardNamesNeedProof")]
    bool PatchEnableCardNamesNeedProof { get; set; }

    /// <summary>
    /// The key matches the CaseDifficultyLeads class, whose lead rewrite runs once per session.
    /// </summary>
    [Binding(true, "A job's clues single out one target within the difficulty's reachable pool",
        "_PatchEnable.CaseDifficultyLeads")]
    bool PatchEnableCaseDifficultyLeads { get; set; }

    [Binding(true, "The hardest tiers (D5 work building, D6 client's circle) become solvable",
        "_PatchEnable.HardTiers")]
    bool PatchEnableHardTiers { get; set; }
}

/// <summary>
/// These are const fields, so they can be used as attribute arguments.
/// </summary>
public static class MyPluginInfo
{
    public const string PLUGIN_GUID = "SideStreet";
    public const string PLUGIN_NAME = "Side job thematic coherence";
    public const string PLUGIN_VERSION = "1.0.0";
}
