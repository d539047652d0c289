/*
 * Chooses which job boards new postings may go to, by whether a board stands in the city hall
 * building and how many jobs it already holds. Restrict swaps CityData's board directory for a
 * narrowed list built by Collect and LeastFilled, and returns the original. That original must
 * later go to Restore to put the directory back. A null return means nothing was swapped, and
 * Restore then does nothing. FreePostingSlots separately counts open spots for a posting type on
 * city hall boards.
 */
using System.Linq;
using UnityEngine;

namespace SideStreet.Core;

/// <summary>Selection of the job boards that postings may go to.</summary>
internal static class JobBoards
{
    internal static bool IsCityHall(FurnitureLocation board)
    {
        // A board counts as city hall when its building preset's name equals the city hall preset
        // name from RoutineControls; any missing link gives false.
        if (board == null || board.anchorNode == null) return false;
        NewGameLocation location = board.anchorNode.gameLocation;
        if (location == null || location.building == null) return false;
        BuildingPreset preset = location.building.preset;
        RoutineControls routines = RoutineControls.Instance;
        if (preset == null || routines == null || routines.cityHall == null) return false;
        return preset.presetName == routines.cityHall.presetName;
    }

    private static int JobCount(FurnitureLocation board)
    {
        if (board?.spawnedInteractables is null) return 0;
        int count = 0;
        for (int index = 0; index < board.spawnedInteractables.Count; index++)
        {
            Interactable interactable = board.spawnedInteractables[index];
            // Only spawned interactables with a job parent count as jobs on the board.
            if (interactable != null && interactable.jobParent != null) count++;
        }
        return count;
    }

    /// <summary>Prefers boards without a job, then boards with a single job, else all of them.</summary>
    internal static Il2CppSystem.Collections.Generic.List<FurnitureLocation> LeastFilled(Il2CppSystem.Collections.Generic.List<FurnitureLocation> boards)
    {
        // Null and single-board lists are returned as they are.
        if (boards is null || boards.Count <= 1) return boards;
        var empty = new Il2CppSystem.Collections.Generic.List<FurnitureLocation>();
        var single = new Il2CppSystem.Collections.Generic.List<FurnitureLocation>();
        for (int index = 0; index < boards.Count; index++)
        {
            int jobs = JobCount(boards[index]);
            if (jobs <= 0) empty.Add(boards[index]);
            else if (jobs == 1) single.Add(boards[index]);
        }
        // Counts 2, 1, 0, 1 yield only the empty board; counts 2, 1, 1 yield the two boards
        // holding one job; boards with two or more jobs are returned only when every board has at
        // least two.
        if (empty.Count > 0) return empty;
        if (single.Count > 0) return single;
        return boards;
    }

    /// <summary>Every job board in the city that is, or is not, in the city hall building.</summary>
    internal static Il2CppSystem.Collections.Generic.List<FurnitureLocation> Collect(bool cityHall)
    {
        var chosen = new Il2CppSystem.Collections.Generic.List<FurnitureLocation>();
        CityData city = CityData.Instance;
        if (city == null || city.jobBoardsDirectory == null) return chosen;

        Il2CppSystem.Collections.Generic.List<FurnitureLocation> all = city.jobBoardsDirectory;
        for (int index = 0; index < all.Count; index++)
        {
            FurnitureLocation board = all[index];
            // Each board goes into the list only if its city hall test equals the requested kind.
            if (IsCityHall(board) == cityHall) chosen.Add(board);
        }
        return chosen;
    }

    /// <summary>Replaces the city's board directory with the least filled of the chosen boards and
    /// hands back the original for Restore; null when nothing was changed.</summary>
    internal static Il2CppSystem.Collections.Generic.List<FurnitureLocation> Restrict(bool cityHall)
    {
        CityData city = CityData.Instance;
        if (city == null) return null;

        Il2CppSystem.Collections.Generic.List<FurnitureLocation> original = city.jobBoardsDirectory;
        if (original == null || original.Count == 0) return null;

        Il2CppSystem.Collections.Generic.List<FurnitureLocation> chosen = Collect(cityHall);
        // With no board of the wanted kind, the directory is left untouched and null is returned.
        if (chosen.Count == 0) return null;
        chosen = LeastFilled(chosen);

        // Until Restore runs, anything reading the directory sees only the chosen boards.
        city.jobBoardsDirectory = chosen;
        return original;
    }

    /// <summary>Free subobject slots for the given posting type on city hall boards: a slot is taken
    /// when an interactable already occupies it.</summary>
    internal static int FreePostingSlots(InteractablePreset posting)
    {
        if (posting == null || posting.subObjectClasses == null) return 0;
        int free = 0;
        Il2CppSystem.Collections.Generic.List<FurnitureLocation> boards = Collect(cityHall: true);
        for (int b = 0; b < boards.Count; b++)
        {
            FurnitureLocation board = boards[b];
            if (board?.furniture?.subObjects == null || board.spawnedInteractables == null) continue;
            for (int s = 0; s < board.furniture.subObjects.Count; s++)
            {
                FurniturePreset.SubObject subObject = board.furniture.subObjects[s];
                // Only subobject slots whose preset is one of the posting's subobject classes
                // count.
                if (subObject == null || !posting.subObjectClasses.Contains(subObject.preset)) continue;
                bool taken = false;
                for (int i = 0; i < board.spawnedInteractables.Count; i++)
                {
                    Interactable spawned = board.spawnedInteractables[i];
                    // A slot is taken when any spawned interactable points at that same subobject.
                    if (spawned != null && spawned.subObject == subObject) { taken = true; break; }
                }
                if (!taken) free++;
            }
        }
        return free;
    }

    internal static void Restore(Il2CppSystem.Collections.Generic.List<FurnitureLocation> original)
    {
        // A null original comes from a Restrict call that changed nothing, so there is nothing to
        // put back.
        if (original == null) return;

        CityData city = CityData.Instance;
        if (city != null) city.jobBoardsDirectory = original;
    }
}
