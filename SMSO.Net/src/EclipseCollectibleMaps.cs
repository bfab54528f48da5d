namespace SMSO.Net;

/// <summary>
/// Shine and blue coin flag id maps for the Eclipse catalogue. Retail
/// stages keep the vanilla 50-per-stage blue pool; Eclipse stages 61..76
/// (skipping 73) pack into a 15-slot bank of 20 ids each.
///
/// All ranges are inclusive [base, base + capacity).
/// </summary>
public static class EclipseCollectibleMaps
{
    /// <summary>
    /// Capacity of the Eclipse shine slot pool.
    /// </summary>
    public const int MaxShineCount = 240;

    /// <summary>Wire packet shine bitset width (must cover <see cref="MaxShineCount" />).</summary>
    public const int WireShineBitCapacity = 256;

    /// <summary>
    /// Vanilla shine ids 0..119 fit in the low bits of this base, so OR-ing the id gives the same
    /// result as adding it.
    /// </summary>
    public const uint VanillaShineCardBase = 65536u;
    /// <summary>
    /// Shine ids from 120 up are counted from here; shine 120 maps to 393280 and shine 199 to
    /// 393359.
    /// </summary>
    public const uint ExtraShineType6Base = 393280u;
    /// <summary>Highest vanilla retail shine id.</summary>
    public const byte VanillaShineIdMaxInclusive = 119;

    /// <summary>Vanilla blue pool base + per-stage width (retail).</summary>
    public const uint VanillaBlueFlagBase = 65656u;
    /// <summary>
    /// Nine retail stages of 50 ids each end the vanilla pool at 65656 + 450 = 66106.
    /// </summary>
    public const int VanillaBluePerStage = 50;
    /// <summary>
    /// This value is also the Eclipse base, so the two pools touch and never overlap.
    /// </summary>
    public const uint VanillaBlueFlagEnd = 66106u;

    /// <summary>
    /// Eclipse blue pool, packed at fixed 20-id slots per bank stage.
    /// </summary>
    public const uint EclipseBlueFlagBase = 66106u;
    /// <summary>
    /// Every bank slot is 20 ids wide, even where the blue cap is lower.
    /// </summary>
    public const int EclipseBluePerStageDefault = 20;
    public const int EclipseBluePerStagePostgame = 10;

    /// <summary>Blue width the flag manager uses on bank stages.</summary>
    public const int EclipseBlueFlagManagerWidth = 20;

    public const byte StageErto = 61;
    public const byte StageHotelLacrima = 64;
    public const byte StageLacrimaHotelInterior = 65;
    public const byte StageLacrimaBackhouse = 66;

    public const byte StageUnused73 = 73;
    /// <summary>Slot without blue coins: packing fails and its blue caps are 0.</summary>
    public const byte StageIsleDelfino = 78;
    public const byte StagePeachCastle = 77;

    /// <summary>Highest Eclipse catalog course id.</summary>
    public const byte StageLast = 92;
    /// <summary>
    /// Ids 61..76 are 16 values; leaving out 73 leaves 15 slots.
    /// </summary>
    public const int EclipseBlueBankStageSlots = 15;
    /// <summary>
    /// 66106 + 15 * 20 = 66406, an exclusive end.
    /// </summary>
    public const uint EclipseBlueFlagEnd = 66406u;

    /// <summary>
    /// This is the first id after the highest vanilla shine id, 119.
    /// </summary>
    public const byte ErtoFamilyShineBase = 120;
    public const byte IsleTrailShineFirst = 199;
    public const byte IsleTrailShineLast = 206;
    public const byte IsleTrainCarShine = 220;
    public const byte PlazaBlueRewardShineFirst = 221;
    public const byte PlazaBlueRewardShineLast = 238;
    public const byte PlazaHundredCoinShine = 239;

    /// <summary>True for course ids in the Eclipse catalogue range.</summary>
    public static bool IsEclipseCatalogCourse(byte courseId) =>
        courseId >= StageErto && courseId <= StageLast;

    /// <summary>Eclipse bank stages: 61..76, except 73.</summary>
    public static bool UsesEclipseBlueBank(byte areaId) =>
        areaId is >= StageErto and < StagePeachCastle and not StageUnused73;

    /// <summary>
    /// Stage 78 is checked first so that it reports no blue width at all.
    /// </summary>
    public static int FlagManagerBlueWidthForArea(byte areaId)
    {
        if (areaId == StageIsleDelfino)
            return 0;
        if (UsesEclipseBlueBank(areaId))
            return EclipseBlueFlagManagerWidth;
        return VanillaBluePerStage;
    }

    /// <summary>
    /// Stage 78 has a cap of 0 and every non-bank stage keeps the vanilla 50.
    /// </summary>
    public static int BlueCapForArea(byte areaId)
    {
        if (areaId == StageIsleDelfino)
            return 0;
        if (!UsesEclipseBlueBank(areaId))
            return VanillaBluePerStage;
        // Arms are tried in order, so 64..67 already match the first arm and keep 20. The postgame
        // cap of 10 covers 68..76. The packed slot stays 20 wide either way.
        return areaId is >= StageErto and <= 67 ? EclipseBluePerStageDefault :
            areaId is >= StageHotelLacrima and <= 76 ? EclipseBluePerStagePostgame :
            EclipseBluePerStageDefault;
    }

    /// <summary>Catalog <c>shineStage</c> → Eclipse 15-slot bank index (skips 73).</summary>
    public static bool TryEclipseBlueStageIndex(byte shineStage, out int stageIndex)
    {
        stageIndex = 0;
        // Only 61..76 can map, and 73 is rejected before any index is computed.
        if (shineStage is < StageErto or > 76 || shineStage == StageUnused73)
            return false;
        int raw = shineStage;
        if (raw > StageUnused73) raw -= 1;
        raw -= StageErto;
        // The result must land in the 15 bank slots (0..14). For example, 61 gives 0 and 76 gives
        // 14.
        if (raw is < 0 or >= EclipseBlueBankStageSlots)
            return false;
        stageIndex = raw;
        return true;
    }

    public static bool TryPackBlueFlag(byte shineStage, byte coinId, out uint flagId)
    {
        flagId = 0;
        if (shineStage == StageIsleDelfino)
            return false;
        if (TryEclipseBlueStageIndex(shineStage, out var stageIndex))
        {
            if (coinId >= EclipseBluePerStageDefault)
                return false;
            // Stage 62, coin 5 gives 1 * 20 + 5 + 66106 = 66131.
            flagId = (uint)(stageIndex * EclipseBluePerStageDefault + coinId + EclipseBlueFlagBase);
            return true;
        }
        // Stage 0 would underflow the (shineStage - 1) term, so it is rejected.
        if (shineStage == 0 || coinId >= VanillaBluePerStage)
            return false;
        // flagId keeps this computed value even when the range check below returns false.
        flagId = ((uint)(shineStage - 1) * VanillaBluePerStage) + coinId + VanillaBlueFlagBase;
        // Stages past 9 run into the Eclipse pool; stage 10 lands exactly on 66106 and is refused.
        return flagId < EclipseBlueFlagBase;
    }

    public static bool TryUnpackBlueFlag(uint flagId, out byte shineStage, out byte coinId)
    {
        shineStage = 0;
        coinId = 0;
        if (flagId is >= EclipseBlueFlagBase and < EclipseBlueFlagEnd)
        {
            var local = flagId - EclipseBlueFlagBase;
            var stage = (int)(local / EclipseBluePerStageDefault);
            coinId = (byte)(local % EclipseBluePerStageDefault);
            // Indexes 0..11 map straight to 61..72, and higher indexes step over 73.
            shineStage = stage switch
            {
                <= 11 => (byte)(StageErto + stage),
                _ => (byte)(StageErto + stage + 1),
            };
            return shineStage != StageUnused73 && UsesEclipseBlueBank(shineStage);
        }
        if (flagId is >= VanillaBlueFlagBase and < EclipseBlueFlagBase)
        {
            var local = flagId - VanillaBlueFlagBase;
            var stage = (int)(local / VanillaBluePerStage);
            coinId = (byte)(local % VanillaBluePerStage);
            shineStage = (byte)(stage + 1);
            // The range check above keeps local below 450, so the stage here is 1..9.
            return shineStage is >= 1 and <= 9;
        }
        return false;
    }

    public static bool IsEclipseBlueOwnershipFlag(uint flagId) =>
        flagId is >= EclipseBlueFlagBase and < EclipseBlueFlagEnd;

    public static bool TryShineIdRange(byte areaId, out byte firstInclusive, out byte lastInclusive)
    {
        firstInclusive = 0;
        lastInclusive = 0;
        var baseId = TryErtoFamilyShineBase(areaId);
        if (baseId is null)
            return false;
        firstInclusive = baseId.Value;
        // The range is always 10 ids wide; area 62 gives 130..139.
        lastInclusive = (byte)(baseId.Value + (EclipseBluePerStagePostgame - 1));
        return true;
    }

    public static byte? TryErtoFamilyShineBase(byte areaId)
    {
        // Only areas 61..64 have a shine family. Every other area returns null.
        if (areaId is < StageErto or > StageHotelLacrima)
            return null;
        return (byte)(ErtoFamilyShineBase + (areaId - StageErto) * EclipseBluePerStagePostgame);
    }

    /// <summary>
    /// Map a gameplay shine id to its type-6 ownership flag: vanilla ids
    /// 0..119 sit on the shine card base, higher ids on the extra base.
    /// </summary>
    public static uint Type6FlagIdForShine(byte shineId)
    {
        // Shine 5 gives 65541.
        if (shineId <= VanillaShineIdMaxInclusive)
            return VanillaShineCardBase | shineId;
        return ExtraShineType6Base + (shineId - (uint)ErtoFamilyShineBase);
    }
}
