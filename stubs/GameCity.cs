// Plain stand-in of the game: the city, its people, places, furniture and objects, as the game's
// interop assemblies show them to the plug-in (global namespace, public fields, static Instance
// singletons that the host sets). Not the game: just enough to run the plug-in's code.
using System.Runtime.CompilerServices;
using Il2CppSystem.Collections.Generic;
using UnityEngine;

public class Actor { }

public class Human : Actor
{
    public int humanID;
    public string firstName;
    public string surName;
    public int age;
    public int bloodType;
    public Occupation job;
    public Human partner;
    public NewAddress home;
    public Descriptors descriptors;
    public List<Trait> characterTraits = new List<Trait>();
    public List<Acquaintance> acquaintances = new List<Acquaintance>();
    public Evidence evidenceEntry;
    public Transform transform = new Transform();

    public class Trait
    {
        public string name;
        public CharacterTrait trait;
    }

    public string GetFirstName() => firstName;
    public string GetCitizenName() => firstName + " " + surName;
    public int GetAge() => age;
}

public class Citizen : Human { }

public class Player : Human
{
    public static Player Instance;
    public NewGameLocation currentGameLocation;
}

public class Descriptors
{
    public int hairType;
    public int hairColourCategory;
    public int eyeColour;
    public int build;
    public int height;
    public int shoeSize;
}

public class CharacterTrait
{
    public string name;
    public bool featureInInterestPool;
    public bool featureInAfflictionPool;
}

public class Acquaintance
{
    public Human with;
    public float known;
}

public class Occupation
{
    public Company employer;
    public float salary;
    public OccupationPreset preset;
}

public class OccupationPreset
{
    public string name;
}

public class Company
{
    public int companyID;
    public NewAddress address;
}

public class NewGameLocation
{
    public NewBuilding building;
    public Evidence evidenceEntry;
    public List<Interactable> placedObjects = new List<Interactable>();

    /// <summary>Makes an interactable of the preset in this location.</summary>
    public Interactable PlaceObject(InteractablePreset preset, Human owner, Human writer, Human receiver, out FurnitureLocation placedFurniture)
    {
        placedFurniture = null;
        var placed = new Interactable { preset = preset, belongsTo = owner, node = new NewNode { gameLocation = this } };
        placedObjects.Add(placed);
        return placed;
    }
}

public class NewAddress : NewGameLocation
{
    public int id;
    public NewFloor floor;
    public Interactable saleNote;
    public Interactable mailbox;
}

public class NewFloor
{
    public int floorID;
}

public class NewBuilding
{
    public int buildingID;
    public BuildingPreset preset;
    public Evidence evidenceEntry;
}

public class BuildingPreset
{
    public string presetName;
}

public class NewNode
{
    public NewGameLocation gameLocation;
}

public class RoutineControls
{
    public static RoutineControls Instance;
    public BuildingPreset cityHall;
}

public class SessionData
{
    public static SessionData Instance;
    /// <summary>The game clock, in hours.</summary>
    public float gameTime;
}

public class CityData
{
    public static CityData Instance;
    public List<Citizen> citizenDirectory = new List<Citizen>();
    public List<FurnitureLocation> jobBoardsDirectory = new List<FurnitureLocation>();

    public bool GetHuman(int id, ref Human output, bool includePlayer = true)
    {
        output = citizenDirectory.Find(c => c.humanID == id);
        if (output == null && includePlayer && Player.Instance?.humanID == id)
            output = Player.Instance;
        return output != null;
    }
}

public class FurnitureLocation
{
    public NewNode anchorNode;
    public FurniturePreset furniture;
    public List<Interactable> spawnedInteractables = new List<Interactable>();
}

public class FurniturePreset
{
    public List<SubObject> subObjects = new List<SubObject>();

    public class SubObject : Il2CppInterop.Runtime.InteropTypes.Il2CppObjectBase
    {
        public SubObjectClassPreset preset;
    }
}

public class SubObjectClassPreset
{
    public string name;
}

public class InteractablePreset
{
    public string name;
    public List<SubObjectClassPreset> subObjectClasses = new List<SubObjectClassPreset>();
}

public class SyncDiskPreset
{
    public string name;
    public bool disabled;
}

public class Interactable
{
    public InteractablePreset preset;
    public SideJob jobParent;
    public FurnitureLocation furnitureParent;
    public FurniturePreset.SubObject subObject;
    public NewNode node;
    public bool rPl;
    public Human inInventory;
    public Human belongsTo;
    public SyncDiskPreset syncDisk;
    public bool locked;
    public bool spawnPositionRelevent = true;
    public bool physicsActive;
    public Vector3 wPos;

    /// <summary>Takes it off its furniture.</summary>
    public void Delete() => furnitureParent?.spawnedInteractables.Remove(this);

    public void SetLockedState(bool val, Actor lockedBy, bool playSound, bool forceUpdate) => locked = val;
    public void SetOwner(Human newOwner, bool updateName) => belongsTo = newOwner;
    public void SetSpawnPositionRelevent(bool val) => spawnPositionRelevent = val;
    public void ForcePhysicsActive(bool forceKinematic, bool ignoreLimits, Vector3 force, ForceMode forceMode) => physicsActive = true;
    public Vector3 GetWorldPosition() => wPos;
}

public class InteractableCreator
{
    public static InteractableCreator Instance;

    public Interactable CreateFurnitureSpawnedInteractable(InteractablePreset preset, FurnitureLocation furniture, FurniturePreset.SubObject subObject, Human owner)
    {
        var spawned = new Interactable { preset = preset, furnitureParent = furniture, subObject = subObject, node = furniture.anchorNode, belongsTo = owner };
        furniture.spawnedInteractables.Add(spawned);
        return spawned;
    }

    public Interactable CreateWorldInteractable(InteractablePreset preset, Human owner, Human writer, Human receiver, Vector3 worldPosition, Vector3 worldEuler)
    {
        return new Interactable { preset = preset, belongsTo = owner, wPos = worldPosition };
    }
}

public class FirstPersonItemController
{
    public static FirstPersonItemController Instance;
    public List<InventorySlot> slots = new List<InventorySlot>();

    public class InventorySlot
    {
        public Interactable interactable;

        public Interactable GetInteractable() => interactable;
    }

    /// <summary>Puts the item in the first empty slot; false when every slot is full.</summary>
    public bool PickUpItem(Interactable pickUpThis)
    {
        InventorySlot slot = slots.Find(s => s.interactable == null);
        if (slot == null)
            return false;
        slot.interactable = pickUpThis;
        pickUpThis.inInventory = Player.Instance;
        return true;
    }
}

public class UpgradesController
{
    public static UpgradesController Instance;
    public List<Upgrades> upgrades = new List<Upgrades>();

    public class Upgrades
    {
        public string upgrade;
    }
}

public class CitizenBehaviour
{
    public static CitizenBehaviour Instance;

    /// <summary>Each address for sale without a note gets one on a board.</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public void UpdateForSale()
    {
        List<FurnitureLocation> boards = CityData.Instance.jobBoardsDirectory;
        foreach (NewAddress address in GameplayController.Instance.forSale)
        {
            if (address.saleNote != null || boards.Count == 0)
                continue;
            FurnitureLocation board = boards[Toolbox.Instance.Rand(0, boards.Count)];
            address.saleNote = new Interactable { furnitureParent = board, node = board.anchorNode };
            board.spawnedInteractables.Add(address.saleNote);
        }
    }
}

public class Toolbox
{
    public static Toolbox Instance;
    public List<JobPreset> allSideJobs = new List<JobPreset>();
    public List<SyncDiskPreset> allSyncDisks = new List<SyncDiskPreset>();
    /// <summary>What the game's resources hold, by name; the host registers them.</summary>
    public System.Collections.Generic.Dictionary<string, object> resources = new System.Collections.Generic.Dictionary<string, object>();
    public System.Random random = new System.Random();

    /// <summary>From lower up to, not including, upper.</summary>
    public int Rand(int lower, int upper) => upper <= lower ? lower : random.Next(lower, upper);

    public float Rand(float lower, float upper) => lower + (float)random.NextDouble() * (upper - lower);

    public bool LoadDataFromResources<T>(string name, ref T output)
    {
        if (!resources.TryGetValue(name, out object found) || found is not T typed)
            return false;
        output = typed;
        return true;
    }

    /// <summary>The mailbox of the person's home.</summary>
    public Interactable GetMailbox(Human person) => person?.home?.mailbox;
}

public static class Strings
{
    public enum Casing { asIs, firstLetterCaptial, lowerCase, upperCase }

    private static readonly System.Collections.Generic.Dictionary<string, string> table = new System.Collections.Generic.Dictionary<string, string>();

    public static void Register(string dictionary, string key, string value) => table[dictionary + "/" + key.ToLowerInvariant()] = value;

    /// <summary>The table's text, or empty, with the casing applied.</summary>
    public static string Get(string dictionary, string key, Casing casing = Casing.asIs)
    {
        if (key == null || !table.TryGetValue(dictionary + "/" + key.ToLowerInvariant(), out string text) || text.Length == 0)
            return "";
        switch (casing)
        {
            case Casing.firstLetterCaptial: return char.ToUpperInvariant(text[0]) + text.Substring(1);
            case Casing.lowerCase: return text.ToLowerInvariant();
            case Casing.upperCase: return text.ToUpperInvariant();
            default: return text;
        }
    }

    /// <summary>A value named inside a text; the side job's reward for scope "sidejob", value "reward".</summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static string GetContainedValue(object baseObject, string withinScope, string newValue, object inputObject)
    {
        if (withinScope == "sidejob" && newValue == "reward" && inputObject is SideJob job)
            return job.reward.ToString(System.Globalization.CultureInfo.InvariantCulture);
        return "";
    }
}
