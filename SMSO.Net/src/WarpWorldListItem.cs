namespace SMSO.Net;

/// <summary>Warp list row for any game world that has worldsinfo.res entries.</summary>
public sealed class WarpWorldListItem : IWarpListEntry
{
    /// <summary>
    /// The name is stored as given; null or empty is not rejected.
    /// </summary>
    public WarpWorldListItem(string name) => DisplayName = name;

    public string DisplayName { get; }
}
