namespace SMSO.Net.Protocol;

/// <summary>Round state bits of the game mode mailbox.</summary>
[Flags]
public enum GameModeFlags : byte
{
    None = 0,
    GraceActive = 1 << 0,
    TagActive = 1 << 1,
    RoundComplete = 1 << 2,
}
