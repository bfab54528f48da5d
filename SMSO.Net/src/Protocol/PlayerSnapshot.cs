namespace SMSO.Net.Protocol;

/// <summary>One player's state as it travels on the wire.</summary>
public struct PlayerSnapshot
{
    /// <summary>Low half of the action word.</summary>
    public ushort ActionId;
    /// <summary>High half of the action word.</summary>
    public ushort ActionIdHi;
    public ushort VfxFlags;
    /// <summary>Water gun byte; 0xE0..0xEF carries a fruit-hold code.</summary>
    public byte Water;
    public byte NozzleId;
    public byte MovementState;
    /// <summary>Zero when the player is not connected.</summary>
    public byte Connected;
    public byte StageId;
    public byte EpisodeId;
    public Vec3 Position;
}
