namespace SMSO.Net;

/// <summary>
/// Attachment scale policy for FLUDD packs: a sane pack scale (between
/// 0.01 and 4) is used as-is, otherwise the retail scale of 1.0.
/// </summary>
public static class FluddAttachScalePolicy
{
    public const float RetailScale = 1.0f;

    /// <summary>
    /// Both bounds are exclusive: 0.01, 4 and NaN all fall back to 1.0.
    /// </summary>
    public static float ScaleForSlot(byte slot, byte localSlot, float packScale) =>
        packScale is > 0.01f and < 4f ? packScale : RetailScale;

    /// <summary>
    /// Always true: remote live swaps always re-apply the pack scale.
    /// </summary>
    public static bool ShouldApplyPackScaleOnRemoteLiveSwap => true;

    /// <summary>
    /// Refresh a remote pack scale when the body identity changed, outside
    /// a live mid-stage session, or while no scale is resolved yet.
    /// </summary>
    public static bool ShouldRefreshRemotePackScale(
        bool midStageLive,
        bool scaleAlreadyResolved,
        bool bodyIdentityChanged = false) =>
        bodyIdentityChanged || !midStageLive || !scaleAlreadyResolved;

    /// <summary>
    /// Remote puppets without an applied pack do not keep a sticky
    /// retail-fallback scale.
    /// </summary>
    public static bool ShouldStickyResolveRemoteRetailFallback => false;
}
