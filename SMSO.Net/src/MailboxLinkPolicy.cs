namespace SMSO.Net;

/// <summary>Pure rules for mailbox process/map discovery (unit-testable without Dolphin).</summary>
public static class MailboxLinkPolicy
{
    public const int FastRetryMs = 50;
    public const int BackgroundScanCooldownMs = 250;

    /// <summary>Fixed guest bases of dedicated MEM1 regions.</summary>
    public static readonly uint[] DedicatedMem1GuestBases =
    {
        0x8000_0000u,
        0x8280_0000u,
        0x8300_0000u
    };

    /// <summary>Keep last find on reset — Dolphin reopens at the same address between boots.</summary>
    public static bool KeepLastHostAcrossInvalidate => true;

    /// <summary>Quick retry while the last host may still be stale after map reopen.</summary>
    public static bool ShouldRetryBackgroundScan(DateTime lastScanStartUtc, DateTime nowUtc, bool scanRunning)
    {
        if (scanRunning)
            return false;
        // MinValue means no scan has started yet, so scan at once.
        if (lastScanStartUtc == DateTime.MinValue)
            return true;
        // With the 250 ms cooldown, a scan started at t=0 allows the next one from t=250.
        return (nowUtc - lastScanStartUtc).TotalMilliseconds >= BackgroundScanCooldownMs;
    }

    /// <summary>Cheap probe before abandoning the cached host address.</summary>
    public static bool ShouldProbeLastHost(nuint lastHost) => lastHost != nuint.Zero;

    public static bool TryDedicatedGuestOffset(uint regionGuestBase, uint mailboxGuest, ulong regionSize, out ulong offset)
    {
        offset = 0;
        // A mailbox below the base cannot lie in the region; offset stays 0.
        if (mailboxGuest < regionGuestBase)
            return false;
        offset = mailboxGuest - regionGuestBase;
        // All 12 bytes must fit: base 0x80000000 with mailbox 0x80000010 needs size 28 or more.
        return offset + 12ul <= regionSize;
    }
}
