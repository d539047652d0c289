/*
 * Gives every test class in the "plugin" collection one shared, patched process. The fixture makes
 * a GUID-named temp folder, switches the working directory into it and loads the plug-in once.
 * Tests call NewCity for a fresh world and a reset of the plug-in's cached statics. The other
 * helpers add arrest presets of each tier, run job-creation checks and flatten the active jobs.
 * Parallel test execution is off for the whole assembly, because the patches and statics are
 * shared.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using HarmonyLib;
using SideStreet.Example;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace SideStreet.Tests;

/// <summary>Starts the plug-in once, as BepInEx does, in a folder of its own; patches are
/// process-wide.</summary>
public class PluginFixture
{
    /// <summary>
    /// A new GUID per run keeps this run's config and side files apart from files left by earlier
    /// runs.
    /// </summary>
    public static readonly string Folder = Path.Combine(Path.GetTempPath(), "sidestreet-tests-" + Guid.NewGuid().ToString("N"));

    public PluginFixture()
    {
        Directory.CreateDirectory(Folder);
        // This must come before Load, so that files written with relative paths, such as the
        // config StartTests reads, land inside this folder.
        Directory.SetCurrentDirectory(Folder);
        new Plugin().Load();
    }

    /// <summary>A new city and a new game: the plug-in's once-per-session caches and its save state
    /// start afresh.</summary>
    public static City NewCity(int citizens = 40, int otherBoards = 2, int cityHallSlots = 4)
    {
        var city = new City(citizens, otherBoards, cityHallSlots);
        // The city is built first and the new-game report then empties the save state, so each
        // test starts with no vial jobs or briefings.
        SOD.Common.Lib.SaveGame.ReportNewGame();
        Core.CaseDesign.PendingReject.Clear();
        // Reflection sets these private statics back to their unset values; otherwise values from
        // the previous test's city would carry into this one.
        SetStatic(typeof(Patches.SideJobPatches.HardTiers), "injected", false);
        SetStatic(typeof(Patches.SideJobPatches.CaseDifficultyLeads.MatchLocationToPool), "rewritten", false);
        SetStatic(typeof(Core.SyncDiskThemes), "hardestTierByCase", null);
        return city;
    }

    /// <summary>
    /// Order follows jobTracking, then each tracker's own list, which the tests index into.
    /// </summary>
    public static System.Collections.Generic.List<SideJob> ActiveJobs() =>
        SideJobController.Instance.jobTracking.SelectMany(t => t.activeJobs).ToList();

    public static void AddWarrantPresets(City city)
    {
        // One arrest preset per tier, Easy through Extreme, gives warrant checks a full ladder to
        // pick from.
        city.AddPreset("WarrantEasy", "Arrest", JobPreset.DifficultyTag.Easy);
        city.AddPreset("WarrantMedium", "Arrest", JobPreset.DifficultyTag.MediumDeadDrop);
        city.AddPreset("WarrantHard", "Arrest", JobPreset.DifficultyTag.Hard);
        city.AddPreset("WarrantExtreme", "Arrest", JobPreset.DifficultyTag.Extreme);
    }

    public static void Checks(int count)
    {
        for (int i = 0; i < count; i++)
            SideJobController.Instance.JobCreationCheck();
    }

    /// <summary>
    /// The null target works only for static fields.
    /// </summary>
    private static void SetStatic(Type type, string field, object value) =>
        AccessTools.Field(type, field).SetValue(null, value);
}

/// <summary>
/// The collection name must match the [Collection("plugin")] attribute on each test class.
/// </summary>
[CollectionDefinition("plugin")]
public class PluginCollection : ICollectionFixture<PluginFixture> { }
