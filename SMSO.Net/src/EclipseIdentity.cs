namespace SMSO.Net;

/// <summary>
/// Boot id, module path and limits of the Super Mario Eclipse module.
/// </summary>
public static class EclipseIdentity
{
    public const string DisplayName = "Super Mario Eclipse";

    public const string BootGameId = "SMEE01";

    /// <summary>Module path below the game root.</summary>
    public const string RelativeModulePath = GameCompatRegistry.ModulesFolder + "/SuperMarioEclipse.kxe";

    public const int MaxShines = EclipseCollectibleMaps.MaxShineCount;
}
