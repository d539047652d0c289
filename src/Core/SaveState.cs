using System.Collections.Generic;

namespace SideStreet.Core;

/// <summary>
/// The mod's own part of the save. It is written whole to its side file on every save and read
/// back on load, where missing lists fall back to their defaults.
/// </summary>
internal class SaveState
{
    /// <summary>
    /// Job ids only; a HashSet keeps a job from being counted twice however often it is added.
    /// </summary>
    public HashSet<int> VialJobs { get; set; } = new();
    public float LastWarrantRetirement { get; set; }
    public List<BriefingRecord> Briefings { get; set; } = new();
}
