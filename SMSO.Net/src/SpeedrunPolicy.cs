namespace SMSO.Net;

/// <summary>Start countdown and player freeze rules shared by Speedrun and Manhunt.</summary>
public static class SpeedrunPolicy
{
    /// <summary>Grace active, tag not yet active, round not complete.</summary>
    public static bool IsStartCountdown(bool graceActive, bool tagActive, bool roundComplete)
        => graceActive && !tagActive && !roundComplete;

    public static bool IsStartCountdown(GameModeFlags flags)
        => IsStartCountdown(
            (flags & GameModeFlags.GraceActive) != 0,
            (flags & GameModeFlags.TagActive) != 0,
            (flags & GameModeFlags.RoundComplete) != 0);

    /// <summary>Start countdown with time left.</summary>
    public static bool IsCountingDown(GameModeFlags flags, ushort remainingMs)
        => IsStartCountdown(flags) && remainingMs > 0;

    /// <summary>Start countdown with no time left: waiting for the Peach intro.</summary>
    public static bool IsAwaitingPeachIntro(GameModeFlags flags, ushort remainingMs)
        => IsStartCountdown(flags) && remainingMs == 0;

    /// <summary>Countdown on a playable stage while not dying or talking.</summary>
    public static bool ShouldFreezePlayers(bool countdown, bool stagePlayable, bool dying, bool talking)
        => countdown && stagePlayable && !dying && !talking;

    /// <summary>Awaiting the intro and the intro done, on a playable stage, not talking or dying.</summary>
    public static bool ShouldFreezeAfterPeachIntro(bool awaitingPeach, bool peachDone, bool talking, bool stagePlayable, bool dying)
        => awaitingPeach && peachDone && stagePlayable && !talking && !dying;
}
