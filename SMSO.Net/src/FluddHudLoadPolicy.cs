namespace SMSO.Net;

/// <summary>
/// HUD / tank remount policy after intro-skip and after FLUDD presence is
/// restored.
/// </summary>
public static class FluddHudLoadPolicy
{
    /// <summary>
    /// Camera mode that defers the tank appear.
    /// </summary>
    public const uint BckReproduceDemoCameraMode = 73u;

    /// <summary>
    /// Console HUD bits unhidden at attach: 1 = nozzle icons, 2 = water gauge
    /// gfx, 8 = fluddTank.
    /// </summary>
    public const ushort ConsolePerformUnhideMask = 0x0001 | 0x0002 | 0x0008;

    /// <summary>Pause / title option map area id.</summary>
    public const byte OptionMapAreaId = 0x0F;

    /// <summary>
    /// True when the tank appear must wait (director below normal, simple
    /// demo camera or the demo camera mode).
    /// </summary>
    public static bool ShouldDeferTankAppear(
        bool directorBelowNormal,
        bool simpleDemoCamera,
        uint cameraMode) =>
        directorBelowNormal || simpleDemoCamera ||
        cameraMode == BckReproduceDemoCameraMode;

    /// <summary>
    /// Option map 0x0F never gets the console unhidden.
    /// </summary>
    public static bool ShouldUnhideConsoleAfterIntroSkip(bool skippedIntro, bool optionMap) =>
        skippedIntro && !optionMap;

    /// <summary>
    /// Remount the miss-life card after intro-skip only when the miss reload
    /// flag is set.
    /// </summary>
    public static bool ShouldRemountMissLifeCardAfterIntroSkip(bool missReloadFlag) =>
        missReloadFlag;

    /// <summary>
    /// Re-attach board HUD after intro-skip, outside option maps and miss reloads.
    /// </summary>
    public static bool ShouldRemountBootHudAfterIntroSkip(
        bool skippedIntro,
        bool skipComplete,
        bool missReloadFlag,
        bool optionMap) =>
        skippedIntro && skipComplete && !missReloadFlag && !optionMap;

    /// <summary>
    /// This builds on the boot-HUD remount decision; a rising tank, a raised water card or a
    /// deferral blocks it.
    /// </summary>
    public static bool ShouldRemountTankAfterIntroSkip(
        bool remountBootHud,
        bool hasFludd,
        bool tankRising,
        bool waterCardUp,
        bool deferTank) =>
        remountBootHud && hasFludd && !tankRising && !waterCardUp && !deferTank;

    /// <summary>
    /// This is the same gate without intro-skip. A camera demo latch takes the place of the
    /// boot-HUD requirement.
    /// </summary>
    public static bool ShouldAppearTankAfterPresenceRestore(
        bool hasFludd,
        bool tankRising,
        bool waterCardUp,
        bool cameraDemoLatch,
        bool deferTank) =>
        hasFludd && !tankRising && !waterCardUp && !cameraDemoLatch && !deferTank;
}
