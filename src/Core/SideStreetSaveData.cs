using System.Collections.Generic;
using System.IO;
using System.Text.Json;
using BepInEx.Logging;
using SOD.Common;
using SOD.Common.BepInEx;
using SOD.Common.Extensions;
using SOD.Common.Helpers;

namespace SideStreet.Core;

/// <summary>
/// The seam between the mod and the game's saves. The mod's state is kept in a side file next
/// to the save and rides SaveGame's hooks: written after a save, read before a load, and reset
/// for a new game.
/// </summary>
internal static class SideStreetSaveData
{
    internal static SaveState State { get; private set; } = new();

    private const string FileName = "sidestreet.json";

    internal static void Enable()
    {
        Lib.SaveGame.OnAfterSave += OnSave;
        Lib.SaveGame.OnBeforeLoad += OnLoad;
        // Both the state and the briefing restore are reset, so a new game never inherits the
        // previous save's jobs or briefings.
        Lib.SaveGame.OnBeforeNewGame += delegate { State = new SaveState(); TargetBriefings.Invalidate(); };
    }

    // A failed write is only logged; the next save tries again from scratch.
    private static void OnSave(object sender, SaveGameArgs args)
    {
        // The side file lives beside the save it belongs to, so each save slot keeps its own
        // state.
        string path = Lib.SaveGame.GetSaveGameDataPath(args, FileName);
        try
        {
            File.WriteAllText(path, JsonSerializer.Serialize(State));
        }
        catch (IOException ex)
        {
            Plugin.Log.LogWarning($"Could not write {FileName}: {ex.Message}");
        }
    }

    private static void OnLoad(object sender, SaveGameArgs args)
    {
        string path = Lib.SaveGame.GetSaveGameDataPath(args, FileName);
        // Invalidated before reading, so even a failed read leaves the briefings to be rebuilt on
        // the next pass.
        TargetBriefings.Invalidate();
        try
        {
            if (File.Exists(path))
            {
                // A file holding only "null" deserializes to null; it is treated as a fresh state.
                State = JsonSerializer.Deserialize<SaveState>(File.ReadAllText(path)) ?? new SaveState();
                // Lists absent from the file come back null from the serializer, so they are put
                // back to empty here.
                State.VialJobs ??= new HashSet<int>();
                State.Briefings ??= new List<BriefingRecord>();
                return;
            }
        }
        catch (JsonException ex)
        {
            Plugin.Log.LogWarning($"Could not read {FileName}, starting fresh: {ex.Message}");
        }
        catch (IOException ex)
        {
            Plugin.Log.LogWarning($"Could not read {FileName}, starting fresh: {ex.Message}");
        }
        // Reached when the file is missing or unreadable; the previous save's state is never
        // carried over.
        State = new SaveState();
    }
}
