using Il2CppSystem.Collections.Generic;
using UnityEngine;

namespace SideStreet.Example;

/// <summary>
/// A small city in the game stand-in: citizens two to a home, four homes to a floor and eight to a
/// building, working for companies in three office buildings; a City Hall with one job board and
/// other boards elsewhere. It sets every singleton the plug-in reads.
/// </summary>
public class City
{
    public readonly BuildingPreset CityHallPreset = new BuildingPreset { presetName = "CityHall" };
    public readonly SubObjectClassPreset PostingSlot = new SubObjectClassPreset { name = "JobPosting" };
    public readonly InteractablePreset Posting = new InteractablePreset { name = "JobNote" };
    public FurnitureLocation CityHallBoard;
    public readonly System.Collections.Generic.List<FurnitureLocation> OtherBoards = new();
    public readonly System.Collections.Generic.List<Company> Companies = new();
    /// <summary>
    /// Seed 7 drives every citizen's age, blood type, salary, job name and descriptors. These are
    /// drawn in initializer order, so adding or reordering a draw changes all later citizens.
    /// </summary>
    private readonly System.Random random = new System.Random(7);
    private int nextID;

    public City(int citizens, int otherBoards = 2, int cityHallSlots = 4)
    {
        Posting.subObjectClasses.Add(PostingSlot);
        // City Hall's building reuses this very preset object, so a reference comparison of a
        // building's preset with RoutineControls.Instance.cityHall picks out City Hall.
        RoutineControls.Instance = new RoutineControls { cityHall = CityHallPreset };
        // These must be set before any board, address or citizen is made. AddBoard and AddCitizen
        // fill CityData's directories, and evidence creation writes to GameplayController's
        // dictionary.
        CityData.Instance = new CityData();
        Toolbox.Instance = new Toolbox { random = new System.Random(11) };
        SideJobController.Instance = new SideJobController();
        GameplayController.Instance = new GameplayController();
        EvidenceCreator.Instance = new EvidenceCreator();
        CasePanelController.Instance = new CasePanelController();
        InteractableCreator.Instance = new InteractableCreator();
        CitizenBehaviour.Instance = new CitizenBehaviour();
        UpgradesController.Instance = new UpgradesController();
        FirstPersonItemController.Instance = new FirstPersonItemController();
        SessionData.Instance = new SessionData();
        UnityEngine.Random.InitState(3);

        CityHallBoard = AddBoard(Address(Building(CityHallPreset)), cityHallSlots);
        NewAddress street = Address(Building(new BuildingPreset { presetName = "Shop" }));
        for (int i = 0; i < otherBoards; i++)
            OtherBoards.Add(AddBoard(street, 4));
        for (int i = 0; i < 9; i++)
            Companies.Add(new Company { companyID = i + 1, address = Address(Building(new BuildingPreset { presetName = "Office" })) });

        NewAddress home = null;
        NewBuilding block = null;
        for (int i = 0; i < citizens; i++)
        {
            // Every 16 citizens start a new apartment building and every 2 a new home. With 300
            // citizens that gives 19 buildings, the last holding 12, and 150 homes.
            if (i % 16 == 0) block = Building(new BuildingPreset { presetName = "Apartments" });
            if (i % 2 == 0) home = Address(block, floor: i / 8);
            // Three consecutive citizens share an employer, and the nine companies repeat every
            // 27: citizens 0 to 2 work for company 1, 3 to 5 for company 2, and citizen 27 for
            // company 1 again.
            AddCitizen(home, Companies[(i / 3) % Companies.Count]);
        }
        // Needs at least one citizen, since with none block is still null when Address reads its
        // buildingID. The player's home is a fresh floor-0 address in the last apartment building.
        Player.Instance = new Player { humanID = ++nextID, firstName = "The", surName = "Detective", home = Address(block) };
        Player.Instance.currentGameLocation = Player.Instance.home;
        FirstPersonItemController.Instance.slots.Add(new FirstPersonItemController.InventorySlot());
    }

    public Citizen AddCitizen(NewAddress home, Company employer)
    {
        // humanID takes ++nextID before surName reads nextID, so ID 42 is named Citizen 42. Salary
        // comes out as 1, 1.5, 2 or 2.5, and age as 20 to 59.
        var citizen = new Citizen
        {
            humanID = ++nextID, firstName = "Citizen", surName = nextID.ToString(), age = 20 + random.Next(40), bloodType = random.Next(4), home = home,
            job = new Occupation { employer = employer, salary = 1 + random.Next(4) * 0.5f, preset = new OccupationPreset { name = "Job" + random.Next(5) } },
            descriptors = new Descriptors
            {
                hairType = random.Next(4), hairColourCategory = random.Next(3), eyeColour = random.Next(3),
                build = random.Next(3), height = random.Next(3), shoeSize = 6 + random.Next(6)
            }
        };
        citizen.evidenceEntry = EvidenceCreator.Instance.CreateEvidence("citizen", "Citizen" + citizen.humanID, citizen, citizen, citizen, null, null, false, null);
        CityData.Instance.citizenDirectory.Add(citizen);
        return citizen;
    }

    public NewBuilding Building(BuildingPreset preset)
    {
        int id = ++nextID;
        return new NewBuilding { buildingID = id, preset = preset, evidenceEntry = Evidence("building", "Building" + id) };
    }

    public NewAddress Address(NewBuilding building, int floor = 0)
    {
        int id = ++nextID;
        var address = new NewAddress { id = id, building = building, floor = new NewFloor { floorID = building.buildingID * 100 + floor }, evidenceEntry = Evidence("address", "Address" + id) };
        address.mailbox = new Interactable { node = new NewNode { gameLocation = address } };
        return address;
    }

    public FurnitureLocation AddBoard(NewAddress where, int slots)
    {
        var board = new FurnitureLocation { anchorNode = new NewNode { gameLocation = where }, furniture = new FurniturePreset() };
        for (int i = 0; i < slots; i++)
            board.furniture.subObjects.Add(new FurniturePreset.SubObject { preset = PostingSlot });
        // Only boards in this directory are considered by PostJob and UpdateForSale, which pick
        // one uniformly at random.
        CityData.Instance.jobBoardsDirectory.Add(board);
        return board;
    }

    /// <summary>A job preset, tracked by the job controller, with two paid clues and one unpaid optional clue.</summary>
    public JobPreset AddPreset(string name, string caseName, JobPreset.DifficultyTag tier, int frequency = 1)
    {
        var preset = new JobPreset { name = name, caseName = caseName, difficultyTag = tier, frequency = frequency, jobPosting = Posting };
        preset.resolveQuestions.Add(new Case.ResolveQuestion { reward = 300, rewardRange = new Vector2(200, 400) });
        preset.resolveQuestions.Add(new Case.ResolveQuestion { reward = 200, rewardRange = new Vector2(100, 300) });
        preset.resolveQuestions.Add(new Case.ResolveQuestion { reward = 0, rewardRange = new Vector2(100, 200), isOptional = true });
        Toolbox.Instance.allSideJobs.Add(preset);
        SideJobController.Instance.jobTracking.Add(new SideJobController.JobTracking { preset = preset });
        return preset;
    }

    private static Evidence Evidence(string preset, string id) =>
        EvidenceCreator.Instance.CreateEvidence(preset, id, null, null, null, null, null, false, null);
}
