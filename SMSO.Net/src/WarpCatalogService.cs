/*
 * Settable data shapes: a course catalog in which LevelRoot lists courses and each course lists
 * its episodes, plus a per-slot roster row pairing a username with stage, episode, state, ping and
 * model fields.
 */
using System.Text.Json;
using System.Text.Json.Nodes;

namespace SMSO.Net;

public sealed class LevelRoot
{
    public List<CourseEntry> Courses { get; set; } = new();
}

public sealed class CourseEntry
{
    public byte CourseId { get; set; }
    public string DisplayName { get; set; } = "";
    public bool Warpable { get; set; }
    public List<EpisodeEntry> Episodes { get; set; } = new();
}

public sealed class EpisodeEntry
{
    public byte EpisodeId { get; set; }
    public string DisplayName { get; set; } = "";
}

/// <summary>Roster row: username plus local sim progress.</summary>
public sealed class PlayerRosterEntry
{
    public byte Slot { get; set; }
    public string Username { get; set; } = "";
    public byte StageId { get; set; }
    public byte EpisodeId { get; set; }
    public DolphinState State { get; set; }
    public ushort PingMs { get; set; }
    /// <summary>
    /// A new roster row counts as connected until this is set otherwise.
    /// </summary>
    public bool Connected { get; set; } = true;
    public string MarioModelId { get; set; } = "";
    public bool IsHost { get; set; }
    public byte EclipseCharacterId { get; set; }
}
