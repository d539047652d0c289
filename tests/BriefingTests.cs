/*
 * Tests the briefing card that a side job's pinned target lead turns into. When job info is
 * acquired, the card gets an evidence ID built from the job ID and case elements, and link facts
 * are made from it. The tests also check that the card is kept out of history, that it is rebuilt
 * when a save is loaded, and how a citizen card is named. Jobs come from a preset with three
 * auto-pinned starting leads. Saving and loading go through Lib.SaveGame's report calls, which
 * raise the events the plug-in listens to.
 */
using System.IO;
using System.Linq;
using SideStreet.Example;
using SOD.Common;
using Xunit;
using Key = Evidence.DataKey;
using LeadEvidence = JobPreset.LeadEvidence;

namespace SideStreet.Tests;

[Collection("plugin")]
public class BriefingTests
{
    /// <summary>
    /// Each lead is auto-pinned and carries only the hair key. factsReveal stays null unless a fact
    /// name is given, so only the address lead below reveals a fact.
    /// </summary>
    private static JobPreset.StartingLead Lead(LeadEvidence evidence, string reveal = null) => new JobPreset.StartingLead
    {
        leadEvidence = evidence, autoPin = true, keys = new Il2CppSystem.Collections.Generic.List<Key> { Key.hair },
        factsReveal = reveal == null ? null : new Il2CppSystem.Collections.Generic.List<string> { reveal },
    };

    private static SideJob JobWithLeads(City city, JobPreset.DifficultyTag tier)
    {
        // The preset has frequency 0, and the job is built directly rather than through creation
        // checks.
        JobPreset preset = city.AddPreset("Briefed", "Errand", tier, frequency: 0);
        preset.informationAcquisitionLeads.Add(Lead(LeadEvidence.Target));
        preset.informationAcquisitionLeads.Add(Lead(LeadEvidence.AddressOfMurderer, "LivesAt"));
        preset.informationAcquisitionLeads.Add(Lead(LeadEvidence.Building));
        var citizens = CityData.Instance.citizenDirectory;
        return new SideJob(preset, citizens[0], citizens[1]);
    }

    [Fact]
    public void TheTargetsPinBecomesABriefingCardLinkedToTheOtherLeadsAndRebuiltAfterALoad()
    {
        City city = PluginFixture.NewCity();
        SideJob job = JobWithLeads(city, JobPreset.DifficultyTag.Easy);
        // The briefing card and its links are made when job info is acquired. The argument is left
        // empty here.
        job.OnAcquireJobInfo("");

        string briefingID = "SideStreetBriefing" + job.jobID;
        Evidence briefing = GameplayController.Instance.evidenceDictionary[briefingID];
        // The card comes first, then the target's home and that home's building, following the
        // order of the Target, address and Building leads.
        Assert.Equal(new[] { briefingID, job.purp.home.evidenceEntry.evID, job.purp.home.building.evidenceEntry.evID },
            job.thisCase.caseElements.Select(element => element.id));
        var facts = EvidenceCreator.Instance.facts;
        // There is one CustomLink for each other lead, then the LivesAt fact that the address lead
        // reveals. Every one of them comes from the card.
        Assert.Equal(new[] { "CustomLink", "CustomLink", "LivesAt" }, facts.Select(fact => fact.name));
        Assert.All(facts, fact => Assert.Same(briefing, fact.fromEvidence));
        Assert.True(job.purp.home.evidenceEntry.isFound);
        // An Easy job's card gains no description key.
        Assert.DoesNotContain(Key.description, job.preset.informationAcquisitionLeads[0].keys);

        GameplayController.Instance.AddHistory(briefing);
        GameplayController.Instance.AddHistory(job.purp.evidenceEntry);
        // Adding both to history leaves only the target's own entry, so the card never enters
        // history.
        Assert.Equal(new[] { job.purp.evidenceEntry }, GameplayController.Instance.history);

        string save = Path.Combine("saves", "briefing.sod");
        // This raises OnAfterSave with the save path. The card is then deleted so that the load
        // has to rebuild it.
        Lib.SaveGame.ReportSaved(save);
        GameplayController.Instance.evidenceDictionary.Remove(briefingID);
        Lib.SaveGame.ReportLoading(save);
        CasePanelController.Instance.UpdatePinned();
        // The rebuilt card is expected to be an EvidenceCitizen again.
        Assert.IsType<EvidenceCitizen>(GameplayController.Instance.evidenceDictionary[briefingID]);

        // Saved links to the card find it rebuilt before them.
        GameplayController.Instance.evidenceDictionary.Remove(briefingID);
        // UpdatePinned is not called this time, so the card must already exist when ReportLoading
        // returns.
        Lib.SaveGame.ReportLoading(save);
        Fact link = EvidenceCreator.Instance.CreateFactFromSerializedString($"CustomLink|{briefingID}|{job.purp.home.evidenceEntry.evID}");
        Assert.Same(job.purp, ((EvidenceCitizen)link.fromEvidence).citizen);
    }

    [Fact]
    public void AHardJobsCardShowsItsDescriptionOnceAndItsTargetsWorkBuildingGetsItsOwnFact()
    {
        City city = PluginFixture.NewCity();
        SideJob job = JobWithLeads(city, JobPreset.DifficultyTag.Hard);
        // The target's workplace is placed in its home building. The test still expects a
        // WorksAtBuilding fact of its own.
        job.purp.job.employer.address.building = job.purp.home.building;
        job.OnAcquireJobInfo("");
        // A second acquisition must not add a second card.
        job.OnAcquireJobInfo("");

        Assert.Contains(Key.description, job.preset.informationAcquisitionLeads[0].keys);
        Assert.Single(job.thisCase.caseElements, element => element.id == "SideStreetBriefing" + job.jobID);
        Assert.Contains(EvidenceCreator.Instance.facts, fact => fact.name == "WorksAtBuilding");
    }

    [Fact]
    public void ACitizenCardReadsUnknownUntilANameKeyIsTiedOrCustomNamed()
    {
        PluginFixture.NewCity();
        // These are the two generic strings the unknown name is built from. The expected result
        // shows each word capitalised.
        Strings.Register("evidence.generic", "unknown", "unknown");
        Strings.Register("evidence.generic", "citizen", "citizen");
        Human citizen = CityData.Instance.citizenDirectory[0];
        Evidence card = citizen.evidenceEntry;

        // With only the hair key tied, the card reads as unknown.
        Assert.Equal("Unknown Citizen", card.GetNameForDataKey(new Il2CppSystem.Collections.Generic.List<Key> { Key.hair }));
        Assert.Equal(citizen.GetCitizenName(), card.GetNameForDataKey(new Il2CppSystem.Collections.Generic.List<Key> { Key.hair, Key.first_name }));
        card.customNames.Add(new Evidence.CustomName { key = Key.hair, name = "The tall one" });
        // A custom name on a tied key makes the card read the citizen's real name, not the custom
        // text.
        Assert.Equal(citizen.GetCitizenName(), card.GetNameForDataKey(new Il2CppSystem.Collections.Generic.List<Key> { Key.hair }));
    }
}
