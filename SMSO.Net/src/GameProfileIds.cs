namespace SMSO.Net;

/// <summary>Text form of <see cref="GameProfileId"/>.</summary>
public static class GameProfileIds
{
    /// <summary>
    /// An enum name (ignoring case) or its number, trimmed. Blank or unknown text gives false.
    /// </summary>
    public static bool TryParse(string? value, out GameProfileId id)
    {
        id = GameProfileId.VanillaSms;
        if (string.IsNullOrWhiteSpace(value))
            return false;

        if (!Enum.TryParse(value.Trim(), ignoreCase: true, out GameProfileId parsed) || !Enum.IsDefined(parsed))
            return false;

        id = parsed;
        return true;
    }
}
