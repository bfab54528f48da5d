/*
 * Gives each collectible kind its own bit, so several kinds combine into one bitwise mask.
 */
namespace SMSO.Net;

/// <summary>Collectible kinds the bridge syncs.</summary>
[Flags]
public enum BridgeFlags
{
    None = 0,
    SyncShine = 1 << 0,
    SyncBlueCoin = 1 << 1,
    SyncEvent = 1 << 2,
    SyncStory = 1 << 3,
    SyncMission = 1 << 4,
    SyncSecret = 1 << 5,
}
