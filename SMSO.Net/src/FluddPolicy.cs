namespace SMSO.Net;

/// <summary>
/// Session / PRM / stage / character policy for the local FLUDD mirror,
/// plus Hide and Seek nozzle limits and the Corona boss rocket gates.
/// </summary>
public static class FluddPolicy
{
    /// <summary>
    /// PRM gate: FLUDD is allowed unless the character forbids it.
    /// </summary>
    public static bool PrmAllowsFludd(bool characterForbids) =>
        !characterForbids;

    /// <summary>
    /// Session-policy seed; mailboxes default the host FLUDD bit to true.
    /// </summary>
    public const bool MailboxDefaultEnabled = true;

    /// <summary>
    /// Only the host bit decides, and offline does not bypass it; mailboxes seed the bit true.
    /// </summary>
    public static bool SessionAllows(bool connected, bool hostFluddEnabled) =>
        hostFluddEnabled;

    /// <summary>
    /// Lobby stages forbid FLUDD.
    /// </summary>
    public static bool StageForbids(byte areaId) =>
        CustomStageIds.IsLobbyStage(areaId);

    /// <summary>
    /// Character-kind portion of the policy. Returns true when Eclipse
    /// movesets are allowed and the character has no FLUDD. Mario (0) and
    /// Yoshi (1) keep FLUDD.
    /// </summary>
    public static bool CharacterForbids(byte eclipseCharacterId, bool eclipseMovesetsAllowed) =>
        eclipseMovesetsAllowed &&
        eclipseCharacterId is EclipseCharacterIds.Luigi or EclipseCharacterIds.Paintbrush;

    /// <summary>
    /// Presence is never force-granted.
    /// </summary>
    public static bool ForceGrantPresence(bool eclipseBoot, bool localAllowed) =>
        false;

    /// <summary>
    /// After paintbrush rosters end, restore the FLUDD bit the paintbrush
    /// session forced off.
    /// </summary>
    public static bool RestorePresenceAfterPaintbrush(
        bool paintbrushIdentityWasActive,
        bool localAllowed) =>
        paintbrushIdentityWasActive && localAllowed;

    /// <summary>
    /// Host may turn FLUDD back on mid-stage. While the policy forced it off
    /// on the same Mario, keep the saved presence or the live one; otherwise
    /// the live presence stands.
    /// </summary>
    public static bool RelatchSavedPresence(
        bool policyForcedOff,
        bool sameMario,
        bool liveHasFludd,
        bool previousSaved)
    {
        // Without a policy force-off on this same Mario, the live presence always stands.
        if (!policyForcedOff || !sameMario)
            return liveHasFludd;
        // The OR keeps FLUDD if either the saved or the live presence has it.
        return previousSaved || liveHasFludd;
    }

    /// <summary>
    /// Restore the saved presence only when the policy forced FLUDD off on
    /// the same Mario; otherwise keep the live presence.
    /// </summary>
    public static bool RestorePresenceAfterHostOff(
        bool policyForcedOff,
        bool sameMario,
        bool savedHasFludd,
        bool liveHasFludd)
    {
        // Saved presence applies only after a policy force-off.
        if (!policyForcedOff)
            return liveHasFludd;
        // A different Mario ignores what was saved for the previous one.
        if (!sameMario)
            return liveHasFludd;
        return savedHasFludd;
    }

    /// <summary>
    /// Re-enable force-grants everywhere except option maps, the pre-FLUDD airstrip and Ex stages.
    /// </summary>
    public static bool ShouldForceGrantOnHostReenable(
        bool optionMap,
        bool preFluddAirstrip,
        bool exStage) =>
        !optionMap && !preFluddAirstrip && !exStage;

    /// <summary>
    /// True when this puppet's FLUDD should be visible: session + stage.
    /// </summary>
    public static bool LocalAllowed(bool connected, bool hostFluddEnabled, byte areaId) =>
        SessionAllows(connected, hostFluddEnabled) && !StageForbids(areaId);

    /// <summary>
    /// Hide and Seek: hiders (non-seekers) in a connected session are
    /// restricted in their nozzles.
    /// </summary>
    public static bool HideSeekHiderRestrictsNozzles(
        bool connected,
        bool hideSeekMode,
        bool localIsSeeker) =>
        connected && hideSeekMode && !localIsSeeker;

    /// <summary>Hiders use hover-only.</summary>
    public static bool HideSeekHiderForcesHoverOnly(
        bool connected,
        bool hideSeekMode,
        bool localIsSeeker) =>
        HideSeekHiderRestrictsNozzles(connected, hideSeekMode, localIsSeeker);

    /// <summary>
    /// Nozzle ids the H&amp;S menus / DJ remote must not equip (2 and 3).
    /// </summary>
    public static bool IsHideSeekRestrictedNozzle(byte nozzle) =>
        nozzle is 2 or 3;

    /// <summary>
    /// Corona Mountain: rocket is the boss nozzle for this stage.
    /// </summary>
    public static bool CoronaBossForcesRocket(byte areaId) =>
        areaId == (int)StageArea.CoronaMountain;

    /// <summary>
    /// Pin the rocket on Corona once stage init is over and the director is
    /// back to normal.
    /// </summary>
    public static bool MustPinCoronaRocketNow(
        byte areaId,
        bool stageInitActive,
        bool directorBelowNormal) =>
        CoronaBossForcesRocket(areaId) &&
        !stageInitActive &&
        !directorBelowNormal;

    /// <summary>
    /// Edge the nozzle toward the rocket. Once asked, do not re-issue every
    /// frame unless both rockets were seen.
    /// </summary>
    public static bool MustChangeNozzleToRocket(
        bool currentRocket, bool secondRocket, bool alreadyIssued, bool sawBothRocket) =>
        !currentRocket && !secondRocket &&
        (sawBothRocket || !alreadyIssued);
}
