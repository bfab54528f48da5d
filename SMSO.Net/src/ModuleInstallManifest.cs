using System;
using System.IO;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SMSO.Net;

/// <summary>
/// Records what was last successfully staged into the disc image (or dolphin root) so the
/// server-management flow can detect silent divergence between the launcher's staged module and
/// the bytes still on disc. Sibling file next to <c>BS-Mario-Server.kxe</c>.
/// </summary>
public sealed class ModuleInstallManifest
{
    /// <summary>
    /// A manifest file without formatVersion reads back with this value, set by the property
    /// initializer.
    /// </summary>
    public const int FormatVersion = 1;

    [JsonPropertyName("formatVersion")]
    public int ManifestFormatVersion { get; set; } = FormatVersion;

    /// <summary>Monotonic build id parsed from the embedded marker in the staged module.</summary>
    [JsonPropertyName("modBuildId")]
    public ushort ModBuildId { get; set; }

    /// <summary>Build id from the profile BSMS, or <see langword="null"/> if unavailable.</summary>
    [JsonPropertyName("bsmsEmbeddedBuildId")]
    public ushort? BsmsEmbeddedBuildId { get; set; }

    [JsonPropertyName("bsmsSha256")]
    public string? BsmsSha256 { get; set; }

    [JsonPropertyName("movesetSha256")]
    public string? MovesetSha256 { get; set; }

    [JsonPropertyName("bseSha256")]
    public string? BseSha256 { get; set; }

    /// <summary>Length of the staged disc image after repack (when known).</summary>
    [JsonPropertyName("discLength")]
    public long? DiscLength { get; set; }

    /// <summary>Last-write UTC ticks of the staged disc image (when known).</summary>
    [JsonPropertyName("discWriteTimeUtcTicks")]
    public long? DiscWriteTimeUtcTicks { get; set; }

    public static string ComputeSha256Hex(string filePath)
    {
        // FileShare.ReadWrite lets hashing proceed while another process still holds the file open
        // for writing.
        using var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
        var hash = SHA256.HashData(stream);
        // Lowercase hex, 64 characters for SHA-256.
        return Convert.ToHexString(hash).ToLowerInvariant();
    }

    public static bool TryRead(string path, out ModuleInstallManifest? manifest)
    {
        manifest = null;
        if (string.IsNullOrWhiteSpace(path) || !File.Exists(path))
        {
            return false;
        }

        try
        {
            var json = File.ReadAllText(path);
            var parsed = JsonSerializer.Deserialize<ModuleInstallManifest>(json, JsonOptions);
            // A build id of 0 counts as no manifest, the same as a missing file.
            if (parsed is null || parsed.ModBuildId == 0)
            {
                return false;
            }

            manifest = parsed;
            return true;
        }
        catch
        {
            // Unreadable files and malformed JSON count as absent. Callers get false, never an
            // exception.
            return false;
        }
    }

    public static void Write(string path, ModuleInstallManifest manifest)
    {
        // A bare file name has no directory part, so no directory is created.
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir))
        {
            Directory.CreateDirectory(dir);
        }

        var json = JsonSerializer.Serialize(manifest, JsonOptions);
        // Overwrites any existing file.
        File.WriteAllText(path, json, System.Text.Encoding.UTF8);
    }

    public bool MatchesDiscFile(string discImagePath)
    {
        // With no recorded length there is nothing to compare, so this is never a match.
        if (DiscLength is null)
        {
            return false;
        }

        try
        {
            var info = new FileInfo(discImagePath);
            if (!info.Exists)
            {
                return false;
            }

            // Only the length is compared; the recorded write time plays no part.
            return info.Length == DiscLength.Value;
        }
        catch
        {
            return false;
        }
    }

    public void CaptureDiscFile(string discImagePath)
    {
        var info = new FileInfo(discImagePath);
        DiscLength = info.Length;
        DiscWriteTimeUtcTicks = info.LastWriteTimeUtc.Ticks;
    }

    /// <summary>
    /// Null optional fields are left out of the file and read back as null.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new()
    {
        WriteIndented = true,
        DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull,
    };
}
