namespace SMSO.Net;

/// <summary>Catalog entries whose episode loads another course.</summary>
public static class LevelCatalog
{
    /// <summary>
    /// (course, episode) → (destination course, destination episode) for the warping entries:
    /// Sirena Beach 6 into the hotel, Pianta Village 5 and Pinna Park 7 into their sub-stages.
    /// </summary>
    private static readonly Dictionary<(byte CourseId, byte EpisodeId), (byte CourseId, byte EpisodeId)> WarpDestinations = new()
    {
        [(6, 6)] = (7, 0),
        [(9, 5)] = (11, 0),
        [(13, 7)] = (12, 0),
    };

    /// <summary>True when the entry loads another course, with that destination.</summary>
    public static bool TryResolveWarpDestination(byte courseId, byte episodeId, out byte destinationCourseId, out byte destinationEpisodeId)
    {
        if (WarpDestinations.TryGetValue((courseId, episodeId), out var destination))
        {
            destinationCourseId = destination.CourseId;
            destinationEpisodeId = destination.EpisodeId;
            return true;
        }

        destinationCourseId = courseId;
        destinationEpisodeId = episodeId;
        return false;
    }

    /// <summary>The warp destination, or the entry itself when it does not warp.</summary>
    public static void ResolveWarpDestination(byte courseId, byte episodeId, out byte destinationCourseId, out byte destinationEpisodeId)
        => TryResolveWarpDestination(courseId, episodeId, out destinationCourseId, out destinationEpisodeId);

    /// <summary>The same episode, or two episodes that resolve to the same destination.</summary>
    public static bool EpisodesEquivalent(byte stageId, byte a, byte b)
    {
        ResolveWarpDestination(stageId, a, out var courseA, out var episodeA);
        ResolveWarpDestination(stageId, b, out var courseB, out var episodeB);
        return courseA == courseB && episodeA == episodeB;
    }
}
