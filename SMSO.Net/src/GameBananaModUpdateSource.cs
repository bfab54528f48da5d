/*
 * Turns GameBanana mod API JSON into a launcher update manifest, with helpers to recognise mod
 * ids, page URLs and direct package links. TryBuildManifest reads the non-archived files that have
 * both a name and a download URL. When parsable feed JSON is supplied, that manifest is kept and
 * patched with the on-page zip whose build id matches. Otherwise the manifest is built from the
 * best zip for the requested product line. Build ids come from TryResolveModBuildId, which reads a
 * "b"/"build" token in the file name and falls back to the last part of the file's version string.
 */
using System.Globalization;
using System.Text.Json;
using System.Text.RegularExpressions;

namespace SMSO.Net;

/// <summary>
/// Checks and downloads BSMSO builds from GameBanana.
/// Prefers an explicit update feed file (latest-build.json), then matching zips by build in filename/version.
/// </summary>
public static class GameBananaModUpdateSource
{
    public const int DefaultModId = 697699;
    public const string DefaultModPageUrl = "https://gamebanana.com/mods/697699";

    /// <summary>
    /// Holds the same query as BuildApiUrl(DefaultModId): the API returns only the name, version,
    /// file list and profile URL fields that TryBuildManifest reads.
    /// </summary>
    public static string DefaultApiUrl =>
        $"https://gamebanana.com/apiv11/Mod/{DefaultModId}?_csvProperties=_sName,_sVersion,_aFiles,_sProfileUrl";

    /// <summary>
    /// Accepts either a bare id or a GameBanana URL; modId is left at 0 on every false return
    /// except when a later segment parse overwrites it.
    /// </summary>
    public static bool TryExtractModId(string urlOrId, out int modId)
    {
        modId = 0;
        if (string.IsNullOrWhiteSpace(urlOrId))
            return false;

        var trimmed = urlOrId.Trim();
        // A plain positive integer such as "123" is taken as the id directly; "0" or "-5" fall
        // through to URL parsing, which then fails.
        if (int.TryParse(trimmed, NumberStyles.Integer, CultureInfo.InvariantCulture, out modId) && modId > 0)
            return true;

        if (!Uri.TryCreate(trimmed, UriKind.Absolute, out var uri) || uri == null)
            return false;
        // The host test is a substring match, so subdomains of gamebanana.com also pass.
        if (!uri.Host.Contains("gamebanana.com", StringComparison.OrdinalIgnoreCase))
            return false;

        var segments = uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // Stops one short of the end so segments[i + 1] always exists. "/mods/123" and the API
        // form "/apiv11/Mod/123" both yield 123.
        for (var i = 0; i < segments.Length - 1; i++)
        {
            if (!segments[i].Equals("mods", StringComparison.OrdinalIgnoreCase) &&
                !segments[i].Equals("Mod", StringComparison.OrdinalIgnoreCase))
                continue;
            if (int.TryParse(segments[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out modId) && modId > 0)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Any value TryExtractModId accepts counts as a feed source, including a bare numeric id.
    /// </summary>
    public static bool IsGameBananaFeedUrl(string url) =>
        TryExtractModId(url, out _);

    public static string BuildApiUrl(int modId) =>
        $"https://gamebanana.com/apiv11/Mod/{modId}?_csvProperties=_sName,_sVersion,_aFiles,_sProfileUrl";

    public static string BuildModPageUrl(int modId) => $"https://gamebanana.com/mods/{modId}";

    /// <summary>True when the URL is a downloadable package (not the GameBanana mod page).</summary>
    public static bool IsDirectPackageDownloadUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return false;
        if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri) || uri == null)
            return false;
        // Only http and https links count, so file: or ftp: URLs are rejected even when they end
        // in .zip.
        if (uri.Scheme != Uri.UriSchemeHttps && uri.Scheme != Uri.UriSchemeHttp)
            return false;

        var path = uri.AbsolutePath;
        // The host is not checked here; any site's "/dl/" path or ".zip" path counts as a direct
        // package.
        if (path.Contains("/dl/", StringComparison.OrdinalIgnoreCase))
            return true;

        return path.EndsWith(".zip", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>True for https://gamebanana.com/mods/NNNNN (browser page, not /dl/ or .zip).</summary>
    public static bool IsGameBananaModPageUrl(string? url)
    {
        if (string.IsNullOrWhiteSpace(url))
            return false;
        if (!Uri.TryCreate(url.Trim(), UriKind.Absolute, out var uri) || uri == null)
            return false;
        if (!uri.Host.Contains("gamebanana.com", StringComparison.OrdinalIgnoreCase))
            return false;
        // GameBanana "/dl/" links are downloads, not pages, so they are excluded before the
        // segment scan.
        if (uri.AbsolutePath.Contains("/dl/", StringComparison.OrdinalIgnoreCase))
            return false;

        var segments = uri.AbsolutePath.Split('/', StringSplitOptions.RemoveEmptyEntries);
        // Unlike TryExtractModId, only the "mods" segment counts, so the API form ".../Mod/123" is
        // not treated as a page. The scheme is not checked.
        for (var i = 0; i < segments.Length - 1; i++)
        {
            if (!segments[i].Equals("mods", StringComparison.OrdinalIgnoreCase))
                continue;
            if (int.TryParse(segments[i + 1], NumberStyles.Integer, CultureInfo.InvariantCulture, out var id) && id > 0)
                return true;
        }

        return false;
    }

    /// <summary>
    /// Returns true with a manifest, or false with detail holding a readable reason. A feed
    /// manifest can still come back with a null DownloadUrl and an explanatory Message when its
    /// build disagrees with the zip on the page.
    /// </summary>
    public static bool TryBuildManifest(
        string modApiJson,
        string preferredVersionLabel,
        out LauncherUpdateManifest? manifest,
        out string? detail,
        string? feedFileJson = null)
    {
        manifest = null;
        detail = null;

        if (string.IsNullOrWhiteSpace(modApiJson))
        {
            detail = "Empty GameBanana mod response";
            return false;
        }

        var files = new List<GbFile>();
        string profileUrl;

        try
        {
            using var doc = JsonDocument.Parse(modApiJson);
            var root = doc.RootElement;
            // A missing or blank profile URL falls back to the default mod page, so
            // ReleaseNotesUrl always gets a value later.
            profileUrl = root.TryGetProperty("_sProfileUrl", out var profEl)
                ? profEl.GetString() ?? string.Empty
                : string.Empty;
            if (string.IsNullOrWhiteSpace(profileUrl))
                profileUrl = DefaultModPageUrl;

            if (!root.TryGetProperty("_aFiles", out var filesEl) || filesEl.ValueKind != JsonValueKind.Array)
            {
                detail = "GameBanana mod has no _aFiles list";
                return false;
            }

            foreach (var fe in filesEl.EnumerateArray())
            {
                // Archived files are skipped, so old uploads never become update candidates.
                if (fe.TryGetProperty("_bIsArchived", out var archivedEl) &&
                    archivedEl.ValueKind == JsonValueKind.True)
                    continue;

                var fileName = fe.TryGetProperty("_sFile", out var nameEl) ? nameEl.GetString() : null;
                var downloadUrl = fe.TryGetProperty("_sDownloadUrl", out var urlEl) ? urlEl.GetString() : null;
                if (string.IsNullOrWhiteSpace(fileName) || string.IsNullOrWhiteSpace(downloadUrl))
                    continue;

                // Size, date and id default to 0 when absent or not integral; later code treats 0
                // size as unknown.
                var size = 0L;
                if (fe.TryGetProperty("_nFilesize", out var sizeEl) && sizeEl.TryGetInt64(out var s))
                    size = s;

                var added = 0L;
                if (fe.TryGetProperty("_tsDateAdded", out var addEl) && addEl.TryGetInt64(out var a))
                    added = a;

                var version = fe.TryGetProperty("_sVersion", out var verEl) ? verEl.GetString() : null;
                var md5 = fe.TryGetProperty("_sMd5Checksum", out var md5El) ? md5El.GetString() : null;
                var fileId = 0;
                if (fe.TryGetProperty("_idRow", out var idEl) && idEl.TryGetInt32(out var id))
                    fileId = id;

                files.Add(new GbFile(fileId, fileName, downloadUrl, size, added, version, md5));
            }

            if (files.Count == 0)
            {
                detail = "GameBanana mod has no downloadable files";
                return false;
            }
        }
        catch (JsonException ex)
        {
            detail = "Invalid GameBanana JSON: " + ex.Message;
            return false;
        }

        // 1) Dedicated feed file wins (same build as the pack).
        if (!string.IsNullOrWhiteSpace(feedFileJson) &&
            LauncherUpdateManifest.TryParse(feedFileJson, out var feedManifest) &&
            feedManifest != null)
        {
            // First tries zips of the requested product line with the feed's build id, then any
            // product line, so a zip whose name does not match the line can still be used.
            var matched = SelectZipMatchingBuildId(files, preferredVersionLabel, feedManifest.ModBuildId)
                          ?? SelectZipMatchingBuildId(files, null, feedManifest.ModBuildId);

            if (matched is { } gbBuild)
            {
                // A direct package link in the feed is kept; a missing or page-style link is
                // replaced by the matched zip's download URL.
                if (string.IsNullOrWhiteSpace(feedManifest.DownloadUrl) ||
                    !IsDirectPackageDownloadUrl(feedManifest.DownloadUrl))
                    feedManifest.DownloadUrl = gbBuild.DownloadUrl;
                // The GameBanana MD5 is added only when the feed gives no SHA-256.
                if (string.IsNullOrWhiteSpace(feedManifest.Sha256) &&
                    !string.IsNullOrWhiteSpace(gbBuild.Md5))
                    feedManifest.Md5 = gbBuild.Md5.Trim().ToLowerInvariant();
                if ((feedManifest.SizeBytes == null || feedManifest.SizeBytes <= 0) && gbBuild.SizeBytes > 0)
                    feedManifest.SizeBytes = gbBuild.SizeBytes;
            }
            else
            {
                // No zip carries the feed's build, so the highest-build zip on the page is looked
                // up for comparison.
                var latestZip = SelectBestZip(files, preferredVersionLabel)
                                ?? SelectBestZip(files, null);
                if (latestZip is { } newestOnPage)
                {
                    // Example: the feed says build 193 but the best zip is "..._b192.zip". If the
                    // feed also lacks a direct link, the method returns early with no download URL
                    // and a mismatch message. It does not fail, so the mod page can still be
                    // offered.
                    if (TryResolveModBuildId(newestOnPage, out var pageBuild) &&
                        pageBuild != feedManifest.ModBuildId)
                    {
                        if (string.IsNullOrWhiteSpace(feedManifest.DownloadUrl) ||
                            !IsDirectPackageDownloadUrl(feedManifest.DownloadUrl))
                        {
                            feedManifest.DownloadUrl = null;
                            feedManifest.Message =
                                $"Update feed says build {feedManifest.ModBuildId} but the GameBanana zip " +
                                $"is build {pageBuild} ({newestOnPage.FileName}). " +
                                $"Upload a matching BSMSO_2.0_b{feedManifest.ModBuildId}.zip (or fix latest-build.json), " +
                                "then retry — Open page still works.";
                            if (string.IsNullOrWhiteSpace(feedManifest.ReleaseNotesUrl))
                                feedManifest.ReleaseNotesUrl = profileUrl;
                            manifest = feedManifest;
                            return true;
                        }
                    }
                }

                // Fall back to secondary zip if primary link missing.
                if (latestZip is { } z &&
                    (string.IsNullOrWhiteSpace(feedManifest.DownloadUrl) ||
                     !IsDirectPackageDownloadUrl(feedManifest.DownloadUrl)))
                {
                    // Here the feed has no direct link. The page zip's URL, MD5 and size are used
                    // only when that zip has no resolvable build id, since any resolved build here
                    // differs from the feed's.
                    if (!TryResolveModBuildId(z, out _))
                    {
                        feedManifest.DownloadUrl = z.DownloadUrl;
                        if (string.IsNullOrWhiteSpace(feedManifest.Sha256) && !string.IsNullOrWhiteSpace(z.Md5))
                            feedManifest.Md5 = z.Md5.Trim().ToLowerInvariant();
                        if ((feedManifest.SizeBytes == null || feedManifest.SizeBytes <= 0) && z.SizeBytes > 0)
                            feedManifest.SizeBytes = z.SizeBytes;
                    }
                }
                else if (!IsDirectPackageDownloadUrl(feedManifest.DownloadUrl))
                    feedManifest.DownloadUrl = null;
            }

            // Reached on every feed path except the early mismatch return, which sets the release
            // notes URL itself.
            if (string.IsNullOrWhiteSpace(feedManifest.ReleaseNotesUrl))
                feedManifest.ReleaseNotesUrl = profileUrl;

            manifest = feedManifest;
            return true;
        }

        // 2) Infer from the newest .zip on the GameBanana page that matches this product line.
        var best = SelectBestZip(files, preferredVersionLabel);
        if (best == null)
        {
            detail = $"No GameBanana zip matching product {preferredVersionLabel} " +
                     "(upload BSMSO_2.0_bNNN.zip or latest-build.json to the mod page)";
            return false;
        }

        // A zip without a parsable build id cannot be compared with the installed build, so it is
        // reported as an error instead of guessed.
        if (!TryResolveModBuildId(best.Value, out var buildId))
        {
            detail = $"GameBanana file '{best.Value.FileName}' has no build id — name it BSMSO_2.0_b192.zip " +
                     "(or upload latest-build.json)";
            return false;
        }

        var f = best.Value;
        // PackageVersion joins label and build, e.g. label "2.0" and build 192 give "2.0.192".
        // Channel is always "stable" on this path.
        manifest = new LauncherUpdateManifest
        {
            ModBuildId = buildId,
            VersionLabel = preferredVersionLabel,
            PackageVersion = $"{preferredVersionLabel}.{buildId}",
            Channel = "stable",
            DownloadUrl = f.DownloadUrl,
            Md5 = string.IsNullOrWhiteSpace(f.Md5) ? null : f.Md5.Trim().ToLowerInvariant(),
            SizeBytes = f.SizeBytes > 0 ? f.SizeBytes : null,
            ReleaseNotesUrl = profileUrl,
            Message = "A newer BSMSO build is available — use Download & Install on the banner (or replace the zip manually). " +
                      "After restart, the launcher syncs game folders automatically."
        };
        return true;
    }

    /// <summary>
    /// Returns the first file named as an update feed, compared case-insensitively, or null if
    /// there is none.
    /// </summary>
    public static GbFile? FindFeedFile(IEnumerable<GbFile> files)
    {
        foreach (var f in files)
        {
            if (f.FileName.Equals("latest-build.json", StringComparison.OrdinalIgnoreCase) ||
                f.FileName.Equals("bsmso-latest-build.json", StringComparison.OrdinalIgnoreCase))
                return f;
        }
        return null;
    }

    /// <summary>
    /// Applies the same file filtering as TryBuildManifest but without a validity check. Invalid
    /// JSON throws, and a missing or non-array _aFiles yields an empty list.
    /// </summary>
    public static IReadOnlyList<GbFile> ParseFiles(string modApiJson)
    {
        using var doc = JsonDocument.Parse(modApiJson);
        var root = doc.RootElement;
        if (!root.TryGetProperty("_aFiles", out var filesEl) || filesEl.ValueKind != JsonValueKind.Array)
            return Array.Empty<GbFile>();

        var files = new List<GbFile>();
        foreach (var fe in filesEl.EnumerateArray())
        {
            if (fe.TryGetProperty("_bIsArchived", out var archivedEl) &&
                archivedEl.ValueKind == JsonValueKind.True)
                continue;

            var fileName = fe.TryGetProperty("_sFile", out var nameEl) ? nameEl.GetString() : null;
            var downloadUrl = fe.TryGetProperty("_sDownloadUrl", out var urlEl) ? urlEl.GetString() : null;
            if (string.IsNullOrWhiteSpace(fileName) || string.IsNullOrWhiteSpace(downloadUrl))
                continue;

            var size = 0L;
            if (fe.TryGetProperty("_nFilesize", out var sizeEl) && sizeEl.TryGetInt64(out var s))
                size = s;
            var added = 0L;
            if (fe.TryGetProperty("_tsDateAdded", out var addEl) && addEl.TryGetInt64(out var a))
                added = a;
            var version = fe.TryGetProperty("_sVersion", out var verEl) ? verEl.GetString() : null;
            var md5 = fe.TryGetProperty("_sMd5Checksum", out var md5El) ? md5El.GetString() : null;
            var fileId = 0;
            if (fe.TryGetProperty("_idRow", out var idEl) && idEl.TryGetInt32(out var id))
                fileId = id;

            files.Add(new GbFile(fileId, fileName, downloadUrl, size, added, version, md5));
        }

        return files;
    }

    public static GbFile? SelectBestZip(IEnumerable<GbFile> files, string? versionLabel)
    {
        var zips = files.Where(f =>
            f.FileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase));

        // With a label, an empty match set returns null instead of falling back to other lines;
        // passing null considers every zip.
        if (!string.IsNullOrWhiteSpace(versionLabel))
        {
            var matching = zips.Where(f => MatchesProductLine(f, versionLabel)).ToList();
            if (matching.Count == 0)
                return null;
            zips = matching;
        }

        // Zips without a build id rank as build 0, and ties are broken by newest upload. Example:
        // b192 uploaded earlier beats b150 uploaded later.
        return zips
            .OrderByDescending(x => TryResolveModBuildId(x, out var b) ? b : 0)
            .ThenByDescending(x => x.DateAddedUnix)
            .Select(x => (GbFile?)x)
            .FirstOrDefault();
    }

    /// <summary>Resolve the on-page zip that belongs to this latest-build.json install id.</summary>
    public static GbFile? SelectZipMatchingBuildId(
        IEnumerable<GbFile> files,
        string? versionLabel,
        ushort modBuildId)
    {
        // Build 0 means "no build" throughout this class, so it never matches.
        if (modBuildId == 0)
            return null;

        var zips = files.Where(f =>
            f.FileName.EndsWith(".zip", StringComparison.OrdinalIgnoreCase) &&
            TryResolveModBuildId(f, out var b) &&
            b == modBuildId);

        if (!string.IsNullOrWhiteSpace(versionLabel))
        {
            var matching = zips.Where(f => MatchesProductLine(f, versionLabel)).ToList();
            if (matching.Count == 0)
                return null;
            zips = matching;
        }

        // Several uploads with the same build resolve to the newest by date added.
        var newest = zips.OrderByDescending(x => x.DateAddedUnix).ToList();
        return newest.Count > 0 ? newest[0] : null;
    }

    /// <summary>
    /// Matching is heuristic, on file name and version text. For "2.0", names that mention the 1.x
    /// lines are rejected first. Other labels use a plain substring or version-prefix test.
    /// </summary>
    public static bool MatchesProductLine(GbFile file, string versionLabel)
    {
        var label = versionLabel.Trim();
        var name = file.FileName;
        var ver = file.Version ?? "";

        if (label == "2.0")
        {
            // Checked before the positive tests, so a name containing both "2.0" and "1.0" is
            // rejected.
            if (name.Contains("1.1", StringComparison.OrdinalIgnoreCase) ||
                name.Contains("1.0", StringComparison.OrdinalIgnoreCase) ||
                Regex.IsMatch(name, @"bsmso_1[01](?:_|\.|$)", RegexOptions.IgnoreCase))
                return false;
            return name.Contains("2.0", StringComparison.OrdinalIgnoreCase) ||
                   name.Contains("BSMSO_2", StringComparison.OrdinalIgnoreCase) ||
                   Regex.IsMatch(name, @"bsmso_2(?:0)?(?:_|\.|$)", RegexOptions.IgnoreCase) ||
                   ver.StartsWith("2.", StringComparison.OrdinalIgnoreCase) ||
                   ver.Equals("2.0", StringComparison.OrdinalIgnoreCase);
        }

        // A version such as "1.10" also starts with "1.1" and so matches this line.
        if (label == "1.1")
        {
            return name.Contains("1.1", StringComparison.OrdinalIgnoreCase) ||
                   Regex.IsMatch(name, @"bsmso_11(?:_|\.|$)", RegexOptions.IgnoreCase) ||
                   ver.StartsWith("1.1", StringComparison.OrdinalIgnoreCase);
        }

        return name.Contains(label, StringComparison.OrdinalIgnoreCase) ||
               ver.StartsWith(label, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Matches a "b" or "build" token of 2 to 5 digits bounded by start/end or _ - . separators.
    /// "Mod_2.0_b192.zip" gives 192; "Mod_b7.zip" does not match.
    /// </summary>
    private static readonly Regex BuildInName = new(
        @"(?:^|[_\-.])(?:build|b)(\d{2,5})(?:[_\-.]|$)",
        RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

    /// <summary>
    /// Values below 50 are rejected from either source, so version parts like the "0" in "2.0"
    /// never become build ids.
    /// </summary>
    public static bool TryResolveModBuildId(GbFile file, out ushort buildId)
    {
        buildId = 0;
        var m = BuildInName.Match(file.FileName);
        if (m.Success &&
            ushort.TryParse(m.Groups[1].Value, NumberStyles.Integer, CultureInfo.InvariantCulture, out buildId) &&
            buildId >= 50)
            return true;

        // Fallback to the file's version string: "2.0.193" yields 193, while "2.0" yields 0 and is
        // rejected.
        if (!string.IsNullOrWhiteSpace(file.Version))
        {
            var parts = file.Version.Trim().Split('.', StringSplitOptions.RemoveEmptyEntries);
            if (ushort.TryParse(parts[^1], NumberStyles.Integer, CultureInfo.InvariantCulture, out buildId) &&
                buildId >= 50)
                return true;
        }

        return false;
    }

    /// <summary>
    /// One non-archived GameBanana file entry. Size, DateAddedUnix and Id are 0 when the API omits
    /// them or gives non-integers.
    /// </summary>
    public readonly record struct GbFile(
        int Id,
        string FileName,
        string DownloadUrl,
        long SizeBytes,
        long DateAddedUnix,
        string? Version,
        string? Md5);
}
