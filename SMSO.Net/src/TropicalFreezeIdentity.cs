/*
 * Recognises the Tropical Freeze module by file name, by marker strings in its raw bytes, or by an
 * internal name, and holds its display names and paths. FileNameLooksLikeTropicalFreeze first
 * rejects names IsKnownNonTropicalFreezeModuleFile excludes, which includes anything
 * SunsetIdentity.FileNameLooksLikeSunset accepts, then accepts several leaf names
 * case-insensitively without the extension. Byte markers are matched case-sensitively, while
 * InternalNameLooksLikeTropicalFreeze ignores case.
 */
using System.Text;

namespace SMSO.Net;

/// <summary>
/// Tropical Freeze is a distinct game module (not Sunset, not SMSO). Identifies
/// it by file name, marker strings in its bytes, or its internal name.
/// </summary>
public static class TropicalFreezeIdentity
{
    public const string DisplayName = "Super Mario Tropical Freeze";
    public const string ShortName = "tropicalfreeze";

    /// <summary>Canonical module file name.</summary>
    public const string IdentityModuleFileName = "TropicalFreeze.kxe";

    public const string BootGameId = "GMST01";

    /// <summary>Module path below the game root.</summary>
    public const string RelativeModulePath = GameCompatRegistry.ModulesFolder + "/" + IdentityModuleFileName;

    public const int MaxShines = VanillaSmsIdentity.MaxShines;
    public const string BseRegisteredModuleName = "Tropical Freeze";
    /// <summary>
    /// The substring InternalNameLooksLikeTropicalFreeze searches for.
    /// </summary>
    public const string InternalNameNeedle = "Tropical Freeze";

    public static readonly string[] CandidateModuleFileNames =
    {
        IdentityModuleFileName,
        "SuperMarioTropicalFreeze.kxe",
        "SMS_TropicalFreeze.kxe",
        "FreezeModule.kxe",
    };

    public static readonly string[] BseRegisteredModuleNames =
    {
        BseRegisteredModuleName,
        "TropicalFreeze",
        "Super Mario Tropical Freeze",
    };

    /// <summary>
    /// Substring markers that tell the Tropical Freeze module apart.
    /// </summary>
    public static readonly string[] AsciiMarkers =
    {
        "Tropical Freeze",
        "TropicalFreeze",
        "TFIceFog",
        "TFScreenFilter",
        "Super Mario Sunshine: Tropical Freeze",
    };

    public static bool IsKnownNonTropicalFreezeModuleFile(string fileName)
    {
        // A null or blank name counts as excluded, so FileNameLooksLikeTropicalFreeze returns
        // false for it.
        if (string.IsNullOrWhiteSpace(fileName)) return true;

        // The directory is stripped and the extension kept, so "mods/SunsetModule.kxe" matches the
        // exact list.
        var leaf = Path.GetFileName(fileName);
        if (string.Equals(leaf, "BetterSunshineEngine.kxe", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(leaf, "BetterSunshineMoveset.kxe", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(leaf, "MirrorMode.kxe", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(leaf, "SuperMarioEclipse.kxe", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(leaf, "SunsetModule.kxe", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(leaf, "_BSMSO.kxe", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(leaf, "_SMSO.kxe", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(leaf, "00_BSMSO.kxe", StringComparison.OrdinalIgnoreCase))
            return true;

        // The Sunset check cannot exclude Tropical Freeze files: for "TropicalFreeze.kxe"
        // SunsetIdentity's own exclusion list contains that name, so FileNameLooksLikeSunset
        // returns false, while "SuperMarioSunset.kxe" returns true and is excluded here.
        return leaf.Contains("randomizer", StringComparison.OrdinalIgnoreCase) ||
               string.Equals(leaf, "SMSR.kxe", StringComparison.OrdinalIgnoreCase) ||
               SunsetIdentity.FileNameLooksLikeSunset(leaf);
    }

    public static bool FileNameLooksLikeTropicalFreeze(string fileName)
    {
        if (string.IsNullOrWhiteSpace(fileName) || IsKnownNonTropicalFreezeModuleFile(fileName))
            return false;

        // Without the extension, "FreezeModule.dat" gives "FreezeModule" and is accepted.
        var leaf = Path.GetFileNameWithoutExtension(fileName);
        if (string.IsNullOrEmpty(leaf))
            return false;

        // Exact leaf matches plus a substring test, so "SuperMarioTropicalFreezeV2" also passes.
        if (string.Equals(leaf, "TropicalFreeze", StringComparison.OrdinalIgnoreCase) ||
            leaf.Contains("SuperMarioTropicalFreeze", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(leaf, "SMS_TropicalFreeze", StringComparison.OrdinalIgnoreCase) ||
            string.Equals(leaf, "FreezeModule", StringComparison.OrdinalIgnoreCase))
            return true;

        // Lets names added to CandidateModuleFileNames be accepted without editing the checks
        // above.
        foreach (var name in CandidateModuleFileNames)
        {
            if (string.Equals(leaf, Path.GetFileNameWithoutExtension(name), StringComparison.OrdinalIgnoreCase))
                return true;
        }

        return false;
    }

    public static bool BytesContainIdentityMarker(ReadOnlySpan<byte> data)
    {
        if (data.IsEmpty)
            return false;

        // Bytes above 0x7F become '?' under Encoding.ASCII, so only plain ASCII markers can match,
        // and the ordinal search is case-sensitive.
        string ascii = Encoding.ASCII.GetString(data);
        foreach (var marker in AsciiMarkers)
        {
            if (ascii.IndexOf(marker, StringComparison.Ordinal) >= 0)
                return true;
        }

        return false;
    }

    public static bool InternalNameLooksLikeTropicalFreeze(string internalName)
    {
        if (string.IsNullOrWhiteSpace(internalName))
            return false;

        // Case is ignored here, so "SUPER MARIO TROPICAL FREEZE" matches; the byte markers above
        // are matched case-sensitively.
        return internalName.IndexOf(InternalNameNeedle, StringComparison.OrdinalIgnoreCase) >= 0;
    }
}
