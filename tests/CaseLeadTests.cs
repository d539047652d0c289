/*
 * Tests that the basic leads chosen for a side job single out its target among the citizens that
 * its difficulty tier puts in one pool. They also check that Hard, Expert and Extreme presets have
 * their starting leads reshaped. Told gives the value each lead pool reveals about a citizen, and
 * InPool gives the pool relation for each tier. AssertSinglesOut combines the two: for every other
 * pool member, at least one applied lead must reveal a different value. Other tests build
 * look-alike citizens to force particular lead sets, check tiers that clear or keep leads, and
 * check that unfit targets leave no job behind.
 */
using System;
using System.IO;
using System.Linq;
using SideStreet.Example;
using Xunit;
using Pool = JobPreset.BasicLeadPool;
using Tier = JobPreset.DifficultyTag;

namespace SideStreet.Tests;

[Collection("plugin")]
public class CaseLeadTests
{
    /// <summary>What each lead tells of a citizen, read from the citizen's own data.</summary>
    private static readonly System.Collections.Generic.Dictionary<Pool, Func<Human, object>> Told = new()
    {
        [Pool.Hair] = h => (h.descriptors.hairType, h.descriptors.hairColourCategory),
        [Pool.Eyes] = h => h.descriptors.eyeColour,
        [Pool.Build] = h => h.descriptors.build,
        [Pool.Height] = h => h.descriptors.height,
        [Pool.Notable] = h => h.characterTraits.Count,
        [Pool.Shoes] = h => h.descriptors.shoeSize,
        [Pool.Blood] = h => h.bloodType,
        [Pool.Age] = h => h.age,
        [Pool.Salary] = h => h.job.salary,
        [Pool.JobTitle] = h => h.job.preset.name,
        [Pool.Fingerprint] = h => h.humanID,
        [Pool.PartnersName] = h => h.partner?.firstName,
        [Pool.Interest] = h => 0,
        [Pool.Affliction] = h => 0,
    };

    /// <summary>
    /// RandomDeadDrop pools citizens who share a home, CarInteriorDropOff those on the same floor
    /// ID, and MediumCarDrop those whose employers share a building. Every other tier, Easy and
    /// CarExteriorDropOff included, pools citizens who share an employer.
    /// </summary>
    private static Func<Human, Human, bool> InPool(Tier tier) => tier switch
    {
        Tier.RandomDeadDrop => (perp, other) => perp.home == other.home,
        Tier.CarInteriorDropOff => (perp, other) => perp.home.floor.floorID == other.home.floor.floorID,
        Tier.MediumCarDrop => (perp, other) => perp.job.employer.address.building == other.job.employer.address.building,
        _ => (perp, other) => perp.job.employer == other.job.employer,
    };

    private static void AssertSinglesOut(SideJob job)
    {
        Func<Human, Human, bool> inPool = InPool(job.preset.difficultyTag);
        // Each pool member other than the target needs one applied lead whose told value differs.
        // Equals compares tuples and boxed values by content. Interest and Affliction always give
        // 0, so they never tell anyone apart. A target with an empty pool passes at once.
        foreach (Citizen other in CityData.Instance.citizenDirectory.Where(c => c != job.purp && inPool(job.purp, c)))
            Assert.Contains(job.appliedBasicLeads, lead => !Equals(Told[lead](job.purp), Told[lead](other)));
    }

    /// <summary>Companies 0 to 2 share one office building: 18 workers of 3 companies.</summary>
    private static void ShareOneBuilding(City city)
    {
        // Companies 1 and 2 move into company 0's building, so the MediumCarDrop pool spans three
        // employers.
        for (int i = 1; i < 3; i++)
            city.Companies[i].address.building = city.Companies[0].address.building;
    }

    [Fact]
    public void EachJobsLeadsSingleOutItsTargetWithinThePoolOfItsDifficulty()
    {
        City city = PluginFixture.NewCity();
        ShareOneBuilding(city);
        // Five tiers are set up, each at frequency 4. After four checks the test expects at least
        // 16 jobs.
        foreach (Tier tier in new[] { Tier.RandomDeadDrop, Tier.CarInteriorDropOff, Tier.CarExteriorDropOff, Tier.Easy, Tier.MediumCarDrop })
            city.AddPreset(tier.ToString(), "Errand", tier, frequency: 4);
        var log = new StringWriter();
        // Console output is captured to read the log, and the finally block restores it so a
        // throwing check cannot leave later tests writing into the StringWriter.
        TextWriter console = Console.Out;
        Console.SetOut(log);
        try
        {
            PluginFixture.Checks(4);
        }
        finally
        {
            Console.SetOut(console);
        }

        var jobs = PluginFixture.ActiveJobs();
        Assert.True(jobs.Count >= 16);
        foreach (SideJob job in jobs)
        {
            AssertSinglesOut(job);
            // Every job must have logged its solvable line.
            Assert.Contains($"Job {job.jobID} ({job.preset.name}): Solvable in a pool of ", log.ToString());
        }
        // Lead lists must differ across jobs, with more than eight distinct lists, rather than one
        // set repeated.
        Assert.True(jobs.Select(job => string.Join(",", job.appliedBasicLeads)).Distinct().Count() > 8);
    }

    [Fact]
    public void EasyJobsAreFinishedByALeadFoundAtHome()
    {
        City city = PluginFixture.NewCity();
        var citizens = CityData.Instance.citizenDirectory;
        // Company 99 sits in a new building of its own, and the two citizens added below are its
        // workers.
        var company = new Company { companyID = 99, address = city.Address(city.Building(new BuildingPreset())) };
        Citizen perp = city.AddCitizen(citizens[0].home, company);
        Citizen other = city.AddCitizen(citizens[2].home, company);
        (other.age, other.bloodType, other.job) = (perp.age, perp.bloodType, perp.job);
        Descriptors look = perp.descriptors;
        // Eyes alone would also tell them apart, but would leave nobody for the home leads.
        other.descriptors = new Descriptors
        {
            hairType = look.hairType, hairColourCategory = look.hairColourCategory, eyeColour = look.eyeColour + 1,
            build = look.build, height = look.height, shoeSize = look.shoeSize + 1
        };

        // Only the shoe size lead is expected for this Easy job.
        SideJob job = new SideJob(city.AddPreset("Easy", "Errand", Tier.Easy), citizens[0], perp);
        Assert.Equal(new[] { Pool.Shoes }, job.appliedBasicLeads);
    }

    [Fact]
    public void CloneNeighboursLeaveFiveCluesAndAFingerprint()
    {
        City city = PluginFixture.NewCity();
        var citizens = CityData.Instance.citizenDirectory;
        // Everyone on citizens[0]'s floor becomes a copy of citizens[0] in descriptors, age, blood
        // type and job. That leaves none of the descriptor, age, blood, salary or job title leads
        // able to split them.
        foreach (Citizen citizen in citizens.Where(c => c.home.floor.floorID == citizens[0].home.floor.floorID))
        {
            citizen.descriptors = citizens[0].descriptors;
            citizen.age = citizens[0].age;
            citizen.bloodType = citizens[0].bloodType;
            citizen.job = citizens[0].job;
        }
        // This uses the floor tier, with citizens[0] as the target.
        SideJob job = new SideJob(city.AddPreset("Floor", "Errand", Tier.CarInteriorDropOff), citizens[20], citizens[0]);
        // Six leads are expected, with Fingerprint last. Fingerprint tells humanID, which differs
        // between the clones where the five leads before it do not.
        Assert.Equal(6, job.appliedBasicLeads.Count);
        Assert.Equal(Pool.Fingerprint, job.appliedBasicLeads[5]);
        // A job that uses Fingerprint is also expected to carry the fmName key.
        Assert.Contains(Evidence.DataKey.fmName, job.leadKeys);
    }

    [Fact]
    public void UnknownAndBonusTiersClearTheLeadsWhileSkippedJobsKeepVanillas()
    {
        City city = PluginFixture.NewCity();
        var citizens = CityData.Instance.citizenDirectory;
        // The Unknown tier clears the applied leads, and the Bonus tier clears the lead keys.
        Assert.Empty(new SideJob(city.AddPreset("Unknown", "Errand", Tier.Unknown), citizens[0], citizens[1]).appliedBasicLeads);
        Assert.Empty(new SideJob(city.AddPreset("Bonus", "Errand", Tier.Bonus), citizens[0], citizens[1]).leadKeys);
        JobPreset branch = city.AddPreset("Branch", "Errand", Tier.RandomDeadDrop);
        // Setting a subclass marks this preset as skipped, and its job keeps Hair, as the Hard job
        // below does.
        branch.subClass = "Branch";
        Assert.Equal(new[] { Pool.Hair }, new SideJob(branch, citizens[0], citizens[1]).appliedBasicLeads);
        Assert.Equal(new[] { Pool.Hair }, new SideJob(city.AddPreset("Hard", "Errand", Tier.Hard), citizens[0], citizens[1]).appliedBasicLeads);
    }

    /// <summary>
    /// The given keys are copied into a new Il2Cpp list for the lead.
    /// </summary>
    private static JobPreset.StartingLead Lead(JobPreset.LeadEvidence evidence, params Evidence.DataKey[] keys) =>
        new JobPreset.StartingLead { leadEvidence = evidence, keys = new Il2CppSystem.Collections.Generic.List<Evidence.DataKey>(keys) };

    /// <summary>
    /// Builds a frequency-0 preset whose first lead is a CallbackSuspect with the given keys and
    /// whose second is the given pin. That is the two-lead layout the reshaping tests feed in.
    /// </summary>
    private static JobPreset ShapedPreset(City city, Tier tier, JobPreset.LeadEvidence pin, params Evidence.DataKey[] callbackKeys)
    {
        JobPreset preset = city.AddPreset(tier.ToString(), "Errand", tier, frequency: 0);
        preset.informationAcquisitionLeads.Add(Lead(JobPreset.LeadEvidence.CallbackSuspect, callbackKeys));
        preset.informationAcquisitionLeads.Add(Lead(pin));
        return preset;
    }

    [Fact]
    public void HardExpertAndExtremeStartingLeadsAreReshapedOnce()
    {
        City city = PluginFixture.NewCity();
        // The Hard preset starts with floor, building and age keys and an AddressOfMurderer pin.
        JobPreset hard = ShapedPreset(city, Tier.Hard, JobPreset.LeadEvidence.AddressOfMurderer, Evidence.DataKey.livesOnFloor, Evidence.DataKey.livesInBuilding, Evidence.DataKey.age);
        JobPreset expert = ShapedPreset(city, Tier.Expert, JobPreset.LeadEvidence.AddressOfMurderer, Evidence.DataKey.livesInBuilding);
        // No job is made for the Extreme preset, yet it is asserted as reshaped below, so
        // reshaping does not wait for a job of that preset.
        JobPreset extreme = ShapedPreset(city, Tier.Extreme, JobPreset.LeadEvidence.VictimWorkAddress, Evidence.DataKey.workHours);
        // This is a Hard preset whose callback keys are only livesOnFloor, which does not fit the
        // shape. It is expected to stay untouched.
        JobPreset offShape = ShapedPreset(city, Tier.Hard, JobPreset.LeadEvidence.AddressOfMurderer, Evidence.DataKey.livesOnFloor);
        var citizens = CityData.Instance.citizenDirectory;

        new SideJob(hard, citizens[0], citizens[1]).OnAcquireJobInfo("");
        new SideJob(expert, citizens[0], citizens[1]).OnAcquireJobInfo("");

        // Hard: the floor and building keys are dropped, age stays and jobTitle is added. The pin
        // becomes a CallsPhone lead that merges residence and work address.
        Assert.Equal(new[] { Evidence.DataKey.age, Evidence.DataKey.jobTitle }, hard.informationAcquisitionLeads[0].keys);
        Assert.Equal(JobPreset.LeadEvidence.CallsPhone, hard.informationAcquisitionLeads[1].leadEvidence);
        Assert.Equal(new[] { Evidence.DataKey.residence, Evidence.DataKey.workAddress }, hard.informationAcquisitionLeads[1].mergeKeys);
        // Expert: livesInBuilding is narrowed to livesOnFloor with a LivesOnFloor fact, and the
        // pin is kept.
        Assert.Equal(new[] { Evidence.DataKey.livesOnFloor }, expert.informationAcquisitionLeads[0].keys);
        Assert.Equal(new[] { "LivesOnFloor" }, expert.informationAcquisitionLeads[0].factsReveal);
        Assert.Equal(JobPreset.LeadEvidence.AddressOfMurderer, expert.informationAcquisitionLeads[1].leadEvidence);
        // Extreme: workHours becomes worksAt, and the VictimWorkAddress pin becomes AddressVictim.
        Assert.Equal(new[] { Evidence.DataKey.worksAt }, extreme.informationAcquisitionLeads[0].keys);
        Assert.Equal(JobPreset.LeadEvidence.AddressVictim, extreme.informationAcquisitionLeads[1].leadEvidence);
        Assert.Equal(new[] { Evidence.DataKey.livesOnFloor }, offShape.informationAcquisitionLeads[0].keys);
        Assert.Equal(JobPreset.LeadEvidence.AddressOfMurderer, offShape.informationAcquisitionLeads[1].leadEvidence);
    }

    [Fact]
    public void HardPresetsGetABuildingLeadAndUnfitTargetsAreTornDownAfterTheCheck()
    {
        City city = PluginFixture.NewCity();
        // The toolbox's random source is replaced with a FixedRandom at 0.5, so the check draws
        // from a fixed source.
        Toolbox.Instance.random = new FixedRandom(0.5);
        JobPreset hard = city.AddPreset("Hard", "Errand", Tier.Hard, frequency: 0);
        JobPreset carDrop = city.AddPreset("CarDrop", "Errand", Tier.MediumCarDrop);
        JobPreset circle = city.AddPreset("Circle", "Errand", Tier.MediumCarInModel);
        SideJobController controller = SideJobController.Instance;

        // The target (citizen 1) works alone in its building and is no acquaintance of the poster.
        controller.JobCreationCheck();
        // After one check, the Hard preset holds exactly one starting lead, an auto-pinned
        // building_known lead.
        JobPreset.StartingLead building = hard.informationAcquisitionLeads.Single();
        Assert.True(building.autoPin);
        Assert.Equal(new[] { Evidence.DataKey.building_known }, building.keys);
        // No job is left active or ended, and allJobsDictionary is empty, so the unfit job was
        // torn down completely.
        Assert.Empty(controller.jobTracking.SelectMany(t => t.activeJobs.Concat(t.endedJobs)));
        Assert.Empty(controller.allJobsDictionary);

        ShareOneBuilding(city);
        var citizens = CityData.Instance.citizenDirectory;
        // The shared building and an acquaintance between citizens 0 and 1 make the target fit.
        citizens[0].acquaintances.Add(new Acquaintance { with = citizens[1] });
        controller.JobCreationCheck();
        // Jobs are expected from carDrop and circle in that order, and none from the frequency-0
        // Hard preset.
        Assert.Equal(new[] { carDrop, circle }, PluginFixture.ActiveJobs().Select(job => job.preset));
        // The building lead is not added a second time.
        Assert.Single(hard.informationAcquisitionLeads);
    }
}
