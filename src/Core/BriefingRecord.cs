namespace SideStreet.Core;

/// <summary>
/// One entry of the save file's briefing list: the briefing's evidence id and the citizen it
/// describes, from which the briefing is rebuilt after a load.
/// </summary>
internal class BriefingRecord
{
    /// <summary>
    /// Keeps the IdPrefix and job id form that TargetBriefings builds.
    /// </summary>
    public string EvidenceID { get; set; }
    /// <summary>
    /// Looked up through CityData when the briefing is rebuilt.
    /// </summary>
    public int HumanID { get; set; }
}
