namespace SMSO.Net;

/// <summary>Area ids that the routing and FLUDD rules name.</summary>
public enum StageArea : byte
{
    /// <summary>Corona Mountain, where the rocket is the boss nozzle.</summary>
    CoronaMountain = 10,
    /// <summary>Eclipse roof sub-area, always entered by moveStage.</summary>
    Roof = 79,
}
