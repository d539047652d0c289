/*
 * Checks startup: the fixture's first Load writes the config, and these tests read it back. One
 * switch is turned off and the plug-in reloaded, then Harmony's patch owners show which methods
 * are patched under the plug-in's id.
 */
using System.IO;
using System.Linq;
using HarmonyLib;
using Xunit;

namespace SideStreet.Tests;

[Collection("plugin")]
public class StartTests
{
    private static readonly string Cfg = Path.Combine("BepInEx", "config", "Ralteren.SideStreet.cfg");

    /// <summary>
    /// GetPatchInfo gives null for an unpatched method, and the ?. with == true turns that into
    /// false.
    /// </summary>
    private static bool Patched(System.Reflection.MethodBase method) =>
        Harmony.GetPatchInfo(method)?.Owners.Contains(Plugin.PLUGIN_GUID) == true;

    [Fact]
    public void FirstStartWritesNineSwitchesAndPatchesOnlyTheFeaturesSwitchedOn()
    {
        // Every switch written on the first start is on, so counting the lines ending in "= true"
        // gives nine.
        string[] switches = File.ReadAllLines(Cfg).Where(line => line.EndsWith("= true")).ToArray();
        Assert.Equal(9, switches.Length);
        var cardNames = AccessTools.Method(typeof(EvidenceCitizen), nameof(EvidenceCitizen.GetNameForDataKey));
        Assert.True(Patched(cardNames));
        Assert.True(Patched(AccessTools.Method(typeof(SideJob), nameof(SideJob.PostJob))));

        // The switch turned off in the .cfg: the next start leaves its method untouched.
        File.WriteAllText(Cfg, File.ReadAllText(Cfg).Replace("CardNamesNeedProof = true", "CardNamesNeedProof = false"));
        try
        {
            Restart();
            Assert.False(Patched(cardNames));
            // Turning off one switch leaves the other features patched.
            Assert.True(Patched(AccessTools.Method(typeof(CitizenBehaviour), nameof(CitizenBehaviour.UpdateForSale))));
        }
        finally
        {
            // Restoring the switch in finally lets later tests and the last assert see the default
            // again.
            File.WriteAllText(Cfg, File.ReadAllText(Cfg).Replace("CardNamesNeedProof = false", "CardNamesNeedProof = true"));
            Restart();
        }
        Assert.True(Patched(cardNames));
    }

    private static void Restart()
    {
        // Only patches owned by this plug-in's id are removed, so Load starts from an unpatched
        // state.
        new Harmony(Plugin.PLUGIN_GUID).UnpatchAll(Plugin.PLUGIN_GUID);
        new Plugin().Load();
    }
}
