/*
 * Holds one game variant's compatibility settings: which boot IDs and modules identify it, which
 * runtime files it needs, and which sync features are allowed. CollectibleBridgeFlagMask turns the
 * per-collectible allow switches into a single BridgeFlags value.
 */
namespace SMSO.Net;

/// <summary>
/// When no condition is passed, the file is checked only under WhenGameRootExists.
/// </summary>
public sealed record RequiredRuntimeFile(
    string RelativePath,
    string MissingIssue,
    RuntimeFileProbeCondition Condition = RuntimeFileProbeCondition.WhenGameRootExists);

public sealed class GameCompatProfile
{
    public required GameProfileId Id { get; init; }
    public required string DisplayName { get; init; }
    public required string ShortName { get; init; }
    public required IReadOnlyList<string> BootGameIds { get; init; }
    public required string? BseRegisteredModuleName { get; init; }
    public required IReadOnlyList<string> IdentityModModules { get; init; }
    public required IReadOnlyList<string> BlockingModModules { get; init; }
    public required IReadOnlyList<string> OptionalModModules { get; init; }
    public required IReadOnlyList<RequiredRuntimeFile> RequiredRuntimeFiles { get; init; }
    public required string? VersionProbeModuleFile { get; init; }
    public required string? VersionProbeModuleName { get; init; }
    public required bool PatchGameIdentityOnLaunch { get; init; }
    public required bool AllowFlagSync { get; init; }
    public required bool AllowShineSync { get; init; }
    public required bool AllowBlueCoinSync { get; init; }
    public required bool AllowStoryFlagSync { get; init; }
    /// <summary>
    /// This is not required, so it defaults to false. It only matters when AllowStoryFlagSync is
    /// false.
    /// </summary>
    public bool AllowPlazaHubFlagSync { get; init; }
    public required bool AllowObjectSync { get; init; }
    public required bool AllowProgressSync { get; init; }
    public required string? CollectibleSyncOffReason { get; init; }
    public required bool ValidateWarpsAgainstCatalog { get; init; }
    public required bool NormalizeEpisodesAgainstVanillaTables { get; init; }
    public required int MaxShineCount { get; init; }
    public required string LevelCatalogFileName { get; init; }
    /// <summary>
    /// This is not required and defaults to false when left out of an initializer.
    /// </summary>
    public bool DisableConflictingMarioPacks { get; init; }

    /// <summary>
    /// Only the flag, object and progress switches count here. The shine, blue coin and story
    /// switches do not affect this result.
    /// </summary>
    public bool AllowsCollectibleSync =>
        AllowFlagSync && AllowObjectSync && AllowProgressSync;

    /// <summary>
    /// Story sync takes precedence over plaza hub sync. With both on, as in the randomizer profile,
    /// the mask is Shine|BlueCoin|Event|Story|Mission|Secret. With story off and plaza on, only
    /// Event|Story are added.
    /// </summary>
    public BridgeFlags CollectibleBridgeFlagMask
    {
        get
        {
            var mask = BridgeFlags.None;
            if (AllowShineSync)
                mask |= BridgeFlags.SyncShine;
            if (AllowBlueCoinSync)
                mask |= BridgeFlags.SyncBlueCoin;
            if (AllowStoryFlagSync)
                mask |= BridgeFlags.SyncEvent
                       | BridgeFlags.SyncStory
                       | BridgeFlags.SyncMission
                       | BridgeFlags.SyncSecret;
            else if (AllowPlazaHubFlagSync)
                mask |= BridgeFlags.SyncEvent | BridgeFlags.SyncStory;
            return mask;
        }
    }
}
