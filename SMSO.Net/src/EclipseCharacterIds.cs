/*
 * Defines four in-scene character slots and maps each slot id to a display name and a disc archive
 * path, clamping any out-of-range id to Mario. Older pack records are resolved to a slot by
 * matching their normalized model id first and their display name second, with Mario as the
 * fallback. The launcher dropdown is built from the fixed slot list instead of the model library.
 */
using SMSO.Net.MarioPack;

namespace SMSO.Net;

/// <summary>
/// Eclipse SME in-scene character slot — canonical ids 0–3 (not SMO player character enum).
/// </summary>
public static class EclipseCharacterIds
{
    /// <summary>
    /// Slot ids run from 0 to Count-1, and both IsDefined and the lookup arrays depend on this
    /// bound.
    /// </summary>
    public const int Count = 4;

    public const byte Mario = (byte)EclipseCharacterId.Mario;
    public const byte Luigi = (byte)EclipseCharacterId.Luigi;

    /// <summary>Shadow slot: the Paintbrush identity.</summary>
    public const byte Paintbrush = (byte)EclipseCharacterId.ShadowMario;

    public const string LauncherComboToolTip =
        "Eclipse character (SME) — CustomModels packs disabled";

    /// <summary>Disc SZS path for each character slot.</summary>
    public static readonly string[] DiscSzsPaths =
        ["/data/mario.szs", "/data/luigi.szs", "/data/piantissimo.szs", "/data/shadow_mario.szs"];

    /// <summary>
    /// Both arrays are indexed by the clamped numeric slot id, so their order must follow the enum
    /// values and each needs exactly Count entries.
    /// </summary>
    public static readonly string[] DisplayNames =
        ["Mario", "Luigi", "Piantissimo", "Shadow Mario"];

    public static bool IsDefined(byte id) => id < Count;

    /// <summary>
    /// Ids 0–3 cast straight to the enum, while anything else, such as 7 or 255, becomes Mario, so
    /// lookups never index past the arrays.
    /// </summary>
    public static EclipseCharacterId Clamp(byte id)
        => IsDefined(id) ? (EclipseCharacterId)id : EclipseCharacterId.Mario;

    public static byte ClampByte(byte id) => (byte)Clamp(id);

    /// <summary>
    /// The enum value is turned back into a byte and clamped, so even an undefined enum value
    /// yields a valid name; for example, 2 gives DisplayNames[2], "Piantissimo".
    /// </summary>
    public static string GetDisplayName(EclipseCharacterId id)
        => DisplayNames[(int)Clamp((byte)id)];

    public static string GetDisplayName(byte id) => GetDisplayName(Clamp(id));

    public static string GetDiscSzsPath(EclipseCharacterId id)
        => DiscSzsPaths[(int)Clamp((byte)id)];

    /// <summary>
    /// Maps older CustomModels / GVR ids that incorrectly used the conflicting
    /// bundles to a Sunshine-Eclipse slot.
    /// </summary>
    public static bool TryMapConflictingPackToCharacterId(string? modelId, out byte characterId)
    {
        characterId = 0;
        // Normalization runs before any comparison, so an id that normalizes to empty returns
        // false and leaves characterId at 0.
        var id = CharacterPack.NormalizeModelId(modelId);
        if (string.IsNullOrEmpty(id))
            return false;

        // Each fixed id is compared case-insensitively, and the first match sets the slot and
        // returns true.
        if (string.Equals(id, "cadf67c6", StringComparison.OrdinalIgnoreCase))
        {
            characterId = (byte)EclipseCharacterId.Luigi;
            return true;
        }

        if (string.Equals(id, "9f79b83f", StringComparison.OrdinalIgnoreCase))
        {
            characterId = (byte)EclipseCharacterId.Piantissimo;
            return true;
        }

        if (string.Equals(id, "9598bd9d", StringComparison.OrdinalIgnoreCase))
        {
            characterId = (byte)EclipseCharacterId.ShadowMario;
            return true;
        }

        if (string.Equals(id, "cc27492b", StringComparison.OrdinalIgnoreCase)
            || string.Equals(id, "debfbd91", StringComparison.OrdinalIgnoreCase))
        {
            characterId = (byte)EclipseCharacterId.Mario;
            return true;
        }

        if (string.Equals(id, "315a39e8", StringComparison.OrdinalIgnoreCase))
        {
            characterId = (byte)EclipseCharacterId.Luigi;
            return true;
        }

        if (string.Equals(id, "76e735f4", StringComparison.OrdinalIgnoreCase))
        {
            characterId = (byte)EclipseCharacterId.Piantissimo;
            return true;
        }

        if (string.Equals(id, "c006d41f", StringComparison.OrdinalIgnoreCase))
        {
            characterId = (byte)EclipseCharacterId.ShadowMario;
            return true;
        }

        // An unknown id returns false so that ResolveCharacterIdForPack can try the display name
        // next.
        return false;
    }

    /// <summary>
    /// Map a display name from an older library.json row into an Eclipse slot
    /// when the ModelId has been cleared.
    /// </summary>
    public static bool TryMapConflictingDisplayNameToCharacterId(string? displayName, out byte characterId)
    {
        characterId = 0;
        if (string.IsNullOrWhiteSpace(displayName))
            return false;

        // The name is trimmed and compared case-insensitively, so " luigi " still maps to the
        // Luigi slot.
        var name = displayName.Trim();
        if (name.Equals("Luigi", StringComparison.OrdinalIgnoreCase))
        {
            characterId = (byte)EclipseCharacterId.Luigi;
            return true;
        }

        if (name.Equals("Piantissimo", StringComparison.OrdinalIgnoreCase))
        {
            characterId = (byte)EclipseCharacterId.Piantissimo;
            return true;
        }

        if (name.Equals("Shadow Mario", StringComparison.OrdinalIgnoreCase))
        {
            characterId = (byte)EclipseCharacterId.ShadowMario;
            return true;
        }

        if (name.Equals("Shadow Luigi", StringComparison.OrdinalIgnoreCase))
        {
            characterId = (byte)EclipseCharacterId.Mario;
            return true;
        }

        return false;
    }

    public static byte ResolveCharacterIdForPack(
        string? modelId,
        string? displayName = null)
    {
        // Because the id check runs first, a recognised model id decides the slot even when the
        // display name would map somewhere else.
        if (TryMapConflictingPackToCharacterId(modelId, out var id))
            return id;
        if (TryMapConflictingDisplayNameToCharacterId(displayName, out id))
            return id;
        return (byte)EclipseCharacterId.Mario;
    }

    /// <summary>Eclipse dropdown ignores library.json for SME character selection.</summary>
    public static IReadOnlyList<ModelLibraryEntry> ListComboEntries()
    {
        // Each entry gets an empty Id and pack file name and an Unsupported role, and only the
        // display name and target slot come from the fixed tables.
        var list = new ModelLibraryEntry[Count];
        for (byte i = 0; i < Count; i++)
        {
            list[i] = new ModelLibraryEntry
            {
                Id = "",
                DisplayName = DisplayNames[i],
                PackFileName = "",
                EclipseTargetCharacterId = i,
                EclipseRole = EclipsePackRole.Unsupported,
            };
        }
        return list;
    }
}
