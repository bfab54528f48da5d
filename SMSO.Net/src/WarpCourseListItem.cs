/*
 * Turns a CourseEntry into a warp-list row with its group, a shortened name and two sort keys, all
 * computed once in the constructor and read-only afterward. SortOrder ranks groups, and
 * WithinOrder ranks rows inside a group.
 */
namespace SMSO.Net;

/// <summary>Warp list row: canonical stage name plus sort metadata.</summary>
public sealed class WarpCourseListItem : IWarpListEntry
{
    public WarpCourseListItem(CourseEntry course, string group, bool showGroupHeader = false)
    {
        Course = course;
        DisplayName = course.DisplayName;
        ShortName = ShortenStageName(course.DisplayName);
        Group = group;
        ShowGroupHeader = showGroupHeader;
        // Groups match by exact, case-sensitive string; any unlisted group gets 80, which puts it
        // after the named stages but before "Tag stages" (90) and "FLOOD" (91).
        SortOrder = group switch
        {
            "Lobby" => -1,
            "Delfino Plaza" => 0,
            "Bianco Hills" => 10,
            "Ricco Harbor" => 11,
            "Gelato Beach" => 12,
            "Pinna Park" => 13,
            "Sirena Beach" => 14,
            "Pianta Village" => 15,
            "Noki Bay" => 16,
            "Corona Mountain" => 17,
            "Eclipse Sub Areas" => 20,
            "Erto Rock" => 31,
            "Lighthouse Island" => 32,
            "Warship Island" => 33,
            "Hotel Lacrima" => 34,
            "Pianta Pit" => 35,
            "Daisy Cruiser" => 36,
            "Mario's Dream" => 37,
            "Lancia Fredda Peaks" => 38,
            "Vaporwave" => 39,
            "Yoshi Village" => 40,
            "Red Lily City" => 41,
            "Peach Beach" => 42,
            "Spettro Casino" => 43,
            "Peach Castle" => 44,
            "Tutorial" => 45,
            "Tag stages" => 90,
            "FLOOD" => 91,
            _ => 80
        };
        // A row named exactly like its group ranks 0, a name containing an em dash ranks 2, and
        // any other name ranks 1; in group "Noki Bay", "Noki Bay" gives 0 and "Noki Bay — X" gives
        // 2.
        WithinOrder = string.Equals(course.DisplayName, group, StringComparison.Ordinal) ? 0
            : course.DisplayName.Contains('—') ? 2 : 1;
    }

    public static string ShortenStageName(string displayName)
    {
        var i = displayName.IndexOf(" — ", StringComparison.Ordinal);
        // Keeps the text after the first " — ", so "A — B" gives "B"; a name without the
        // separator, or one ending in it such as "A — ", is returned whole.
        return i < 0 || i + " — ".Length >= displayName.Length
            ? displayName
            : displayName[(i + " — ".Length)..];
    }

    public CourseEntry Course { get; }

    public string Group { get; }
    public bool ShowGroupHeader { get; }

    /// <summary>Canonical stage name.</summary>
    public string DisplayName { get; }
    public string ShortName { get; }
    public int SortOrder { get; }
    public int WithinOrder { get; }
}
