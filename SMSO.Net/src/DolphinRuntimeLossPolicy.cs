namespace SMSO.Net;

/// <summary>
/// Dolphin stop / pending-flush epoch decisions for generation-locked BBA RAM writes.
/// Mirrors patch/apply/DolphinRuntimeLossPolicy.hpp (C++ host).
/// </summary>
public static class DolphinRuntimeLossPolicy
{
    /// <summary>True when writeConnectedBool must re-write because stop/full-arm invalidated during acquire.</summary>
    public static bool MustRewriteAfterPendingFlushRace(
        bool sessionConnected,
        bool writtenConnectedFlag,
        int epochBeforeWrite,
        int epochAfterWrite)
    {
        // A changed epoch means a stop or full arm ran during the write, so the flag is rewritten
        // even if the written value matched.
        if (epochBeforeWrite != epochAfterWrite)
            return true;
        // With the epoch unchanged, a rewrite is needed only when the written flag differs from
        // the current session state.
        return sessionConnected != writtenConnectedFlag;
    }

    /// <summary>True on Dolphin stop/reset: drop in-flight mail before touching RAM.</summary>
    public static bool MustCancelPendingConnectionWriteOnDolphinStop() => true;

    /// <summary>True on Dolphin stop: fail outstanding mail coroutines so next mail generation is clean.</summary>
    public static bool MustSuspendMailboxSessionOnDolphinStop() => true;
}
