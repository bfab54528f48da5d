namespace SMSO.Net;

/// <summary>Reads the Yoshi ride from a snapshot.</summary>
public static class YoshiSnapshotCodec
{
    /// <summary>Nozzle id the water gun reports while the host rides Yoshi.</summary>
    public const byte YoshiNozzleId = 3;

    /// <summary>Vfx bit set while Yoshi is in the host's hands.</summary>
    public const ushort VfxOnYoshi = 0x0020;

    /// <summary>True when the nozzle id or the vfx bit shows the host riding Yoshi.</summary>
    public static bool SnapshotHostOnYoshi(byte nozzleId, ushort vfxFlags)
        => nozzleId == YoshiNozzleId || (vfxFlags & VfxOnYoshi) != 0;
}
