using System.Text.Json.Serialization;

namespace SMSO.Net;

/// <summary>
/// Projection of community_patch's <c>episode_names.json</c> into the
/// bridge-side episode-name lookup.
/// </summary>
public sealed class EpisodeNameEntry
{
    /// <summary>
    /// With no JsonPropertyName, these bind by property name under the serializer's naming options.
    /// </summary>
    public byte CourseId { get; set; }
    public byte EpisodeId { get; set; }

    /// <summary>
    /// Scenario the row is gated to.
    /// Null = no scenario predicate (most rows).
    /// </summary>
    [JsonPropertyName("expectedScenario")]
    public byte? ExpectedScenario { get; set; }

    public string Title { get; set; } = "";
    /// <summary>
    /// Rows that omit the format read as "numbered".
    /// </summary>
    public string Format { get; set; } = "numbered";
}
