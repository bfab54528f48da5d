namespace SMSO.Net;

/// <summary>Reads the Blooper surf from a snapshot.</summary>
public static class BlooperSurfPolicy
{
    /// <summary>Action word of the Blooper surfing state.</summary>
    public const uint SurfAction = 0x0281089Au;

    /// <summary>True when the action word (<c>actionId | actionIdHi &lt;&lt; 16</c>) is the surfing state.</summary>
    public static bool SnapshotIsSurfing(ushort actionId, ushort actionIdHi, ushort vfxFlags)
        => (uint)(actionId | actionIdHi << 16) == SurfAction;
}
