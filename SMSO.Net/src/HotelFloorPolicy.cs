using System;

namespace SMSO.Net;

/// <summary>
/// Which Sirena hotel floor a multiplayer player is standing on, for floor-grid alignment.
/// Values match the hotel's cube indices.
/// </summary>
public static class HotelFloorPolicy
{
    public const byte SirenaHotelAreaId = 7;
    public const byte SirenaCasinoAreaId = 14;

    /// <summary>Hotel interior cube names (Shift-JIS).</summary>
    public static readonly byte[] Floor2Sjis = [0x82, 0x50, 0x8A, 0x4B]; // 2F
    public static readonly byte[] Floor3Sjis = [0x82, 0x51, 0x8A, 0x4B]; // 3F
    public static readonly byte[] Floor4Sjis = [0x82, 0x52, 0x8A, 0x4B]; // 4F

    /// <summary>Distance below the attic floor that caps the camera eye height.</summary>
    public const float ChestSampleOffsetY = 75f;

    /// <summary>
    /// Floor indices run one below the floor number, so 2F is index 1.
    /// </summary>
    public const int NotInCube = -1;
    public const int FloorLobby = 0;
    public const int Floor2 = 1;
    public const int Floor3 = 2;
    public const int Floor4 = 3;

    public static bool IsSirenaHotelInterior(byte areaId) =>
        areaId == SirenaHotelAreaId;

    /// <summary>
    /// Empty or unrecognised names count as the lobby. Only one trailing NUL is removed before
    /// comparing.
    /// </summary>
    public static int FloorIndexFromCubeName(ReadOnlySpan<byte> name)
    {
        if (name.Length == 0)
        {
            return FloorLobby;
        }

        // Cube names may carry a trailing NUL.
        if (name[^1] == 0)
        {
            name = name[..^1];
        }

        if (name.SequenceEqual(Floor2Sjis))
        {
            return Floor2;
        }

        if (name.SequenceEqual(Floor3Sjis))
        {
            return Floor3;
        }

        if (name.SequenceEqual(Floor4Sjis))
        {
            return Floor4;
        }

        return FloorLobby;
    }

    /// <summary>
    /// A name that matches an upper floor wins. Otherwise the cube number is clamped into 0–3, so
    /// cube 5 gives 3 and cube -2 gives 0.
    /// </summary>
    public static int FloorIndexFromCube(int cubeNo, ReadOnlySpan<byte> name)
    {
        int fromName = FloorIndexFromCubeName(name);
        if (fromName > FloorLobby)
        {
            return fromName;
        }

        if (cubeNo > Floor4)
        {
            return Floor4;
        }

        return cubeNo >= 0 ? cubeNo : FloorLobby;
    }

    /// <summary>
    /// Higher of two floors; a negative value means unknown and yields the other one.
    /// </summary>
    public static int MaxHotelFloor(int a, int b)
    {
        if (a < 0)
        {
            return b;
        }

        if (b < 0)
        {
            return a;
        }

        return a > b ? a : b;
    }

    /// <summary>
    /// Local player floor: hold the last floor while no cube contains the player,
    /// defaulting to the lobby when no floor is known yet.
    /// </summary>
    public static int ResolveLocalFloor(int sampledFloor, int lastFloor, bool lastValid)
    {
        if (sampledFloor >= 0)
        {
            return sampledFloor;
        }

        return lastValid ? lastFloor : FloorLobby;
    }

    /// <summary>
    /// Remote player floor from share: negative means no cube contains the player.
    /// Outside episode 0 an unknown floor is treated as the top floor.
    /// </summary>
    public static int ResolveRemoteFloor(int sampledFloor, int lastFloor, bool lastValid, byte episodeId)
    {
        if (sampledFloor >= 0)
        {
            return sampledFloor;
        }

        // Outside episode 0, a remote player in no cube ranks above every local floor. The last
        // known floor is only held in episode 0.
        if (episodeId != 0)
        {
            return Floor4;
        }

        return lastValid ? lastFloor : FloorLobby;
    }

    public static int ResolveFloorWithHysteresis(int sampledFloor, int lastFloor, bool lastValid) =>
        ResolveLocalFloor(sampledFloor, lastFloor, lastValid);

    /// <summary>
    /// When the sample Y is at or above the attic minimum (and the attic lies above floor 3),
    /// the player is on the attic platform.
    /// </summary>
    public static bool SampleYIsAttic(
        float sampleY,
        bool hasAtticMinY,
        float atticMinY,
        bool hasFloor3MinY,
        float floor3MinY)
    {
        if (!hasAtticMinY)
        {
            return false;
        }

        // An attic bound that is not above floor 3 is treated as unusable, so no sample counts as
        // attic.
        if (hasFloor3MinY && atticMinY <= floor3MinY)
        {
            return false;
        }

        return sampleY >= atticMinY;
    }

    public static int ApplyAtticYToSampledFloor(
        int containedFloor,
        float sampleY,
        bool hasAtticMinY,
        float atticMinY,
        bool hasFloor3MinY,
        float floor3MinY)
    {
        if (SampleYIsAttic(sampleY, hasAtticMinY, atticMinY, hasFloor3MinY, floor3MinY))
        {
            return Floor4;
        }

        return containedFloor;
    }

    /// <summary>
    /// True when a remote peer is on a higher Sirena hotel floor than the local player.
    /// </summary>
    public static bool ShouldHideRemoteAboveHotelFloor(byte localArea, int localFloor, int remoteFloor)
    {
        if (!IsSirenaHotelInterior(localArea))
        {
            return false;
        }

        return remoteFloor > localFloor;
    }

    /// <summary>
    /// Whether <c>camera.eye.y</c> must be clamped below the attic for a player who is
    /// not on the top floor.
    /// </summary>
    public static bool ShouldClampCameraBelowAttic(
        byte areaId,
        int localFloor,
        bool hasAtticMinY,
        float atticMinY,
        bool hasFloor3MinY,
        float floor3MinY)
    {
        if (!IsSirenaHotelInterior(areaId))
        {
            return false;
        }

        if (localFloor >= Floor4)
        {
            return false;
        }

        if (!hasAtticMinY)
        {
            return false;
        }

        // Same guard as SampleYIsAttic, so both agree on when attic data can be used.
        if (hasFloor3MinY && atticMinY <= floor3MinY)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// For example, an attic minimum of 1200 gives a highest eye Y of 1125.
    /// </summary>
    public static float MaxCameraEyeYBelowAttic(float atticMinY) =>
        atticMinY - ChestSampleOffsetY;

    public static float ClampCameraEyeY(float eyeY, float maxEyeY) =>
        eyeY > maxEyeY ? maxEyeY : eyeY;
}
