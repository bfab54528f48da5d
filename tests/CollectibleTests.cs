/*
 * Checks the packing of blue-coin flags and the shine flag ids. Eclipse bank stages and vanilla
 * stages each pack into their own flag pool, and every packed flag unpacks to the same stage and
 * coin. The tests also fix the per-area caps and flag widths, the type-6 shine flag ids and the
 * shine id ranges.
 */
namespace MIRETO.Tests;

/// <summary>Blue-coin flag packing and shine flags.</summary>
public sealed class CollectibleTests
{
    [Fact]
    public void EveryBankStagePacksToItsOwnFlagAndBack()
    {
        var flags = new HashSet<uint>();
        // Stages 61 to 76 except 73, each with coin 19, must give distinct flags that unpack to
        // the same stage and coin.
        foreach (byte stage in Enumerable.Range(61, 16).Where(s => s != 73))
        {
            Assert.True(EclipseCollectibleMaps.TryPackBlueFlag(stage, 19, out var flag));
            Assert.True(flags.Add(flag));
            Assert.True(EclipseCollectibleMaps.TryUnpackBlueFlag(flag, out var back, out var coin));
            Assert.Equal((stage, (byte)19), (back, coin));
        }

        // The largest flag packed is EclipseBlueFlagEnd - 1, the top of the Eclipse pool.
        Assert.Equal(EclipseCollectibleMaps.EclipseBlueFlagEnd - 1, flags.Max());
    }

    /// <summary>
    /// Stages 73, 78 and 0 are refused, as are coin 20 on stage 62 and coin 50 on stage 3.
    /// </summary>
    [Theory]
    [InlineData(73, 0)]
    [InlineData(78, 0)]
    [InlineData(62, 20)]
    [InlineData(0, 0)]
    [InlineData(3, 50)]
    public void StagesAndCoinsOutsideThePoolsAreRefused(byte stage, byte coin) =>
        Assert.False(EclipseCollectibleMaps.TryPackBlueFlag(stage, coin, out _));

    [Fact]
    public void VanillaStagesRoundTripThroughTheVanillaPool()
    {
        Assert.True(EclipseCollectibleMaps.TryPackBlueFlag(9, 49, out var flag));
        // Vanilla stage 9, coin 49, lands on the last vanilla flag. EclipseBlueFlagEnd itself is
        // one past the pool and does not unpack.
        Assert.Equal(EclipseCollectibleMaps.VanillaBlueFlagEnd - 1, flag);
        Assert.True(EclipseCollectibleMaps.TryUnpackBlueFlag(flag, out var stage, out var coin));
        Assert.Equal(((byte)9, (byte)49), (stage, coin));
        Assert.False(EclipseCollectibleMaps.TryUnpackBlueFlag(EclipseCollectibleMaps.EclipseBlueFlagEnd, out _, out _));
        Assert.False(EclipseCollectibleMaps.IsEclipseBlueOwnershipFlag(flag));
    }

    [Fact]
    public void CapsWidthsAndShineFlags()
    {
        // Area 78 holds no blues. Areas 67, 68 and 73 cap at 20, 10 and 50.
        Assert.Equal(0, EclipseCollectibleMaps.BlueCapForArea(78));
        Assert.Equal(20, EclipseCollectibleMaps.BlueCapForArea(67));
        Assert.Equal(10, EclipseCollectibleMaps.BlueCapForArea(68));
        Assert.Equal(50, EclipseCollectibleMaps.BlueCapForArea(73));
        Assert.Equal(20, EclipseCollectibleMaps.FlagManagerBlueWidthForArea(76));
        // 65541 is 0x10005 and 393280 is 0x60040, for shines 5 and 120.
        Assert.Equal(65541u, EclipseCollectibleMaps.Type6FlagIdForShine(5));
        Assert.Equal(393280u, EclipseCollectibleMaps.Type6FlagIdForShine(120));
        // Area 62 owns shines 130 to 139, and area 65 has no range.
        Assert.True(EclipseCollectibleMaps.TryShineIdRange(62, out var first, out var last));
        Assert.Equal(((byte)130, (byte)139), (first, last));
        Assert.False(EclipseCollectibleMaps.TryShineIdRange(65, out _, out _));
    }
}
