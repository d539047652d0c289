/*
 * Hides a citizen card's name unless the keys tied to the requested keys reveal it. After the
 * game's GetNameForDataKey returns, the postfix expands the input keys with GetTiedKeys. When none
 * of the five name keys is among them, and no custom name is stored under a tied key, the result
 * is replaced by the localized word for unknown followed by the localized preset name.
 */
using HarmonyLib;

namespace SideStreet.Patches.CasePatches {
    
    // A citizen's card shows as unknown unless its tied keys include a name
    [HarmonyPatch(typeof(EvidenceCitizen), nameof(Evidence.GetNameForDataKey), new System.Type[] { typeof(Il2CppSystem.Collections.Generic.List<Evidence.DataKey>) })]
    internal static class CardNamesNeedProof {
        [HarmonyPostfix]
        static void Postfix(EvidenceCitizen __instance, Il2CppSystem.Collections.Generic.List<Evidence.DataKey> inputKeys, ref string __result) {
            // Null evidence or null input keeps whatever the game returned.
            if (__instance == null || inputKeys == null)
                return;

            Il2CppSystem.Collections.Generic.List<Evidence.DataKey> tied = __instance.GetTiedKeys(inputKeys);
            // A null tied list also leaves the game's result untouched.
            if (tied == null || HoldsName(tied) || HasCustomName(__instance, tied))
                return;

            // Both words come from the evidence.generic table with a capitalised first letter and
            // are joined by a single space.
            __result = Strings.Get("evidence.generic", "Unknown", Strings.Casing.firstLetterCaptial) + " " + Strings.Get("evidence.generic", __instance.preset.name, Strings.Casing.firstLetterCaptial);
        }

        private static bool HoldsName(Il2CppSystem.Collections.Generic.List<Evidence.DataKey> tied) {
            return tied.Contains(Evidence.DataKey.name)
                || tied.Contains(Evidence.DataKey.first_name)
                || tied.Contains(Evidence.DataKey.last_name)
                || tied.Contains(Evidence.DataKey.full_name)
                || tied.Contains(Evidence.DataKey.title_name);
        }

        // A custom name on one of the tied keys keeps the vanilla name
        private static bool HasCustomName(Evidence evidence, Il2CppSystem.Collections.Generic.List<Evidence.DataKey> tied) {
            if (evidence.customNames == null)
                return false;
            for (int i = 0; i < evidence.customNames.Count; i++) {
                Evidence.CustomName custom = evidence.customNames[i];
                if (custom != null && tied.Contains(custom.key))
                    return true;
            }
            return false;
        }
    }
}
