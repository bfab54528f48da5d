namespace SMSO.Net;

/// <summary>Background collision types that the water rules read.</summary>
public static class BgCollisionTypes
{
    /// <summary>Retail pool water.</summary>
    public const ushort PoolWater = 9;

    /// <summary>Eclipse thin Think water surface.</summary>
    public const ushort ThinkWaterSurface = 0x212;

    public static bool IsThinkWaterSurface(ushort type) => type == ThinkWaterSurface;

    public static bool IsPoolWater(ushort type) => type == PoolWater;
}
