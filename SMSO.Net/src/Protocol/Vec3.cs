namespace SMSO.Net.Protocol;

/// <summary>Wire position or direction in game units.</summary>
public struct Vec3
{
    public float X;
    public float Y;
    public float Z;
}
