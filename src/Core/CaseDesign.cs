/*
 * Picks the basic leads for a side job so that they single out its perp among a pool of other
 * suspects, then writes the lead tags and evidence keys onto the job. ChooseLeads drives
 * everything. Plan turns the difficulty tag into a suspect pool and a palette of leads. Feasible
 * and Shuffle reduce the palette to a random order of leads the perp can supply. ChooseGeneral or
 * ChooseForcingHome then add leads while Narrow drops each suspect whose value differs from the
 * perp's. A fingerprint closes any case the leads leave open, then herrings and a chance bonus use
 * spare room. PendingReject is static state shared across calls.
 */
namespace SideStreet.Core;

internal static class CaseDesign
{
    /// <summary>
    /// Cap on leads per job; ChooseGeneral, the fingerprint trim, AddHerrings and MaybeAddBonus
    /// respect it, while the passes in ChooseForcingHome do not check it.
    /// </summary>
    private const int MaxClues = 6;
    /// <summary>
    /// Inclusive limits BuildingFits applies for a WorkBuilding pool: distinct employers and total
    /// workers in the perp's work building.
    /// </summary>
    private const int MinBusinesses = 2;
    private const int MaxBusinesses = 6;
    private const int MinBuildingWorkers = 10;
    private const int MaxBuildingWorkers = 30;
    /// <summary>
    /// Acquaintance familiarity at or above which ClientSlice counts an acquaintance as close,
    /// whatever their company or floor.
    /// </summary>
    private const float KnownThreshold = 0.35f;

    /// <summary>A lead tag and the evidence keys it reveals.</summary>
    private sealed class Lead
    {
        internal JobPreset.BasicLeadPool Tag;
        /// <summary>
        /// Every key must match for LeadMatches to keep a suspect, so a lead with two keys rules
        /// out anyone who differs on either.
        /// </summary>
        internal Evidence.DataKey[] Keys;
    }

    /// <summary>
    /// Which citizens count as other suspects; None means the job gets no leads at all.
    /// </summary>
    private enum Pool { None, Household, Floor, Workplace, WorkBuilding, ClientSlice }

    /// <summary>
    /// ChooseLeads itself returns only Solvable or Skipped, since an Unsolvable pick is closed with
    /// a fingerprint; the two choosers can return Unsolvable.
    /// </summary>
    internal enum Result { Solvable, Unsolvable, Skipped }

    /// <summary>IDs of jobs whose perp does not fit the limits of the job's suspect pool.</summary>
    internal static readonly System.Collections.Generic.HashSet<int> PendingReject = new();

    private static readonly Lead Hair = NewLead(JobPreset.BasicLeadPool.Hair, Evidence.DataKey.hair);
    private static readonly Lead Eyes = NewLead(JobPreset.BasicLeadPool.Eyes, Evidence.DataKey.eyes);
    private static readonly Lead Build = NewLead(JobPreset.BasicLeadPool.Build, Evidence.DataKey.build);
    private static readonly Lead Height = NewLead(JobPreset.BasicLeadPool.Height, Evidence.DataKey.height);
    /// <summary>
    /// Notable carries both the glasses and beard keys, so Write adds two keys for its one tag.
    /// </summary>
    private static readonly Lead Notable = NewLead(JobPreset.BasicLeadPool.Notable, Evidence.DataKey.glasses, Evidence.DataKey.beard);
    private static readonly Lead Shoe = NewLead(JobPreset.BasicLeadPool.Shoes, Evidence.DataKey.shoeSize);
    private static readonly Lead Blood = NewLead(JobPreset.BasicLeadPool.Blood, Evidence.DataKey.bloodType);
    private static readonly Lead Age = NewLead(JobPreset.BasicLeadPool.Age, Evidence.DataKey.age);
    private static readonly Lead Salary = NewLead(JobPreset.BasicLeadPool.Salary, Evidence.DataKey.salary);
    private static readonly Lead JobTitle = NewLead(JobPreset.BasicLeadPool.JobTitle, Evidence.DataKey.job);
    /// <summary>
    /// The fingerprint is in no palette; its fmName key matches only the same human, so it is added
    /// only to close an Unsolvable case.
    /// </summary>
    private static readonly Lead Fingerprint = NewLead(JobPreset.BasicLeadPool.Fingerprint, Evidence.DataKey.fmName);
    private static readonly Lead PartnerName = NewLead(JobPreset.BasicLeadPool.PartnersName, Evidence.DataKey.partner);
    private static readonly Lead Interest = NewLead(JobPreset.BasicLeadPool.Interest, Evidence.DataKey.interest);
    private static readonly Lead Affliction = NewLead(JobPreset.BasicLeadPool.Affliction, Evidence.DataKey.affliction);

    /// <summary>
    /// The work palette leaves out the three leads IsHomeTrait names (shoe size, blood type,
    /// partner's name); the home palette adds them.
    /// </summary>
    private static readonly Lead[] WorkPalette = new[] { Hair, Eyes, Build, Height, Notable, Salary, JobTitle, Age };
    private static readonly Lead[] HomePalette = new[] { Hair, Eyes, Build, Height, Notable, Salary, JobTitle, Age, Shoe, Blood, PartnerName };
    /// <summary>
    /// Bonus leads enter only through MaybeAddBonus; Matches compares none of their keys, so they
    /// rule out only suspects where descriptors are missing.
    /// </summary>
    private static readonly Lead[] Bonus = new[] { Interest, Affliction };

    /// <summary>Chooses the leads that single out this job's perp from the other suspects in the
    /// job's pool and writes them to the job. Skipped when the job has no perp, has a subclass, or
    /// has an unknown difficulty; the job's leads are then left as they were.</summary>
    internal static Result ChooseLeads(SideJob job)
    {
        // A missing part of the job skips it without touching its leads.
        if (job?.purp == null || job.preset == null || job.leadKeys == null || job.appliedBasicLeads == null) return Result.Skipped;
        // Jobs with a subclass are skipped and keep the leads they had.
        if (!string.IsNullOrEmpty(job.preset.subClass)) return Result.Skipped;

        Human perp = job.purp;
        // A tag Plan does not list is skipped; Unknown and Bonus map to Pool.None and are handled
        // next.
        if (!Plan(job.preset.difficultyTag, out Pool pool, out Lead[] palette)) return Result.Skipped;
        if (pool == Pool.None)
        {
            // Both lists are cleared, so such jobs carry no leads and count as Solvable.
            job.appliedBasicLeads.Clear();
            job.leadKeys.Clear();
            return Result.Solvable;
        }

        // A perp outside the pool's limits only marks the job in PendingReject; leads are still
        // chosen for it below.
        if (pool == Pool.WorkBuilding && !BuildingFits(perp)) { PendingReject.Add(job.jobID); }
        else if (pool == Pool.ClientSlice && !InClientSlice(job.poster, perp)) { PendingReject.Add(job.jobID); }
        // Only leads the perp can supply are kept, and the shuffle makes the order in which the
        // choosers try them random for each job.
        System.Collections.Generic.List<Lead> core = Feasible(perp, palette);
        Shuffle(core);

        // The perp is excluded from the pool, so each entry here must be ruled out by some lead.
        System.Collections.Generic.List<Human> others = OthersInPool(pool, perp, job.poster);
        if (others.Count == 0)
        {
            Write(job, new System.Collections.Generic.List<Lead>()); // no other suspects to tell apart
            // The logged pool size counts the perp, hence 1.
            Log(job, 1, new System.Collections.Generic.List<Lead>(), Result.Solvable);
            return Result.Solvable;
        }

        var chosen = new System.Collections.Generic.List<Lead>();
        Result result;
        if (job.preset.difficultyTag == JobPreset.DifficultyTag.Easy)
        {
            // Easy jobs use the chooser that saves the home-only leads to finish the case.
            result = ChooseForcingHome(perp, others, core, chosen);
        }
        else
        {
            result = ChooseGeneral(perp, others, core, chosen);
        }

        // When the leads cannot rule out everyone, a fingerprint is added; it matches only the
        // perp, so the result becomes Solvable. The last leads make room for it within MaxClues.
        if (result == Result.Unsolvable)
        {
            // With six leads chosen, RemoveRange(5, 1) keeps five so the fingerprint makes six;
            // with eight, RemoveRange(5, 3) also leaves five.
            if (chosen.Count >= MaxClues) chosen.RemoveRange(MaxClues - 1, chosen.Count - MaxClues + 1);
            chosen.Add(Fingerprint); // a fingerprint always singles out the perp
            result = Result.Solvable;
        }

        // Easy jobs get no herrings; other tags get however many HerringCount draws.
        if (job.preset.difficultyTag != JobPreset.DifficultyTag.Easy)
            AddHerrings(perp, others, core, chosen, HerringCount(job.preset.difficultyTag));

        // Runs after the herrings, so it only gets the room under MaxClues that they leave.
        MaybeAddBonus(perp, chosen);
        Write(job, chosen);
        // Pool size is the other suspects plus the perp.
        Log(job, others.Count + 1, chosen, result);
        return result;
    }

    /// <summary>Adds leads in order until no other suspect remains; Solvable when none does.</summary>
    private static Result ChooseGeneral(Human perp, System.Collections.Generic.List<Human> others,
        System.Collections.Generic.List<Lead> core, System.Collections.Generic.List<Lead> chosen)
    {
        // Survivors are the others not yet ruled out; Narrow returns a new list each time, so the
        // caller's list is left unchanged.
        System.Collections.Generic.List<Human> survivors = others;
        for (int i = 0; i < core.Count; i++)
        {
            // Each lead is added in shuffled order whether or not it rules anyone out, until no
            // one remains or six are chosen. For example, five others with hair keeping 2, eyes
            // keeping 2 and build keeping 0 give three leads and Solvable.
            if (survivors.Count == 0 || chosen.Count >= MaxClues) break;
            chosen.Add(core[i]);
            survivors = Narrow(perp, survivors, core[i]);
        }
        // Unsolvable means six leads, or the whole feasible palette, still leave someone;
        // ChooseLeads then adds the fingerprint.
        return survivors.Count == 0 ? Result.Solvable : Result.Unsolvable;
    }

    /// <summary>Narrows with leads found away from home first, without ruling out every suspect, so
    /// that the home leads are the ones that finish the case.</summary>
    private static Result ChooseForcingHome(Human perp, System.Collections.Generic.List<Human> others,
        System.Collections.Generic.List<Lead> core, System.Collections.Generic.List<Lead> chosen)
    {
        System.Collections.Generic.List<Human> survivors = others;

        // Non-home leads first, keeping at least one other suspect.
        for (int i = 0; i < core.Count; i++)
        {
            // Home leads are held back in this pass.
            if (IsHomeTrait(core[i]))
                continue;
            System.Collections.Generic.List<Human> kept = Narrow(perp, survivors, core[i]);
            // A lead is taken only if it strictly narrows yet keeps at least one suspect, so one
            // that would rule out everyone is left for later. For example, with 4 survivors, hair
            // keeping 2 is taken but eyes keeping 0 is skipped.
            if (kept.Count < 1 || kept.Count >= survivors.Count) continue;
            chosen.Add(core[i]);
            survivors = kept;
        }

        // Then only home leads, until no other suspect remains.
        for (int i = 0; i < core.Count && survivors.Count > 0; i++)
        {
            // Home leads that strictly narrow are taken, including one that leaves nobody.
            if (!IsHomeTrait(core[i])) continue;
            System.Collections.Generic.List<Human> kept = Narrow(perp, survivors, core[i]);

            if (kept.Count >= survivors.Count) continue;

            chosen.Add(core[i]);
            survivors = kept;
        }

        // A last pass over unused non-home leads, now allowed to rule out the final suspects when
        // the home leads could not.
        for (int i = 0; i < core.Count && survivors.Count > 0; i++)
        {
            if (IsHomeTrait(core[i])) continue;
            if (chosen.Contains(core[i])) continue;
            System.Collections.Generic.List<Human> kept = Narrow(perp, survivors, core[i]);

            if (kept.Count >= survivors.Count) continue;

            chosen.Add(core[i]);
            survivors = kept;
        }

        // No MaxClues check is made in these passes; ChooseLeads trims only when the result is
        // Unsolvable.
        return survivors.Count == 0 ? Result.Solvable : Result.Unsolvable;
    }

    /// <summary>
    /// Keeps the survivors who match the perp on every key of the lead, that is, those this lead
    /// cannot rule out.
    /// </summary>
    private static System.Collections.Generic.List<Human> Narrow(Human perp, System.Collections.Generic.List<Human> survivors, Lead lead)
    {
        var kept = new System.Collections.Generic.List<Human>();
        for (int i = 0; i < survivors.Count; i++)
            if (LeadMatches(perp, survivors[i], lead)) kept.Add(survivors[i]);
        return kept;
    }

    /// <summary>
    /// Maps a difficulty tag to a suspect pool and palette; false only for tags not listed, which
    /// ChooseLeads treats as Skipped.
    /// </summary>
    private static bool Plan(JobPreset.DifficultyTag tag, out Pool pool, out Lead[] palette)
    {
        switch (tag)
        {
            case JobPreset.DifficultyTag.Unknown:
            case JobPreset.DifficultyTag.Bonus:
                pool = Pool.None;
                palette = null;
                return true;

            // Car exterior drop-offs use coworkers with the work palette, so no home leads are
            // offered.
            case JobPreset.DifficultyTag.CarExteriorDropOff:
                pool = Pool.Workplace;
                palette = WorkPalette;
                return true;

            case JobPreset.DifficultyTag.RandomDeadDrop:
            case JobPreset.DifficultyTag.MediumDeadDrop:
                pool = Pool.Household;
                palette = HomePalette;
                return true;

            case JobPreset.DifficultyTag.CarInteriorDropOff:
                pool = Pool.Floor;
                palette = HomePalette;
                return true;

            // Easy also draws from coworkers but with the home palette, which ChooseForcingHome
            // needs to finish the case.
            case JobPreset.DifficultyTag.Easy:
                pool = Pool.Workplace;
                palette = HomePalette;
                return true;

            case JobPreset.DifficultyTag.MediumCarDrop:
                pool = Pool.WorkBuilding;
                palette = HomePalette;
                return true;

            case JobPreset.DifficultyTag.MediumCarInModel:
                pool = Pool.ClientSlice;
                palette = HomePalette;
                return true;

            default:
                pool = Pool.None;
                palette = null;
                return false;
        }
    }

    /// <summary>Palette leads this perp can actually supply.</summary>
    private static System.Collections.Generic.List<Lead> Feasible(Human perp, Lead[] palette)
    {
        var kept = new System.Collections.Generic.List<Lead>();
        for (int i = 0; i < palette.Length; i++)
            if (CanSupply(perp, palette[i])) kept.Add(palette[i]);
        return kept;
    }

    /// <summary>
    /// Salary and job title need an employer, a partner's name needs a partner, and bonus leads
    /// need a trait in the matching pool; all other leads can always be supplied.
    /// </summary>
    private static bool CanSupply(Human perp, Lead lead)
    {
        if (lead == Salary || lead == JobTitle) return perp.job?.employer != null;
        if (lead == PartnerName) return perp.partner != null;
        if (lead == Interest) return HasPoolTrait(perp, true);
        if (lead == Affliction) return HasPoolTrait(perp, false);
        return true;
    }

    /// <summary>
    /// Unity's integer Random.Range excludes its upper bound, so CarInteriorDropOff and Easy give 1
    /// or 2 and other tags give 0 or 1.
    /// </summary>
    private static int HerringCount(JobPreset.DifficultyTag tag)
    {
        if (tag == JobPreset.DifficultyTag.CarInteriorDropOff || tag == JobPreset.DifficultyTag.Easy)
            return 1 + UnityEngine.Random.Range(0, 2);
        return UnityEngine.Random.Range(0, 2);
    }

    /// <summary>Adds up to the given number of unused leads, preferring those that do not tell the
    /// perp apart from anyone.</summary>
    private static void AddHerrings(Human perp, System.Collections.Generic.List<Human> others,
        System.Collections.Generic.List<Lead> core, System.Collections.Generic.List<Lead> chosen, int herrings)
    {
        // Room is capped by MaxClues; for example, two herrings with five leads already chosen
        // adds only one.
        int room = System.Math.Min(herrings, MaxClues - chosen.Count);
        if (room <= 0) return;

        var spare = new System.Collections.Generic.List<Lead>();
        for (int i = 0; i < core.Count; i++)
            if (!chosen.Contains(core[i])) spare.Add(core[i]);
        Shuffle(spare);
        // After the shuffle, the sort puts leads that rule out no one (Narrows 0) before those
        // that do, so herrings tell nobody apart where the spare leads allow.
        spare.Sort((a, b) => Narrows(perp, others, a).CompareTo(Narrows(perp, others, b)));

        for (int i = 0; i < spare.Count && i < room; i++)
            chosen.Add(spare[i]);
    }

    private static void MaybeAddBonus(Human perp, System.Collections.Generic.List<Lead> chosen)
    {
        // Returns unless there is room and a random value falls below 0.15, so a bonus is tried
        // about 15% of the time.
        if (chosen.Count >= MaxClues || UnityEngine.Random.value >= 0.15f) return;

        var candidates = new System.Collections.Generic.List<Lead>();
        for (int i = 0; i < Bonus.Length; i++)
            if (CanSupply(perp, Bonus[i]) && !chosen.Contains(Bonus[i])) candidates.Add(Bonus[i]);
        // Picks one unused bonus lead the perp can supply, at random.
        if (candidates.Count > 0) chosen.Add(candidates[UnityEngine.Random.Range(0, candidates.Count)]);
    }

    /// <summary>1 when the lead rules out at least one of the others, else 0.</summary>
    private static int Narrows(Human perp, System.Collections.Generic.List<Human> others, Lead lead)
    {
        for (int i = 0; i < others.Count; i++)
            if (!LeadMatches(perp, others[i], lead)) return 1;
        return 0;
    }

    private static void Write(SideJob job, System.Collections.Generic.List<Lead> leads)
    {
        // Both lists are cleared first, so the job ends with exactly these leads; each lead
        // appends its tag once and all of its keys, so leadKeys can be longer than
        // appliedBasicLeads.
        job.appliedBasicLeads.Clear();
        job.leadKeys.Clear();
        for (int i = 0; i < leads.Count; i++)
        {
            job.appliedBasicLeads.Add(leads[i].Tag);
            for (int k = 0; k < leads[i].Keys.Length; k++)
                job.leadKeys.Add(leads[i].Keys[k]);
        }
    }

    private static void Log(SideJob job, int poolSize, System.Collections.Generic.List<Lead> chosen, Result result)
    {
        // Logs the result, the pool size and the lead tags for each job that reaches a choice of
        // leads.
        Plugin.Log.LogInfo($"Job {job.jobID} ({job.preset.name}): {result} in a pool of {poolSize}, leads {string.Join(", ", chosen.ConvertAll(lead => lead.Tag.ToString()))}");
    }

    private static void Shuffle(System.Collections.Generic.List<Lead> list)
    {
        // Fisher–Yates shuffle: j is drawn from 0 to i inclusive because Unity's integer Range
        // excludes its maximum.
        for (int i = list.Count - 1; i > 0; i--)
        {
            int j = UnityEngine.Random.Range(0, i + 1);
            Lead swap = list[i];
            list[i] = list[j];
            list[j] = swap;
        }
    }

    private static bool LeadMatches(Human perp, Human other, Lead lead)
    {
        for (int i = 0; i < lead.Keys.Length; i++)
            if (!Matches(perp, other, lead.Keys[i])) return false;
        return true;
    }

    private static bool IsHomeTrait(Lead lead)
    {
        // These three are the leads ChooseForcingHome holds back for its second pass.
        return lead == Shoe || lead == Blood || lead == PartnerName;
    }

    private static System.Collections.Generic.List<Human> OthersInPool(Pool kind, Human perp, Human poster)
    {
        // The client slice comes from the poster's acquaintances rather than from the citizen
        // directory.
        if (kind == Pool.ClientSlice) return ClientSlice(poster, perp);

        var others = new System.Collections.Generic.List<Human>();
        CityData city = CityData.Instance;
        if (city?.citizenDirectory == null) return others;

        for (int i = 0; i < city.citizenDirectory.Count; i++)
        {
            Citizen citizen = city.citizenDirectory[i];
            // The perp is matched by humanID and left out.
            if (citizen == null || citizen.humanID == perp.humanID) continue;
            if (InPool(kind, perp, citizen)) others.Add(citizen);
        }
        return others;
    }

    /// <summary>
    /// Household needs the same home, Floor the same home floor, Workplace the same company and
    /// WorkBuilding the same employer building; any other pool yields no suspects.
    /// </summary>
    private static bool InPool(Pool kind, Human perp, Human other)
    {
        switch (kind)
        {
            case Pool.Household:
                return perp.home != null && other.home != null && perp.home.id == other.home.id;
            case Pool.Floor:
                return SameFloor(perp, other);
            case Pool.Workplace:
                return SameCompany(perp, other);
            case Pool.WorkBuilding:
                return perp.job?.employer?.address?.building != null
                    && other.job?.employer?.address?.building != null
                    && perp.job.employer.address.building.buildingID == other.job.employer.address.building.buildingID;
            default:
                return false;
        }
    }

    /// <summary>Whether the perp's work building has a workforce and a number of businesses within
    /// the limits.</summary>
    private static bool BuildingFits(Human perp)
    {
        NewBuilding building = perp?.job?.employer?.address?.building;
        CityData city = CityData.Instance;
        if (building == null || city?.citizenDirectory == null) return false;

        // Counts every citizen employed in the perp's work building, the perp included, and their
        // distinct company IDs; for example, 18 workers across 3 companies fits, while 35 workers
        // or a single company does not.
        int workers = 0;
        var companies = new System.Collections.Generic.HashSet<int>();
        for (int i = 0; i < city.citizenDirectory.Count; i++)
        {
            Citizen citizen = city.citizenDirectory[i];
            NewBuilding workplace = citizen?.job?.employer?.address?.building;
            if (workplace == null || workplace.buildingID != building.buildingID) continue;
            workers++;
            companies.Add(citizen.job.employer.companyID);
        }
        return workers >= MinBuildingWorkers && workers <= MaxBuildingWorkers
            && companies.Count >= MinBusinesses && companies.Count <= MaxBusinesses;
    }

    /// <summary>The poster's acquaintances who are well known to them, work at the same company or
    /// live on the same floor.</summary>
    private static System.Collections.Generic.List<Human> ClientSlice(Human poster, Human exclude)
    {
        var slice = new System.Collections.Generic.List<Human>();
        if (poster == null) return slice;

        if (poster.acquaintances != null)
        {
            for (int i = 0; i < poster.acquaintances.Count; i++)
            {
                Acquaintance acquaintance = poster.acquaintances[i];
                Human other = acquaintance?.@with;
                // The poster is never a suspect in their own slice.
                if (other == null || other.humanID == poster.humanID) continue;

                // Close means familiarity of at least 0.35, or the same company or home floor as
                // the poster; duplicates are dropped by humanID.
                bool close = acquaintance.known >= KnownThreshold || SameCompany(poster, other) || SameFloor(poster, other);
                if (close && (exclude == null || other.humanID != exclude.humanID) && !Contains(slice, other))
                    slice.Add(other);
            }
        }
        return slice;
    }

    private static bool InClientSlice(Human poster, Human perp)
    {
        // Builds the slice without excluding anyone, so the perp can be found in it.
        System.Collections.Generic.List<Human> slice = ClientSlice(poster, null);
        return Contains(slice, perp);
    }

    private static bool SameCompany(Human first, Human second)
    {
        return first.job?.employer != null && second.job?.employer != null
            && first.job.employer.companyID == second.job.employer.companyID;
    }

    private static bool SameFloor(Human first, Human second)
    {
        return first.home?.floor != null && second.home?.floor != null
            && first.home.floor.floorID == second.home.floor.floorID;
    }

    /// <summary>
    /// Compares by humanID rather than by reference.
    /// </summary>
    private static bool Contains(System.Collections.Generic.List<Human> list, Human who)
    {
        for (int i = 0; i < list.Count; i++)
            if (list[i].humanID == who.humanID) return true;
        return false;
    }

    private static Lead NewLead(JobPreset.BasicLeadPool tag, params Evidence.DataKey[] keys)
    {
        return new Lead { Tag = tag, Keys = keys };
    }

    /// <summary>Whether the other citizen shares the perp's value for the key; keys not compared
    /// here always match.</summary>
    private static bool Matches(Human perp, Human other, Evidence.DataKey key)
    {
        // When either side lacks descriptors, only the same person matches, so any lead rules out
        // such a suspect.
        if (perp.descriptors == null || other.descriptors == null) return perp.humanID == other.humanID;

        switch (key)
        {
            case Evidence.DataKey.hair:
                return perp.descriptors.hairType == other.descriptors.hairType
                    && perp.descriptors.hairColourCategory == other.descriptors.hairColourCategory;
            case Evidence.DataKey.eyes:
                return perp.descriptors.eyeColour == other.descriptors.eyeColour;
            case Evidence.DataKey.build:
                return perp.descriptors.build == other.descriptors.build;
            case Evidence.DataKey.height:
                return perp.descriptors.height == other.descriptors.height;
            case Evidence.DataKey.shoeSize:
                return perp.descriptors.shoeSize == other.descriptors.shoeSize;
            case Evidence.DataKey.glasses:
                // Compares whether each has either sightedness affliction, not which one.
                return HasTrait(perp, "Affliction-ShortSighted", "Affliction-FarSighted") == HasTrait(other, "Affliction-ShortSighted", "Affliction-FarSighted");
            case Evidence.DataKey.beard:
                return HasTrait(perp, "Quirk-FacialHair") == HasTrait(other, "Quirk-FacialHair");
            case Evidence.DataKey.age:
                return perp.GetAge() == other.GetAge();
            case Evidence.DataKey.bloodType:
                return perp.bloodType == other.bloodType;
            case Evidence.DataKey.salary:
                // Salaries are compared after Wage rounds them, so close values can count as
                // equal.
                return Wage(perp) == Wage(other);
            case Evidence.DataKey.job:
                return Title(perp) == Title(other);
            case Evidence.DataKey.fmName:
                // The fingerprint key matches only the same human.
                return perp.humanID == other.humanID;
            case Evidence.DataKey.partner:
                // Matches only when both have partners with the same first name.
                return perp.partner != null && other.partner != null
                    && perp.partner.GetFirstName() == other.partner.GetFirstName();
        }
        // Keys without a case here, such as those of the bonus leads, rule no one out.
        return true;
    }

    private static bool HasTrait(Human who, string first, string second = null)
    {
        if (who?.characterTraits == null) return false;
        for (int i = 0; i < who.characterTraits.Count; i++)
        {
            string name = who.characterTraits[i].name;
            if (name == first || (second != null && name == second)) return true;
        }
        return false;
    }

    private static bool HasPoolTrait(Human who, bool interest)
    {
        if (who?.characterTraits == null) return false;
        for (int i = 0; i < who.characterTraits.Count; i++)
        {
            CharacterTrait trait = who.characterTraits[i].trait;
            // The interest argument selects which pool flag is checked: the interest pool or the
            // affliction pool.
            if (trait != null && (interest ? trait.featureInInterestPool : trait.featureInAfflictionPool)) return true;
        }
        return false;
    }

    private static int Wage(Human who)
    {
        // Salary times 1000, rounded to an int; for example, 0.0421 gives 42. Without a job the
        // value is -1, so two jobless citizens match.
        return who?.job == null ? -1 : UnityEngine.Mathf.RoundToInt(who.job.salary * 1000f);
    }

    private static string Title(Human who)
    {
        // The job preset's name serves as the title; it is null without a job preset, so two such
        // citizens match.
        return who?.job?.preset == null ? null : who.job.preset.name;
    }
}
