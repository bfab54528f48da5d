namespace SMSO.Net;

/// <summary>
/// Entry policy for FLUDD pack models on clone slots: the pack is drawn
/// only while the live <c>subState</c> draw bit is set and the body is
/// ready.
/// </summary>
public static class FluddPackEntryPolicy
{
    /// <summary>
    /// Offset of Mario's <c>subState</c>; <see cref="ShouldEntry" /> keys off
    /// <see cref="SubStateDrawBit" />.
    /// </summary>
    public const int MarioSubStateOffset = 276;

    /// <summary>
    /// Only bit value 2 of subState, read at offset 276, decides drawing.
    /// </summary>
    public const ushort SubStateDrawBit = 2;

    public const uint WaterGunPerformNtscU = 0x8026971C;

    public const uint FluddModelOffset = 7380;

    public const uint NozzleMActorOffset = 896;

    public const ushort FluddMirrorActorInitFlags = 4;

    /// <summary>
    /// Draw while <c>subState &amp; 2</c> is set and the body is visible.
    /// </summary>
    public static bool ShouldEntry(ushort subState, bool isInvisible) =>
        (subState & SubStateDrawBit) != 0 && !isInvisible;

    /// <summary>
    /// Busy while a local rebuild or shadow body actors are pending, or while
    /// a custom pack is not ready for a body that is not already drawing.
    /// </summary>
    public static bool IsLoadRebuildWindow(
        bool localRebuildBusy,
        bool customPackNotBodyReady,
        bool shadowBodyActorsPending,
        bool bodyAlreadyDrawing = false) =>
        localRebuildBusy || shadowBodyActorsPending ||
        (customPackNotBodyReady && !bodyAlreadyDrawing);

    /// <summary>
    /// A pack is submitted only after the body model exists and outside a load or rebuild window.
    /// </summary>
    public static bool ShouldSubmitPackAfterBody(
        bool shouldEntry,
        bool bodyModelPresent,
        bool loadRebuildWindow) =>
        shouldEntry && bodyModelPresent && !loadRebuildWindow;

    /// <summary>
    /// This is the exact negation of submit, so each frame either submits or defers, never both.
    /// </summary>
    public static bool ShouldDeferPackEntry(
        bool shouldEntry,
        bool bodyModelPresent,
        bool loadRebuildWindow) =>
        !ShouldSubmitPackAfterBody(shouldEntry, bodyModelPresent, loadRebuildWindow);

    /// <summary>
    /// Slots without a custom pack never block drawing.
    /// </summary>
    public static bool CustomPackNotBodyReady(
        bool slotHasCustomPack, bool appliedPackReadyForBody) =>
        slotHasCustomPack && !appliedPackReadyForBody;
}
