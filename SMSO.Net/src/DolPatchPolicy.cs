namespace SMSO.Net;

/// <summary>
/// Per-profile DOL patch decisions; matches RC6.4 <c>DolPatchPolicy.hpp</c>.
/// Vanilla title IDs alone do not imply vanilla DOL parity vs Eclipse|Manhunt.
/// </summary>
public static class DolPatchPolicy
{
    /// <summary>True for the Manhunt-family profiles — gecko-only proven DOL base.</summary>
    public static bool SkipVanillaGmse01Patches(GameProfileId id)
        => id is GameProfileId.Manhunt
            or GameProfileId.EclipseManhunt
            or GameProfileId.ManhuntLite
            or GameProfileId.EclipseManhuntLite;

    /// <summary>Template exact_osMonoSend->osBigMsgSend gate (RC6.6–RC6.7).</summary>
    public static bool AllowFireStreamingMovieGate(GameProfileId id)
        => id is GameProfileId.MarioEclipse or GameProfileId.Manhunt;

    /// <summary>Template movie character-select redirect (RC6.9 blank-editor-HUD fix).</summary>
    public static bool AllowCharacterSelectSkip(GameProfileId id)
        => id == GameProfileId.MarioEclipse;

    /// <summary>True when hip-drop SMO-I vtable overrides apply (vanilla + Lite profiles only).</summary>
    public static bool AllowHipDropObjectVtables(GameProfileId id)
        => id is GameProfileId.VanillaSms or GameProfileId.ManhuntLite or GameProfileId.EclipseManhuntLite;

    /// <summary>RC6.19: gmse01 Manhunt-family hip-drop mPerformInfo (template LockDolManhunt HipDrop file).</summary>
    public static bool AllowGmse01MarioPerformVtables(GameProfileId id)
        => AllowHipDropObjectVtables(id);

    /// <summary>
    /// Only MarioEclipse passes; every other profile, including both Lite profiles and Manhunt,
    /// gets false.
    /// </summary>
    public static bool AllowSmoDiveAndBurstCancel(GameProfileId id)
        => id == GameProfileId.MarioEclipse;

    /// <summary>Stage-wide Manhunt spray scratch — skipped on the Manhunt-family profiles.</summary>
    public static bool AllowManhuntSprayBlScan(GameProfileId id)
        => !SkipVanillaGmse01Patches(id);

    /// <summary>True on vanilla and the Lite profiles (RC6.22).</summary>
    public static bool AllowMovieAndSleepGecko(GameProfileId id)
        => id is GameProfileId.VanillaSms
            or GameProfileId.ManhuntLite or GameProfileId.EclipseManhuntLite;

    /// <summary>True when the no-sleep OSSetCurrentHeap 21-value call-site gecko applies.
    /// RC6.22: ON for vanilla + gmse01 — defends against interval drift on rebuilt 6KB arenas.</summary>
    public static bool AllowNeverSleepGecko(GameProfileId id) => true;

    /// <summary>True when CanSleeped force-mode entry stub applies — RC6.24 universal for case/TimerStop test.</summary>
    public static bool AllowNeverSleepCanSleepStub(GameProfileId id) => true;

    /// <summary>RC6.24: Always apply BlInit(null, 2) at sleep entry — all profiles for case/TimerStop isolation.</summary>
    public static bool NeverSleepForceExitOnAllProfiles => true;

    /// <summary>RC6.23: disabled by default — RC6.22 field crash traces were in RailRider paths, not generic rail mem format.</summary>
    public static bool HardenGenericRailPathLength => false;

    /// <summary>RC6.23: Eclipse JSU field-0x24 patch — clear before use on mRail/mMoveRail.</summary>
    public static bool HardenGenericRailUninitFields => true;

    /// <summary>RC6.26: finite world mWorldRotMtx/mWorldRotInvMtx guard — NaN filter is unsafe (phantom LayoutActor ceiling).</summary>
    public static bool HardenFiniteCollisionMoveMtx => true;

    /// <summary>RC6.26: cEarthQuake miss guard — JPACtrlRateEtrQuake reads this participant's f+0x288.</summary>
    public static bool HardenHitActorSearchF => true;

    /// <summary>RC6.28: all-profile JHangf CheckForCeiling gate — phantom LayoutActor ceiling on hang entry.</summary>
    public static bool InfiniteLedgeHangOnAllProfiles => true;

    /// <summary>True when the four CheckForceJumpHangFence NOP geckos apply (RC6.21).</summary>
    public static bool AllowHangFenceNopGecko(GameProfileId id)
        => LedgeHangPolicy.AllowHangFenceNopGecko(id);

    /// <summary>RC6.32: gl-bankcpp FLUDD pack GMLib entry — universal for both vanilla and gmse01 warp paths.</summary>
    public static bool AllowFluddPackEntryHook(GameProfileId id) => true;

    /// <summary>RC6.32: gmse01 fall-hang geckos — universal for all profiles.</summary>
    public static bool AllowMenuSpeedFallbackPatches(GameProfileId id) => true;
}
