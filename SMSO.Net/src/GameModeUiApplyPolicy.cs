/*
 * Decides whether an incoming UI sequence number should be applied. Zero always applies and resets
 * the tracked value, while a nonzero number below the last applied one is rejected.
 */
namespace SMSO.Net;

public static class GameModeUiApplyPolicy
{
    public static bool ShouldApply(ushort lastAppliedSeq, ushort incomingSeq, out ushort nextLastSeq)
    {
        if (incomingSeq == 0)
        {
            nextLastSeq = 0;
            return true;
        }

        if (lastAppliedSeq != 0 && incomingSeq < lastAppliedSeq)
        {
            nextLastSeq = lastAppliedSeq;
            return false;
        }

        nextLastSeq = incomingSeq;
        return true;
    }
}
