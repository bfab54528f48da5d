namespace SMSO.Net;

/// <summary>
/// Names and limits of the retail game.
/// </summary>
public static class VanillaSmsIdentity
{
    public const string DisplayName = "Super Mario Sunshine";

    /// <summary>Retail shine ids 0..119.</summary>
    public const int MaxShines = 120;
}
