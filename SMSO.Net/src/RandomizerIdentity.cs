/*
 * Recognises a randomizer module by its file name and by ASCII markers inside its bytes, while
 * excluding a fixed list of other injector modules. FileNameLooksLikeRandomizer consults
 * IsKnownNonRandomizerModuleFile first, so an excluded name is rejected even if it contains
 * "randomizer". BytesContainIdentityMarker works on raw file contents and does not look at the
 * name.
 */
using System;
using System.IO;
using System.Text;

namespace SMSO.Net;

/// <summary>
/// Identifies external randomizer module files by stable identity — never trust arbitrary module IDs
/// or canonical shortname <c>randomizer</c> alone.
/// </summary>
public static class RandomizerIdentity {
    public const string DisplayName = "SMS Randomizer";
    public const string ShortName = "randomizer";
    public const string BootGameId = "GMSR01";

    /// <summary>Known injector binary names — not the base randomizer.</summary>
    public static bool IsKnownNonRandomizerModuleFile(string? fileName) {
        // Blank names count as known non-randomizer files, which also makes
        // FileNameLooksLikeRandomizer reject them.
        if (string.IsNullOrWhiteSpace(fileName))
            return true;
        // Only the final path segment is compared, so any directories in the argument are ignored.
        var name = Path.GetFileName(fileName);
        if (name.Equals("BetterSunshineEngine.kxe", System.StringComparison.OrdinalIgnoreCase)
            || name.Equals("BetterSunshineMoveset.kxe", System.StringComparison.OrdinalIgnoreCase)
            || name.Equals("MirrorMode.kxe", System.StringComparison.OrdinalIgnoreCase)
            || name.Equals("SuperMarioEclipse.kxe", System.StringComparison.OrdinalIgnoreCase)
            || name.Equals("_BSMSO.kxe", System.StringComparison.OrdinalIgnoreCase)
            || name.Equals("_SMSO.kxe", System.StringComparison.OrdinalIgnoreCase)
            || name.Equals("00_BSMSO.kxe", System.StringComparison.OrdinalIgnoreCase)) {
            return true;
        }

        // These checks use the name without its extension, so any extension matches;
        // "SuperMarioSunset" and "TropicalFreeze" match as substrings anywhere in it.
        var withoutExt = Path.GetFileNameWithoutExtension(name);
        return withoutExt.Equals("SunsetModule", System.StringComparison.OrdinalIgnoreCase)
            || withoutExt.Contains("SuperMarioSunset", System.StringComparison.OrdinalIgnoreCase)
            || withoutExt.Equals("SMS_Sunset", System.StringComparison.OrdinalIgnoreCase)
            || withoutExt.Equals("TropicalFreeze", System.StringComparison.OrdinalIgnoreCase)
            || withoutExt.Contains("TropicalFreeze", System.StringComparison.OrdinalIgnoreCase);
    }

    public static readonly string[] CandidateModuleFileNames = new[] {
        "SMS_Randomizer.kxe",
        "SMSRandomizer.kxe",
        "SunshineRandomizer.kxe",
        "sms.randomizer.kxe",
        "Randomizer.kxe",
        "AzackRandomizer.kxe",
        "SMSR.kxe"
    };

    /// <summary>Registered module <c>.name</c> values.</summary>
    public static readonly string[] BseRegisteredModuleNames = new[] {
        "SMS Randomizer",
        "Sunshine Randomizer",
        "Super Mario Sunshine Randomizer",
        "Randomizer",
        "SMSR"
    };

    /// <summary>True when the file name looks like the randomizer and is not a known other injector.</summary>
    public static bool FileNameLooksLikeRandomizer(string? fileName) {
        if (string.IsNullOrWhiteSpace(fileName) || IsKnownNonRandomizerModuleFile(fileName))
            return false;
        var name = Path.GetFileName(fileName);
        // The substring test ignores case, so "SMS_Randomizer.kxe" qualifies; "SMSR.kxe" lacks the
        // word and needs its own equality check.
        return name.Contains(ShortName, System.StringComparison.OrdinalIgnoreCase)
            || name.Equals("SMSR.kxe", System.StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Matched case-sensitively, so the lowercase "sms.randomizer" is not covered by the shorter
    /// "Randomizer" entry.
    /// </summary>
    public static readonly string[] AsciiMarkers = new[] {
        "SMS Randomizer",
        "Sunshine Randomizer",
        "Super Mario Sunshine Randomizer",
        "sms.randomizer",
        "SMS_Randomizer",
        "Randomizer.kxe",
        "Randomizer"
    };

    public static bool BytesContainIdentityMarker(ReadOnlySpan<byte> data) {
        if (data.IsEmpty)
            return false;
        // ASCII decoding turns each byte above 0x7F into '?', so markers are found only in plain
        // single-byte text; the whole span becomes one string before searching.
        var text = Encoding.ASCII.GetString(data);
        foreach (var marker in AsciiMarkers) {
            // The first marker found ends the search; order affects only how soon that happens.
            if (text.IndexOf(marker, System.StringComparison.Ordinal) >= 0)
                return true;
        }
        return false;
    }
}
