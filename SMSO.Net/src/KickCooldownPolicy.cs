using System;

namespace SMSO.Net;

/// <summary>
/// Host <c>/kick</c> lockout: a kicked player is excluded from <c>/startrace</c> and
/// caller eligibility until cooldown elapses.
/// </summary>
public static class KickCooldownPolicy
{
    public const int CooldownMs = 60_000;

    /// <summary>Wall time when the cooldown for <paramref name="kickedUtc"/> expires.</summary>
    public static DateTime ExpiresUtc(DateTime kickedUtc, int cooldownMs = CooldownMs) =>
        kickedUtc.AddMilliseconds(cooldownMs < 0 ? 0 : cooldownMs);

    /// <summary>True while <paramref name="nowUtc"/> is still before <paramref name="expiresUtc"/>.</summary>
    public static bool IsActive(DateTime nowUtc, DateTime expiresUtc) =>
        nowUtc < expiresUtc;

    /// <summary>Remaining milliseconds (rounded up), or 0 when expired/no cooldown.</summary>
    public static int RemainingMs(DateTime nowUtc, DateTime expiresUtc)
    {
        double ms = (expiresUtc - nowUtc).TotalMilliseconds;
        if (ms <= 0)
        {
            return 0;
        }

        // Rounded up so any time left shows as at least 1, never 0 while IsActive is still true.
        // For example, 0.2 ms left gives 1.
        return (int)Math.Ceiling(ms);
    }
}
