/*
 * Names the session game mode byte; Manhunt's value comes from ManhuntPolicy.ModeId.
 */
namespace SMSO.Net.Protocol;

/// <summary>Session game mode byte.</summary>
public enum GameMode : byte
{
    Vanilla = 0,
    Speedrun = 1,
    Arcade = 2,
    Manhunt = ManhuntPolicy.ModeId,
    BossRush = 4,
    Isolation = 5,
    HideSeek = 6,
    GeoGuessr = 7,
}
