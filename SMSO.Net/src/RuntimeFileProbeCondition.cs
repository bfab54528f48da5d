namespace SMSO.Net;

/// <summary>When a <see cref="RequiredRuntimeFile"/> is probed.</summary>
public enum RuntimeFileProbeCondition
{
    /// <summary>Only once the game root folder exists.</summary>
    WhenGameRootExists,
}
