namespace SMSO.Net.Protocol;

/// <summary>A player's emulator presence.</summary>
public enum DolphinState : byte
{
    None = 0,
    Active = 1,
}
