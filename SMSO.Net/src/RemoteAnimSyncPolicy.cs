using System;

namespace SMSO.Net;

/// <summary>
/// Body animation replication. SMSO packs the bck the host is playing each frame; the remote
/// resyncs that bck to its local copy by index, and decides per anim which callbacks must run
/// at full rate and how wire frames are interpolated.
/// </summary>
public static class RemoteAnimSyncPolicy
{
    /// <summary>
    /// Wire protocol version.
    /// v24: diff-codec cleanup after v23 frame packing + retail leg/waist capture.
    /// </summary>
    public const ushort CommVersion = 24;

    /// <summary>
    /// These are bck indices as carried on the wire and resolved by index on the remote, so
    /// renumbering one breaks replay of that clip.
    /// </summary>
    public const ushort AnimHgUp = 0;
    public const ushort AnimTreeClimb = 5;
    public const ushort AnimTreeCatch = 6;
    public const ushort AnimHipAttack = 61;
    public const ushort AnimTreeWait = 13;
    public const ushort AnimHang = 51;
    public const ushort AnimHgJump = 52;
    public const ushort AnimRoofCatch = 53;
    public const ushort AnimRun1 = 72;
    public const ushort AnimJump2Down = 76;
    public const ushort AnimJump = 77;
    public const ushort AnimJump2Up = 80;
    public const ushort AnimHoverLand = 86;
    public const ushort AnimRoofMoveL = 92;
    public const ushort AnimRoofMoveR = 93;
    public const ushort AnimRideShell = 109;
    public const ushort AnimRun2 = 114;
    public const ushort AnimSlideCatch = 136;
    public const ushort AnimSlip = 145;
    public const ushort AnimSoftStep = 146;
    public const ushort AnimTurn = 188;
    public const ushort AnimTurnEnd = 189;
    public const ushort AnimSideFlipLand = 190;
    public const ushort AnimSideFlipAir = 191;
    public const ushort AnimWait = 195;
    public const ushort AnimRoofWaitL = 198;
    public const ushort AnimRoofWaitR = 199;
    public const ushort AnimWalkBckId = 202; // tanwalkbck
    public const ushort AnimWalkJump = 203;  // tanwalkjump
    public const ushort AnimHangMoveL = 215;
    public const ushort AnimHangMoveR = 216;
    public const ushort AnimSomersault = 111; // tansomersault — dive
    public const ushort AnimSpinP = 244;
    public const ushort AnimTurboDash = 245;
    public const ushort AnimJumpRolling = 247;
    public const ushort AnimFenceWait = 251;
    public const ushort AnimFenceClimb = 252;
    public const ushort AnimFenceMoveL = 253;
    public const ushort AnimFenceMoveR = 254;
    public const ushort AnimTreeSidleL = 273; // tantreesidel — hang / stick sidle
    public const ushort AnimTreeSidleR = 274; // tantreesider

    public const ushort AnimSwimStart = 277;
    public const ushort AnimSwimWait = 278;
    public const ushort AnimSwimStroke = 281;
    // tanswimdive — bck 0x128.
    public const ushort AnimSwimDive = 296;
    public const ushort AnimDiveWait = 311;
    public const ushort AnimDiveLand = 312;
    /// <summary>tansleepy1 (bck 303) — first sleep clip.</summary>
    public const ushort AnimSleepFirst = 303;
    /// <summary>tansleepy8 (bck 310) — last sleep+wake clip.</summary>
    public const ushort AnimSleepLast = 310;

    // State bits
    public const uint StateSideFlipAir = 0x887;           // ST_SIDE_FLIP_AIR
    /// <summary>
    /// Only the low 9 bits are compared: 0x887, 0x4000473 and 0xC000233 mask to 0x087, 0x073 and
    /// 0x033, the values IsSideFlipTumble tests.
    /// </summary>
    public const uint StateSideFlipSlip = 0x4000473;
    public const uint StateSideFlipEnd = 0xC000233;
    public const uint StateRotateL = 0x441;               // ST_ROTATE_L
    public const uint StateRotateR = 0x442;               // ST_ROTATE_R
    /// <summary>
    /// Upper-body overlay bcks copied from the wire into the Waist slot.
    /// </summary>
    public const byte UpperPumpBck = 0x44;        // bck 68 — gun in both hands
    public const byte UpperHangPumpBck = 0x45;    // bck 69 — one-handed gun
    public const byte UpperFencePumpBck = 0x94;   // bck 148 — fence/net
    public const byte UpperSwimPumpBck = 0x95;    // bck 149 — water/swim
    public const byte UpperNone = 0xC8;           // 200

    // tanWlk/tanRun Waist weights (~1.0 / ~3.0)
    public const float MotBlendWalkSp = 1.0f;
    public const float MotBlendRunSp = 3.0f;
    public const float RunAnmSpeedMult = 0.06f;
    public const float RunAnmSpeedBase = 1.0f;
    public const float RunBlendMinSpeed = 4.0f;
    /// <summary>
    /// Never drop the clip-blend rate below the retail waist weight.
    /// </summary>
    public const bool RunClipBlendUsesWaistSpeedFloor = true;
    /// <summary>
    /// Floor locomotion drive when blending the waist mix for bck 114.
    /// </summary>
    public const float Run2BlendFloorSpeed = 32.0f;
    public const float Run1BlendFloorSpeed = 16.0f;
    /// <summary>
    /// Root bck 114 only: tan2Run Waist weight is forced 3.0 while moving regardless of speed.
    /// </summary>
    public const bool Run2ForcesFullRunBlend = true;

    /// <summary>
    /// Use host packed ticks/frame and absolute frame on the wire so spin timing matches host.
    /// </summary>
    public const bool PacketsCorrectFrameCtrl = true;


    /// <summary>
    /// SMSO: frame ticks advance with movement / transitions, not wall clock. If we extrapolate
    /// (+send rate × elapsed) past the last packet, remote looks faster until the next packet.
    /// </summary>
    public const bool ExtrapolatesAnimAfterLastPacket = false;

    /// <summary>
    /// Drive the waist mix on remote bodies from speed — host packs zero.
    /// </summary>
    public const bool ReconstructsRunBlendFromSpeed = true;
    /// <summary>
    /// Keep hang/swim/fence overlay bits pinned on remote bodies so the waist mix
    /// cannot erase captured upper layers.
    /// </summary>
    public const bool PinsHangSwimFenceOverlay = true;

    /// <summary>
    /// On-screen remote bodies keep per-frame locomotion callbacks; only off-screen ones
    /// may be applied at a coarser interval.
    /// </summary>
    public const bool CheapApplySkipsOnScreenLocomotion = true;

    /// <summary>
    /// Always refresh shader waist mix + chest/lean callbacks for visible remote locomotion.
    /// </summary>
    public const bool OnScreenLocomotionForcesFullRate = true;

    /// <summary>
    /// Playback vs wire frame mapping (headroom / jitter). Rewind when playback is more than
    /// this many frames behind the newest wire.
    /// </summary>
    public const float ResyncBehindFrames = 1.25f;
    /// <summary>
    /// The ahead limit is 1024 fixed units (4 × 256). The behind limit above is 320 (1.25 × 256).
    /// </summary>
    public const float ResyncAheadFrames = 4.0f;

    /// <summary>
    /// Loop wrap span in frames.
    /// </summary>
    public const float LoopSpanFrames = 256.0f;
    /// <summary>
    /// Blend from wire tail into loop wrap; frames above this after a wrap = mod-span, not a
    /// genuine reverse scrub.
    /// </summary>
    public const float LoopSnapFrames = 8.0f;

    /// <summary>Fixed-point scale for wire frames — 1/256-frame resolution.</summary>
    public const float AnimFrameFixedScale = 256.0f;
    /// <summary>
    /// Waist partner bck pinned during run.
    /// </summary>
    public const byte WalkBlendPartnerBck = 65;
    public const bool PinsWalkBlendPartnerOnRun = true;

    public const uint ChangeMtxCalcSiAnmNtscU = 0x80241930u;

    /// <summary>
    /// Remote body has no retail Waist mtx calc callback. Still apply the waist mix when retail
    /// would: host Waist bck (packed), or reconstructed locomotion blend from xzSpeed.
    /// </summary>
    public const bool AppliesHostWaistWithoutRetailCallback = true;

    public const bool SkipConsiderWaistWhenHostPacked = false;
    public const bool ReconstructLeanWhenPackedNearZero = true;
    public const bool ApplyWaistLeanAfterCalcRebuildEnvelopes = true;
    public const bool AppliesRunLeanInJointCallback = true;

    public const bool ReconstructPitchWhenOnlyRollPacked = true;
    public const bool LeanCallbackUsesChnChest = true;
    public const bool LeanDoesNotUseFaceAngleX = true;

    /// <summary>
    /// Yaw steps for spin (bck 0xF4) and side flip.
    /// </summary>
    public const short SpinPYawStep = 4096;
    public const short SideFlipYawStep = -0x8000;
    public const uint HolderDependentStateFlag = 0x0010_0000; // bit20 — never pack

    /// <summary>
    /// Every body anim is packed as-is.
    /// </summary>
    public static bool PacksBodyAnimAsIs(ushort animId) => true;

    /// <summary>Sleep anims tansleepy1–8 (303–310).</summary>
    public static bool IsSleepAnim(ushort animId) => animId is >= AnimSleepFirst and <= AnimSleepLast;

    /// <summary>Sleep anims are not remapped.</summary>
    public static ushort RemapSleepToWait(ushort animId)
    {
        return animId;
    }

    /// <summary>Body anims the wire presents as-is.</summary>
    public static bool IsPresentedBodyAnim(ushort animId)
    {
        // Sleep clips 303–310 are matched as a range, so they need no entries in the list.
        if (IsSleepAnim(animId))
            return true;
        return animId is 1 or 2     // tancrouch / tanslidestart
            or 41 or 44 or 45       // swim paddle start / one-hand
            or 95 or 96 or 116 or 117
            or 121 or 122 or 123 or 124 // roof punch/kick, spray
            or 138
            or 205                    // walk-jump start
            or 233
            or 269
            or 270
            or 275                    // tanfencejump
            or 288
            or 289
            or 290
            or 297
            or 301
            or 302
            or 313
            or 314
            or 315
            or 316
            or 317
            or 333;
    }

    /// <summary>Gate exit / forced-talk clips the wire can hijack.</summary>
    public static bool IsGateDemoAnim(ushort animId) =>
        animId == 269 || animId == 270 || animId == 301 || animId == 302
        || animId is >= 315 and <= 317;

    /// <summary>
    /// 77 is the value of AnimJump.
    /// </summary>
    public static bool IsJumpSprayRspmpWire(ushort animId) => animId == AnimJump;

    /// <summary>Host ground jump-spray wire bck (77) → canonical Rspmp id.</summary>
    public static ushort CanonicalJumpSprayWireAnim(ushort animId, bool isLocalRspmp)
    {
        // Only wire bck 77 on an Rspmp local side is canonicalised; every other id is kept.
        if (!isLocalRspmp || !IsJumpSprayRspmpWire(animId))
            return animId;
        return AnimJump;
    }

    /// <summary>
    /// Rebinds only when all three hold: spraying, a sonic-family pack and wire bck 77.
    /// </summary>
    public static bool RemoteRebindsJumpSprayRspmp(
        ushort wireAnim, bool sonicFamilyPack, bool spraying)
        => spraying && sonicFamilyPack && wireAnim == AnimJump;

    /// <summary>
    /// Waist lean is packed for run bcks 72/109/114.
    /// </summary>
    public static bool PacksWaistLean(ushort animId)
        => animId == AnimRun1 || animId == AnimRideShell || animId == AnimRun2;

    /// <summary>Chest lean must not key on the Run1 run-start ramp.</summary>
    public static bool AppliesRunChestLean(ushort animId, float blendWeight)
        => animId == AnimRideShell || animId == AnimRun2
           || (animId == AnimRun1 && blendWeight < 0.3f);
    /// <summary>
    /// Bcks without a Waist callback.
    /// </summary>
    public static bool HasNoWaistCallback(ushort animId)
        => animId is AnimSoftStep or AnimWait or AnimWalkBckId or AnimTurboDash;

    /// <summary>
    /// Rendered spin with no hand weight: the stale shader hand is skipped.
    /// </summary>
    public static bool SkipStaleShaderHand(ushort animId, float ropWeight, float lopWeight)
        => animId == AnimSpinP && ropWeight < 0.001f && lopWeight < 0.001f;
    /// <summary>
    /// Run2 (114) does not get locomotion callback octaves.
    /// </summary>
    public static bool AppliesLocomotionCallbackOctaves(ushort animId) => animId != AnimRun2;

    /// <summary>
    /// Anims whose Waist callback must run every frame.
    /// </summary>
    public static bool NeedsFullRateCalcAnim(ushort animId)
    {
        // Run-lean and presented clips count as full-rate first, so an id added to either set
        // needs no entry below.
        if (PacksWaistLean(animId) || IsPresentedBodyAnim(animId))
            return true;

        return animId is AnimHgUp or AnimTreeClimb or AnimTreeWait or AnimHang or AnimRoofCatch or AnimHipAttack
            or AnimJump2Down or AnimJump or AnimJump2Up or AnimHoverLand or AnimRoofMoveL or AnimRoofMoveR
            or AnimSomersault // dive somersault
            or AnimSlip or AnimSoftStep
            or AnimTurn or AnimTurnEnd or AnimSideFlipLand or AnimSideFlipAir
            or AnimRoofWaitL or AnimRoofWaitR or AnimWalkJump
            or AnimHangMoveL or AnimHangMoveR
            or AnimSpinP or AnimTurboDash or AnimJumpRolling
            or AnimFenceWait or AnimFenceClimb or AnimFenceMoveL or AnimFenceMoveR
            or AnimTreeSidleL or AnimTreeSidleR or AnimSwimStart or AnimSwimWait or AnimSwimStroke
            or AnimSwimDive
            or AnimDiveWait or AnimDiveLand;
    }

    /// <summary>
    /// Also covers hang/climb and side-flip tumble states.
    /// </summary>
    public static bool NeedsFullRateCalcAnim(ushort animId, uint state)
    {
        // The two-argument form adds anims 6 and 52 and the side-flip tumble states, none of which
        // the one-argument list covers.
        if (NeedsFullRateCalcAnim(animId))
            return true;
        return IsHangOrClimbAnim(animId) || IsSideFlipTumble(animId, state);
    }

    /// <summary>Render-visible remote bodies never coarse-skip callbacks on full-rate anims.</summary>
    public static bool AllowsCheapApply(
        bool renderVisible,
        int visualInterval,
        ushort animId,
        uint state
    )
    {
        // An interval under 2 already applies every frame, so a visible body has nothing to skip.
        if (renderVisible && visualInterval < 2)
            return false;
        if (renderVisible && NeedsFullRateCalcAnim(animId, state))
            return false;
        // Off-screen bodies may always be coarse-applied, whatever they play.
        return true;
    }

    /// <summary>
    /// On-screen bodies playing full-rate anims are forced to interval 1.
    /// </summary>
    public static int OverrideVisualIntervalForLocomotion(
        int interval,
        bool onScreen,
        ushort animId,
        uint state)
    {
        // CheapApplySkipsOnScreenLocomotion is a constant true, so in practice only onScreen gates
        // here.
        if (!onScreen || !CheapApplySkipsOnScreenLocomotion)
            return interval;
        if (!NeedsFullRateCalcAnim(animId, state))
            return interval;
        return 1;
    }

    public static bool IsSpinP(ushort animId) => animId == AnimSpinP;

    /// <summary>Retail side-flip clips (190/191) or side-flip states.</summary>
    public static bool IsSideFlipTumble(ushort animId, uint state)
        => animId is AnimSideFlipLand or AnimSideFlipAir
           || (state & 0x1FF) == 0x087
           || (state & 0x1FF) == 0x073
           || (state & 0x1FF) == 0x033;

    /// <summary>Water stroke/dive/wait bcks: 277..284, 296.</summary>
    public static bool IsSwimStroke(ushort animId) =>
        animId is >= AnimSwimStart and <= 284 || animId == AnimSwimDive;

    /// <summary>Fence / tree-hang family (overlay must stay pinned).</summary>
    public static bool IsHangOrClimbAnim(ushort animId) => animId is
        AnimHgUp or AnimTreeClimb or AnimTreeCatch or AnimTreeWait or AnimHang or AnimHgJump or AnimRoofCatch
        or AnimRoofMoveL or AnimRoofMoveR
        or AnimRoofWaitL or AnimRoofWaitR
        or AnimHangMoveL or AnimHangMoveR
        or AnimFenceWait or AnimTreeSidleL or AnimTreeSidleR;

    // ── Misc SMSO packing ──────────────────────────────────────────────

    /// <summary>
    /// Mask bit 20 — never pack into applied state.
    /// </summary>
    public static uint SanitizeRemoteState(uint state) => state & ~HolderDependentStateFlag;

    /// <summary>Run hand index from waist blend (Blend2/1/0).</summary>
    public static byte ExportRunHandIndex(float waistBlendZ)
    {
        // The bands are <0.3, 0.3–0.7 and >0.7. ReconstructRunBlendFromHand returns 0.15, 0.50 and
        // 0.85, one value inside each band, so exporting a reconstructed hand gives back the same
        // index.
        if (waistBlendZ < 0.3f)
            return 2;
        if (waistBlendZ <= 0.7f)
            return 1;
        return 0;
    }

    public static float ReconstructRunBlendFromHand(byte hand)
    {
        // Any byte of 2 or more decodes as the slow end.
        if (hand >= 2) return 0.15f;
        if (hand == 1) return 0.50f;
        return 0.85f;
    }

    /// <summary>
    /// Reconstructs the waist run blend from horizontal speed.
    /// </summary>
    public static float ReconstructRunBlendFromSpeed(float xzSpeed)
    {
        // NaN or infinite speed falls back to the hand-0 value, 0.85, so it never reaches the
        // blend.
        if (float.IsNaN(xzSpeed) || float.IsInfinity(xzSpeed))
            return ReconstructRunBlendFromHand(0);
        // Worked numbers: speed is floored at 4, so 0 or 4 gives clip1 1.24, t 0.12 and a result
        // of 0.88. 16 gives 1.96 → 0.52, and 32 gives 2.92 → 0.04. Anything above about 33.3
        // pushes clip1 past 3 and returns 0. A higher speed gives a lower value, so 0 is the
        // full-run end.
        float absSpd = xzSpeed < 0 ? -xzSpeed : xzSpeed;
        float effective = absSpd < RunBlendMinSpeed ? RunBlendMinSpeed : absSpd;
        float clip1 = effective * RunAnmSpeedMult + RunAnmSpeedBase;
        float t;
        if (clip1 < MotBlendWalkSp) t = 0f;
        else if (clip1 > MotBlendRunSp) t = 1f;
        else t = (clip1 - MotBlendWalkSp)
                 / (MotBlendRunSp - MotBlendWalkSp);
        return 1.0f - t;
    }

    /// <summary>
    /// Drive value for ReconstructRunBlendFromSpeed on remote locomotion; bck 114 uses a
    /// higher floor.
    /// </summary>
    public static float LocomotionSpeedForRunBlend(
        ushort animId,
        float xzSpeed,
        float forwardSpeed)
    {
        // The abs step leaves NaN unchanged, which is why the finiteness checks come after it. A
        // non-finite component counts as 0 and does not affect the other.
        float absXz = xzSpeed < 0 ? -xzSpeed : xzSpeed;
        float absFwd = forwardSpeed < 0 ? -forwardSpeed : forwardSpeed;
        if (float.IsNaN(absXz) || float.IsInfinity(absXz)) absXz = 0f;
        if (float.IsNaN(absFwd) || float.IsInfinity(absFwd)) absFwd = 0f;
        // The larger of the two absolute speeds drives the blend.
        float eff = absXz > absFwd ? absXz : absFwd;
        // Bck 114 is floored at 32, which blends to 0.04 through ReconstructRunBlendFromSpeed.
        // Every other clip is floored at 4, which blends to 0.88.
        if (animId == AnimRun2 && eff < Run2BlendFloorSpeed)
            eff = Run2BlendFloorSpeed;
        else if (eff < RunBlendMinSpeed)
            eff = RunBlendMinSpeed;
        return eff;
    }

    /// <summary>
    /// Clip-specific remote blend reconstruction. Bck 114 always uses Blend0.
    /// </summary>
    public static float ReconstructRunBlendForClip(
        ushort animId,
        float xzSpeed,
        float forwardSpeed,
        float hostWaistPitch = 0f)
        => animId == AnimRun2
            ? 0f
            : ReconstructRunBlendFromSpeed(
                LocomotionSpeedForRunBlend(animId, xzSpeed, forwardSpeed));

    /// <summary>
    /// Mario-only host states that skip the walk blend.
    /// </summary>
    public static bool SkipMarioWalkBlend(
        bool onYoshi,
        bool blooperSurf,
        bool shineCollect)
        => onYoshi || blooperSurf || shineCollect;

    /// <summary>
    /// Upper overlay bck for the body anim. Tags the local Waist slot during hang/fence/swim
    /// so the hand source is explicit.
    /// </summary>
    public static byte OverlayBckForAnim(ushort animId)
    {
        if (animId == AnimHang)
            return UpperHangPumpBck;
        if (animId is >= AnimFenceWait and <= AnimFenceMoveR)
            return UpperFencePumpBck;
        // This swim range is 277–284. Unlike IsSwimStroke it leaves dive 296 out, so the dive gets
        // UpperNone.
        if (animId is AnimSwimStart or AnimSwimWait or AnimSwimStroke
            || (animId > AnimSwimStart && animId <= 284))
            return UpperSwimPumpBck;
        if (animId is AnimRun1 or AnimSoftStep or AnimRun2 or AnimHoverLand or AnimWait
            or AnimWalkBckId or AnimTurboDash)
            return UpperPumpBck;
        // 200 means no upper overlay.
        return UpperNone;
    }

    /// <summary>Emit waist pitch only when the camera flag is clear.</summary>
    public static bool PacksWaistPitchOnPingHigh(ushort animId, bool yCam)
        => !yCam && PacksWaistLean(animId);

    public static bool GunLookUpCancelsRunLean(ushort animId, bool emitting)
        => PacksWaistLean(animId) && emitting;

    // ── AnmFrameCtrl ────────────────────────────────────────────────

    /// <summary>
    /// Packets carry the absolute fixed-point frame; lerp only within the same anim and
    /// outside spin / side-flip tumble.
    /// </summary>
    public static bool ShouldLerpAnimFrame(
        ushort prevAnim,
        ushort nextAnim,
        ushort prevFrame,
        ushort nextFrame)
    {
        // After a clip change the two frames belong to different timelines, so the new frame is
        // taken directly.
        if (prevAnim != nextAnim) return false;
        // State 0 matches none of the tumble masks, so only clip ids 190/191 are tested here.
        if (IsSpinP(nextAnim)
            || IsSideFlipTumble(nextAnim, 0)
            || IsSideFlipTumble(prevAnim, 0))
            return false;
        // 2048 fixed units: 8 frames at 256 per frame.
        const float snapWindow = LoopSnapFrames * AnimFrameFixedScale;
        // The ushort operands are promoted to int, so the subtraction cannot wrap.
        if (Math.Abs(nextFrame - prevFrame) <= snapWindow) return true;
        // Wrapped loops: assume tail→head stretch
        return nextFrame < prevFrame && nextFrame <= snapWindow;
    }

    /// <summary>Shortest-path (mod span) fixed-point lerp.</summary>
    public static float LerpAnimFrameFixed(float fromFixed, float toFixed, float t)
        => LerpAnimFrameFixed(fromFixed, toFixed, t, 0f);

    /// <summary>
    /// Shortest-path fixed-point lerp over the given loop span; a span below the wrap window
    /// is derived from the wrap or defaults to 65536.
    /// </summary>
    public static float LerpAnimFrameFixed(float fromFixed, float toFixed, float t, float loopSpanFixed)
    {
        // t is clamped so a late tick never overshoots the target frame.
        if (t < 0f) t = 0f;
        if (t > 1f) t = 1f;

        const float snapWindow = LoopSnapFrames * AnimFrameFixedScale;
        float span = loopSpanFixed;
        // A span under 2048, including the 0 passed by the three-argument overload, is derived.
        // Example: from 60000 to 200 gives span 60200 and delta -59800 + 60200 = 400. At t = 1 the
        // result lands on 200 after the wrap below.
        if (span < snapWindow)
        {
            // Backwards step on wrapped loops → wrap
            if (toFixed < fromFixed && toFixed <= snapWindow)
                span = fromFixed + toFixed; // one wrap: from..0/span + 0..to
            // If no wrap was detected, the full ushort range is used: 65536, which is 256 frames ×
            // 256.
            if (span < snapWindow)
                span = 65536f;
        }

        float delta = toFixed - fromFixed;
        if (delta < -snapWindow) delta += span;
        else if (delta > snapWindow) delta -= span;
        // A gap still wider than 8 frames after wrapping is a jump, so the target is returned with
        // no tween.
        if (Math.Abs(delta) > snapWindow)
            return toFixed; // genuine scrub, not same-loop tween

        float result = fromFixed + delta * t;
        // Folds the result back into [0, span) so a tween that crosses the loop end restarts near
        // 0.
        if (span >= snapWindow)
        {
            while (result >= span) result -= span;
            while (result < 0f) result += span;
        }
        return result;
    }
}
