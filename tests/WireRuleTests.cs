/*
 * Checks the pure rules that work from wire snapshots: Manhunt lives, damage, hit tests, hunter
 * freezes and start detection, the speedrun freezes, proximity voice gain, relay, muffling, jitter
 * and HUD helpers, device choice, and decoding of a held fruit. Each test calls static policy or
 * codec methods with fixed inputs and compares against literal results, so the expected numbers
 * here pin the current tuning. At builds a connected player snapshot on stage 2, episode 1 at a
 * given X, and the with-expressions change one field at a time.
 */
using SunshineMultiplayer.Client.Core;

namespace MIRETO.Tests;

/// <summary>The rules that read wire snapshots — Manhunt, proximity voice, fruit hold.</summary>
public sealed class WireRuleTests
{
    /// <summary>
    /// Grace alone, without the tag or round-complete flags, is the start-sequence state that the
    /// theory below accepts.
    /// </summary>
    private const GameModeFlags Countdown = GameModeFlags.GraceActive;

    [Fact]
    public void ManhuntLivesDamageHitsAndHunterFreeze()
    {
        // Game mode 0 maps to 3 lives and mode 7 to 4.
        Assert.Equal(3, ManhuntPolicy.HuntLivesFromGameMode(0));
        Assert.Equal(4, ManhuntPolicy.HuntLivesFromGameMode(7));
        Assert.Equal(2, ManhuntPolicy.DisplayedRunnerLives(0, 0, 0, false, false));
        // A hunter may damage a runner, but one runner may not damage another.
        Assert.True(ManhuntPolicy.CanMeleeDamage(attackerIsRunner: false, victimIsRunner: true));
        Assert.False(ManhuntPolicy.CanMeleeDamage(attackerIsRunner: true, victimIsRunner: true));
        // A runner's pound is expected to deal exactly 4 HP.
        Assert.Equal(4, ManhuntPolicy.MeleeDamageHp(ManhuntPolicy.PoundDamageHp, attackerIsRunner: true));
        // The first set of coordinates must count as a hit and the second as a miss.
        Assert.True(ManhuntPolicy.MeleeHitsTarget(0, 100, 0, 100, 0, 100));
        Assert.False(ManhuntPolicy.MeleeHitsTarget(0, 100, 0, 147, 0, 0));
        Assert.True(ManhuntPolicy.IsHunter(ManhuntPolicy.HunterRole));
        Assert.True(ManhuntPolicy.UsesRoleNameTags(GameMode.Manhunt));
        Assert.Equal(ManhuntPolicy.ModeId, (byte)GameMode.Manhunt);

        // The grace countdown is computed with a value of 1200, and the first argument of
        // ShouldFreezeHunter alone turns the freeze on or off.
        var countdown = ManhuntPolicy.IsHunterGraceCountdown(Countdown, 1200);
        Assert.True(ManhuntPolicy.ShouldFreezeHunter(true, countdown, false, false, true, false, false));
        Assert.False(ManhuntPolicy.ShouldFreezeHunter(false, countdown, false, false, true, false, false));
        var awaiting = ManhuntPolicy.IsAwaitingPeachIntro(Countdown, 0);
        // While waiting for the Peach intro, the fourth argument decides between freezing and not
        // freezing.
        Assert.True(ManhuntPolicy.ShouldFreezeHunter(true, false, awaiting, true, true, false, false));
        Assert.False(ManhuntPolicy.ShouldFreezeHunter(true, false, awaiting, false, true, false, false));
    }

    [Theory]
    [InlineData(GameModeFlags.GraceActive, true)]
    [InlineData(GameModeFlags.GraceActive | GameModeFlags.TagActive, false)]
    [InlineData(GameModeFlags.GraceActive | GameModeFlags.RoundComplete, false)]
    [InlineData(GameModeFlags.None, false)]
    public void StartSequenceNeedsGraceWithoutTagOrRoundEnd(GameModeFlags flags, bool start)
    {
        // The flags overload and the three-bool overload must agree for every row.
        Assert.Equal(start, ManhuntPolicy.IsStartSequence(flags));
        Assert.Equal(start, ManhuntPolicy.IsStartSequence(
            flags.HasFlag(GameModeFlags.GraceActive), flags.HasFlag(GameModeFlags.TagActive), flags.HasFlag(GameModeFlags.RoundComplete)));
    }

    [Fact]
    public void FreezesStopWhileDyingOrTalking()
    {
        // Dying, an unplayable stage, or talking each lift the freeze, even when the other inputs
        // would freeze.
        Assert.False(SpeedrunPolicy.ShouldFreezePlayers(true, true, dying: true, talking: false));
        Assert.False(SpeedrunPolicy.ShouldFreezePlayers(true, stagePlayable: false, false, false));
        Assert.False(SpeedrunPolicy.ShouldFreezeAfterPeachIntro(true, true, talking: true, true, false));
        // Waiting for the Peach intro is false for a value of 5, and the grace countdown is false
        // for 0.
        Assert.False(ManhuntPolicy.IsAwaitingPeachIntro(Countdown, 5));
        Assert.False(ManhuntPolicy.IsHunterGraceCountdown(Countdown, 0));
    }

    [Fact]
    public void SprayAndLastLifeEdges()
    {
        // Only the last argument changes between these two cases, so 1000 hits and -1000 misses.
        Assert.True(ManhuntPolicy.SprayHitsTarget(0, 0, 0, 0, 0, 0, 1000));
        Assert.False(ManhuntPolicy.SprayHitsTarget(0, 0, 0, 0, 0, 0, -1000));
        Assert.False(ManhuntPolicy.SprayHitsTarget(0, 0, 0, 0, 0, 401, 10));
        // The combat range limit lies between 1300 and 1400 here.
        Assert.True(ManhuntPolicy.SprayCombatHitsTarget(0, 0, 0, 0, 0, 0, 1300, 10));
        Assert.False(ManhuntPolicy.SprayCombatHitsTarget(0, 0, 0, 0, 0, 0, 1400, 10));
        Assert.True(ManhuntPolicy.SprayBallisticHitsTarget(0, 0, 0, 0, 0, 1, 0, -40, 500));
        // With zeros in the sixth through eighth arguments the ballistic check misses, and a 1 in
        // the sixth argument is enough for a hit.
        Assert.False(ManhuntPolicy.SprayBallisticHitsTarget(0, 0, 0, 0, 0, 0, 0, 0, 500));
        Assert.True(ManhuntPolicy.SprayBallisticHitsTarget(0, 0, 0, 0, 0, 1, 0, 0, 500));
        // The two VfxFlags values differ only in 0x10, so that bit decides the result here.
        Assert.True(ManhuntPolicy.IsLastLifeDead(new PlayerSnapshot { VfxFlags = 0x8010 }));
        Assert.False(ManhuntPolicy.IsLastLifeDead(new PlayerSnapshot { VfxFlags = 0x8000 }));
        Assert.Equal(ManhuntPolicy.ShadowMarioBonkState, ManhuntPolicy.KnockbackState(true, false));
        // Marking the victim as truly airborne changes the knockback state from the bonk state to
        // the fire one.
        Assert.Equal(ManhuntPolicy.FireKnockbackState, ManhuntPolicy.KnockbackState(true, false, victimTrulyAirborne: true));
    }

    /// <summary>
    /// Y and Z stay 0, so X alone is the distance between two of these snapshots.
    /// </summary>
    private static PlayerSnapshot At(float x, byte stage = 2, byte episode = 1) =>
        new() { Connected = 1, StageId = stage, EpisodeId = episode, Position = new Vec3 { X = x, Y = 0, Z = 0 } };

    [Fact]
    public void VoiceGainAndRelayBetweenTwoPlayersOnOneStage()
    {
        var local = At(0);
        var near = At(1000);

        // At 1000 units apart the gain is full, 1.
        Assert.Equal(1f, ProximityVoiceMath.GainForPeer(local, near));
        // At 2750 units the expected gain is written as a product of two ratios, 1500/2750 times
        // 1250/2500, about 0.273.
        Assert.Equal(1500f * 1250f / (2750f * 2500f), ProximityVoiceMath.GainForPeer(local, At(2750)), 5);
        Assert.True(ProximityVoiceMath.ShouldRelayVoice(local, near, false));
        // No relay at 4000 units, and a different stage gives zero gain and no relay even at 1000
        // units.
        Assert.False(ProximityVoiceMath.ShouldRelayVoice(local, At(4000), false));
        Assert.Equal(0f, ProximityVoiceMath.GainForPeer(local, At(1000, stage: 3)));
        Assert.False(ProximityVoiceMath.ShouldRelayVoice(local, At(1000, stage: 3), false));
        // Two players at the same spot on stage 15 still cannot hear each other.
        Assert.False(VoiceField3D.CanHear(At(0, 15), At(0, 15)));
        var heard = VoiceField3D.Evaluate(new Vec3(), new Vec3 { Z = 1 }, new Vec3 { Z = 2000 });
        // A source 2000 units away along Z is expected to give 800 / (800 + 1.2 × 1200), about
        // 0.357.
        Assert.Equal(800f / (800f + 1.2f * 1200f), heard.Gain, 4);
    }

    [Fact]
    public void VoiceNeedsBothConnectedOnOneEpisodeAndEveryGate()
    {
        // Different episode IDs on the same stage block hearing, and so does a side with Connected
        // unset.
        Assert.False(ProximityVoiceMath.CanHear(At(0, 6, 6), At(0, 6, 5)));
        Assert.False(ProximityVoiceMath.CanHear(At(0), new PlayerSnapshot { StageId = 2, EpisodeId = 1 }));
        // A disconnected side still relays, but only when every mute and state check passes.
        Assert.True(ProximityVoiceMath.ShouldRelayVoice(At(0), new PlayerSnapshot(), false));
        // Relay fails when the receiver is in state 7, or when the sender is muted.
        Assert.False(ProximityVoiceMath.ShouldRelayVoice(At(0), At(0), false, receiverState: (DolphinState)7));
        Assert.False(ProximityVoiceMath.ShouldRelayVoice(At(0), At(0), true, senderMuted: true));
    }

    [Fact]
    public void VoiceHelpersMuffleJitterHudAndDevices()
    {
        var underwater = At(0) with { ActionIdHi = 0, ActionId = 0x2000 };
        // The ActionId 0x2000 snapshot gives 0.75 muffle at amount 1, while two plain snapshots
        // give 0.325 at 0.5.
        Assert.Equal(0.75f, ProximityVoiceMath.MuffleAmountForPeer(underwater, At(0), 1f));
        Assert.Equal(0.325f, ProximityVoiceMath.MuffleAmountForPeer(At(0), At(0), 0.5f), 5);

        var jitter = new VoiceJitterEstimator();
        jitter.Observe(0, 1000);
        // The timestamp advances 960 while arrival advances 26, and the estimator reports 0.375 ms
        // of jitter from that pair.
        jitter.Observe(960, 1026);
        Assert.Equal(0.375f, jitter.JitterMs, 5);
        for (uint i = 2; i < 40; i++)
            jitter.Observe(i * 960, 1000 + i * 20 + (i % 2) * 60);
        Assert.Equal(VoiceJitterEstimator.MaxTargetMs, jitter.TargetBufferMs);
        jitter.Reset();
        Assert.Equal(VoiceJitterEstimator.DefaultTargetMs, jitter.TargetBufferMs);

        // 0x0B has bits 0, 1 and 3 set, matching the first, second and fourth arguments being
        // true.
        Assert.Equal(0x0B, VoiceHudPolicy.PackFlags(true, true, false, true));
        Assert.False(VoiceHudPolicy.SlotSpeaking(0xFFFF, 16));
        Assert.Equal(0.0125f, VoiceHudPolicy.VadRmsThreshold(75), 5);

        var devices = new List<(string Id, string Name)> { ("a.{1111}", "Mic"), ("b.{2222}", "Headset") };
        // An ID ending in {2222} picks index 1 over the name match at 0. A missing ID falls back
        // to a name compared without case or surrounding spaces, and with no name the result is
        // -1.
        Assert.Equal(1, ProximityVoiceDevicePick.IndexOf(devices, "{2222}", "Mic"));
        Assert.Equal(0, ProximityVoiceDevicePick.IndexOf(devices, "gone", " mic "));
        Assert.Equal(-1, ProximityVoiceDevicePick.IndexOf(devices, "gone", null));
        Assert.Equal("Last used device", ProximityVoiceDevicePick.LabelForMissingDevice("x.{3}"));
    }

    [Fact]
    public void FruitHoldComesFromTheWaterByteThenKine()
    {
        var snap = new PlayerSnapshot { Water = 0xE3, MovementState = 2 };
        var kine = new FruitKine { Enc = FruitSnapshotCodec.EncBanana, Flags = 0x0A };

        // The water byte 0xE3 yields pineapple even though the kine says banana, so the water byte
        // takes priority.
        Assert.True(FruitSnapshotCodec.TryDecodeRemoteHoldEnc(snap, kine, out var enc));
        Assert.Equal(FruitSnapshotCodec.EncPine, enc);
        Assert.True(FruitSnapshotCodec.SnapshotWaterIsFruitHold(0xE3, 0, 0));
        // With 0xE4 in the water byte the kine's banana is used instead. When both paths fail, the
        // out value is reset to 0.
        Assert.True(FruitSnapshotCodec.TryDecodeRemoteHoldEnc(snap with { Water = 0xE4 }, kine, out enc));
        Assert.Equal(FruitSnapshotCodec.EncBanana, enc);
        Assert.False(FruitSnapshotCodec.TryDecodeRemoteHoldEnc(snap with { Water = 0 }, kine with { Flags = 3 }, out enc));
        Assert.Equal(0, enc);
    }

    [Fact]
    public void RidingYoshiOrSurfingRefusesBothPaths()
    {
        var snap = new PlayerSnapshot { Water = 0xE1, MovementState = 2 };
        var kine = new FruitKine { Enc = FruitSnapshotCodec.EncCoconut, Flags = 2 };
        var surfWord = BlooperSurfPolicy.SurfAction;

        // Each way of riding Yoshi refuses the hold: the Yoshi nozzle or the on-Yoshi VFX flag.
        Assert.False(FruitSnapshotCodec.TryDecodeRemoteHoldEnc(snap with { NozzleId = YoshiSnapshotCodec.YoshiNozzleId }, kine, out _));
        Assert.False(FruitSnapshotCodec.TryDecodeRemoteHoldEnc(snap with { VfxFlags = YoshiSnapshotCodec.VfxOnYoshi }, kine, out _));
        // The 32-bit surf action is split into its low 16 bits in ActionId and high 16 bits in
        // ActionIdHi.
        Assert.False(FruitSnapshotCodec.TryDecodeRemoteHoldEnc(
            snap with { ActionId = (ushort)surfWord, ActionIdHi = (ushort)(surfWord >> 16) }, kine, out _));
        // MovementState 3 rejects the water path, and a durian with flags 2 rejects the kine path.
        Assert.False(FruitSnapshotCodec.SnapshotWaterIsFruitHold(snap with { MovementState = 3 }));
        Assert.False(FruitSnapshotCodec.SnapshotKineIsFruitHold(FruitSnapshotCodec.EncDurian, 2));
        Assert.True(FruitSnapshotCodec.IsThrowRelease(0, FruitSnapshotCodec.AnimNpcThrow));
    }
}
