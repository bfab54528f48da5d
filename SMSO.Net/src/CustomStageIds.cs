namespace SMSO.Net;

/// <summary>
/// Custom course IDs beyond retail <see cref="Sms.CourseId"/> (0–29).
/// Keep in sync with <c>CustomStageIds.hpp</c> on the GC.
///
/// Source bundle ships Kitchen (93), Lobby (97), and Backrooms (98–101).
/// Flood stages (94–96) remain reserved in code but their SZS/env files
/// are not distributed.
/// </summary>
public static class CustomStageIds
{
    /// <summary>First fork-defined course id (retail max is 29).</summary>
    public const byte FirstCustomStage = 93;

    /// <summary>Last tag-mode stage (Kitchen). Flood stages start at 94 (reserved).</summary>
    public const byte LastTagStage = 93;

    /// <summary>First flood stage id — reserved in the ordinal scheme; not shipped.</summary>
    public const byte FirstFloodStage = 94;

    /// <summary>Last flood stage id — reserved; not shipped in Source format.</summary>
    public const byte LastFloodStage = 96;

    /// <summary>Liar's Lobby (<c>stagelobby.szs</c>) — tag-mode hub.</summary>
    public const byte Lobby = 97;

    /// <summary>Backrooms root (<c>stagezero.szs</c>) — tag counter loop.</summary>
    public const byte Backrooms = 98;

    /// <summary>Backrooms sublevel 0 (<c>stagezerolevel0.szs</c>).</summary>
    public const byte BackroomsLevel0 = 99;

    /// <summary>Backrooms sublevel 1 (<c>stagezerolevel1.szs</c>).</summary>
    public const byte BackroomsLevel1 = 100;

    /// <summary>Backrooms sublevel 2 (<c>stagezerolevel2.szs</c>).</summary>
    public const byte BackroomsLevel2 = 101;

    /// <summary>
    /// IsCustomStage has no upper bound, so ids above 101 still count as custom and get a warp
    /// refusal.
    /// </summary>
    public const byte LastCustomStage = 101;

    /// <summary>
    /// This is the same id as FirstCustomStage and LastTagStage (Kitchen).
    /// </summary>
    public const byte TagStage0 = 93;

    /// <summary>Custom stages in the canonical Source bundle (tag-mode only).</summary>
    public const int ShippedCustomStageCount = 6;

    /// <summary>
    /// Ids 0–92 are non-custom. Ids 94–96 and 102–255 are custom but not shipped.
    /// </summary>
    public static bool IsCustomStage(byte courseId) => courseId >= FirstCustomStage;

    /// <summary>True when this course ships in the default randomizer pack.</summary>
    public static bool IsShippedCustomStage(byte courseId) =>
        courseId == TagStage0 ||
        courseId == Lobby ||
        courseId == Backrooms ||
        courseId == BackroomsLevel0 ||
        courseId == BackroomsLevel1 ||
        courseId == BackroomsLevel2;

    /// <summary>
    /// Host/symmetric warp guard message when warping to a reserved custom
    /// course without a shipped <c>.szs</c>. Returns null when shipped or retail.
    /// </summary>
    public static string? UnshippedWarpBlock(byte courseId)
    {
        // Retail and shipped ids return null, while ids such as 95 or 120 get the refusal text.
        if (!IsCustomStage(courseId) || IsShippedCustomStage(courseId))
        {
            return null;
        }

        // The ids named in this message must be updated with IsShippedCustomStage whenever the
        // shipped set changes.
        return
            "Refusing warp to course " + courseId + ". Shipped custom stages are "
            + "Kitchen (93), Lobby (97), Backrooms (98), and Backrooms Levels 0–2 (99–101).";
    }

    public static bool IsLobbyStage(byte courseId) => courseId == Lobby;

    /// <summary>
    /// Lobby is shipped but is not a tag stage.
    /// </summary>
    public static bool IsTagStage(byte courseId) =>
        courseId == TagStage0 ||
        courseId == Backrooms ||
        courseId == BackroomsLevel0 ||
        courseId == BackroomsLevel1 ||
        courseId == BackroomsLevel2;

    /// <summary>Always false — Flood is not in the Source bundle.</summary>
    public static bool IsFloodStage(byte courseId) => false;

    /// <summary>
    /// Must yield the same ids that IsTagStage accepts.
    /// </summary>
    public static IEnumerable<byte> EnumerateShippedTagStages()
    {
        yield return TagStage0;
        yield return Backrooms;
        yield return BackroomsLevel0;
        yield return BackroomsLevel1;
        yield return BackroomsLevel2;
    }

    /// <summary>Empty — Flood was never shipped.</summary>
    public static IEnumerable<byte> EnumerateShippedFloodStages()
    {
        yield break;
    }
}
