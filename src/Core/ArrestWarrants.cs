namespace SideStreet.Core;

/// <summary>Counts posted arrest warrants and the number the city's population calls for.</summary>
internal static class ArrestWarrants
{
    // The case name that arrest warrant presets carry.
    private const string ArrestCaseName = "arrest";

    // Desired warrant total by city population.
    private const int TwoWarrantsBelow = 250;
    /// <summary>
    /// Thresholds are exclusive upper bounds on the citizen count, so 249 citizens give two
    /// warrants, 250 give three and 525 or more give five.
    /// </summary>
    private const int ThreeWarrantsBelow = 400;
    private const int FourWarrantsBelow = 525;

    internal static bool IsArrestWarrant(JobPreset preset)
    {
        if (preset == null) return false;
        string caseName = preset.caseName;
        // The case name is compared without regard to case, so "Arrest" and "ARREST" both count.
        return !string.IsNullOrEmpty(caseName) && caseName.Equals(ArrestCaseName, System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>The number of warrants the city can sustain, from two to five by population.</summary>
    internal static int DesiredTotal()
    {
        CityData city = CityData.Instance;
        // Without a city or directory the smallest total is assumed, so callers never see zero.
        if (city == null || city.citizenDirectory == null) return 2;

        int population = city.citizenDirectory.Count;
        if (population < TwoWarrantsBelow) return 2;
        if (population < ThreeWarrantsBelow) return 3;
        if (population < FourWarrantsBelow) return 4;
        return 5;
    }

    /// <summary>Active arrest warrant jobs that have a posting, across the controller's job tracking.</summary>
    internal static int CountPosted(SideJobController controller)
    {
        if (controller == null || controller.jobTracking == null) return 0;

        int posted = 0;
        for (int t = 0; t < controller.jobTracking.Count; t++)
        {
            SideJobController.JobTracking tracking = controller.jobTracking[t];
            if (tracking == null || !IsArrestWarrant(tracking.preset)) continue;

            for (int i = 0; i < tracking.activeJobs.Count; i++)
            {
                SideJob job = tracking.activeJobs[i];
                // Only jobs with a posting count; an active warrant that has not yet been posted
                // is left out.
                if (job != null && job.post != null) posted++;
            }
        }
        return posted;
    }
}
