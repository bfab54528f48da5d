/*
 * Parses a launcher update manifest from JSON through a source-generated context that maps
 * camelCase keys to these properties. After TryParse succeeds, callers read the derived flags to
 * see whether an in-app update can proceed.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

namespace SMSO.Net;

public sealed class LauncherUpdateManifest
{
    public ushort ModBuildId { get; set; }
    public string? VersionLabel { get; set; }
    public string? PackageVersion { get; set; }
    public string? Channel { get; set; }
    public string? DownloadUrl { get; set; }

    public string? Sha256 { get; set; }

    public string? Md5 { get; set; }
    public long? SizeBytes { get; set; }
    public string? ReleaseNotesUrl { get; set; }
    public string? Message { get; set; }

    /// <summary>
    /// In-app apply needs only a SHA-256 value, so a manifest that carries just an MD5 still yields
    /// false.
    /// </summary>
    public bool CanApplyInApp => HasSha256;

    public bool HasSha256 => !string.IsNullOrWhiteSpace(Sha256);

    public bool HasMd5 => !string.IsNullOrWhiteSpace(Md5);

    /// <summary>
    /// True with the manifest for a JSON object; false for blank or malformed text, never a throw.
    /// </summary>
    public static bool TryParse(string json, out LauncherUpdateManifest? manifest)
    {
        // Cleared first so every false return leaves the out value null.
        manifest = null;
        if (string.IsNullOrWhiteSpace(json))
            return false;

        try
        {
            manifest = JsonSerializer.Deserialize(json, LauncherUpdateManifestJsonContext.Default.LauncherUpdateManifest);
        }
        catch (JsonException)
        {
            return false;
        }

        // The JSON literal null deserializes without throwing but gives null, so this returns
        // false.
        return manifest != null;
    }
}

[JsonSerializable(typeof(LauncherUpdateManifest))]
[JsonSourceGenerationOptions(
    WriteIndented = true,
    PropertyNamingPolicy = JsonKnownNamingPolicy.CamelCase,
    DefaultIgnoreCondition = JsonIgnoreCondition.WhenWritingNull)]
internal partial class LauncherUpdateManifestJsonContext : JsonSerializerContext;
