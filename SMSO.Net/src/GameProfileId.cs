namespace SMSO.Net;

/// <summary>Game profile id; the Manhunt family has no registered profile.</summary>
public enum GameProfileId : ushort
{
    VanillaSms = 0,
    MarioEclipse,
    SmsRandomizer,
    MarioSunset,
    MarioTropicalFreeze,
    Manhunt,
    EclipseManhunt,
    ManhuntLite,
    EclipseManhuntLite,
}
