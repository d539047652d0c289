/*
 * Tests where side jobs get posted. Warrants for arrest go to the city hall board, in numbers that
 * step with population. Other jobs and sale listings go to the other boards, least filled first,
 * and warrants fall back to those boards when city hall is gone. Each test builds a fresh city
 * through PluginFixture, then either runs creation checks or makes jobs directly, and reads
 * boards, active jobs and preset frequencies. The shared "plugin" collection keeps these tests
 * from running in parallel with the other plugin tests.
 */
using System.Linq;
using SideStreet.Core;
using SideStreet.Example;
using Xunit;

namespace SideStreet.Tests;

[Collection("plugin")]
public class BoardTests
{
    [Fact]
    public void WarrantsFollowPopulationAtCityHallAndOtherJobsStayOffIt()
    {
        // With 300 citizens the test expects three warrants. The theft preset's frequency of 2
        // should yield the two other jobs.
        City city = PluginFixture.NewCity(citizens: 300);
        PluginFixture.AddWarrantPresets(city);
        city.AddPreset("Theft", "Theft", JobPreset.DifficultyTag.CarInteriorDropOff, frequency: 2);

        // Five creation checks are run, and this test expects three warrants and two thefts to
        // stand after them.
        PluginFixture.Checks(5);

        var warrants = PluginFixture.ActiveJobs().Where(job => job.preset.caseName == "Arrest").ToList();
        Assert.Equal(3, warrants.Count);
        Assert.All(warrants, job => Assert.Same(city.CityHallBoard, job.post.furnitureParent));
        var others = PluginFixture.ActiveJobs().Where(job => job.preset.caseName == "Theft").ToList();
        Assert.Equal(2, others.Count);
        Assert.All(others, job => Assert.Contains(job.post.furnitureParent, city.OtherBoards));
        // The least filled board first: one job on each of the two other boards.
        Assert.NotSame(others[0].post.furnitureParent, others[1].post.furnitureParent);
    }

    [Fact]
    public void ListingsOnTheCityHallBoardMoveToAnotherBoard()
    {
        City city = PluginFixture.NewCity();
        // One listing already has its sale note on the city hall board, and the note is also
        // entered in that board's interactables. The other listing has no note at all.
        var onCityHall = new NewAddress { saleNote = new Interactable { furnitureParent = city.CityHallBoard } };
        city.CityHallBoard.spawnedInteractables.Add(onCityHall.saleNote);
        var unlisted = new NewAddress();
        GameplayController.Instance.forSale.Add(onCityHall);
        GameplayController.Instance.forSale.Add(unlisted);

        // Afterwards the moved note must be gone from city hall's list, and the unlisted address
        // must have gained a note on another board.
        CitizenBehaviour.Instance.UpdateForSale();

        Assert.Empty(city.CityHallBoard.spawnedInteractables);
        Assert.Contains(onCityHall.saleNote.furnitureParent, city.OtherBoards);
        Assert.Contains(unlisted.saleNote.furnitureParent, city.OtherBoards);
    }

    [Fact]
    public void WarrantCountStepsWithPopulationThresholds()
    {
        // 525 citizens are expected to give five warrants.
        PluginFixture.NewCity(citizens: 525);
        var citizens = CityData.Instance.citizenDirectory;
        Assert.Equal(5, ArrestWarrants.DesiredTotal());
        // 524 citizens give four, so removing a single citizen already crosses a step.
        citizens.RemoveAt(0);
        Assert.Equal(4, ArrestWarrants.DesiredTotal());
        // 524 - 125 = 399 citizens give three.
        citizens.RemoveRange(0, 125);
        Assert.Equal(3, ArrestWarrants.DesiredTotal());
        // 399 - 150 = 249 citizens give two.
        citizens.RemoveRange(0, 150);
        Assert.Equal(2, ArrestWarrants.DesiredTotal());
    }

    [Fact]
    public void NoNewWarrantWithoutAFreeCityHallSlotAndTheExcessReadsOneFewer()
    {
        // The city hall board has only two posting slots, although 300 citizens ask for three
        // warrants.
        City city = PluginFixture.NewCity(citizens: 300, cityHallSlots: 2);
        PluginFixture.AddWarrantPresets(city);

        PluginFixture.Checks(4);
        Assert.Equal(2, PluginFixture.ActiveJobs().Count);
        // A third slot sub-object is added using the posting slot preset, and two more checks fill
        // it.
        city.CityHallBoard.furniture.subObjects.Add(new FurniturePreset.SubObject { preset = city.PostingSlot });
        PluginFixture.Checks(2);
        Assert.Equal(3, PluginFixture.ActiveJobs().Count);

        // The city shrinks to two warrants' worth: the first standing recipe reads one fewer.
        CityData.Instance.citizenDirectory.RemoveRange(0, 100);
        // 300 - 100 = 200 citizens. The check is expected to leave all three standing warrants in
        // place.
        SideJobController.Instance.JobCreationCheck();
        Assert.Equal(3, PluginFixture.ActiveJobs().Count);
        // This is the first tracking entry that holds active jobs. A frequency of 0 shows the
        // excess is subtracted from its frequency.
        JobPreset first = SideJobController.Instance.jobTracking.First(t => t.activeJobs.Count > 0).preset;
        Assert.Equal(0, first.GetFrequencyForSocialCreditLevel());
    }

    [Fact]
    public void JobsGoToTheLeastFilledBoardAndWarrantsFallBackWithoutCityHall()
    {
        // There are three other boards, and four thefts are made directly without creation checks.
        City city = PluginFixture.NewCity(otherBoards: 3);
        JobPreset theft = city.AddPreset("Theft", "Theft", JobPreset.DifficultyTag.CarInteriorDropOff);
        var citizens = CityData.Instance.citizenDirectory;
        // Empty boards first, then boards holding one job before the board holding two.
        for (int i = 0; i < 4; i++)
            new SideJob(theft, citizens[0], citizens[1]);
        var counts = city.OtherBoards.Select(b => b.spawnedInteractables.Count).OrderBy(c => c).ToArray();
        Assert.Equal(new[] { 1, 1, 2 }, counts);

        // Taking city hall out of the board directory leaves a warrant nowhere but the other
        // boards.
        CityData.Instance.jobBoardsDirectory.Remove(city.CityHallBoard);
        var warrant = new SideJob(city.AddPreset("Warrant", "arrest", JobPreset.DifficultyTag.Hard), citizens[0], citizens[1]);
        Assert.Contains(warrant.post.furnitureParent, city.OtherBoards);
    }
}
