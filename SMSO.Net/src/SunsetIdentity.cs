/*
 * Recognises the Super Mario Sunset module from a file name or from marker strings in its raw
 * bytes, and holds the names and paths used for it. FileNameLooksLikeSunset first rejects anything
 * IsKnownNonSunsetModuleFile excludes, then accepts a few leaf names or a SuperMarioSunset
 * substring, compared case-insensitively without the extension. BytesContainIdentityMarker is an
 * independent byte-level check against AsciiMarkers. MaxShines and RelativeModulePath are built
 * from VanillaSmsIdentity and GameCompatRegistry constants.
 */
using System.Text;

namespace SMSO.Net;

/// <summary>
/// Identifies the Super Mario Sunset module by file name or by marker strings
/// in its bytes, and holds its display names.
/// </summary>
public static class SunsetIdentity
{
    public const string DisplayName = "Super Mario Sunset";
    public const string ShortName = "sunset";

    /// <summary>Canonical module file name.</summary>
    public const string IdentityModuleFileName = "SunsetModule.kxe";

    public const string BootGameId = "GMSS01";

    /// <summary>Module path below the game root.</summary>
    public const string RelativeModulePath = GameCompatRegistry.ModulesFolder + "/" + IdentityModuleFileName;

    public const int MaxShines = VanillaSmsIdentity.MaxShines;

    /// <summary>BSE registration tuple and API row name today.</summary>
    public const string BseRegisteredModuleName = "Sunset Module";

    /// <summary>
    /// Only the leaf name without its extension is compared, so "SMS_Sunset.bin" matches as well as
    /// "SMS_Sunset.kxe".
    /// </summary>
    public static readonly string[] CandidateModuleFileNames =
    {
        IdentityModuleFileName,
        "SuperMarioSunset.kxe",
        "SMS_Sunset.kxe",
    };

    public static readonly string[] BseRegisteredModuleNames =
    {
        BseRegisteredModuleName,
        "Super Mario Sunset",
    };

    /// <summary>
    /// Substring markers that tell the Sunset module apart.
    /// </summary>
    public static readonly string[] AsciiMarkers =
    {
        "Sunset Module",
        "SunsetFilter",
        "Sunset Settings",
        "Super Mario Sunset",
        "SuperMarioSunset",
    };

    public static bool IsKnownNonSunsetModuleFile(string fileName)
    {
        // A null or blank name counts as excluded, which makes FileNameLooksLikeSunset return
        // false for it.
        if (string.IsNullOrWhiteSpace(fileName)) return true;

        // The directory is stripped, so "mods/_SMSO.kxe" compares as "_SMSO.kxe"; these
        // comparisons include the extension.
        var leaf = Path.GetFileName(fileName);
        if (string.Equals(leaf, "BetterSunshineEngine.kxe", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(leaf, "BetterSunshineMoveset.kxe", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(leaf, "MirrorMode.kxe", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(leaf, "SuperMarioEclipse.kxe", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(leaf, "_BSMSO.kxe", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(leaf, "_SMSO.kxe", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(leaf, "00_BSMSO.kxe", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(leaf, "TropicalFreeze.kxe", StringComparison.OrdinalIgnoreCase))
            return true;

        // Substring checks catch variants such as "SMS_Randomizer2.kxe" or
        // "TropicalFreezeDemo.kxe" that the exact list misses.
        return leaf.Contains("randomizer", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(leaf, "SMSR.kxe", StringComparison.OrdinalIgnoreCase) ||
               leaf.Contains("TropicalFreeze", StringComparison.OrdinalIgnoreCase);
    }

    public static bool FileNameLooksLikeSunset(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName) || IsKnownNonSunsetModuleFile(fileName))
            return false;

        // Dropping the extension means any extension passes, so "SunsetModule.bin" gives leaf
        // "SunsetModule" and is accepted.
        var leaf = Path.GetFileNameWithoutExtension(fileName);
        // A name like ".kxe" has an empty leaf and is rejected here.
        if (string.IsNullOrEmpty(leaf))
            return false;

        if (string.Equals(leaf, "SunsetModule", StringComparison.OrdinalIgnoreCase) ||
            leaf.Contains("SuperMarioSunset", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(leaf, "SMS_Sunset", StringComparison.OrdinalIgnoreCase))
            return true;

        // Lets any name added to CandidateModuleFileNames be accepted without editing the checks
        // above.
        foreach (var name in CandidateModuleFileNames)
        {
            if (string.Equals(leaf, Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    /// <summary>
    /// Searches the ASCII rendering of the bytes for any identity marker.
    /// </summary>
    public static bool BytesContainIdentityMarker(ReadOnlySpan<byte> data)
    {
        if (data.IsEmpty)
            return false;

        // Encoding.ASCII turns bytes above 0x7F into '?', so markers must be plain ASCII; the
        // search is ordinal and case-sensitive.
        string ascii = Encoding.ASCII.GetString(data);
        foreach (var marker in AsciiMarkers)
        {
            if (ascii.IndexOf(marker, StringComparison.Ordinal) >= 0)
                return true;
        }

        return false;
    }
}
