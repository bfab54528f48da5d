/*
 * Decides which courses a random-level pick may land on, which episode each course targets, and
 * which courses are on cooldown for the current cycle. BuildPool narrows the courses by mode,
 * keeps those that pass IsEligibleCourse, and then drops any whose CooldownKey is in the caller's
 * exempt set. RememberPick adds a chosen course's key to that same set. Both rely on
 * TargetEpisode, which reads an override map such as the one CreateSessionEpisodeOverrides builds.
 * When every eligible course is on cooldown, BuildPool empties the set so a new cycle starts.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace SMSO.Net;

public static class HideSeekRandomLevelPicker
{
    /// <summary>
    /// TargetEpisode falls back to this episode when no override, vanilla table entry, Eclipse
    /// catalog rule or custom-stage rule applies.
    /// </summary>
    public const byte DefaultEpisodeId = 7;
    /// <summary>Shared catalog slot 0 used by Eclipse courses (missions 61–77).</summary>
    public const byte EclipseDefaultEpisodeId = 0;

    /// <summary>
    /// Vanilla random-level courses, each paired with the episode TargetEpisode returns for it
    /// unless an override pins another one. IsVanillaRandomLevelCourse also checks membership here,
    /// and course 5 does not appear.
    /// </summary>
    public static readonly (byte CourseId, byte EpisodeId)[] VanillaRandomLevelTargets =
    [
        (1, 7), (2, 7), (3, 7), (4, 7), (6, 6), (7, 7), (8, 7), (9, 5), (13, 7)
    ];

    /// <summary>Random-level overrides for standard tag times.</summary>
    public static Dictionary<byte, byte> CreateStandardEpisodeOverrides() => new()
    {
        [13] = 7,
        [9] = 5,
        [6] = 6,
    };

    /// <summary>Per-course catalog pins for Eclipse random levels.</summary>
    public static Dictionary<byte, byte> CreateEclipseEpisodeOverrides() => new()
    {
        // (CourseId, episode slot)
        [61] = 4,
        [62] = 0,
        [63] = 7,
        [64] = 3,
        [69] = 3,
        [70] = 0,
        [71] = 0,
        [72] = 3,
        [74] = 2,
        [75] = 3,
        [76] = 0,
        [77] = 0,
    };

    /// <summary>
    /// Each call returns a new dictionary, so the caller may change it freely. The Eclipse pins are
    /// written with the indexer, so they would replace a standard entry with the same key. The
    /// shown keys do not overlap, though: 6, 9 and 13 against 61–77.
    /// </summary>
    public static Dictionary<byte, byte> CreateSessionEpisodeOverrides(bool includeEclipsePins)
    {
        Dictionary<byte, byte> map = CreateStandardEpisodeOverrides();
        if (!includeEclipsePins)
        {
            return map;
        }

        foreach (var pair in CreateEclipseEpisodeOverrides())
        {
            map[pair.Key] = pair.Value;
        }

        return map;
    }

    public static bool IsEclipseCatalogCourse(byte courseId) =>
        EclipseCollectibleMaps.IsEclipseCatalogCourse(courseId);

    public static bool IsVanillaRandomLevelCourse(byte courseId) =>
        VanillaRandomLevelTargets.Any(t => t.CourseId == courseId);

    /// <summary>
    /// Eclipse missions that are playable random levels (excludes courses 65, 66 and 73).
    /// </summary>
    public static bool IsEclipseRandomLevelCourse(byte courseId) =>
        courseId is >= 61 and < 78 and not 73 and not 65 and not 66;

    /// <summary>
    /// The checks run in a fixed order: override map, then the vanilla table, then the Eclipse
    /// catalog, then custom stages, then the default. For example, course 2 gives 7 from the table.
    /// Course 61 gives 4 only when the map includes the Eclipse pins; otherwise it falls to the
    /// catalog rule.
    /// </summary>
    public static byte TargetEpisode(
        byte courseId,
        IReadOnlyDictionary<byte, byte> episodeOverrides,
        byte defaultEpisodeId = DefaultEpisodeId,
        CourseEntry? course = null)
    {
        if (episodeOverrides.TryGetValue(courseId, out byte pinned))
        {
            return pinned;
        }

        foreach ((byte id, byte ep) in VanillaRandomLevelTargets)
        {
            if (id == courseId)
            {
                return ep;
            }
        }

        if (IsEclipseCatalogCourse(courseId))
        {
            // With a course entry, ResolvePreferredEpisode falls back to an episode the course
            // actually lists. Without one, slot 0 is returned unchecked.
            return course != null ? ResolvePreferredEpisode(course, EclipseDefaultEpisodeId) : EclipseDefaultEpisodeId;
        }

        if (CustomStageIds.IsCustomStage(courseId))
        {
            return course != null ? ResolvePreferredEpisode(course, EclipseDefaultEpisodeId) : EclipseDefaultEpisodeId;
        }

        return defaultEpisodeId;
    }

    public static byte TargetEpisode(CourseEntry course, IReadOnlyDictionary<byte, byte> episodeOverrides, byte defaultEpisodeId = DefaultEpisodeId) =>
        TargetEpisode(course.CourseId, episodeOverrides, defaultEpisodeId, course);

    /// <summary>
    /// True only when the course is pinned in the overrides and the catalog warps its episode to a
    /// different course. In that case the cooldown tracks the source course instead of the
    /// destination.
    /// </summary>
    public static bool KeepsSourceCourse(byte courseId, byte catalogEpisodeId, IReadOnlyDictionary<byte, byte> episodeOverrides)
    {
        if (!episodeOverrides.ContainsKey(courseId))
        {
            return false;
        }

        return LevelCatalog.TryResolveWarpDestination(courseId, catalogEpisodeId, out byte destinationCourseId, out _) &&
            destinationCourseId != courseId;
    }

    public static byte CooldownKey(byte courseId, byte catalogEpisodeId, IReadOnlyDictionary<byte, byte>? episodeOverrides = null)
    {
        if (episodeOverrides != null && KeepsSourceCourse(courseId, catalogEpisodeId, episodeOverrides))
        {
            return courseId;
        }

        // Otherwise the cooldown key is whatever course the catalog resolves as the destination
        // for this episode.
        LevelCatalog.ResolveWarpDestination(courseId, catalogEpisodeId, out byte destinationCourseId, out _);
        return destinationCourseId;
    }

    /// <summary>
    /// Overworld-only random levels: standard missions (1–13) and Eclipse courses (61–77).
    /// </summary>
    public static bool IsEligibleCourse(CourseEntry course, IReadOnlyDictionary<byte, byte> episodeOverrides, byte defaultEpisodeId = DefaultEpisodeId)
    {
        // Courses 5 and 16 are rejected before any other check.
        if (course.CourseId == 5)
        {
            return false;
        }

        if (course.CourseId == 16)
        {
            return false;
        }

        if (!course.Warpable)
        {
            return false;
        }

        // Backrooms courses are never part of this random pool.
        if (IsBackroomsCourse(course.CourseId))
        {
            return false;
        }

        // Tag stages skip the vanilla and Eclipse membership checks and the warp check below. They
        // only need their target episode to be present.
        if (CustomStageIds.IsTagStage(course.CourseId))
        {
            byte tagEp = TargetEpisode(course, episodeOverrides, defaultEpisodeId);
            return course.Episodes.Any(ep => ep.EpisodeId == tagEp);
        }

        if (IsEclipseCatalogCourse(course.CourseId))
        {
            if (!IsEclipseRandomLevelCourse(course.CourseId))
            {
                return false;
            }
        }
        else if (!IsVanillaRandomLevelCourse(course.CourseId))
        {
            return false;
        }

        byte episodeId = TargetEpisode(course, episodeOverrides, defaultEpisodeId);
        if (!course.Episodes.Any(ep => ep.EpisodeId == episodeId))
        {
            return false;
        }

        // If the target episode has a catalog warp destination, the course stays eligible only
        // when the override map pins it. This matches the condition KeepsSourceCourse uses.
        if (LevelCatalog.TryResolveWarpDestination(course.CourseId, episodeId, out _, out _) &&
            !episodeOverrides.ContainsKey(course.CourseId))
        {
            return false;
        }

        return true;
    }

    public static bool IsBackroomsCourse(byte courseId) =>
        courseId is CustomStageIds.Backrooms or CustomStageIds.BackroomsLevel0
            or CustomStageIds.BackroomsLevel1 or CustomStageIds.BackroomsLevel2;

    public static bool IsTagStageRandomLevelCourse(byte courseId) =>
        CustomStageIds.IsTagStage(courseId);

    public static List<CourseEntry> BuildPool(
        IEnumerable<CourseEntry> courses,
        ISet<byte> exemptThisCycle,
        IReadOnlyDictionary<byte, byte> episodeOverrides,
        byte defaultEpisodeId = DefaultEpisodeId,
        bool eclipseLevelsOnly = false,
        bool tagStagesOnly = false)
    {
        // tagStagesOnly takes precedence over eclipseLevelsOnly when both are set.
        IEnumerable<CourseEntry> scoped = courses;
        if (tagStagesOnly)
        {
            scoped = scoped.Where(c => IsTagStageRandomLevelCourse(c.CourseId));
        }
        else if (eclipseLevelsOnly)
        {
            scoped = scoped.Where(c => IsEclipseRandomLevelCourse(c.CourseId));
        }
        else
        {
            // Regular random levels: exclude tag stages.
            scoped = scoped.Where(c => !IsTagStageRandomLevelCourse(c.CourseId));
        }

        var all = scoped
            .Where(c => IsEligibleCourse(c, episodeOverrides, defaultEpisodeId))
            .ToList();

        // When no course is eligible, the exempt set is left untouched.
        if (all.Count == 0)
        {
            return all;
        }

        var fresh = all
            .Where(c =>
            {
                byte ep = TargetEpisode(c, episodeOverrides, defaultEpisodeId);
                // RememberPick yields this same key only when it is given the same episode and the
                // same override map.
                return !exemptThisCycle.Contains(CooldownKey(c.CourseId, ep, episodeOverrides));
            })
            .ToList();

        if (fresh.Count > 0)
        {
            return fresh;
        }

        // Every eligible course was already picked this cycle, so the set is cleared and the full
        // list is returned. For example, with three eligible courses whose three keys are all
        // remembered, the set empties and all three are returned.
        exemptThisCycle.Clear();
        return all;
    }

    public static void RememberPick(
        ISet<byte> exemptThisCycle,
        byte courseId,
        byte catalogEpisodeId,
        IReadOnlyDictionary<byte, byte>? episodeOverrides = null)
    {
        // With null overrides, KeepsSourceCourse is skipped and the key is always the catalog
        // destination.
        exemptThisCycle.Add(CooldownKey(courseId, catalogEpisodeId, episodeOverrides));
    }

    /// <summary>
    /// Falls back in this order: the preferred episode, then slot 0 if the preferred one is not 0,
    /// then the first listed episode, then the preferred episode if the list is empty. For example,
    /// with episodes [2, 5] and preferred 0, the result is 2.
    /// </summary>
    private static byte ResolvePreferredEpisode(CourseEntry course, byte preferred)
    {
        if (course.Episodes.Any(ep => ep.EpisodeId == preferred))
        {
            return preferred;
        }

        if (preferred != EclipseDefaultEpisodeId &&
            course.Episodes.Any(ep => ep.EpisodeId == EclipseDefaultEpisodeId))
        {
            return EclipseDefaultEpisodeId;
        }

        return course.Episodes.Count > 0 ? course.Episodes[0].EpisodeId : preferred;
    }
}
