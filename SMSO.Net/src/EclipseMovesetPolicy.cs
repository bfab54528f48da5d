namespace SMSO.Net;

/// <summary>
/// Session / mode policy for clone movesets + Paintbrush identity.
/// <para>
/// Modes that force Mario physics clamp the live character to Mario;
/// Paintbrush only survives where the session allows the host bit.
/// </para>
/// </summary>
public static class EclipseMovesetPolicy
{
    /// <summary>True when the mode clamps the local body to Mario retail rows.</summary>
    public static bool ModeForcesMarioPhysics(GameMode mode) =>
        mode is GameMode.Arcade or GameMode.BossRush or GameMode.Isolation;

    /// <summary>
    /// True when the host bit may apply (vanilla or Speedrun sessions).
    /// </summary>
    public static bool ModeAllowsHostToggle(GameMode mode) =>
        mode is GameMode.Vanilla or GameMode.Speedrun;

    /// <summary>
    /// Offline always allows; online only modes with a host toggle honour
    /// the host bit.
    /// </summary>
    public static bool SessionAllows(bool connected, bool hostBitSet, GameMode mode)
    {
        // Offline play is never restricted, whatever the mode or host bit.
        if (!connected)
            return true;
        if (!ModeAllowsHostToggle(mode))
            return false;
        return hostBitSet;
    }

    /// <summary>
    /// Canonical live character id for a puppet (SME, shadow, mini).
    /// Modes that force Mario physics force the wire to Mario, and
    /// Paintbrush falls back to Mario when the session does not allow it.
    /// </summary>
    public static byte SmeLiveCharacterId(bool connected, bool hostBitSet, GameMode mode, byte mailboxCharacterId)
    {
        // The forced-Mario check runs before the mailbox id is read, and it applies only online.
        if (connected && ModeForcesMarioPhysics(mode))
            return EclipseCharacterIds.Mario;
        // The id is passed through ClampByte before the Paintbrush comparison.
        var characterId = EclipseCharacterIds.ClampByte(mailboxCharacterId);
        if (characterId == EclipseCharacterIds.Paintbrush && !SessionAllows(connected, hostBitSet, mode))
            return EclipseCharacterIds.Mario;
        return characterId;
    }

    /// <summary>
    /// Offline, Paintbrush is always active; online, it also needs a host-toggle mode and the host
    /// bit.
    /// </summary>
    public static bool PaintbrushIdentityActive(bool connected, bool hostBitSet, GameMode mode, byte characterId) =>
        SessionAllows(connected, hostBitSet, mode) &&
        characterId == EclipseCharacterIds.Paintbrush;

    /// <summary>
    /// When the server clamps, the local mailbox body uses the roster
    /// character instead of the picker choice.
    /// </summary>
    public static byte ResolveLocalMailboxCharacterId(
        byte pickerCharacterId,
        byte rosterCharacterId,
        bool serverClampsToMario)
    {
        // Both ids go through ClampByte, whichever one is returned.
        pickerCharacterId = EclipseCharacterIds.ClampByte(pickerCharacterId);
        rosterCharacterId = EclipseCharacterIds.ClampByte(rosterCharacterId);
        if (serverClampsToMario)
            return rosterCharacterId;
        return pickerCharacterId;
    }

    /// <summary>
    /// HideSeek is not a forced-physics mode, so there the clamp follows the tag state alone.
    /// </summary>
    public static bool ServerClampsLocalCharacterIdToMario(GameMode mode, bool hideSeekTagActive)
    {
        if (mode == GameMode.HideSeek)
            return hideSeekTagActive;
        return ModeForcesMarioPhysics(mode);
    }
}
