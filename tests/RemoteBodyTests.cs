/*
 * Checks the static rules for drawing remote players: animation rate and blend, waist lean
 * packing, water spray and splash budgets, warp effect bursts, owned-shine hiding and session
 * messages. Each rule is a pure method, so every assertion pairs fixed inputs with an expected
 * value. Several assertions chain two calls to show that an encode and its decode agree.
 */
namespace MIRETO.Tests;

/// <summary>Remote body replication, shine ownership and session text.</summary>
public sealed class RemoteBodyTests
{
    [Fact]
    public void AnimSyncKeepsFullRateAndRunBlendRules()
    {
        // Run1 needs full-rate animation. Id 6 needs it when the second argument is 0, and 500
        // needs it with 0x1087.
        Assert.True(RemoteAnimSyncPolicy.NeedsFullRateCalcAnim(RemoteAnimSyncPolicy.AnimRun1));
        Assert.False(RemoteAnimSyncPolicy.NeedsFullRateCalcAnim(6));
        Assert.True(RemoteAnimSyncPolicy.NeedsFullRateCalcAnim(6, 0));
        Assert.True(RemoteAnimSyncPolicy.NeedsFullRateCalcAnim(500, 0x1087));
        // The cheap apply is refused for Run1 and allowed for Wait, whether the first flag is on
        // or off.
        Assert.False(RemoteAnimSyncPolicy.AllowsCheapApply(true, 3, RemoteAnimSyncPolicy.AnimRun1, 0));
        Assert.True(RemoteAnimSyncPolicy.AllowsCheapApply(true, 3, RemoteAnimSyncPolicy.AnimWait, 0));
        Assert.True(RemoteAnimSyncPolicy.AllowsCheapApply(false, 3, RemoteAnimSyncPolicy.AnimWait, 0));
        Assert.Equal(1, RemoteAnimSyncPolicy.OverrideVisualIntervalForLocomotion(4, true, 1, 0));
        // Speed 0 rebuilds a 0.88 run blend and speed 40 gives 0. The speed derived from Run1 with
        // a NaN input and -32 maps back to 0.04.
        Assert.Equal(0.88f, RemoteAnimSyncPolicy.ReconstructRunBlendFromSpeed(0), 4);
        Assert.Equal(0f, RemoteAnimSyncPolicy.ReconstructRunBlendFromSpeed(40));
        Assert.Equal(0.04f, RemoteAnimSyncPolicy.ReconstructRunBlendFromSpeed(
            RemoteAnimSyncPolicy.LocomotionSpeedForRunBlend(RemoteAnimSyncPolicy.AnimRun1, float.NaN, -32)), 4);
        // A blend rebuilt from hand index 0, 1 or 2 exports back to the same index.
        foreach (byte hand in new byte[] { 0, 1, 2 })
            Assert.Equal(hand, RemoteAnimSyncPolicy.ExportRunHandIndex(RemoteAnimSyncPolicy.ReconstructRunBlendFromHand(hand)));
        Assert.Equal(RemoteAnimSyncPolicy.UpperNone, RemoteAnimSyncPolicy.OverlayBckForAnim(RemoteAnimSyncPolicy.AnimSwimDive));
        Assert.Equal(RemoteAnimSyncPolicy.UpperSwimPumpBck, RemoteAnimSyncPolicy.OverlayBckForAnim(282));
        // Sanitizing clears bit 0x00100000 and keeps bit 0x00000001.
        Assert.Equal(0x0000_0001u, RemoteAnimSyncPolicy.SanitizeRemoteState(0x0010_0001));
        Assert.True(RemoteAnimSyncPolicy.ShouldLerpAnimFrame(5, 5, 60000, 200));
        Assert.False(RemoteAnimSyncPolicy.ShouldLerpAnimFrame(190, 190, 0, 10));
        // At t = 1 the fixed lerp from 60000 lands on the target, 200. From 100 toward 9000 at t =
        // 0.5 it returns 9000, not the midpoint 4550.
        Assert.Equal(200f, RemoteAnimSyncPolicy.LerpAnimFrameFixed(60000, 200, 1f));
        Assert.Equal(9000f, RemoteAnimSyncPolicy.LerpAnimFrameFixed(100, 9000, 0.5f));
        Assert.Equal(RemoteAnimSyncPolicy.AnimRun1, RemoteAnimSyncPolicy.CanonicalJumpSprayWireAnim(RemoteAnimSyncPolicy.AnimRun1, true));
    }

    [Fact]
    public void WalkLeanPacksAndSkipsBodyAngleFreePacks()
    {
        // Pitch 6000 packs to 192 and unpacks to 6047, so the byte form loses precision.
        // short.MinValue comes back clamped to -12000.
        Assert.Equal(192, RemoteWalkLeanPolicy.EncodeWaistPitch(6000));
        Assert.Equal(6047, RemoteWalkLeanPolicy.DecodeWaistPitch(192));
        Assert.Equal(-12000, RemoteWalkLeanPolicy.DecodeWaistPitch(RemoteWalkLeanPolicy.EncodeWaistPitch(short.MinValue)));
        // The skip check trims the name and ignores case.
        Assert.True(RemoteWalkLeanPolicy.ShouldSkipWalkLean(" shadow MARIO "));
        Assert.False(RemoteWalkLeanPolicy.ShouldSkipWalkLean("Mario"));
        Assert.Equal(3680f, RemoteWalkLeanPolicy.ReconstructWaistPitch(0f, RemoteWalkLeanPolicy.AnimRun1, 230f, 0f));
        Assert.Equal(0f, RemoteWalkLeanPolicy.ReconstructWaistPitch(50f, RemoteWalkLeanPolicy.AnimRun1, 1f, 12000f));
        Assert.False(RemoteWalkLeanPolicy.ShouldReconstructWaistPitch(9f, 0f, 230f));
        Assert.True(RemoteWalkLeanPolicy.ShouldReconstructWaistPitch(8f, 100f, 230f));
    }

    [Fact]
    public void WaterEmitBudgetsAndSpawnAccumulator()
    {
        // An emitter that is not visible is culled even at distance 1, and a huge distance gives
        // Far.
        Assert.Equal(RemoteWaterEmitPolicy.Budget.Cull, RemoteWaterEmitPolicy.BudgetFromDistance(1f, renderVisible: false));
        Assert.Equal(RemoteWaterEmitPolicy.Budget.Far, RemoteWaterEmitPolicy.BudgetFromDistance(1e9f));
        // With these inputs the squared near-stream cutoff is 4. Near at a squared distance of 5
        // lies past it and drops to Mid, unless the last flag keeps it.
        var cutoff = RemoteWaterEmitPolicy.NearStreamCutoffSq(9, 1, 4, 16);
        Assert.Equal(4f, cutoff);
        Assert.Equal(RemoteWaterEmitPolicy.Budget.Mid, RemoteWaterEmitPolicy.ApplyNearStreamCap(RemoteWaterEmitPolicy.Budget.Near, 5f, cutoff, false));
        Assert.Equal(RemoteWaterEmitPolicy.Budget.Near, RemoteWaterEmitPolicy.ApplyNearStreamCap(RemoteWaterEmitPolicy.Budget.Near, 5f, cutoff, true));
        Assert.Equal(12, RemoteWaterEmitPolicy.RemoteRoom(256, 180));
        // Near spends whole units from 4.5, returning 4 and leaving 0.5. Far with 1 returns 0 and
        // zeroes the 100 stored. Restoring 6 planned against 4 spent puts the 2 unspent back.
        float accum = 4.5f;
        Assert.Equal(4, RemoteWaterEmitPolicy.ConsumeAccum(ref accum, RemoteWaterEmitPolicy.Budget.Near, 0));
        Assert.Equal(0.5f, accum);
        accum = 100f;
        Assert.Equal(0, RemoteWaterEmitPolicy.ConsumeAccum(ref accum, RemoteWaterEmitPolicy.Budget.Far, 1));
        Assert.Equal(0f, accum);
        RemoteWaterEmitPolicy.RestoreUnspent(ref accum, 6, 4);
        Assert.Equal(2f, accum);
    }

    [Fact]
    public void WaterExitOccupancyForPoolAndThinkWater()
    {
        var pool = RemoteWaterExitPolicy.IsPoolType(BgCollisionTypes.PoolWater);
        Assert.True(pool && !RemoteWaterExitPolicy.IsWaterSurfaceType(BgCollisionTypes.PoolWater));
        Assert.True(RemoteWaterExitPolicy.IsWaterSurfaceType(0x212) && !RemoteWaterExitPolicy.IsPoolType(0x212));
        // At bodyY equal to waterHeight, a pool counts as left and other water as occupied. A true
        // blooperSurf makes it unoccupied.
        Assert.False(RemoteWaterExitPolicy.Occupied(false, false, true, isPool: true, bodyY: 100, waterHeight: 100));
        Assert.True(RemoteWaterExitPolicy.Occupied(false, false, true, isPool: false, bodyY: 100, waterHeight: 100));
        Assert.False(RemoteWaterExitPolicy.Occupied(true, blooperSurf: true, true, false, 0, 100));
        Assert.True(RemoteWaterExitPolicy.UseShallowSplash(true, pool));
        // The sticky check holds at 124 over a water height of 100 and lets go at 125.
        Assert.True(RemoteWaterExitPolicy.StickyOccupied(false, true, 124, 100, true));
        Assert.False(RemoteWaterExitPolicy.StickyOccupied(false, true, 125, 100, true));
        Assert.Equal(11f, RemoteWaterExitPolicy.SplashSpeedY(-3f, 2f, true));
        Assert.True(RemoteWaterExitPolicy.ShouldFireExitSplash(true, false, false));
        // A culled budget allows no exit burst cards.
        Assert.Equal(0, RemoteWaterExitPolicy.ExitBurstCardCap(RemoteWaterEmitPolicy.Budget.Cull));
    }

    [Fact]
    public void WarpBurstsComeFromStateEdges()
    {
        // Bursts come from the state change. From uint.MaxValue, WarpOut gives Appear and WarpIn
        // gives none. From 1, WarpIn with the extra bit 0x200 still gives Leave. WarpIn to
        // Disappear gives none, while 1 to Disappear gives Leave.
        Assert.Equal(RemoteWarpVfxPolicy.Burst.Appear, RemoteWarpVfxPolicy.BurstFromEdge(uint.MaxValue, RemoteWarpVfxPolicy.WarpOut));
        Assert.Equal(RemoteWarpVfxPolicy.Burst.None, RemoteWarpVfxPolicy.BurstFromEdge(uint.MaxValue, RemoteWarpVfxPolicy.WarpIn));
        Assert.Equal(RemoteWarpVfxPolicy.Burst.Leave, RemoteWarpVfxPolicy.BurstFromEdge(1, RemoteWarpVfxPolicy.WarpIn | 0x200));
        Assert.Equal(RemoteWarpVfxPolicy.Burst.None, RemoteWarpVfxPolicy.BurstFromEdge(RemoteWarpVfxPolicy.WarpIn, RemoteWarpVfxPolicy.Disappear));
        Assert.Equal(RemoteWarpVfxPolicy.Burst.Leave, RemoteWarpVfxPolicy.BurstFromEdge(1, RemoteWarpVfxPolicy.Disappear));
        Assert.True(RemoteWarpVfxPolicy.IsWarpTransition(319) && !RemoteWarpVfxPolicy.IsWarpTransition(312));
        // Losing stage presence gives Appear from state 1 but nothing from WarpIn.
        Assert.Equal(RemoteWarpVfxPolicy.Burst.Appear, RemoteWarpVfxPolicy.BurstOnStagePresenceLoss(1));
        Assert.Equal(RemoteWarpVfxPolicy.Burst.None, RemoteWarpVfxPolicy.BurstOnStagePresenceLoss(RemoteWarpVfxPolicy.WarpIn));
        Assert.True(RemoteWarpVfxPolicy.ShouldEmitOnPresenceLoss(true, true, snapshotValid: true, sameStage: false));
    }

    [Fact]
    public void OwnedShinesHideAndSessionTextReads()
    {
        // The non-eclipse scan limit excludes shine 150 and the eclipse limit includes it.
        // IdleSpin is hidden and AppearCircle is not. With the manhunt flag, shine 86 stays shown
        // in the Airstrip area and is hidden in area 3.
        var limit = ShineHidePolicy.OwnershipScanLimit(eclipse: false);
        Assert.True(ShineHidePolicy.ShouldHideOwnedActor(5, limit, ShineHidePolicy.IdleSpin));
        Assert.False(ShineHidePolicy.ShouldHideOwnedActor(5, limit, ShineHidePolicy.AppearCircle));
        Assert.False(ShineHidePolicy.ShouldHideOwnedActor(150, limit, ShineHidePolicy.IdleSpin));
        Assert.True(ShineHidePolicy.ShouldHideOwnedActor(150, ShineHidePolicy.OwnershipScanLimit(true), ShineHidePolicy.IdleSpin));
        Assert.False(ShineHidePolicy.ShouldHideOwnedActor(86, limit, ShineHidePolicy.IdleSpin, true, ManhuntPolicy.AirstripAreaId));
        Assert.True(ShineHidePolicy.ShouldHideOwnedActor(86, limit, ShineHidePolicy.IdleSpin, true, 3));
        Assert.True(ShineGraffitiPolicy.IsAllowedShineId(97) && !ShineGraffitiPolicy.IsAllowedShineId(98));
        // A blank host becomes "the host", and a given host is trimmed before the port is added.
        Assert.Equal("Could not reach the host:7777 in 10 seconds. Use the same Radmin network, allow TCP and UDP on that port, and wait until the host shows Hosting.",
            SessionUserMessages.ConnectTimedOut(" ", 7777));
        Assert.StartsWith("Could not reach 10.0.0.2:1 ", SessionUserMessages.ConnectTimedOut(" 10.0.0.2 ", 1));
    }
}
