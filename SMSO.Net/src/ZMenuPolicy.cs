namespace SMSO.Net;

/// <summary>
/// Z-menu / chu mu tuck rules. Pure logic — no TPHackClient statics — so tests can run
/// without the in-game DLL loaded.
/// </summary>
public static class ZMenuPolicy
{
    /// <summary>d_s_name director state value for kankyo chu mu.</summary>
    public const byte StatePauseMenu = 5;

    /// <summary>Pause / menu freeze (actor zmenu_freeze).</summary>
    public const byte StateFreeze = 10;

    /// <summary>talk_guide_state value for idle / closed.</summary>
    public const int GuideStateIdle = 8;

    /// <summary>Prompt opening or sliding in.</summary>
    public const int GuideStateOpening = 9;

    /// <summary>Fully open prompt — don't gate jumps off.</summary>
    public const int GuideStateFadeIn = 10;
    /// <summary>Talk button bit in playable pad flags.</summary>
    public const uint PadZButton = 0x0010;

    /// <summary>Freeze frames after which a freeze with no live guide counts as stuck.</summary>
    public const int StuckAbortFrames = 480;

    /// <summary>
    /// True for director states that block 2D overlays.
    /// </summary>
    public static bool DirectorBlocks2dOverlays(byte directorState)
    {
        // Only values 5 and 10 block; every other director state leaves overlays visible.
        return directorState == StatePauseMenu ||
               directorState == StateFreeze;
    }

    /// <summary>
    /// Preserve the menu bit so GaleSwitch MenuOpen can see the talk press.
    /// Unconditional preserve wedges the player on normal tuck close.
    /// </summary>
    public static bool MustPreservePadMenuFlag(byte directorState)
    {
        return directorState == StatePauseMenu ||
               directorState == StateFreeze;
    }

    /// <summary>
    /// Delegates to the menu-bit rule so leaving the guide and keeping the bit always agree on the
    /// same director states.
    /// </summary>
    public static bool MustLeaveGuideForDirectorMenu(byte directorState)
    {
        return MustPreservePadMenuFlag(directorState);
    }

    /// <summary>
    /// Stock pad mask with ExMusicJump intro-slot Z stripped, then optional menu-bit preserve.
    /// </summary>
    public static ushort PlayablePadFlags(ushort flags, byte directorState)
    {
        // Stripping runs first so the preserve below can restore bit 0 from the raw flags even if
        // the strip cleared it. Other stripped bits stay cleared.
        var f = ExMusicRouting.PlayablePadFlagsAfterIntroSkip(flags);
        if (MustPreservePadMenuFlag(directorState))
        {
            // Keep the menu bit so GaleSwitch MenuOpen shim sees the priority closer.
            // Preserve bit 0 only.
            f = (ushort)(f | (flags & ExMusicRouting.PadMenuFlag));
        }
        return f;
    }

    /// <summary>
    /// True while Maya's tuck/prompt is present or animating.
    /// idle is intentionally excluded — empty room struct is not a real menu.
    /// </summary>
    public static bool GuideLooksActive(int guideState)
    {
        return guideState switch
        {
            0 => true,
            1 => true, // question
            2 => true, // noah
            3 => true,
            7 => true,
            GuideStateOpening => true,
            GuideStateFadeIn => true,
            11 => true,
            _ => false,
        };
    }

    /// <summary>Long freeze with no live guide = orphan zmenu_freeze; abort watchdog.</summary>
    public static bool ShouldAbortStuckZMenu(bool inFreeze, int freezeFrames, bool hasGuide, int guideState)
    {
        // Only a freeze of at least StuckAbortFrames (480) frames can abort, so 479 frames never
        // aborts and 480 may.
        if (!inFreeze || freezeFrames < StuckAbortFrames)
        {
            return false;
        }

        // Orphan zmenu_freeze without a real Maya struct wedges Link until reload.
        if (!hasGuide)
        {
            return true;
        }

        // States 4–6, 8 (idle), 12 and above, and negative values are not live, so they fall
        // through to abort.
        if (GuideLooksActive(guideState))
        {
            return false;
        }

        // Struct exists but not a live prompt (stale pointer?) — abort too.
        return true;
    }

    /// <summary>C-stick only — keeps the guide tuck open and paints the box (use sparingly).</summary>
    public static uint CameraOnlyFreezePadMask(uint cStickBits) =>
        cStickBits | PadZButton;
}
