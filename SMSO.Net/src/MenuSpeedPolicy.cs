namespace SMSO.Net;

/// <summary>
/// Vanilla star-select stage-load wipe tempo and the NTSC-U code addresses the fader and
/// shine-select speed patches hook.
/// </summary>
public static class MenuSpeedPolicy
{
    /// <summary>
    /// Divisor for FaderMultiplier, e.g. retrace count 1 gives a multiplier of 2 / 3.
    /// </summary>
    public const float FaderFrameRate = 3f;
    public const float ShineSelectFrameRate = 3f;

    /// <summary>Retail shine-select slide frames (<c>in_out_stage40</c>).</summary>
    public const int ShineSelectBaseFrames = 40;

    /// <summary>Retail shine-select page offset (<c>in_out_stage25.5</c>).</summary>
    public const float ShineSelectSlide = 25.5f;

    /// <summary>NTSC-U start-wipe code address.</summary>
    public const uint StartWipeNtscU = 0x8013F860u;

    /// <summary>NTSC-U request-wipe fader branch.</summary>
    public const uint RequestWipeFaderBl0 = 0x8013F978u;

    public const uint HxMotionUpdateNtscU = 0x80181D74u;

    /// <summary>NTSC-U call sites of the shine-select increase/decrease starts.</summary>
    public const uint StartIncreaseCallNtscU = 0x80173B4Cu;
    public const uint StartDecreaseCallNtscU = 0x801737ACu;

    /// <summary>NTSC-U shine-select increase/decrease start functions.</summary>
    public const uint StartIncreaseFnNtscU = 0x8017872Cu;
    public const uint StartDecreaseFnNtscU = 0x80178628u;

    public const uint Coord2DSetValueNtscU = 0x8013EB58u;

    /// <summary>
    /// Use the BSE fps exports only when both the fader and the shine-select exports are present.
    /// </summary>
    public static bool PreferBseFpsExports(bool faderExport, bool shineSelectExport) =>
        faderExport && shineSelectExport;

    /// <summary>
    /// Hardware DOL fallbacks are allowed for every game profile.
    /// </summary>
    public static bool AllowFallbackDolPatches(GameProfileId id) => true;

    /// <summary>Stage <c>Env*</c> freeze path: skip legacy clock probes during direct load/GameMain.</summary>
    public static bool ForceFaderMultiplierOne(
        bool directLoadLoop,
        bool directMainLoop,
        bool gameBoot,
        bool gameBootLogo,
        bool gameIntro) =>
        directLoadLoop || directMainLoop || gameBoot || gameBootLogo || gameIntro;

    /// <summary>
    /// Count 1 doubles and 0 quadruples. Any other count, including 2 or negatives, gives 1.
    /// </summary>
    public static float FpsScaleFromRetrace(int retraceCount) => retraceCount switch
    {
        1 => 2f,
        0 => 4f,
        _ => 1f,
    };

    public static float FaderMultiplier(float rate, int retraceCount, bool forceOne)
    {
        // A zero rate returns 1 rather than dividing by zero.
        if (rate == 0f)
        {
            return 1f;
        }

        if (forceOne)
        {
            return 1f;
        }

        // For example, retrace count 0 at rate 3 gives 4 / 3.
        return FpsScaleFromRetrace(retraceCount) / rate;
    }

    public static float ShineSelectMultiplier(float rate, int retraceCount)
    {
        if (rate == 0f)
        {
            return 1f;
        }

        return FpsScaleFromRetrace(retraceCount) / rate;
    }

    public static int ShineSelectFrames(int baseFrames, float frameScalar)
    {
        if (frameScalar == 0f)
        {
            // A zero scalar keeps the base frames rather than dividing by zero.
            return baseFrames;
        }

        // Truncates toward zero, e.g. 40 frames at scalar 3 gives 13, not 13.33.
        return (int)(baseFrames / frameScalar);
    }
}
