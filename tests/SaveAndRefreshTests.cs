/*
 * Tests per-save side files and the hourly retirement of warrant jobs. The save tests drive
 * SOD.Common's save events directly and check that SideStreetSaveData.State is written beside each
 * save and read back on load. They also check that the state resets on a new game, and on load
 * when the side file is unreadable or absent. The warrant tests build a 300-citizen city with four
 * arrest presets and run three creation checks. They then step the clock hour by hour and record
 * which warrants leave the active list.
 */
using System.IO;
using System.Linq;
using SideStreet.Core;
using SideStreet.Example;
using SOD.Common;
using Xunit;

namespace SideStreet.Tests;

[Collection("plugin")]
public class SaveAndRefreshTests
{
    /// <summary>
    /// The library derives the path from the save's name, and the file is named sidestreet.json.
    /// </summary>
    private static string SideFile(string save) =>
        Lib.SaveGame.GetSaveGameDataPath(new SOD.Common.Helpers.SaveGameArgs(save), "sidestreet.json");

    [Fact]
    public void EachSaveKeepsItsOwnSideFileThatLoadBringsBackAndNewGameResets()
    {
        PluginFixture.NewCity();
        SideStreetSaveData.State.VialJobs.Add(7);
        SideStreetSaveData.State.Briefings.Add(new BriefingRecord { EvidenceID = "SideStreetBriefing7", HumanID = 3 });
        Lib.SaveGame.ReportSaved(Path.Combine("saves", "one.sod"));
        // State still holds 7 from the first save, so two.sod holds both 7 and 8, which the last
        // load brings back.
        SideStreetSaveData.State.VialJobs.Add(8);
        Lib.SaveGame.ReportSaved(Path.Combine("saves", "two.sod"));

        Lib.SaveGame.ReportNewGame();
        Assert.Empty(SideStreetSaveData.State.VialJobs);

        Lib.SaveGame.ReportLoading(Path.Combine("saves", "one.sod"));
        Assert.Equal(new[] { 7 }, SideStreetSaveData.State.VialJobs);
        Assert.Equal(3, SideStreetSaveData.State.Briefings.Single().HumanID);
        Lib.SaveGame.ReportLoading(Path.Combine("saves", "two.sod"));
        Assert.Equal(new[] { 7, 8 }, SideStreetSaveData.State.VialJobs.OrderBy(id => id));
    }

    [Fact]
    public void AnUnreadableOrMissingSideFileStartsFresh()
    {
        PluginFixture.NewCity();
        SideStreetSaveData.State.VialJobs.Add(5);
        string save = Path.Combine("saves", "corrupt.sod");
        // Writing invalid JSON at the exact path the loader reads forces the unreadable-file case.
        File.WriteAllText(SideFile(save), "{ not json");
        Lib.SaveGame.ReportLoading(save);
        Assert.Empty(SideStreetSaveData.State.VialJobs);

        SideStreetSaveData.State.VialJobs.Add(5);
        // A save that was never written has no side file, and this also starts the state fresh.
        Lib.SaveGame.ReportLoading(Path.Combine("saves", "never-saved.sod"));
        Assert.Empty(SideStreetSaveData.State.VialJobs);
    }

    private static City CityWithWarrants()
    {
        City city = PluginFixture.NewCity(citizens: 300);
        PluginFixture.AddWarrantPresets(city);
        // Three checks give the three warrants asserted in the tests.
        PluginFixture.Checks(3);
        Lib.Time.ReportClock();
        return city;
    }

    private static void Hour(int hour)
    {
        // Sets the time to half past the given hour (hour 7 gives 7.5) and reports the clock.
        SessionData.Instance.gameTime = hour + 0.5f;
        Lib.Time.ReportClock();
    }

    [Fact]
    public void OneWarrantAwayFromThePlayerIsRetiredEverySixHours()
    {
        CityWithWarrants();
        var warrants = PluginFixture.ActiveJobs();
        Assert.Equal(3, warrants.Count);
        // Putting the first warrant's post at the player's location keeps that warrant from being
        // retired.
        warrants[0].post.node = new NewNode { gameLocation = Player.Instance.currentGameLocation };

        var retiredAt = new System.Collections.Generic.List<int>();
        for (int hour = 1; hour <= 20; hour++)
        {
            int before = PluginFixture.ActiveJobs().Count;
            Hour(hour);
            if (PluginFixture.ActiveJobs().Count < before) retiredAt.Add(hour);
        }

        // The two retirements are six hours apart, and the warrant beside the player is never
        // retired.
        Assert.Equal(new[] { 7, 13 }, retiredAt);
        Assert.Equal(new[] { warrants[0] }, PluginFixture.ActiveJobs());
        // A retired job loses its post and moves to endedJobs.
        Assert.Null(warrants[1].post);
        Assert.Equal(2, SideJobController.Instance.jobTracking.Sum(t => t.endedJobs.Count));
    }

    [Fact]
    public void AcceptedWarrantsStayAndUnplacedOnesAreEnded()
    {
        CityWithWarrants();
        var warrants = PluginFixture.ActiveJobs();
        warrants[0].accepted = true;
        warrants[1].accepted = true;
        // The third warrant has no post, so it counts as unplaced and is ended, while the two
        // accepted ones stay.
        warrants[2].post.Delete();
        warrants[2].post = null;

        for (int hour = 1; hour <= 7; hour++)
            Hour(hour);

        Assert.Equal(new[] { warrants[0], warrants[1] }, PluginFixture.ActiveJobs());
        // Nothing was retired, so the clock still counts from its start and tries again next hour.
        Assert.Equal(1.5f, SideStreetSaveData.State.LastWarrantRetirement);
    }
}
