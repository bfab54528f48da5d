using SunshineMultiplayer.Client.Core;

namespace SMSO.Net;

/// <summary>
/// Fruit carry/release state decode.
/// Holding fruit is <b>not</b> <c>WaterGunState.water == 255</c>; the water byte carries a fruit-hold code
/// (0xE0..0xEF), and Kine fields are a guarded fallback.
/// </summary>
public static class FruitSnapshotCodec {
    // --- Water byte when host holds fruit (sms-rpc fruitHoldWater) ---
    public const byte FruitHoldWaterBase = 0xE0;
    public const byte FruitHoldWaterMax = 0xEF;
    public const byte EncCoconut = 1, EncPapaya = 2, EncPine = 3, EncDurian = 4, EncBanana = 5, EncPepper = 6;

    public const uint CoconutActorType = 0x40000390, PapayaActorType = 0x40000391, PineActorType = 0x40000392;
    public const uint DurianActorType = 0x40000393, BananaActorType = 0x40000394, PepperActorType = 0x40000395;
    /// <summary>Cover pine — host holds but does not launch.</summary>
    public const uint CoverPineActorType = 0x40000396;
    public const uint WatermelonActorType = 0x400000D0;

    // --- Reference anim / state ids ---
    public const uint StateNpcPutdown = 0x80000387;
    public const uint StateNpcThrow = 0x80000588;
    public const ushort AnimNpcPut = 110;
    public const ushort AnimNpcThrow = 101;
    public const byte UpperStateHoldingObject = 2;

    public static bool SnapshotIsBlooperSurfing(ushort actionId, ushort actionIdHi, ushort vfxFlags)
        => BlooperSurfPolicy.SnapshotIsSurfing(actionId, actionIdHi, vfxFlags);

    /// <summary>Carried actor is a pickupable fruit enc (not watermelon / cover pine / durian seal).</summary>
    public static bool IsHoldableFruitEnc(byte enc) => enc is EncCoconut or EncPapaya or EncPine or EncBanana or EncPepper;

    /// <summary>
    /// The high nibble must be 0xE and the low nibble a holdable enc, so 0xE3 decodes as pine while
    /// 0xE0 and 0xE4 (durian) are rejected.
    /// </summary>
    public static bool IsFruitHoldWater(byte water)
        => (water & 0xF0) == FruitHoldWaterBase && IsHoldableFruitEnc((byte)(water & 0x0F));

    public static bool TryDecodeHoldEnc(byte water, out byte enc) {
        // On failure enc is reset to 0, so callers never see a partial low nibble.
        enc = (byte)(water & 0x0F);
        if (!IsFruitHoldWater(water)) {
            enc = 0;
            return false;
        }
        return true;
    }

    /// <summary>
    /// Coconut gives 0xE1. Durian or an unknown enc gives 0, which IsFruitHoldWater rejects.
    /// </summary>
    public static byte EncodeHoldWater(byte enc) => IsHoldableFruitEnc(enc) ? (byte)(FruitHoldWaterBase | enc) : (byte)0;

    public static uint DecodeActorType(byte enc) => enc switch {
        EncCoconut => CoconutActorType,
        EncPapaya => PapayaActorType,
        EncPine => PineActorType,
        EncDurian => DurianActorType,
        EncBanana => BananaActorType,
        EncPepper => PepperActorType,
        _ => 0u
    };

    /// <summary>
    /// Unlike EncodeHoldableActorType, durian keeps its enc here. Cover pine, watermelon and
    /// unknown types map to 0.
    /// </summary>
    public static byte EncodeFruitActorType(uint actorType) => actorType switch {
        CoconutActorType => EncCoconut,
        PapayaActorType => EncPapaya,
        PineActorType => EncPine,
        DurianActorType => EncDurian,
        BananaActorType => EncBanana,
        PepperActorType => EncPepper,
        _ => 0
    };

    /// <summary>
    /// Durian maps to 0 here, matching IsHoldableFruitEnc.
    /// </summary>
    public static byte EncodeHoldableActorType(uint actorType) => actorType switch {
        CoconutActorType => EncCoconut,
        PapayaActorType => EncPapaya,
        PineActorType => EncPine,
        BananaActorType => EncBanana,
        PepperActorType => EncPepper,
        _ => 0
    };

    /// <summary>
    /// Water channel alone only decides hold while host is on foot; riding Yoshi stays clear of fruit-hold water.
    /// </summary>
    public static bool SnapshotWaterIsFruitHoldGate(ushort vfxFlags, byte nozzleId) {
        if (YoshiSnapshotCodec.SnapshotHostOnYoshi(nozzleId, vfxFlags)) return false;
        return true;
    }

    /// <summary>
    /// sms-rpc <c>isFruitHold</c>: enc identifies held fruit; <c>flags &amp; 7 == 2</c> is pickup gate (not minimap
    /// no-water-gun alone).
    /// </summary>
    public static bool SnapshotKineIsFruitHold(byte enc, byte flags) => FruitHoldPolicy.KineIsFruitHold(enc, flags);

    public static bool SnapshotKineIsFruitHold(in FruitKine kine) => FruitHoldPolicy.KineIsFruitHold(in kine);

    /// <summary>
    /// <c>WaterGunState.water</c> fruit-hold code (0xE0..0xEF) — not fresh-spawn.
    /// While Yoshi is in vfx hands the remote bridge may still encode water <c>0xE#</c>; do not treat that as fruit hold.
    /// <paramref name="movementState"/> low 3 bits: <c>2</c> = pickup standing pose (reference fruit-hold gate).
    /// </summary>
    public static bool SnapshotWaterIsFruitHold(byte water, ushort vfxFlags, byte nozzleId, byte movementState) {
        // The low 3 bits must equal 2, the pickup standing pose. Any other pose rejects the hold
        // even when the water byte is 0xE#.
        if ((movementState & 0x07) != 2) return false;
        return IsFruitHoldWater(water) && SnapshotWaterIsFruitHoldGate(vfxFlags, nozzleId);
    }

    public static bool SnapshotWaterIsFruitHold(byte water, ushort vfxFlags, byte nozzleId)
        // No movement state is given, so the pickup pose (2) is assumed and the water byte decides.
        => SnapshotWaterIsFruitHold(water, vfxFlags, nozzleId, 2);

    public static bool SnapshotWaterIsFruitHold(in PlayerSnapshot snap) {
        // Surfing is checked only in this snapshot overload; the byte-level overloads do not see
        // action ids.
        if (SnapshotIsBlooperSurfing(snap.ActionId, snap.ActionIdHi, snap.VfxFlags)) return false;
        return SnapshotWaterIsFruitHold(snap.Water, snap.VfxFlags, snap.NozzleId, snap.MovementState);
    }

    /// <summary>Remote fruit hold enc: water <c>0xE#</c> first, then guarded Kine (never raw enc without pickup gates).</summary>
    public static bool TryDecodeRemoteHoldEnc(in PlayerSnapshot snap, in FruitKine kine, out byte enc) {
        enc = 0;
        // Surf and Yoshi are rejected before both paths, so the Kine fallback cannot report a hold
        // while riding or surfing.
        if (SnapshotIsBlooperSurfing(snap.ActionId, snap.ActionIdHi, snap.VfxFlags)
            || YoshiSnapshotCodec.SnapshotHostOnYoshi(snap.NozzleId, snap.VfxFlags))
            return false;
        // The water byte wins. Kine is consulted only when the water byte does not decode, and enc
        // stays 0 until a path succeeds.
        if (SnapshotWaterIsFruitHold(in snap) && TryDecodeHoldEnc(snap.Water, out enc)) return true;
        if (SnapshotKineIsFruitHold(in kine)) { enc = kine.Enc; return true; }
        return false;
    }

    /// <summary>
    /// Either the state or the animation id is enough to count as a release.
    /// </summary>
    public static bool IsPutRelease(uint marioState, ushort animId)
        => marioState == StateNpcPutdown || animId == AnimNpcPut;

    public static bool IsThrowRelease(uint marioState, ushort animId)
        => marioState == StateNpcThrow || animId == AnimNpcThrow;
}
