using SunshineMultiplayer.Client.Core;

namespace SMSO.Net;

/// <summary>Kine-field fallback for a remote fruit hold.</summary>
public static class FruitHoldPolicy
{
    /// <summary>Pickup gate value of the low three Kine flag bits.</summary>
    public const byte PickupFlagGate = 2;

    /// <summary>A holdable fruit enc with the pickup gate set in <c>flags &amp; 7</c>.</summary>
    public static bool KineIsFruitHold(byte enc, byte flags)
        => FruitSnapshotCodec.IsHoldableFruitEnc(enc) && (flags & 7) == PickupFlagGate;

    public static bool KineIsFruitHold(in FruitKine kine) => KineIsFruitHold(kine.Enc, kine.Flags);
}
