namespace SMSO.Net.Protocol;

/// <summary>Hide-and-seek role; Manhunt runners are hiders and hunters are seekers.</summary>
public enum HideSeekRole : byte
{
    Hider = 0,
    Seeker = 1,
}
