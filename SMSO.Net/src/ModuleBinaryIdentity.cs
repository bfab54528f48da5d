using System;
using System.Globalization;
using System.IO;

namespace SMSO.Net;

/// <summary>
/// Parses the compile-time string stamp embedded in staged <c>BS-Mario-Server.kxe</c> files.
/// Monotonic build ids are the only ordering that matters for "is this newer" checks — never
/// <see cref="System.Diagnostics.FileVersionInfo"/>.
/// </summary>
public static class ModuleBinaryIdentity
{
    /// <summary>Searchable prefix; full marker is <c>BSMSO-BUILD:00042</c>.</summary>
    public const string MarkerPrefix = "BSMSO-BUILD:";

    public const int MarkerDigits = 5;
    /// <summary>
    /// The 12 prefix characters plus the 5 digits.
    /// </summary>
    public const int MarkerLength = 17; // MarkerPrefix + digits

    /// <summary>Real GHC/DLL mains are megabytes. Tiny fixtures must not count as installed modules.</summary>
    public const long MinRealModuleBytes = 256L * 1024;

    /// <summary>Skip files larger than this (e.g. multi-GB ROM images).</summary>
    private const int MaxFileBytesToScan = 16 * 1024 * 1024;

    /// <summary>
    /// Encoded as ASCII bytes so the marker can be found by a raw byte search.
    /// </summary>
    private static readonly byte[] MarkerPrefixBytes =
        System.Text.Encoding.ASCII.GetBytes(MarkerPrefix);

    /// <summary>
    /// Zero-padded to five digits, e.g. 42 becomes BSMSO-BUILD:00042. ushort max 65535 still fits.
    /// </summary>
    public static string FormatMarker(ushort buildId) =>
        MarkerPrefix + buildId.ToString("D" + MarkerDigits, CultureInfo.InvariantCulture);

    public static ushort? TryExtractBuildId(ReadOnlySpan<byte> data)
    {
        if (data.Length < MarkerLength)
        {
            return null;
        }

        var offset = 0;
        while (offset <= data.Length - MarkerLength)
        {
            // The search resumes one byte past each candidate, so a prefix followed by non-digits
            // does not hide a later valid stamp.
            var rel = data[offset..].IndexOf(MarkerPrefixBytes);
            if (rel < 0)
            {
                return null;
            }

            var digitStart = offset + rel + MarkerPrefix.Length;
            offset = offset + rel + 1;
            // A prefix too close to the end to hold five digits ends the scan.
            if (digitStart + MarkerDigits > data.Length)
            {
                return null;
            }

            var id = 0;
            var allDigits = true;
            for (var i = 0; i < MarkerDigits; i++)
            {
                var ch = data[digitStart + i];
                if (ch < '0' || ch > '9')
                {
                    allDigits = false;
                    break;
                }

                id = (id * 10) + (ch - '0');
            }

            // Five digits can reach 99999. Values above 65535 are rejected and the scan continues.
            if (allDigits && id <= ushort.MaxValue)
            {
                return (ushort)id;
            }
        }

        return null;
    }

    /// <summary>
    /// First valid <c>BSMSO-BUILD:NNNNN</c> stamp in the file, scanning from the start.
    /// </summary>
    public static ushort? TryReadBuildId(string? kxePath)
    {
        if (string.IsNullOrWhiteSpace(kxePath))
        {
            return null;
        }

        try
        {
            var info = new FileInfo(kxePath);
            // Empty files and files over 16 MiB are skipped without being read.
            if (!info.Exists || info.Length == 0 || info.Length > MaxFileBytesToScan)
            {
                return null;
            }

            using var stream = new FileStream(kxePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            // Length is at most 16 MiB at this point, so the int cast cannot overflow.
            var buffer = new byte[(int)info.Length];
            var read = 0;
            // Read may return fewer bytes than asked. If the file shrank, only the bytes that
            // arrived are parsed.
            while (read < buffer.Length)
            {
                var n = stream.Read(buffer, read, buffer.Length - read);
                if (n <= 0)
                {
                    break;
                }

                read += n;
            }

            return TryExtractBuildId(buffer.AsSpan(0, read));
        }
        catch
        {
            // IO and access errors are reported as no build id.
            return null;
        }
    }

    /// <summary>True when the on-disk module is not a tiny placeholder fixture.</summary>
    public static bool LooksLikeRealModule(string? kxePath)
    {
        if (string.IsNullOrWhiteSpace(kxePath))
        {
            return false;
        }

        try
        {
            var info = new FileInfo(kxePath);
            // 256 KiB (262144 bytes) or more counts as a real module.
            return info.Exists && info.Length >= MinRealModuleBytes;
        }
        catch
        {
            return false;
        }
    }

    /// <summary>Human-readable stamp or "unknown" for the launcher diagnostics/server-status UI.</summary>
    public static string DescribeBuildId(string? kxePath)
    {
        var id = TryReadBuildId(kxePath);
        if (id is { } build)
        {
            return $"build {build}";
        }

        if (!LooksLikeRealModule(kxePath))
        {
            return "build unknown";
        }

        // Real module without a parseable stamp (old build or scan miss) — not "missing module".
        return "build unknown (no embedded stamp)";
    }
}
