namespace SMSO.Net;

/// <summary>
/// RC6.27: Custom-stage Source SZS load gates (see CustomStageLoadPolicy.hpp).
/// </summary>
public static class CustomStageLoadPolicy
{
    public const string SceneBinPath = "scene/map/scene.bin";
    public const string MapBmdPath = "scene/map/map/map.bmd";
    public const string MapColPath = "scene/map/map.col";

    /// <summary>Kitchen uncompressed size: 5,565,216 B (RC6.29).</summary>
    public const uint KitchenUncompressedBytes = 5565216u;

    /// <summary>RC6.27: clear parked remote heap when leaving tag stage (walk/crash fix).</summary>
    public static bool ShouldRecycleRemotesOnCustomStageExit => true;

    /// <summary>Re-apply parked stage heaps on every warp (plaza-hub fix).</summary>
    public static bool ShouldReapplyParkedStageHeapEveryLoad => true;

    /// <summary>Skip setupObjects when scene.bin is absent for this custom slot.</summary>
    public static bool ShouldSkipSetupObjectsIfSceneMissing => true;

    /// <summary>Guard null anmFileNames rows during Source animation init.</summary>
    public static bool ShouldGuardNullAnmFileNames => true;

    /// <summary>Verify on-disk SZS before custom warp (RC6.28).</summary>
    public static bool ShouldVerifySceneLayoutBeforeWarp => true;

    /// <summary>True when the archive carries the retail Source layout at <c>scene/map/*</c>.</summary>
    public static bool ArchiveHasRetailMapLayout(System.Collections.Generic.IEnumerable<string> rarcPaths)
    {
        // Paths are normalized and compared case-insensitively, so "\Scene\Map\scene.bin" matches
        // SceneBinPath.
        var set = new System.Collections.Generic.HashSet<string>(
            rarcPaths.Select(NormalizeRarcPath),
            System.StringComparer.OrdinalIgnoreCase);
        // All three files are required; if any one is missing the result is false.
        return Has(set, SceneBinPath) && Has(set, MapBmdPath) && Has(set, MapColPath);
    }

    private static bool Has(System.Collections.Generic.HashSet<string> set, string rootedPath)
    {
        if (set.Contains(rootedPath))
            return true;
        // A path without the leading "scene/" also matches, e.g. "map/map.col" satisfies
        // MapColPath.
        if (rootedPath.StartsWith("scene/", System.StringComparison.OrdinalIgnoreCase))
            return set.Contains(rootedPath["scene/".Length..]);
        return false;
    }

    /// <summary>
    /// Null becomes empty, backslashes become slashes, and leading and trailing slashes are
    /// stripped.
    /// </summary>
    public static string NormalizeRarcPath(string path)
        => (path ?? string.Empty).Replace('\\', '/').Trim('/');
}
