namespace SMSO.Net;

/// <summary>A row of the warp list.</summary>
public interface IWarpListEntry
{
    string DisplayName { get; }
}
