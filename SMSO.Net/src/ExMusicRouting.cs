namespace SMSO.Net;

/// <summary>
/// Stage BGM routing policy for Eclipse boots: the MSBGN id window,
/// stream / sequenced grace frames, stale-stream teardown on stage change,
/// hotel interior music and launcher-warp intro-skip gates.
/// </summary>
public static class ExMusicRouting
{
    /// <summary>MSBGN id base; music ids are OR'ed in.</summary>
    public const uint StageBgmBase = 0x80010000u;

    /// <summary>
    /// A music id passes only if it sets no bits above the low 10. For example, 19 passes and 1024
    /// fails.
    /// </summary>
    public const uint MsbgnWindowMask = 0x800103FFu;

    /// <summary>Grace frames before queueing a stream target.</summary>
    public const int StreamBseWaitFrames = 90;

    /// <summary>
    /// Sequenced targets wait 45 frames, half the 90 used for stream targets.
    /// </summary>
    public const int SequencedPendingGraceFrames = 45;

    public const int EclipseReservedAdpMax = 52;

    public const ushort NamedStageSentinelMusicId = 1022;

    /// <summary>
    /// This evaluates to 0x80010013, which lies inside the MSBGN window.
    /// </summary>
    public const uint SirenaHotelInteriorMsbgnId = StageBgmBase | 19u;

    public const byte DirectorStateIntroInit = 0;

    public const ushort PadMenuFlag = 1;

    public const ushort PadControlEnabledFlag = 2;

    public const ushort PadTalkCameraFlag = 16;

    /// <summary>True when the music id fits the MSBGN window.</summary>
    public static bool UsesMsbgn(ushort musicId) =>
        (MsbgnId(musicId) & ~MsbgnWindowMask) == 0;

    public static uint MsbgnId(ushort musicId) => StageBgmBase | musicId;

    /// <summary>
    /// Only the low 10 bits are kept, so 1030 gives file 6.
    /// </summary>
    public static int StreamFileId(ushort musicId) => musicId & 0x3FF;

    /// <summary>
    /// An MSBGN main track is stopped only when arming a different stage.
    /// </summary>
    public static bool MustStopStaleMsbgnOnArm(bool sameStageTarget, bool msbgnMainTrackLive) =>
        msbgnMainTrackLive && !sameStageTarget;

    public static bool MustPreserveLiveStreamOnIntroDefer(bool streamAlreadyAudible) =>
        streamAlreadyAudible;

    /// <summary>
    /// A leftover stream counts as armed only when the stage did not really change.
    /// </summary>
    public static bool MustMarkArmedFromLeftoverStreamOnStageChange(bool realStageChange, bool streamAudible) =>
        streamAudible && !realStageChange;

    public static int PendingGraceFrames(bool streamTarget) =>
        streamTarget ? StreamBseWaitFrames : SequencedPendingGraceFrames;

    /// <summary>
    /// Only stream targets wait, and only until BSE has had one chance; sequenced targets never
    /// wait.
    /// </summary>
    public static bool MustWaitForBseStreamBeforeQueue(bool streamTarget, bool anythingAudible, bool alreadyGaveBseAChance) =>
        streamTarget && !alreadyGaveBseAChance;

    public static bool MustQueueExStreamImmediatelyAfterIntroSkip(bool introSkipCompleted) =>
        introSkipCompleted;

    public static bool MustEnterPendingOnQueueFailure(bool queueFailed) => queueFailed;

    /// <summary>
    /// The give-up latch sets exactly when the retry count reaches zero.
    /// </summary>
    public static bool MustLatchGiveUpAfterRetries(int retriesLeft) => retriesLeft == 0;

    /// <summary>
    /// ADP file name for an Ex track stem.
    /// </summary>
    public static string StageAdpFileName(string stem) => stem + ".adp";

    /// <summary>
    /// Areas 93 and above skip retail stage BGM.
    /// </summary>
    public static bool MustSkipRetailStageBgm(byte areaId) =>
        areaId >= CustomStageIds.FirstCustomStage;

    /// <summary>
    /// Same-zone bumps fire several <c>launchLiveMoveStage</c> calls while
    /// LiveManager stays alive. Preserve BSE / WAVE tracks so launch-time music
    /// is not chopped back after it already started.
    /// </summary>
    public static bool MustClearStreamerOnEclipseStageChange(
        bool eclipseBoot, bool sameStage) =>
        eclipseBoot && !sameStage;

    /// <summary>
    /// Stop stale BSE/WAVE when the stage actually changes. Never stop on a
    /// same-stage repeated launch.
    /// </summary>
    public static bool MustStopStaleEclipseStreamOnStageChange(
        bool eclipseBoot, bool sameStage) =>
        eclipseBoot && !sameStage;

    /// <summary>
    /// A stage change never stops all MSBGM; only the per-track stale rules above stop music.
    /// </summary>
    public static bool MustStopAllMsbgmOnEclipseStageChange => false;

    public static bool ShouldDeferMusicArm(bool directorBelowNormal, bool simpleDemoCamera) =>
        directorBelowNormal || simpleDemoCamera;

    /// <summary>
    /// Retail stage init music never ran this stage run — start it once when
    /// nothing is audible, no custom music is armed and no Tropical Freeze,
    /// Sunset story or numeric stream owns the stage.
    /// </summary>
    public static bool MustStartRetailBgmWhenSilent(
        bool eclipse,
        bool customMusicArmed,
        bool deferring,
        bool anythingAudible,
        bool tropicalFreeze = false,
        bool sunsetStory = false,
        bool numericStream = false) =>
        eclipse && !tropicalFreeze && !sunsetStory && !customMusicArmed &&
        !deferring && !anythingAudible && !numericStream;

    /// <summary>
    /// A numeric stream arms only when no named track is armed, nothing is deferring and no stream
    /// is audible.
    /// </summary>
    public static bool MustArmEclipseNumericStream(
        bool eclipse,
        bool namedCustomArmed,
        bool deferring,
        bool streamAudible,
        bool numericStream) =>
        eclipse && numericStream && !namedCustomArmed && !deferring && !streamAudible;

    public static bool MustSkipRawStartStageBgmForEclipseStream(bool numericStream) =>
        numericStream;

    /// <summary>
    /// Patched stage-init music runs only on reskin story boots, while nothing defers or plays.
    /// </summary>
    public static bool MustCallPatchedStageInitMusic(
        bool reskinStory, bool deferring, bool anythingAudible) =>
        reskinStory && !deferring && !anythingAudible;

    /// <summary>
    /// After intro-skip, recover stage BGM on Eclipse / Tropical Freeze boots
    /// unless Sunset owns the story BGM.
    /// </summary>
    public static bool MustRecoverStageBgmAfterIntroSkip(
        bool eclipse, bool tropicalFreeze, bool sunsetOwnsStoryBgm) =>
        (eclipse || tropicalFreeze) && !sunsetOwnsStoryBgm;

    /// <summary>
    /// The 93 cutoff matches MustSkipRetailStageBgm; from 93 up the game never owns stage music.
    /// </summary>
    public static bool BseReskinLetsGameOwnStageMusic(bool reskinBoot, byte areaId) =>
        reskinBoot && areaId < CustomStageIds.FirstCustomStage;

    /// <summary>
    /// Sunset boots share the reskin rule exactly.
    /// </summary>
    public static bool SunsetLetsGameOwnStageMusic(bool sunsetBoot, byte areaId) =>
        BseReskinLetsGameOwnStageMusic(sunsetBoot, areaId);

    /// <summary>Tropical Freeze never hands stage music to the game.</summary>
    public static bool TropicalFreezeLetsGameOwnStageMusic(bool tropicalFreezeBoot, byte areaId) =>
        false;

    public static bool MustStopStaleBseReskinMusicOnStageChange(bool reskinBoot, bool sameStage) =>
        reskinBoot && !sameStage;

    public static bool MustStopStaleSunsetMusicOnStageChange(
        bool sunsetBoot, bool sameStage) =>
        sunsetBoot && !sameStage;

    /// <summary>
    /// Tropical Freeze music is never stopped by this stage-change rule.
    /// </summary>
    public static bool MustStopStaleTropicalFreezeMusicOnStageChange(bool tropicalFreezeBoot, bool sameStage) =>
        false;

    /// <summary>
    /// Music stops only when leaving 7 or 65 for a different area.
    /// </summary>
    public static bool MustStopHotelInteriorMusicOnLeave(byte currentArea, byte nextArea) =>
        currentArea != nextArea && IsHotelInteriorMusicArea(currentArea);

    /// <summary>
    /// Area 7 plays sequenced Delfino BGM and area 65 plays an Ex stream.
    /// </summary>
    public static bool IsHotelInteriorMusicArea(byte areaId) =>
        areaId is HotelSoundEpisodePolicy.SirenaHotelAreaId or EclipseCollectibleMaps.StageLacrimaHotelInterior;

    public static bool HotelInteriorUsesSequencedDelfinoBgm(byte areaId) =>
        areaId == HotelSoundEpisodePolicy.SirenaHotelAreaId;

    public static bool HotelInteriorUsesExStream(byte areaId) =>
        areaId == EclipseCollectibleMaps.StageLacrimaHotelInterior;

    public static bool MustSkipPerFrameSunsetStoryTearDown(
        bool sunsetBoot, byte areaId) =>
        SunsetLetsGameOwnStageMusic(sunsetBoot, areaId);

    /// <summary>
    /// This matches the reskin area cutoff of 93.
    /// </summary>
    public static bool MustSkipPerFrameTropicalFreezeStoryTearDown(bool tropicalFreezeBoot, byte areaId) =>
        tropicalFreezeBoot && areaId < CustomStageIds.FirstCustomStage;

    /// <summary>
    /// Hold when the area changes, or when the current episode matches neither the load episode nor
    /// the mission episode.
    /// </summary>
    public static bool MustHoldLauncherWarpIntroSkip(
        byte currentArea,
        byte currentEpisode,
        byte destArea,
        byte destLoadEpisode,
        byte destMissionEpisode) =>
        currentArea != destArea ||
        (currentEpisode != destLoadEpisode && currentEpisode != destMissionEpisode);

    public static bool MustWaitOutDirectorIntroInit(bool destLoaded, byte directorState) =>
        destLoaded && directorState == DirectorStateIntroInit;

    /// <summary>
    /// Expired frames override both the playable check and the intro-init check, but a loaded
    /// destination is always required.
    /// </summary>
    public static bool MustCompleteLauncherWarpIntroSkip(
        bool destLoaded,
        byte directorState,
        bool playable,
        bool framesExpired) =>
        destLoaded && (playable || framesExpired) &&
        (directorState != DirectorStateIntroInit || framesExpired);

    /// <summary>Clears the menu and talk-camera flags and sets control enabled.</summary>
    public static ushort PlayablePadFlagsAfterIntroSkip(ushort flags) =>
        (ushort)((flags & ~(PadMenuFlag | PadTalkCameraFlag)) | PadControlEnabledFlag);

    /// <summary>
    /// The talk-camera bit does not affect the walk stick. For example, flags 0x0011 after
    /// intro-skip become 0x0002, which allows walking.
    /// </summary>
    public static bool PadAllowsWalkStick(ushort flags) =>
        (flags & PadMenuFlag) == 0 && (flags & PadControlEnabledFlag) != 0;
}
