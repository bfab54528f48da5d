using System;

namespace SMSO.Net;

/// <summary>
/// Remote hip-drop as a smash, decoupled from composite anim table IDs.
///
/// Gate on state + action anim id + airborne reads, then drive the break path by
/// volume overlap.
/// </summary>
public static class RemoteHipDropSmashPolicy
{
    /// <summary>Hip-drop hit message.</summary>
    public const uint HitMessageHipDrop = 1;

    /// <summary>Super hip-drop hit message.</summary>
    public const uint HitMessageSuperHipDrop = 3;

    /// <summary>Map object flag marking hip-drop breakable objects.</summary>
    public const uint MapObjHipDropKillFlag = 0x200000;

    /// <summary>
    /// Pound fall state.
    /// </summary>
    public const uint StatePoundFall = 0x80_08A9;

    /// <summary>Pound landing state.</summary>
    public const uint StateSlamLand = 0x80_023C;

    /// <summary>Hip-drop windup anim id.</summary>
    public const ushort WindupAnimId = 60;

    /// <summary>Super pound anim id.</summary>
    public const ushort SuperPoundAnimId = 61;

    /// <summary>Fall speed at or below which a pound counts as super.</summary>
    public const float SuperPoundSpeedY = -65.0f;

    /// <summary>Default crate half-extent (XZ) when receive radius is unset.</summary>
    public const float DefaultCrateHalfExtent = 125.0f;

    /// <summary>Default column height when receive height is unset.</summary>
    public const float DefaultCrateHeight = 250.0f;

    /// <summary>Allow feet slightly below top before first full-height tick.</summary>
    public const float LandingYSlop = 40.0f;

    /// <summary>Allow strike origin just above top from a crate-height drop.</summary>
    public const float FallAboveCrate = 80.0f;

    public const float SweepLandYSlop = 80.0f;

    /// <summary>Wood box.</summary>
    public const uint WoodBoxId = 0x4000_001C;

    /// <summary>Oil barrel.</summary>
    public const uint BarrelOilId = 0x4000_005C;

    /// <summary>Oil drum.</summary>
    public const uint DrumCanId = 0x4000_005D;

    /// <summary>Breakable glass.</summary>
    public const uint GlassBreakId = 0x4000_019E;

    /// <summary>Breakable panel.</summary>
    public const uint PanelBreakId = 0x4000_01A3;

    /// <summary>Breakable block.</summary>
    public const uint BreakableBlockId = 0x4000_02BC;

    /// <summary>Brick block.</summary>
    public const uint BrickBlockId = 0x4000_02C2;

    /// <summary>Watermelon block.</summary>
    public const uint WaterMelonBlockId = 0x4000_02C3;

    /// <summary>Block that only a super hip-drop breaks.</summary>
    public const uint SuperHipDropBlockId = 0x4000_02C8;

    /// <summary>Hip-drop hide object.</summary>
    public const uint HipDropHideObjId = 0x2000_0011;

    /// <summary>MapObjSwitch — hit-object interaction only.</summary>
    public const uint MapObjSwitchId = 0x4000_0021;

    public const uint RedCoinSwitchId = 0x4000_0022;
    public const uint ChangeStageId = 0x4000_0050;
    public const uint PanelRevolveId = 0x4000_01A4;

    /// <summary>Never pound collectibles.</summary>
    public const uint ShineId = 0x2000_0013;

    public const uint CoinYellowId = 0x2000_000E;
    public const uint CoinRedId = 0x2000_000F;
    public const uint CoinBlueId = 0x2000_0010;
    public const uint WaterBalloonId = 0x4000_0FFF;
    public const uint WatermelonFruitId = 0x4000_00D0;
    public const uint CoconutFruitId = 0x4000_0390;
    public const uint CoverPineFruitId = 0x4000_0396;
    public const uint MarioObjectId = 0x8000_0001;
    public const uint ActorTypePlayer = 0x8000_0000;
    public const uint ActorTypeEnemy = 0x1000_0000;

    public static bool IsPoundFall(uint state) => state == StatePoundFall;

    public static bool IsSlamLand(uint state) => state == StateSlamLand;

    public static bool IsHipDropState(uint state) => IsPoundFall(state) || IsSlamLand(state);

    /// <summary>
    /// Landing always counts; the fall state counts only while falling.
    /// </summary>
    public static bool IsActivePound(uint state, bool falling) =>
       IsSlamLand(state) || (IsPoundFall(state) && falling);

    public static bool IsDescendingSmash(uint state, ushort animId, float velY)
    {
        // Order matters. A landing accepts first, windup 60 rejects even while falling, and anim
        // 61 accepts before velocity is read.
        if (IsSlamLand(state))
            return true;
        if (!IsPoundFall(state))
            return false;
        if (animId == WindupAnimId)
            return false;
        if (animId == SuperPoundAnimId)
            return true;
        // The test is strictly negative, so a pound-fall tick at the apex with velY 0 does not
        // smash.
        return velY < 0f;
    }

    /// <summary>
    /// Anim 61 alone marks a super pound, even outside the fall state. The speed path needs the
    /// fall state and is inclusive at -65.
    /// </summary>
    public static bool LooksSuperPound(uint state, ushort animId, float velY) =>
        animId == SuperPoundAnimId
        || (velY <= SuperPoundSpeedY && IsPoundFall(state));

    /// <summary>Excludes players, enemies, switches and collectibles.</summary>
    public static bool ShouldSkipObjectId(uint objectId)
    {
        // Any id carrying the player or enemy type bit is skipped. The 0x4000_ and 0x2000_ object
        // ids carry neither bit.
        if ((objectId & ActorTypePlayer) != 0) return true;
        if ((objectId & ActorTypeEnemy) != 0) return true;
        if (objectId is HipDropHideObjId or MapObjSwitchId or RedCoinSwitchId
            or ChangeStageId or PanelRevolveId) return true;
        if (BathtubGripPolicy.ShouldSkipRemoteSmash(objectId)) return true;
        if (objectId is >= CoinYellowId and <= CoinBlueId || objectId == ShineId)
            return true;
        if (objectId == WatermelonFruitId || objectId == WaterBalloonId) return true;
        // This inclusive range also skips any id lying between the coconut and cover-pine ids.
        if (objectId >= CoconutFruitId && objectId <= CoverPineFruitId) return true;
        return false;
    }

    /// <summary>Fallback used when the name table drops keys.</summary>
    public static bool IsKnownSmashableId(uint objectId) => objectId is
        WoodBoxId or DrumCanId or GlassBreakId or PanelBreakId
        or BreakableBlockId or WaterMelonBlockId or SuperHipDropBlockId;

    public static bool IsSmashable(uint objectId, uint mapObjFlags, bool superPound, string? registerName = null)
    {
        // The skip list runs first, so no map flag can make a collectible or switch breakable.
        if (ShouldSkipObjectId(objectId)) return false;
        if (registerName == "sand_block" || registerName == "MapObjChangeStageHipDrop")
            return false;
        // The super block returns before the flag test, so the kill flag cannot let a normal pound
        // break it.
        if (objectId == SuperHipDropBlockId)
            return superPound;
        if ((mapObjFlags & MapObjHipDropKillFlag) != 0)
            return true;
        // Brick and oil-barrel ids are not in this fallback, so they break only through the map
        // flag.
        return IsKnownSmashableId(objectId);
    }

    /// <summary>
    /// Objects that need the kill fallback.
    /// </summary>
    public static bool NeedsKillFallback(uint objectId) => objectId == BreakableBlockId;

    /// <summary>
    /// Values of 1 or less, including 0 and negatives, count as unset.
    /// </summary>
    public static float ObjectHalfExtent(float receiveR) =>
        receiveR > 1f ? receiveR : DefaultCrateHalfExtent;

    public static float ObjectHeight(float receiveH) =>
        receiveH > 1f ? receiveH : DefaultCrateHeight;

    public static bool XzOverCrate(
        float atkX, float atkZ, float objX, float objZ, float receiveR)
    {
        float h = ObjectHalfExtent(receiveR);
        // The footprint is a square with inclusive edges, 250 units across at the default.
        return Math.Abs(atkX - objX) <= h && Math.Abs(atkZ - objZ) <= h;
    }

    /// <summary>Vertical overlap into the column.</summary>
    public static bool YOverCrateLanding(float atkY, float objY, float receiveH)
    {
        float h = ObjectHeight(receiveH);
        // Example with the default height and objY 0: any atkY from -40 to 330 counts.
        return atkY >= objY - LandingYSlop && atkY <= objY + h + FallAboveCrate;
    }

    /// <summary>One-tick footprint through volume.</summary>
    public static bool ObjectInPoundFootprint(
        float atkX, float atkY, float atkZ,
        float objX, float objY, float objZ,
        float receiveR, float receiveH)
    {
        return XzOverCrate(atkX, atkZ, objX, objZ, receiveR)
               && YOverCrateLanding(atkY, objY, receiveH);
    }

    /// <summary>
    /// True when segment [prevY,curY] ends on or near the crate top (falling pass-over tick).
    /// </summary>
    public static bool SweptOntoCrate(
        float prevX, float prevY, float prevZ,
        float curX, float curY, float curZ,
        float objX, float objY, float objZ,
        float receiveR, float receiveH)
    {
        bool xzNow = XzOverCrate(curX, curZ, objX, objZ, receiveR);
        bool xzPrev = XzOverCrate(prevX, prevZ, objX, objZ, receiveR);
        // Either endpoint over the footprint is enough, so a tick that slides onto or off the edge
        // still counts.
        if (!xzNow && !xzPrev) return false;

        float top = objY + ObjectHeight(receiveH);
        // Catches a fall that skips the landing window in one tick. With top 250, prevY 400 and
        // curY -100 pass here, though neither endpoint lies in -40..330.
        if (prevY >= top - LandingYSlop && curY <= top + FallAboveCrate)
            return true;
        return YOverCrateLanding(curY, objY, receiveH) || YOverCrateLanding(prevY, objY, receiveH);
    }
}
