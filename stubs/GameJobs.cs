// Plain stand-in of the game's side jobs, cases and evidence, as the game's interop assemblies
// show them to the plug-in. The methods the plug-in patches are marked NoInlining and do the
// vanilla work in its plainest form. Not the game: just enough to run the plug-in's code.
using System.Runtime.CompilerServices;
using Il2CppSystem.Collections.Generic;
using UnityEngine;

public class DialogPreset { }

public class JobPreset
{
    public enum DifficultyTag
    {
        Unknown, Bonus, Easy, CarExteriorDropOff, RandomDeadDrop, MediumDeadDrop, CarInteriorDropOff,
        MediumCarDrop, MediumCarInModel, Unique, Hard, Expert, Extreme
    }

    public enum LeadEvidence { Target, CallbackSuspect, AddressOfMurderer, Building, AddressVictim, VictimWorkAddress, CallsPhone }

    public enum BasicLeadPool { Hair, Eyes, Build, Height, Notable, Shoes, Blood, Age, Salary, JobTitle, Fingerprint, PartnersName, Interest, Affliction }

    public enum RewardLocation { None, PostersPersonalMailbox, RatsPersonalMailbox, OnHand }

    public class StartingLead
    {
        public LeadEvidence leadEvidence;
        public bool autoPin;
        public List<Evidence.DataKey> keys;
        public List<Evidence.DataKey> mergeKeys;
        public List<string> factsReveal;
        public List<Evidence.Discovery> discoveryApplication;
        public List<DialogPreset> addDialogOptions;
    }

    public string name;
    public string caseName;
    public string subClass;
    public bool disabled;
    public DifficultyTag difficultyTag;
    public int frequency;
    public InteractablePreset jobPosting;
    public RewardLocation physicalRewardLocation;
    public List<StartingLead> informationAcquisitionLeads = new List<StartingLead>();
    /// <summary>The resolve question templates copied into each job.</summary>
    public List<Case.ResolveQuestion> resolveQuestions = new List<Case.ResolveQuestion>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public int GetFrequencyForSocialCreditLevel() => frequency;
}

public class SideJobController
{
    public static SideJobController Instance;
    public List<JobTracking> jobTracking = new List<JobTracking>();
    public Dictionary<int, SideJob> allJobsDictionary = new Dictionary<int, SideJob>();

    public class JobTracking
    {
        public JobPreset preset;
        public List<SideJob> activeJobs = new List<SideJob>();
        public List<SideJob> endedJobs = new List<SideJob>();
    }

    /// <summary>One new job for each enabled preset that has fewer active jobs than its frequency.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void JobCreationCheck()
    {
        List<Citizen> citizens = CityData.Instance.citizenDirectory;
        foreach (JobTracking tracking in jobTracking)
        {
            if (tracking.preset.disabled || citizens.Count < 2
                || tracking.activeJobs.Count >= tracking.preset.GetFrequencyForSocialCreditLevel())
                continue;
            int posterIndex = Toolbox.Instance.Rand(0, citizens.Count);
            int purpIndex = (posterIndex + 1 + Toolbox.Instance.Rand(0, citizens.Count - 1)) % citizens.Count;
            var job = new SideJob(tracking.preset, citizens[posterIndex], citizens[purpIndex]);
            tracking.activeJobs.Add(job);
            allJobsDictionary[job.jobID] = job;
        }
    }
}

public class Objective
{
    public enum ObjectiveTriggerType { OnPickupSpecificInteractable }
    public enum OnCompleteAction { DestroySelfOnly }

    public string name;
    public ObjectiveTrigger trigger;

    public class ObjectiveTrigger
    {
        public ObjectiveTriggerType triggerType;
        public Interactable interactable;

        public ObjectiveTrigger(ObjectiveTriggerType newType, string newName, bool newOrTrigger, float newTime, NewGameLocation newLocation, Interactable newInteractable)
        {
            triggerType = newType;
            interactable = newInteractable;
        }
    }
}

public class InterfaceControls
{
    public enum Icon { WorldMarker }
}

public class SideJob
{
    private static int lastID;

    public int jobID;
    public JobPreset preset;
    public Human poster;
    public Human purp;
    public Interactable post;
    public bool accepted;
    public Case thisCase;
    public int reward;
    public string rewardSyncDisk;
    public List<JobPreset.BasicLeadPool> appliedBasicLeads = new List<JobPreset.BasicLeadPool>();
    public List<Evidence.DataKey> leadKeys = new List<Evidence.DataKey>();
    public List<Case.ResolveQuestion> resolveQuestions = new List<Case.ResolveQuestion>();
    public List<Objective> objectives = new List<Objective>();

    public SideJob(JobPreset newPreset, Human newPoster, Human newPurp)
    {
        jobID = ++lastID;
        preset = newPreset;
        poster = newPoster;
        purp = newPurp;
        thisCase = new Case { job = this };
        PickPoolLeadOptions();
        PostJob();
        GenerateResolveQuestions(true);
    }

    /// <summary>The vanilla pick: the target's hair.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PickPoolLeadOptions()
    {
        appliedBasicLeads.Add(JobPreset.BasicLeadPool.Hair);
        leadKeys.Add(Evidence.DataKey.hair);
    }

    /// <summary>Posts the job on a board from the directory, in its first free posting slot.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PostJob()
    {
        List<FurnitureLocation> boards = CityData.Instance.jobBoardsDirectory;
        if (boards.Count == 0)
            return;
        FurnitureLocation board = boards[Toolbox.Instance.Rand(0, boards.Count)];
        foreach (FurniturePreset.SubObject slot in board.furniture.subObjects)
        {
            if (!preset.jobPosting.subObjectClasses.Contains(slot.preset) || board.spawnedInteractables.Exists(i => i.subObject == slot))
                continue;
            post = new Interactable { preset = preset.jobPosting, jobParent = this, furnitureParent = board, node = board.anchorNode, subObject = slot };
            board.spawnedInteractables.Add(post);
            return;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void GenerateResolveQuestions(bool setRewardType)
    {
        resolveQuestions.Clear();
        reward = 0;
        foreach (Case.ResolveQuestion template in preset.resolveQuestions)
        {
            resolveQuestions.Add(new Case.ResolveQuestion { reward = template.reward, rewardRange = template.rewardRange, isOptional = template.isOptional });
            reward += template.reward;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnAcquireJobInfo(string infoDialogMessage)
    {
        ApplyLeads(ref preset.informationAcquisitionLeads);
        CreateAcqusitionFacts();
    }

    /// <summary>Pins each auto-pinned lead's evidence to the case with its keys.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void ApplyLeads(ref List<JobPreset.StartingLead> leads)
    {
        foreach (JobPreset.StartingLead lead in leads)
        {
            Evidence evidence = lead.autoPin ? GetEvidence(lead.leadEvidence) : null;
            if (evidence != null)
                CasePanelController.Instance.PinToCasePanel(thisCase, evidence, lead.keys ?? new List<Evidence.DataKey>(), false, default, false);
        }
    }

    /// <summary>A fact from the target to each lead's evidence, for each fact the lead reveals.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void CreateAcqusitionFacts()
    {
        foreach (JobPreset.StartingLead lead in preset.informationAcquisitionLeads)
        {
            if (lead.factsReveal == null)
                continue;
            foreach (string fact in lead.factsReveal)
                EvidenceCreator.Instance.CreateFact(fact, GetEvidence(JobPreset.LeadEvidence.Target), GetEvidence(lead.leadEvidence), null, null, true, null, null, null, false);
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public Evidence GetEvidence(JobPreset.LeadEvidence lead)
    {
        switch (lead)
        {
            case JobPreset.LeadEvidence.Target:
            case JobPreset.LeadEvidence.CallbackSuspect: return purp?.evidenceEntry;
            case JobPreset.LeadEvidence.AddressOfMurderer: return purp?.home?.evidenceEntry;
            case JobPreset.LeadEvidence.Building: return purp?.home?.building?.evidenceEntry;
            case JobPreset.LeadEvidence.AddressVictim: return poster?.home?.evidenceEntry;
            case JobPreset.LeadEvidence.VictimWorkAddress: return poster?.job?.employer?.address?.evidenceEntry;
            default: return null;
        }
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void OnRewarded() { }

    public void AddObjective(string entryRef, Objective.ObjectiveTrigger trigger, bool usePointer, Vector3 pointerPosition, InterfaceControls.Icon icon, Objective.OnCompleteAction onCompleteAction)
    {
        objectives.Add(new Objective { name = entryRef, trigger = trigger });
    }

    /// <summary>Moves the job from its tracking's active to ended jobs and deletes its post.</summary>
    public void End()
    {
        foreach (SideJobController.JobTracking tracking in SideJobController.Instance.jobTracking)
            if (tracking.activeJobs.Remove(this))
                tracking.endedJobs.Add(this);
        post?.Delete();
        post = null;
    }
}

public class Case
{
    public SideJob job;
    public List<CaseElement> caseElements = new List<CaseElement>();
    /// <summary>The case's hand-in desk.</summary>
    public Interactable handIn;

    public class CaseElement
    {
        public string id;
    }

    public class ResolveQuestion
    {
        public int reward;
        public Vector2 rewardRange;
        public bool isOptional;
    }

    public Interactable GetClosestHandIn() => handIn;
}

public class CasePanelController
{
    public static CasePanelController Instance;

    /// <summary>Adds the evidence to the case.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void PinToCasePanel(Case toCase, Evidence ev, List<Evidence.DataKey> evKeys, bool forceAutoPin = false, Vector2 forcedPosition = default, bool forcePinSound = false)
    {
        toCase.caseElements.Add(new Case.CaseElement { id = ev.evID });
    }

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdatePinned() { }
}

public class EvidencePreset
{
    public string name;
}

public class Evidence
{
    public enum DataKey
    {
        name, first_name, last_name, full_name, title_name, description, hair, eyes, build, height, glasses, beard,
        shoeSize, bloodType, age, salary, job, jobTitle, fmName, partner, interest, affliction, building_known,
        livesOnFloor, livesInBuilding, worksAt, workHours, residence, workAddress
    }

    public enum Discovery { none }

    public class CustomName
    {
        public DataKey key;
        public string name;
    }

    public string evID;
    public EvidencePreset preset;
    public bool isFound;
    public List<CustomName> customNames = new List<CustomName>();

    public void SetFound(bool val) => isFound = val;

    public virtual string GetNameForDataKey(List<DataKey> inputKeys) => preset?.name;
}

public class EvidenceCitizen : Evidence
{
    public Human citizen;

    [MethodImpl(MethodImplOptions.NoInlining)]
    public override string GetNameForDataKey(List<DataKey> inputKeys) => citizen?.GetCitizenName();

    public List<DataKey> GetTiedKeys(List<DataKey> inputKeys) => new List<DataKey>(inputKeys);
}

public class Fact
{
    public string name;
    public Evidence fromEvidence;
    public Evidence toEvidence;
    public List<Evidence.DataKey> fromDataKeys;
    public List<Evidence.DataKey> toDataKeys;
}

public class EvidenceCreator
{
    public static EvidenceCreator Instance;
    /// <summary>Every fact made, in order.</summary>
    public List<Fact> facts = new List<Fact>();

    /// <summary>Makes the evidence (an EvidenceCitizen for "citizen") and registers it.</summary>
    public Evidence CreateEvidence(string presetName, string evID, Human belongsTo, Human writer, Human receiver, Interactable interactable, Evidence parent, bool forceNoDuplicates, List<object> passedObjects)
    {
        Evidence evidence = presetName == "citizen" ? new EvidenceCitizen { citizen = belongsTo } : new Evidence();
        evidence.evID = evID;
        evidence.preset = new EvidencePreset { name = presetName };
        GameplayController.Instance.evidenceDictionary[evID] = evidence;
        return evidence;
    }

    public Fact CreateFact(string factName, Evidence fromEvidence, Evidence toEvidence, List<object> overrideFromController, List<object> overrideToController, bool forceDiscoveryOnCreate, List<Evidence.Discovery> discoveries, List<Evidence.DataKey> overrideFromKeys, List<Evidence.DataKey> overrideToKeys, bool isCustomFact)
    {
        var fact = new Fact { name = factName, fromEvidence = fromEvidence, toEvidence = toEvidence, fromDataKeys = overrideFromKeys, toDataKeys = overrideToKeys };
        facts.Add(fact);
        return fact;
    }

    /// <summary>Re-creates a saved fact, written "name|fromID|toID", between registered evidence.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public Fact CreateFactFromSerializedString(string serialized)
    {
        string[] parts = serialized.Split('|');
        var evidence = GameplayController.Instance.evidenceDictionary;
        if (parts.Length != 3 || !evidence.TryGetValue(parts[1], out Evidence from) || !evidence.TryGetValue(parts[2], out Evidence to))
            return null;
        return CreateFact(parts[0], from, to, null, null, false, null, null, null, false);
    }
}

public class GameplayController
{
    public static GameplayController Instance;
    public List<NewAddress> forSale = new List<NewAddress>();
    public Dictionary<string, Evidence> evidenceDictionary = new Dictionary<string, Evidence>();
    public List<Evidence> history = new List<Evidence>();

    [MethodImpl(MethodImplOptions.NoInlining)]
    public void AddHistory(Evidence entry) => history.Add(entry);
}
