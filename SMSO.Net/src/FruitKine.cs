namespace SunshineMultiplayer.Client.Core;

/// <summary>Kine fields of a carried fruit: its enc and the pickup flags.</summary>
public struct FruitKine
{
    public byte Enc;
    public byte Flags;
}
