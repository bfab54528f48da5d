/*
 * Finds a module's version string embedded in a file of at most 8 MiB and returns null on any
 * failure. TryReadModuleVersion reads the file and passes it to TryExtractVersion, which decodes
 * it as ASCII and visits every occurrence of the module name. For each occurrence,
 * ScanWindowForVersion splits the 128 characters that follow into runs of printable characters. It
 * returns the first run matching the version pattern, preferring one that starts with V or v.
 */
using System;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;

namespace SMSO.Net;

/// <summary>
/// Best-effort read of embedded module semver inside KXE (plugin/UI builds may overwrite
/// <c>SMSO.Net.RH.kxe</c> and leave <c>KXE.dll</c> stale with a local MSBuild stamp).
/// </summary>
public static partial class KxeModuleMetadata
{
    /// <summary>
    /// Counted in characters, but ASCII decoding maps each byte to one character, so this equals
    /// bytes.
    /// </summary>
    private const int ScanWindowBytes = 128;
    private const int MaxFileBytesToScan = 8 * 1024 * 1024;

    [GeneratedRegex(@"^([vV]\.?)?\d+\.\d+(\.\d+)?[0-9A-Za-z.\-]*$", RegexOptions.Compiled)]
    private static partial Regex VersionTokenRegex();

    /// <summary>Returns e.g. <c>V.0.10.0</c> when found, else null.</summary>
    public static string? TryReadModuleVersion(string? kxePath, string moduleName)
    {
        if (string.IsNullOrWhiteSpace(kxePath) || string.IsNullOrWhiteSpace(moduleName))
        {
            return null;
        }

        // Any I/O or access exception here is swallowed and results in null.
        try
        {
            if (!File.Exists(kxePath))
            {
                return null;
            }

            var fi = new FileInfo(kxePath);
            if (fi.Length == 0 || fi.Length > MaxFileBytesToScan)
            {
                return null;
            }

            byte[] data = File.ReadAllBytes(kxePath);
            return TryExtractVersion(data, moduleName);
        }
        catch
        {
            return null;
        }
    }

    internal static string? TryExtractVersion(byte[] data, string moduleName)
    {
        if (data.Length == 0 || string.IsNullOrEmpty(moduleName))
        {
            return null;
        }

        // Bytes above 0x7F decode to '?', which is printable but cannot match the version pattern.
        var text = Encoding.ASCII.GetString(data);
        var searchFrom = 0;
        while (searchFrom < text.Length)
        {
            int idx = text.IndexOf(moduleName, searchFrom, StringComparison.Ordinal);
            if (idx < 0)
            {
                break;
            }

            int start = idx + moduleName.Length;
            // The window is clipped at the end of the text and can be zero long when the name ends
            // the file.
            int length = Math.Min(ScanWindowBytes, text.Length - start);
            string? found = ScanWindowForVersion(text, start, length);
            if (found != null)
            {
                return found;
            }

            // Resuming one character past the match means overlapping occurrences of the name are
            // also tried.
            searchFrom = idx + 1;
        }

        return null;
    }

    private static string? ScanWindowForVersion(string text, int start, int length)
    {
        string? bestV = null;
        string? bestBare = null;
        int runStart = -1;

        // The loop runs one step past the window so that a run reaching the window's end is still
        // closed and tested.
        for (int i = start; i <= start + length; i++)
        {
            bool printable = i < start + length && text[i] >= ' ' && text[i] <= '~';
            if (printable)
            {
                if (runStart < 0)
                {
                    runStart = i;
                }

                continue;
            }

            if (runStart < 0)
            {
                continue;
            }

            var run = text.Substring(runStart, i - runStart);
            runStart = -1;
            if (run.Length < 3)
            {
                continue;
            }

            if (!VersionTokenRegex().IsMatch(run))
            {
                continue;
            }

            // A V-prefixed run wins even if a bare run came first. For example, "1.2.3", then a
            // NUL, then "V.0.10.0" gives V.0.10.0.
            if (run[0] is 'V' or 'v')
            {
                bestV ??= run;
            }
            else
            {
                bestBare ??= run;
            }
        }

        return bestV ?? bestBare;
    }
}
