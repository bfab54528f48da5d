namespace SMSO.Net;

/// <summary>
/// Async mailbox debounce for remote Mario model ids (action 4). Keep in sync with
/// <c>ApplyRemoteModelSlot</c> / <c>RememberArrivedModelIdForQueuedSlot</c> in
/// <c>ManhuntPatch.asm</c>.
/// </summary>
public static class MarioModelIdentityPolicy
{
    /// <summary>
    /// Frames a transient empty mailbox read must persist after a committed remote id before the
    /// DLL clears <c>slotRemoteModelId</c>. Prevents endless ROM-default orange during active
    /// 3D Mario strips when a single Moveset/SARC poll misses a live non-empty id.
    /// </summary>
    public const int RemoteIdCommitFrames = 30;

    /// <summary>
    /// Consecutive all-empty frames while <c>GetP1</c> is still a box body (<c>GetStatus</c> 9) and
    /// the DLL still holds a non-empty <c>heldLocalModelId</c>: Moveset worker publishes after
    /// <c>Model</c> (RefC3-21) unbind the kart model, but the empty id arrives before
    /// <c>Body::Mario</c> swaps on. Clear held so the next terminal-state poll can show box-empty.
    /// Kept this many frames so one glitched read is not enough; retail idle is not pinned.
    /// </summary>
    public const int HeldLocalEmptyClearFrames = 90;

    /// <summary>
    /// Pending-streak frames required before an uncommitted first body may bind
    /// (<see cref="MayBindUncommittedFirstBody"/>).
    /// </summary>
    public const int FirstBodyLiveFrames = 4;

    /// <summary>
    /// Pick the effective local id for action 4/5/7/<c>SetRemotePlayerModelFromQueue</c> when the live
    /// mailbox read disagrees with what the DLL is holding.
    /// </summary>
    public static bool LocalIdShouldUseHeld(bool mailboxEmpty, bool heldEmpty)
    {
        // Falls back to the held id only when the mailbox reads empty and the DLL holds something.
        // A non-empty mailbox read always wins.
        return mailboxEmpty && !heldEmpty;
    }

    /// <summary>
    /// Whether <c>slotRemoteModelId</c> / <c>slotRemoteModelEntry</c> may be rewritten toward
    /// the live id.
    /// </summary>
    public static bool RemoteIdShouldCommit(
        bool committedEmpty,
        bool liveEmpty,
        bool liveEqualsCommitted,
        bool liveEqualsPending,
        byte streak,
        byte threshold)
    {
        // An empty live read never commits, so a missed poll cannot clear the slot through this
        // path.
        if (liveEmpty)
        {
            return false;
        }

        // Live already equals the committed id, so there is nothing to rewrite.
        if (!committedEmpty && liveEqualsCommitted)
        {
            return false;
        }

        // Mid-flight flips hold until the streak reads the new live id.
        if (!liveEqualsPending)
        {
            return false;
        }

        // For example, threshold 30 with streak 29 keeps the old id for one more frame.
        return streak >= threshold;
    }

    /// <summary>
    /// When <c>ModelManager.GetModelDesc(id, version)</c> is null at bind time: fail closed on
    /// the main player. The DLL must restore the three-model fallback trio from the committed id
    /// (or keep it when empty), never point at an unknown pack.
    /// </summary>
    public static bool MustFailClosedOnEmptyLiveWithoutCommit => true;

    /// <summary>
    /// While the co-racer desire is empty and the remote is still connected, a custom
    /// remote id that is still committed/held must stay on the custom pool rather than
    /// snapping to ROM-default orange.
    /// </summary>
    public static bool MustKeepCustomPoolOnEmptyDesire(bool desireEmpty, bool remoteConnected) =>
        desireEmpty && remoteConnected;

    /// <summary>
    /// A coalesced reapply that was not accepted defers the remembered id.
    /// </summary>
    public static bool MustDeferRememberedIdOnCoalescedReapply(bool reapplyAccepted) =>
        !reapplyAccepted;

    /// <summary>
    /// Whether a first body may bind before any commit: always with a commit, otherwise only
    /// once the pack is ready and the pending streak reached <see cref="FirstBodyLiveFrames"/>.
    /// </summary>
    public static bool MayBindUncommittedFirstBody(
        bool hasCommit,
        bool packReady,
        bool matchesViewerPack,
        int pendingStreak)
    {
        if (hasCommit)
        {
            return true;
        }

        // For example, a streak of 3 waits one more frame even with the pack ready.
        return packReady && pendingStreak >= FirstBodyLiveFrames;
    }
}
