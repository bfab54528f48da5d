namespace SMSO.Net;

/// <summary>
/// Whether a build installs Kitchen/Biotech/Flood overlay weight.
/// OFF = neutral timeline (RC3 / vanilla-only graph), no injected custom rooms.
/// </summary>
public static class CustomStageInstallPolicy
{
    /// <summary>ON: Randomizer installs the custom stage overlays.</summary>
    public static bool InstallOnRandomizer => true;

    /// <summary>Workspace Randomizer shell share the same toggle.</summary>
    /// <param name="isRandomizerWorkspace">True when the caller is RandomizerWorkspace.</param>
    public static bool InstallOnWorkspace(bool isRandomizerWorkspace)
        => !isRandomizerWorkspace || InstallOnRandomizer;
}
