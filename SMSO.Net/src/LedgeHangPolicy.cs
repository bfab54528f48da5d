namespace SMSO.Net;

/// <summary>
/// Physics-locked ledge (hang) action-timer rules.
/// </summary>
public static class LedgeHangPolicy
{
    /// <summary>Sentinel when the action timer is stuck.</summary>
    public const short InfiniteHangThreshold = 32767;

    /// <summary>Usual physics lock/unlock value (0x28).</summary>
    public const ushort ClimbUnlockTimer = 40;

    /// <summary>NTSC-U physState action timer store word.</summary>
    public const uint HangTimerStoreAddrNtscU = 0x8026078Cu;

    public const uint HangTimerStoreWord = 0xB0150086u;
    public const uint HangTimerNopWord = 0x60000000u;

    /// <summary>The timer increment is never Nopped.</summary>
    public static bool NopHangTimerIncrement => false;

    /// <summary>Hang fence Nop is forbidden — the timer must keep incrementing.</summary>
    public static bool AllowHangFenceNopGecko(GameProfileId id) => NopHangTimerIncrement;

    /// <summary>
    /// Pins only above the climb value; 40 itself and anything lower pass through unchanged.
    /// </summary>
    public static bool ShouldPinHangTimer(ushort actionTimer) =>
        actionTimer > ClimbUnlockTimer;

    /// <summary>
    /// Clamps any timer above 40 down to 40, so 300 becomes 40 and 12 stays 12.
    /// </summary>
    public static ushort PinnedHangTimer(ushort actionTimer)
    {
        if (!ShouldPinHangTimer(actionTimer))
            return actionTimer;
        return ClimbUnlockTimer;
    }

    /// <summary>
    /// Window includes 40 and excludes rapidTime, so it is empty whenever rapidTime is 40 or less.
    /// </summary>
    public static bool HangTimerAllowsShimmy(ushort actionTimer, short rapidTime) =>
        actionTimer >= ClimbUnlockTimer && actionTimer < rapidTime;
}
