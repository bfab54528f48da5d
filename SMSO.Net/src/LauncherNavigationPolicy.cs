namespace SMSO.Net;

/// <summary>
/// UI routing after Dolphin closes: the operator surface should land on the runtime tab
/// so status toast / toggles are visible.
/// </summary>
public static class LauncherNavigationPolicy
{
    /// <summary>Select Play tab when Dolphin closes.</summary>
    public static bool ShouldSelectPlayTabOnDolphinClosed() => true;
}
