namespace SMSO.Net;

// Pure Super Mario Sunset area/episode constants and rules (no UDP).
public static class SunsetFestivalMapping
{
    public const byte AreaId = 12;
    public const byte EpisodeId = 7;        // board payload byte (iArea)
    public const byte ShineStageId = 1;     // E_StageID cell
    public const byte UnsetEpisode = 0xFF;

    public static bool IsFestivalCourse(byte courseId) =>
        courseId == AreaId;

    public static bool IsFestivalWarp(byte courseId, byte episodeId) =>
        courseId == AreaId && episodeId == EpisodeId;

    /// <summary>
    /// 0xFF means unset. It becomes episode 7 only for area 12: (12, 0xFF) gives 7, while (3, 0xFF)
    /// stays 0xFF.
    /// </summary>
    public static byte ResolveUnsetLoadEpisode(byte nextArea, byte nextEpisode)
    {
        if (nextArea == AreaId && nextEpisode == UnsetEpisode)
            return EpisodeId;
        return nextEpisode;
    }
}
