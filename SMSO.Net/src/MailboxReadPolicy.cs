/*
 * Holds fixed byte counts for bulk reads and tests whether a read is the hot-path size.
 */
namespace SMSO.Net;

/// <summary>Bulk-read byte counts.</summary>
public static class MailboxReadPolicy
{
    public static int HotPathReadBytes => 5799;
    public static int SkippedHintBytes => 24592;

    /// <summary>
    /// Only an exact match counts, so larger or smaller reads are not hot path.
    /// </summary>
    public static bool IsHotPathRead(int byteCount) => byteCount == HotPathReadBytes;
}
