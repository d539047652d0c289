/*
 * Covers themed sync-disk rewards, pay scaling and the sync disk upgrade vial. CityWithDisks fixes
 * every random roll, registers five disks, marks one of them disabled and one held, and returns a
 * fresh city. Each test adds presets, creates jobs from them and checks the chosen disk, each
 * question's reward, the total pay and whether the job is recorded in the saved vial list. The
 * vial tests also call OnRewarded to see where the vial is placed and which objective points at
 * it.
 */
using System.Linq;
using SideStreet.Core;
using SideStreet.Example;
using UnityEngine;
using Xunit;

namespace SideStreet.Tests;

/// <summary>The game's dice, fixed: every roll gives the same fraction and the lowest index.</summary>
public class FixedRandom : System.Random
{
    /// <summary>
    /// The fraction every NextDouble call returns.
    /// </summary>
    private readonly double roll;

    public FixedRandom(double roll) => this.roll = roll;

    public override double NextDouble() => roll;
    /// <summary>
    /// Always the lower bound, so any pick by index takes the first candidate; for example, Next(0,
    /// 5) gives 0.
    /// </summary>
    public override int Next(int minValue, int maxValue) => minValue;
}

[Collection("plugin")]
public class RewardTests
{
    private static City CityWithDisks(double roll)
    {
        City city = PluginFixture.NewCity();
        // Every test installs its own fixed roll, because the Toolbox random source is shared
        // across tests.
        Toolbox.Instance.random = new FixedRandom(roll);
        // ElGen-Vigor is disabled here, and the next line marks BlackMarket-Infiltrator as already
        // held, so both are candidates that must be passed over.
        foreach (string disk in new[] { "Candor-Community", "BlackMarket-Infiltrator", "ElGen-Vigor", "Kensington-SpartanInsuranceSchemes", "Candor-Cartographer" })
            Toolbox.Instance.allSyncDisks.Add(new SyncDiskPreset { name = disk, disabled = disk == "ElGen-Vigor" });
        UpgradesController.Instance.upgrades.Add(new UpgradesController.Upgrades { upgrade = "BlackMarket-Infiltrator" });
        return city;
    }

    private static SideJob NewJob(JobPreset preset) =>
        new SideJob(preset, CityData.Instance.citizenDirectory[0], CityData.Instance.citizenDirectory[1]);

    [Fact]
    public void AHardThemedJobAwardsAnUnheldDiskAndHalvesThePay()
    {
        City city = CityWithDisks(0.1);
        SideJob job = NewJob(city.AddPreset("WarrantHard", "Arrest", JobPreset.DifficultyTag.Hard));

        // With a 0.1 roll, the hard arrest job gets a disk that is neither disabled nor held.
        Assert.Equal("Kensington-SpartanInsuranceSchemes", job.rewardSyncDisk);
        // 300 and 200 halved; the unpaid optional clue gets its midpoint 150, halved to 75, rounded to 100.
        Assert.Equal(new[] { 150, 100, 100 }, job.resolveQuestions.Select(q => q.reward));
        // The total pay is the sum of the question rewards: 150 + 100 + 100 = 350.
        Assert.Equal(350, job.reward);
        // A job that awards a disk does not also roll the vial.
        Assert.DoesNotContain(job.jobID, SideStreetSaveData.State.VialJobs);
    }

    [Fact]
    public void DisksFollowTheTierOfTheCaseAndTheSwitch()
    {
        City city = CityWithDisks(0.1);
        city.AddPreset("WarrantHard", "Arrest", JobPreset.DifficultyTag.Hard);
        JobPreset warrantEasy = city.AddPreset("WarrantEasy", "Arrest", JobPreset.DifficultyTag.Easy);
        JobPreset theftEasy = city.AddPreset("TheftEasy", "Theft", JobPreset.DifficultyTag.Easy);
        // Below Unique, only a case that has no tier that hard awards a disk.
        Assert.Null(NewJob(warrantEasy).rewardSyncDisk);
        // Theft has only an Easy tier, so its easy job still gets a disk.
        Assert.Equal("Candor-Cartographer", NewJob(theftEasy).rewardSyncDisk);

        // The config switch is process-wide, and the finally block restores it so that later tests
        // run with themes on.
        Plugin.Instance.Config.PatchEnableThematicSyncDisks = false;
        try
        {
            SideJob vanilla = NewJob(city.AddPreset("WarrantExpert", "Arrest", JobPreset.DifficultyTag.Expert));
            Assert.Null(vanilla.rewardSyncDisk);
            // With themes off, an Expert job gets no disk and keeps its whole 500 pay.
            Assert.Equal(500, vanilla.reward);
            // A vanilla empty disk is no disk: the pay stays whole and the vial is rolled.
            vanilla.rewardSyncDisk = "";
            // Clearing the list first means the Contains check below proves that this regeneration
            // added the job.
            SideStreetSaveData.State.VialJobs.Clear();
            vanilla.GenerateResolveQuestions(true);
            Assert.Equal(500, vanilla.reward);
            Assert.Contains(vanilla.jobID, SideStreetSaveData.State.VialJobs);
        }
        finally
        {
            Plugin.Instance.Config.PatchEnableThematicSyncDisks = true;
        }
    }

    [Fact]
    public void UnpaidOptionalCluesAreScaledLikeThePaidOnes()
    {
        City city = CityWithDisks(0.1);
        JobPreset preset = city.AddPreset("WarrantHard", "Arrest", JobPreset.DifficultyTag.Hard);
        // Raising the first question to 400 makes the paid total 600, against the 500 of the
        // midpoints, a ratio of 1.2.
        preset.resolveQuestions[0].reward = 400;
        // Paid 600 against midpoints of 500: the optional clue's 150 becomes 180, halved to 90, rounded to 100.
        SideJob job = NewJob(preset);
        // 400 and 200 are halved to 200 and 100, and the optional clue gives 100, so the total
        // below is 400.
        Assert.Equal(new[] { 200, 100, 100 }, job.resolveQuestions.Select(q => q.reward));
        Assert.Equal(400, job.reward);
    }

    private static (City, SideJob) VialJob(JobPreset.RewardLocation location)
    {
        City city = CityWithDisks(0.1);
        // This registers the vial preset under the key the reward code reads;
        // WithoutTheVialPresetNothingIsAwarded clears it to cover the missing case.
        Toolbox.Instance.resources["SyncDiskUpgrade"] = new InteractablePreset { name = "SyncDiskUpgrade" };
        JobPreset preset = city.AddPreset("Errand", "Errand", JobPreset.DifficultyTag.Easy);
        preset.physicalRewardLocation = location;
        return (city, NewJob(preset));
    }

    [Fact]
    public void AVialJobShowsTheVialAndPutsItInThePostersMailboxOnce()
    {
        (_, SideJob job) = VialJob(JobPreset.RewardLocation.PostersPersonalMailbox);
        // The reward text names the vial and then the 500 pay.
        Assert.Equal("a sync disk upgrade vial & 500", Strings.GetContainedValue(null, "sidejob", "reward", job));

        // Rewarding twice checks that only one vial is placed, since the Single below fails if a
        // second one appears.
        job.OnRewarded();
        job.OnRewarded();

        Interactable vial = job.poster.home.placedObjects.Single();
        Assert.Equal("SyncDiskUpgrade", vial.preset.name);
        // The poster's mailbox is left unlocked, and the job's only objective points at the vial
        // placed there.
        Assert.False(job.poster.home.mailbox.locked);
        Assert.Same(vial, job.objectives.Single().trigger.interactable);
        Assert.Equal("a sync disk upgrade vial", Strings.Get("missions.postings", "a sync disk upgrade vial"));
    }

    [Fact]
    public void WithoutAMailboxTheVialGoesOnTheDeskElseIntoThePlayersHandsElseAtTheirFeet()
    {
        (City city, SideJob job) = VialJob(JobPreset.RewardLocation.RatsPersonalMailbox);
        // With no player mailbox for the RatsPersonalMailbox location, the vial has to fall back
        // to the hand-in desk.
        Player.Instance.home.mailbox = null;
        var slot = new SubObjectClassPreset { name = "MissionReward" };
        NewAddress hall = city.Address(city.Building(city.CityHallPreset));
        FurnitureLocation desk = city.AddBoard(hall, 0);
        desk.furniture.subObjects.Add(new FurniturePreset.SubObject { preset = slot });
        desk.furniture.subObjects.Add(new FurniturePreset.SubObject { preset = slot });
        // The first MissionReward slot is already filled, so the vial must take the second, as
        // asserted below.
        InteractableCreator.Instance.CreateFurnitureSpawnedInteractable(new InteractablePreset(), desk, desk.furniture.subObjects[0], null);
        // The case's hand-in is parented to the desk, which ties this job to that desk.
        job.thisCase.handIn = new Interactable { furnitureParent = desk };

        job.OnRewarded();
        Assert.Same(desk.furniture.subObjects[1], desk.spawnedInteractables.Last().subObject);
        Assert.Single(job.objectives);

        (_, SideJob handed) = VialJob(JobPreset.RewardLocation.None);
        // With no reward location and no desk, the vial goes into the player's first inventory
        // slot, and no objective is added.
        handed.OnRewarded();
        Assert.Same(Player.Instance, FirstPersonItemController.Instance.slots[0].interactable.inInventory);
        Assert.Empty(handed.objectives);

        (_, SideJob dropped) = VialJob(JobPreset.RewardLocation.None);
        // Filling slot 0 leaves no free hand, so the vial is dropped with physics active and gets
        // an objective.
        FirstPersonItemController.Instance.slots[0].interactable = new Interactable();
        dropped.OnRewarded();
        Assert.True(dropped.objectives.Single().trigger.interactable.physicsActive);
    }

    [Fact]
    public void WithoutTheVialPresetNothingIsAwarded()
    {
        (_, SideJob job) = VialJob(JobPreset.RewardLocation.PostersPersonalMailbox);
        // Removing the vial preset means OnRewarded places nothing and adds no objective.
        Toolbox.Instance.resources.Clear();
        job.OnRewarded();
        Assert.Empty(job.poster.home.placedObjects);
        Assert.Empty(job.objectives);
    }
}
