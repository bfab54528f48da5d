/*
 * Defines five fixed compatibility profiles and looks them up by numeric id, boot game ID, short
 * name or parsed text. Every lookup scans All in order and returns the first match, so the list
 * order decides ties. GetByIdOrDefault is the only lookup that never returns null; it falls back
 * to Vanilla.
 */
namespace SMSO.Net;

public static class GameCompatRegistry
{
    /// <summary>Folder below the game root that holds the module files.</summary>
    public const string ModulesFolder = "Modules";

    /// <summary>
    /// This is the only profile with two boot IDs, the only one that patches game identity on
    /// launch, and the only one with empty module lists.
    /// </summary>
    public static GameCompatProfile Vanilla { get; } = new()
    {
        Id = GameProfileId.VanillaSms,
        DisplayName = VanillaSmsIdentity.DisplayName,
        ShortName = "vanilla",
        BootGameIds = ["GMSE01", "GMSE90"],
        BseRegisteredModuleName = null,
        IdentityModModules = [],
        BlockingModModules = [],
        OptionalModModules = [],
        RequiredRuntimeFiles = [],
        VersionProbeModuleFile = null,
        VersionProbeModuleName = null,
        PatchGameIdentityOnLaunch = true,
        AllowFlagSync = true,
        AllowShineSync = true,
        AllowBlueCoinSync = true,
        AllowStoryFlagSync = true,
        AllowObjectSync = true,
        AllowProgressSync = true,
        CollectibleSyncOffReason = null,
        ValidateWarpsAgainstCatalog = true,
        NormalizeEpisodesAgainstVanillaTables = true,
        MaxShineCount = VanillaSmsIdentity.MaxShines,
        LevelCatalogFileName = "levels.ntsc-u.json",
        DisableConflictingMarioPacks = false,
    };

    /// <summary>
    /// The same module file appears as both an identity module and a blocking module. Episode
    /// normalization against vanilla tables is off here.
    /// </summary>
    public static GameCompatProfile MarioEclipse { get; } = new()
    {
        Id = GameProfileId.MarioEclipse,
        DisplayName = EclipseIdentity.DisplayName,
        ShortName = "eclipse",
        BootGameIds = [EclipseIdentity.BootGameId],
        BseRegisteredModuleName = "Super Mario Eclipse",
        IdentityModModules = ["SuperMarioEclipse.kxe"],
        BlockingModModules = ["SuperMarioEclipse.kxe"],
        OptionalModModules = [],
        RequiredRuntimeFiles = [],
        VersionProbeModuleFile = EclipseIdentity.RelativeModulePath,
        VersionProbeModuleName = EclipseIdentity.DisplayName,
        PatchGameIdentityOnLaunch = false,
        AllowFlagSync = true,
        AllowShineSync = true,
        AllowBlueCoinSync = true,
        AllowStoryFlagSync = true,
        AllowObjectSync = true,
        AllowProgressSync = true,
        CollectibleSyncOffReason = null,
        ValidateWarpsAgainstCatalog = true,
        NormalizeEpisodesAgainstVanillaTables = false,
        MaxShineCount = EclipseIdentity.MaxShines,
        LevelCatalogFileName = "levels.eclipse.json",
        DisableConflictingMarioPacks = false,
    };

    /// <summary>
    /// This profile reuses the vanilla shine maximum and level catalog. Its BSE name is the first
    /// entry of the randomizer's name list. It sets AllowPlazaHubFlagSync, but because story sync
    /// is also on, that setting does not change the mask.
    /// </summary>
    public static GameCompatProfile SmsRandomizer { get; } = new()
    {
        Id = GameProfileId.SmsRandomizer,
        DisplayName = RandomizerIdentity.DisplayName,
        ShortName = RandomizerIdentity.ShortName,
        BootGameIds = [RandomizerIdentity.BootGameId],
        BseRegisteredModuleName = RandomizerIdentity.BseRegisteredModuleNames[0],
        IdentityModModules = [],
        BlockingModModules = [],
        OptionalModModules = RandomizerIdentity.CandidateModuleFileNames,
        RequiredRuntimeFiles = [],
        VersionProbeModuleFile = null,
        VersionProbeModuleName = null,
        PatchGameIdentityOnLaunch = false,
        AllowFlagSync = true,
        AllowShineSync = true,
        AllowBlueCoinSync = true,
        AllowStoryFlagSync = true,
        AllowPlazaHubFlagSync = true,
        AllowObjectSync = true,
        AllowProgressSync = true,
        CollectibleSyncOffReason = null,
        ValidateWarpsAgainstCatalog = true,
        NormalizeEpisodesAgainstVanillaTables = false,
        MaxShineCount = VanillaSmsIdentity.MaxShines,
        LevelCatalogFileName = "levels.ntsc-u.json",
        DisableConflictingMarioPacks = false,
    };

    /// <summary>
    /// The version probe matches on the BSE registered name rather than on the display name.
    /// </summary>
    public static GameCompatProfile MarioSunset { get; } = new()
    {
        Id = GameProfileId.MarioSunset,
        DisplayName = SunsetIdentity.DisplayName,
        ShortName = SunsetIdentity.ShortName,
        BootGameIds = [SunsetIdentity.BootGameId],
        BseRegisteredModuleName = SunsetIdentity.BseRegisteredModuleName,
        IdentityModModules = [SunsetIdentity.IdentityModuleFileName],
        BlockingModModules = [],
        OptionalModModules = SunsetIdentity.CandidateModuleFileNames,
        RequiredRuntimeFiles = [],
        VersionProbeModuleFile = SunsetIdentity.RelativeModulePath,
        VersionProbeModuleName = SunsetIdentity.BseRegisteredModuleName,
        PatchGameIdentityOnLaunch = false,
        AllowFlagSync = true,
        AllowShineSync = true,
        AllowBlueCoinSync = true,
        AllowStoryFlagSync = true,
        AllowObjectSync = true,
        AllowProgressSync = true,
        CollectibleSyncOffReason = null,
        ValidateWarpsAgainstCatalog = true,
        NormalizeEpisodesAgainstVanillaTables = true,
        MaxShineCount = SunsetIdentity.MaxShines,
        LevelCatalogFileName = "levels.sunset.json",
        DisableConflictingMarioPacks = false,
    };

    public static GameCompatProfile MarioTropicalFreeze { get; } = new()
    {
        Id = GameProfileId.MarioTropicalFreeze,
        DisplayName = TropicalFreezeIdentity.DisplayName,
        ShortName = TropicalFreezeIdentity.ShortName,
        BootGameIds = [TropicalFreezeIdentity.BootGameId],
        BseRegisteredModuleName = TropicalFreezeIdentity.BseRegisteredModuleName,
        IdentityModModules = [TropicalFreezeIdentity.IdentityModuleFileName],
        BlockingModModules = [],
        OptionalModModules = TropicalFreezeIdentity.CandidateModuleFileNames,
        RequiredRuntimeFiles = [],
        VersionProbeModuleFile = TropicalFreezeIdentity.RelativeModulePath,
        VersionProbeModuleName = TropicalFreezeIdentity.BseRegisteredModuleName,
        PatchGameIdentityOnLaunch = false,
        AllowFlagSync = true,
        AllowShineSync = true,
        AllowBlueCoinSync = true,
        AllowStoryFlagSync = true,
        AllowObjectSync = true,
        AllowProgressSync = true,
        CollectibleSyncOffReason = null,
        ValidateWarpsAgainstCatalog = true,
        NormalizeEpisodesAgainstVanillaTables = true,
        MaxShineCount = TropicalFreezeIdentity.MaxShines,
        LevelCatalogFileName = "levels.tropicalfreeze.json",
        DisableConflictingMarioPacks = false,
    };

    /// <summary>
    /// Static initializers run in textual order. All must stay below the five profiles, or it would
    /// capture null entries.
    /// </summary>
    public static IReadOnlyList<GameCompatProfile> All { get; } =
    [
        Vanilla,
        MarioEclipse,
        SmsRandomizer,
        MarioSunset,
        MarioTropicalFreeze,
    ];

    /// <summary>
    /// Returns null when no profile in All has this id.
    /// </summary>
    public static GameCompatProfile? TryGetById(GameProfileId id)
    {
        foreach (var profile in All)
        {
            if (profile.Id == id)
                return profile;
        }

        return null;
    }

    /// <summary>
    /// Any ushort is cast without a range check. A value that matches no profile's Id, such as 99,
    /// returns Vanilla.
    /// </summary>
    public static GameCompatProfile GetByIdOrDefault(ushort id)
    {
        return TryGetById((GameProfileId)id) ?? Vanilla;
    }

    /// <summary>
    /// Matching is exact and case-sensitive, so "gmse01" finds nothing. "GMSE90" resolves to
    /// Vanilla through its second boot ID.
    /// </summary>
    public static GameCompatProfile? FindByBootGameId(string? gameId)
    {
        if (string.IsNullOrWhiteSpace(gameId))
            return null;

        foreach (var profile in All)
        {
            foreach (var bootGameId in profile.BootGameIds)
            {
                if (string.Equals(bootGameId, gameId, StringComparison.Ordinal))
                    return profile;
            }
        }

        return null;
    }

    /// <summary>
    /// The input is trimmed and compared without regard to case, so " Eclipse " matches the
    /// "eclipse" profile.
    /// </summary>
    public static GameCompatProfile? FindByShortName(string? shortName)
    {
        if (string.IsNullOrWhiteSpace(shortName))
            return null;

        foreach (var profile in All)
        {
            if (string.Equals(profile.ShortName, shortName.Trim(), StringComparison.OrdinalIgnoreCase))
                return profile;
        }

        return null;
    }

    /// <summary>
    /// The short-name fallback runs only when id parsing fails. If parsing succeeds but no profile
    /// has that id, the result is null and no short-name lookup is tried.
    /// </summary>
    public static GameCompatProfile? TryParse(string? value)
    {
        if (!GameProfileIds.TryParse(value, out var profileId))
            return FindByShortName(value);

        return TryGetById(profileId);
    }
}
