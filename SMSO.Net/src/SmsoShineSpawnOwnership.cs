using SMSO.Net.MarioPack;

namespace SMSO.Net
{
    public static class RemoteWalkLeanPolicy
    {
        public const ushort AnimRun1 = 72;
        public const ushort AnimRun2 = 114;
        public const ushort AnimRideShell = 109;
        public const ushort AnimSoftStep = 146;
        public const string WaistCallbackJoint = "chn_chest";
        public const bool AppliesHostWaistWithoutRetailCallback = true;
        public const bool PrefersNamedChnChestOverBindIndex = true;
        public const uint ActionFlagHasFludd = 0x8000;
        public const uint GroundRunAction = 0x04000440u;
        public const uint MarioWaistCtrlNtscU = 0x802488A4u;
        public const float RetailWaistPitch = 230.0f;
        public const short RetailWaistPitchMax = 12000;
        public const short WaistPitchWireMin = -12000;
        public const short WaistPitchWireMax = 12000;
        public const int WaistPitchWireSteps = 127;
        public const float PackedWaistNearZero = 8.0f;
        public const bool SkipConsiderWaistWhenHostPacked = false;
        public const bool ReconstructLeanWhenPackedNearZero = true;
        public const bool ApplyWaistLeanAfterCalcRebuildEnvelopes = true;
        public const bool AppliesRunLeanInJointCallback = true;
        public const bool ReconstructPitchWhenOnlyRollPacked = true;
        public const float BodyAngleFreeWaistPitchEpsilon = 1.0f;
        public const float WaistRollParamFree = 0.0f;
        public const short WaistRollMaxFree = 0;

        public static readonly string[] BodyAngleFreeSkipLeanDisplayNames =
            CharacterPack.BodyAngleFreeReplacementDisplayNames;

        /// <summary>
        /// This cancels only with the 0x8000 action bit set and a strictly positive gun angle.
        /// </summary>
        public static bool RetailGunBranchCancelsRunLean(uint actionWord, short gunAngle)
            => (actionWord & ActionFlagHasFludd) != 0 && gunAngle > 0;

        /// <summary>
        /// Retail considers HasFludd once per full model build, NOT once per joint callback.
        /// TestWaist computes aChestRoll/aChestPitch locally during relJointCallback, then
        /// CalcRebuildEnvelopes uses the outer model build flags. Fludd model packs do not
        /// set waistCtrlParam to gate retail lean on HasFludd.
        /// </summary>
        public static bool EquipmentHasFluddCancelsRunLean => false;

        /// <summary>
        /// AnimSoftStep is not among the packed animations.
        /// </summary>
        public static bool PacksWaistLean(ushort animId)
            => animId == AnimRun1 || animId == AnimRun2 || animId == AnimRideShell;

        public static bool ShouldSkipWalkLean(string displayName)
        {
            return CharacterPack.AllowsBodyAngleFreeReplacement(displayName);
        }

        /// <summary>Player BodyAngle body_model_angle path: GetAngleZ(0,0) when waistCtrlParam <= 1.</summary>
        public static bool ShouldSkipWalkLeanFromWaistPitch(float waistPitch)
            => waistPitch > -BodyAngleFreeWaistPitchEpsilon && waistPitch < BodyAngleFreeWaistPitchEpsilon;

        /// <summary>
        /// Either axis must exceed 8 in magnitude. Exactly ±8 still counts as near zero.
        /// </summary>
        public static bool PackedWaistIsAuthoritative(float packedPitch, float packedRoll = 0.0f)
            => packedPitch > PackedWaistNearZero || packedPitch < -PackedWaistNearZero
            || packedRoll > PackedWaistNearZero || packedRoll < -PackedWaistNearZero;

        /// <summary>
        /// Basic LookAtCtrl head look uses headLook0 for both yaw and pitch and can hit
        /// ±0x6100 (±24832). Animation takes priority when pitching.
        /// </summary>
        public static bool YCamLookCancelsRunLean(bool yCam, short headLook)
            => yCam && headLook > 0;

        /// <summary>
        /// Do not gate on remote pack display name. Standard packs with waistCtrlParam still lean.
        /// </summary>
        public static bool ShouldApplyHostLean(string? remotePackDisplayName, float remoteWaistPitch)
            => true;

        public static byte EncodeWaistPitch(short pitch)
        {
            int p = pitch;
            if (p < WaistPitchWireMin) p = WaistPitchWireMin;
            if (p > WaistPitchWireMax) p = WaistPitchWireMax;
            // The clamped pitch becomes a signed step in -127..127, rounded half away from zero,
            // then offset by 128, so the byte spans 1..255. Example: 6000 gives (762000 + 6000) /
            // 12000 = 64, byte 192. ±12000 gives ±127.5, which truncates to ±127.
            int scaled = p * WaistPitchWireSteps;
            // The divisor is RetailWaistPitchMax, not WaistPitchWireMax. Both are 12000, and the
            // steps only reach ±127 while they stay equal.
            int half = RetailWaistPitchMax / 2;
            int q = (scaled >= 0 ? scaled + half : scaled - half) / RetailWaistPitchMax;
            return (byte)(128 + q);
        }

        public static short DecodeWaistPitch(byte enc)
        {
            int q = enc - 128;
            // Only the low side needs a clamp. Byte 0, which the encoder never produces, would be
            // -128 and is read as -127, i.e. -12000.
            if (q < -WaistPitchWireSteps) q = -WaistPitchWireSteps;
            // Decoding is lossy. Byte 192 gives 64 * 12000 / 127 = 6047, so 6000 comes back as
            // 6047. Byte 255 gives exactly 12000.
            return (short)(q * RetailWaistPitchMax / WaistPitchWireSteps);
        }

        public static bool PackedWaistRollIsAuthoritative(float packedRoll)
            => packedRoll > PackedWaistNearZero || packedRoll < -PackedWaistNearZero;

        public static bool ShouldReconstructWaistPitch(float packedPitch, float packedRoll, float waistPitchParam)
        {
            // At or below 1 is the body-angle-free case, where nothing is rebuilt.
            if (waistPitchParam <= BodyAngleFreeWaistPitchEpsilon) return false;
            // Only pitch decides here. Roll is passed as 0, so a packed roll never blocks pitch
            // reconstruction.
            if (PackedWaistIsAuthoritative(packedPitch, 0f)) return false;
            return true;
        }

        /// <summary>
        /// Retail run lean (Player::runTailAngle): aChestPitch ±waistCtrlMaxAngle*f(speed)
        /// when waistCtrlParam > 1. Sender packed zero — synthesize same envelope on receivers.
        /// </summary>
        public static float ReconstructWaistPitch(float speed, ushort animId, float waistPitchParam, float waistPitchMax)
        {
            if (waistPitchParam <= BodyAngleFreeWaistPitchEpsilon) return 0.0f;
            // A NaN or infinite speed counts as standing still, so it falls through to the fixed
            // per-animation speed.
            if (float.IsNaN(speed) || float.IsInfinity(speed)) speed = 0f;
            if (speed < 0f) speed = -speed;
            // Below the near-zero threshold a fixed speed per animation is used: 32 for AnimRun2,
            // 16 for AnimRun1, 24 otherwise.
            if (speed < PackedWaistNearZero)
                speed = animId == AnimRun2 ? 32f : (animId == AnimRun1 ? 16f : 24f);
            // A max below 1 is taken as unset and replaced with 12000.
            if (waistPitchMax < BodyAngleFreeWaistPitchEpsilon) waistPitchMax = RetailWaistPitchMax;
            // Example: param 230 at speed 16 gives 3680. At speed 60 it gives 13800, which is
            // clamped to waistPitchMax.
            float pitch = waistPitchParam * speed;
            if (pitch > waistPitchMax) pitch = waistPitchMax;
            if (pitch < -waistPitchMax) pitch = -waistPitchMax;
            return pitch;
        }

        /// <summary>
        /// Sideways drift Roll (Player::runRollDecay): only after the million-frame window,
        /// aChestRoll = waistCtrlRollParam * subSpeedV.y * speed, decaying over ~40 frames.
        /// Ride shell has waistCtrlRollParam 0 (stays upright).
        /// </summary>
        public static float ReconstructWaistRoll(float yawDelta, float speed, float rollParam, float rollMax)
        {
            // A roll param of 0 or a max at or below 1 gives no roll. Example: param 2, yaw delta
            // 10 and speed 20 give 400 before the clamp.
            if (rollMax <= BodyAngleFreeWaistPitchEpsilon || rollParam == 0f) return 0.0f;
            // NaN inputs give no roll rather than a NaN angle.
            if (float.IsNaN(yawDelta) || float.IsNaN(speed)) return 0.0f;
            float roll = rollParam * yawDelta * speed;
            if (roll > rollMax) roll = rollMax;
            if (roll < -rollMax) roll = -rollMax;
            return roll;
        }
    }

    /// <summary>Retail spray dispatch plus NetSMS water particle pool rank.</summary>
    public static class RemoteWaterEmitPolicy
    {
        public const int SlotNum = 256;
        public const int LocalReserve = 64;
        public const int PathologicalCap = 48;

        public const int NearMinSpawn = 3;
        public const int NearQuota = 6;
        public const int NearStreamBudget = 2;
        public const float NearStreamHysteresis = 1.30f;
        public const float RankCutoffUnlimited = 3e30f;
        public const int MidQuota = 1;
        public const int FarQuota = 1;

        public const float NearDistance = 2000.0f;
        public const float MidDistance = 5000.0f;
        public const float FarDistance = 8000.0f;

        public const float VanillaCullRadius = 5000.0f;
        public const float VanillaDrawFar = 6000.0f;
        public const float MaxCullRadius = 24000.0f;
        public const bool RandomizerKeepsVanillaWaterCull = true;

        public const short NearAliveMax = 255;
        public const short MidAliveMax = 64;
        public const short FarAliveMax = 48;
        public const int RemoteSlotCap = 192;

        public static Budget BudgetFromDistance(float distance, bool renderVisible = true)
            => BudgetFromDistanceSq(distance * distance, renderVisible);

        public static Budget BudgetFromDistanceSq(float distanceSq, bool renderVisible = true)
        {
            // Cull comes only from renderVisible being false.
            if (!renderVisible) return Budget.Cull;
            // No frustum / sprayer-list cull — only distance LOD.
            if (distanceSq <= MidDistance * MidDistance) return Budget.Near;
            if (distanceSq <= FarDistance * FarDistance) return Budget.Mid;
            // Beyond Mid still runs at Far.
            return Budget.Far;
        }

        public static float NearStreamCutoffSq(params float[] nearSprayerDistanceSq)
        {
            // Null, or at most two sprayers, returns the unlimited cutoff, which
            // ApplyNearStreamCap treats as no cap.
            if (nearSprayerDistanceSq == null || nearSprayerDistanceSq.Length <= NearStreamBudget)
                return RankCutoffUnlimited;
            // Sorting a copy leaves the caller's array order unchanged.
            var sorted = (float[])nearSprayerDistanceSq.Clone();
            System.Array.Sort(sorted);
            // The result is the squared distance of the NearStreamBudget-th closest sprayer.
            // Example: [9, 1, 4, 16] sorts to [1, 4, 9, 16] and returns 4, so only the two closest
            // stay Near.
            return sorted[NearStreamBudget - 1];
        }

        public static Budget ApplyNearStreamCap(Budget budget, float distanceSq, float cutoffSq, bool wasNear)
        {
            if (budget != Budget.Near) return budget;
            // Sticky rank + hysteresis.
            if (!(cutoffSq < RankCutoffUnlimited)) return budget;
            // A remote already Near gets 1.3 times the squared cutoff (about 1.14 times the
            // distance) before it drops. This keeps remotes close to the cutoff from switching
            // every frame. Example: a cutoff of 4,000,000 becomes 5,200,000.
            float entrySq = wasNear ? cutoffSq * NearStreamHysteresis : cutoffSq;
            // Ties and a NaN distance stay Near. Demotion goes to Mid, never to Cull.
            return !(distanceSq > entrySq) ? Budget.Near : Budget.Mid;
        }

        /// <summary>
        /// Far emits one particle on even frames only, which halves its rate.
        /// </summary>
        public static int Quota(Budget budget, uint frame)
            => budget switch
            {
                Budget.Near => NearQuota,
                Budget.Mid => MidQuota,
                Budget.Far => (frame & 1u) == 0 ? FarQuota : 0,
                _ => 0,
            };

        /// <summary>
        /// Near allows 255, Mid 64 and Far 48. Cull gets 0.
        /// </summary>
        public static short AliveMax(Budget budget)
            => budget switch
            {
                Budget.Near => NearAliveMax,
                Budget.Mid => MidAliveMax,
                Budget.Far => FarAliveMax,
                _ => 0,
            };

        public static short ClampAlive(short existing, Budget budget)
        {
            // Near leaves the existing count as it is, even above NearAliveMax. Other budgets cap
            // at AliveMax, and a negative count passes through unchanged.
            if (budget == Budget.Near) return existing;
            short max = AliveMax(budget);
            return existing >= max ? max : existing;
        }

        /// <summary>
        /// Mid and Far hold 64 pool slots back; Near and Cull reserve none.
        /// </summary>
        public static int SlotReserve(Budget budget)
            => budget is Budget.Mid or Budget.Far ? LocalReserve : 0;

        public static int RemoteRoom(
            int maxEmit,
            int emitCount,
            Budget budget = Budget.Mid)
        {
            // A negative count is read as empty, and the result is never below zero. Example:
            // maxEmit 256 with 180 live on Mid leaves 256 - 180 - 64 = 12.
            int liveNow = emitCount < 0 ? 0 : emitCount;
            int room = maxEmit - liveNow - SlotReserve(budget);
            return room > 0 ? room : 0;
        }

        /// <summary>Near pass may stream through the per-remote rate cap (per-frame MinSpawn already bounds 60 Hz).</summary>
        public static int ConsumeAccum(ref float accum, Budget budget, uint frame)
        {
            int avail = (int)accum;
            // On the Near path any positive backlog yields at least NearMinSpawn (3) and at most
            // NearQuota (6). Example: 4.5 spawns 4 and leaves 0.5; 10 spawns 6 and leaves 4; 0.4
            // spawns 3 and empties.
            if (budget == Budget.Near && accum > 0f)
            {
                // A backlog above 48 is dropped outright instead of draining over many frames.
                // This frame still gets a full NearQuota.
                if (avail > PathologicalCap)
                {
                    accum = 0f;
                    return NearQuota;
                }

                int spawn = avail < NearMinSpawn ? NearMinSpawn : avail;
                if (spawn > NearQuota)
                    spawn = NearQuota;
                if (avail <= 0)
                    accum = 0f;
                else
                {
                    accum -= spawn;
                    if (accum < 0f) accum = 0f;
                }
                return spawn;
            }

            // This covers non-Near budgets, or Near with nothing queued. A fraction below 1 stays
            // in accum for later frames.
            if (avail <= 0) return 0;
            int quota = Quota(budget, frame);
            // This is the same backlog drop as on Near, but the spawn is the budget quota, which
            // is 0 on an odd Far frame.
            if (avail > PathologicalCap)
            {
                accum = 0f;
                return quota;
            }
            // With no quota this frame (odd Far frames, Cull), the backlog still drains by one, so
            // it does not grow while nothing is emitted.
            if (quota <= 0)
            {
                accum -= 1f;
                if (accum < 0f) accum = 0f;
                return 0;
            }
            int count = avail > quota ? quota : avail;
            accum -= count;
            if (accum < 0f) accum = 0f;
            return count;
        }

        public static void RestoreUnspent(ref float accum, int requested, int spawned)
        {
            // Only a partial spawn is credited back. A spawn of zero returns nothing. Example:
            // requested 6, spawned 4 adds 2.
            if (spawned <= 0 || spawned >= requested) return;
            accum += requested - spawned;
        }

        public enum Budget : byte
        {
            Near = 0,
            Mid = 1,
            Far = 2,
            Cull = 3,
        }
    }

    /// <summary>Retail splash/spray/wet-drip dispatch (Player::emitSiteEffects / outWaterEffect / onWaterEffect).</summary>
    public static class RemoteWaterExitPolicy
    {
        public const int WetDripFrames = 120;
        /// <summary>Retail DecSyncTimer then WaterEffect1_event0_emit when (mSyncTimer &amp; 7)==0.</summary>
        public const int WetDripEmitMask = 0x7;
        /// <summary>Retail splashProcOnWater: one KNENSUI card per hit quad (MultipleEmitter(1,4)).</summary>
        public const int WetDripCardsPerPulse = 1;
        public const int ExitShowerCards = 15;
        public const float WetDripPosYOffset = 5f;
        public const float WetDripVelScale = 0.3f;
        public const float WetDripFallBoost = 6f;
        public const float ExitShowerVelY = -12f;
        public const short WetDripAliveMax = 48;
        public const short ExitShowerAliveMax = 32;
        public const float OccupancyProbeLift = 320f;
        /// <summary>
        /// Retail pool type 9 uses water (not body) record for occupied. Eclipse surface 0x212 is
        /// thin Think water (wobble off, splash/drip), so we skip retail body-Y-based splash size.
        /// </summary>
        public const float ExitHysteresis = 24f;
        /// <summary>
        /// Retail has no unwaterborn hold: SMG emit callback runs same frame exit is cleared.
        /// </summary>
        public const int ExitHoldFrames = 0;
        public const float JumpIntoWaterMeshMinDepth = 50f;
        public const float JumpIntoMdlEffectSpY = 10f;
        public const int InOutWaterFast = 468;
        public const int InOutWaterSlow = 469;
        public const int InOutWaterFastA = 47;
        public const int InOutWaterFastB = 48;
        public const byte InOutWaterJpaScreenFlag = 2;

        /// <summary>Player state flags cached as CheckStateFlag(StateWaterborn); value 8192.</summary>
        public const uint StateWaterborn = 0x2000;
        /// <summary>Retail airborne visual uses Player state bit 11 (2048), not a remote com flag.</summary>
        public const uint StateAirborn = 0x0800;

        /// <summary>Retail emits up to 15 staggered splash KNENSUI cards; remote burst honors this cap.</summary>
        public const int MaxWetDripCardsPerExit = ExitShowerCards;

        public static bool IsWaterSurfaceType(ushort type) => BgCollisionTypes.IsThinkWaterSurface(type);
        public static bool IsPoolType(ushort type) => BgCollisionTypes.IsPoolWater(type);

        public static bool Occupied(bool waterborn, bool blooperSurf, bool hitWaterSurface, bool isPool, float bodyY, float waterHeight)
        {
            // Blooper surfing overrides everything, including the waterborn flag.
            if (blooperSurf) return false;
            if (waterborn) return true;
            if (!hitWaterSurface) return false;
            // Pool water needs the surface strictly above the body. Other water also counts a body
            // exactly level with it.
            return isPool ? waterHeight > bodyY : waterHeight >= bodyY;
        }

        public static bool UseShallowSplash(bool occupied, bool isPool) => occupied && isPool;
        public static bool UseSeaSplash(bool occupied, bool isPool) => occupied && !isPool;
        public static bool WetDripEmitsThisFrame(int timerAfterDecrement)
            => timerAfterDecrement >= 0 && (timerAfterDecrement & WetDripEmitMask) == 0;

        public static bool ShouldEmitSplash(bool renderVisible) => renderVisible;

        public static bool ShouldEmitWetDrip(bool renderVisible, bool overWaterSurface)
            => renderVisible && !overWaterSurface;

        /// <summary>Retail LandFromState gates outWaterEffect on InAir red-noki; remote uses decoded Player bit 11.</summary>
        public static bool ShouldEmitExitShower(bool renderVisible, bool airborne) => renderVisible && airborne;

        /// <summary>Wire bit 11 OR huge remote velocity — covers host packets still tagged like drip.</summary>
        public static bool TreatAsAirborneExit(bool stateAirborn, float splashSpeedY)
            => stateAirborn || System.Math.Abs(splashSpeedY) > JumpIntoMdlEffectSpY;

        /// <summary>Do not stack a ghost shower on the same exit frame as outWaterEffect.</summary>
        public static bool ShouldRunPostExitWetDrip(bool emittedExitShower) => !emittedExitShower;

        /// <summary>Wet-drip NameJpa costs CPU every ~8 frames per streaming remote; never the sprayer pool.</summary>
        public const int MaxModelWaterCardsPerExit = 15;

        /// <summary>
        /// Retail Player::splashProcOnWater runs at Think PostCalc after mMarioKeeper
        /// JPA update, so OccupancyBeginning and Emit share one occupied/wet-drip edge.
        /// If local simulation is deferred, still advance occupancy; only skip JPA spawn.
        /// </summary>
        public static bool ShouldAdvanceOccupancyWhenPumpDefer => true;

        /// <summary>Retail OutWaterEffect calls Player::inOutWaterEffect; SMSO remotes do not have Player::mEffect / LPaW.</summary>
        public static bool CallRetailInOutWaterEffectOnRemote => false;

        /// <summary>Final C fallback when MarioRenderScene/wire info is not yet valid.</summary>
        public static bool UseLocalWetWaterEmitFallback(bool remoteInfoValid) => !remoteInfoValid;

        /// <summary>Splash may ride the local Mario sprayer without its own wet-drip reserve.</summary>
        public static int ExitBurstCardCap(RemoteWaterEmitPolicy.Budget sprayBudget)
            => sprayBudget != RemoteWaterEmitPolicy.Budget.Cull ? ExitShowerCards : 0;

        /// <summary>Apply before emit-budget dispatch so culled remotes can still get a jump-out splash.</summary>
        public static bool ShouldFireExitSplash(bool wasOccupied, bool rawOccupied, bool splashDone)
            => wasOccupied && !rawOccupied && !splashDone;

        /// <summary>Prefer wire speedY (host displayVel); fall back to target honoring wire Y drag.</summary>
        public static float SplashSpeedY(float displayVelY, float targetVelY, bool airborne)
        {
            // The velocity with the larger magnitude wins, and on a tie the target wins.
            float speedY = System.Math.Abs(targetVelY) >= System.Math.Abs(displayVelY)
                ? targetVelY
                : displayVelY;
            // Airborne exits with little vertical speed are lifted to 11, just past the 10
            // threshold in TreatAsAirborneExit, so they still read as airborne. The sign is not
            // kept.
            if (airborne && System.Math.Abs(speedY) <= JumpIntoMdlEffectSpY)
                return 11.0f;
            return speedY;
        }

        public static bool StickyOccupied(bool rawOccupied, bool wasOccupied, float bodyY, float waterHeight, bool hitWaterSurface)
        {
            if (rawOccupied) return true;
            if (!wasOccupied) return false;
            if (!hitWaterSurface) return false;
            // Once occupied, the remote stays so while the probe still hits water and the body is
            // no more than 24 above it. Example: water at 100 keeps it occupied up to bodyY 124. A
            // probe miss ends it at once.
            return bodyY <= waterHeight + ExitHysteresis;
        }

        /// <summary>Label/gate carries probe hit basis in waterHeight; keep exit JPA at original water depth.</summary>
        public static float SplashHeight(bool hitWaterSurface, float waterHeight, float lastWaterHeight, bool haveLastWaterHeight)
        {
            if (hitWaterSurface) return waterHeight;
            // With no stored height the current value is used.
            return haveLastWaterHeight ? lastWaterHeight : waterHeight;
        }
    }

    /// <summary>Cross-machine warp in/out Ape particles (RegisterMario* paths, not Player::mEffect).</summary>
    public static class RemoteWarpVfxPolicy
    {
        public const uint StatusIdMask = 0x1FF;
        public const uint WarpIn = 310;
        public const uint WarpOut = 311;
        public const uint NoMotion = 318;
        public const uint Disappear = 319;
        public const int WarpInLight = 81;
        public const int WarpInBall0 = 26;
        public const int MarioWpBody = WarpInBall0;
        public const int WarpInBall1 = 27;
        public const int WarpOutA = 64;
        public const int WarpOutB = 65;
        public const int RollingStartArg = 512;
        public const int MarioApBody = 36;
        public const int MarioApHead = 37;
        public const int MarioApCap = 38;
        public const int MarioApRHand = 39;
        public const int MarioApLHand = 40;
        public const int MarioApRLeg = 41;
        public const int MarioApRFoot = 42;
        public const int MarioApLLeg = 43;
        public const int MarioApLFoot = 44;
        public const int MarioApWatGun = 45;
        /// <summary>RegisterMarioRolling * after joint bind (HipBlur3 + MotionBlur1).</summary>
        public const int HipBlur3 = 260;
        public const int MotionBlur1 = 270;
        public const ushort AppearHideFrames = 14;
        public const ushort AppearEmitLeadFrames = 10;
        public const float AppearMarioFeetY = 16f;
        public const float AppearMarioLegY = 16f;
        public const float AppearMarioCenterY = 16f;
        public const float AppearMarioHeadY = 16f;
        public const float AppearMarioSparkleY = 16f;

        public enum Burst : byte
        {
            None = 0,
            Appear = 1,
            Leave = 2,
        }

        /// <summary>CopyWarpOutJYamada does not run for same host: no gout on either end.</summary>
        public static bool LocalWarpOutUsesGout(int warpOutType) => warpOutType is 0 or 1;

        /// <summary>
        /// RegisterMarioWarpInApe invokes RegisterMarioRolling (state 512 assets).
        /// Standing entry uses the same Mario-only body + WatGun set; balls/gout are launcher-only.
        /// </summary>
        public static bool AppearUsesRollingStartMarioAp => true;

        /// <summary>Retail never emits gout on launcher warp-out.</summary>
        public static bool AppearEmitsGout => false;

        public static bool AppearEmitsWarpInLight => true;
        public static bool AppearEmitsWarpInBalls => false;
        public static bool AppearEmitsMarioApSparkles => true;
        public static bool ShouldEmitMarioApWatGun(bool hasFludd) => hasFludd;

        /// <summary>StateID = State &amp; 0x1FF (Player::mStatus on receiver).</summary>
        public static uint StatusId(uint state) => state & StatusIdMask;

        public static bool IsWarpTransition(uint state)
        {
            uint id = StatusId(state);
            // Unsigned subtraction makes ids below WarpIn or NoMotion wrap to large values, so
            // this matches exactly 310, 311, 318 and 319.
            return id - WarpIn <= 1 || id - NoMotion <= 1;
        }

        public static Burst BurstFromEdge(uint prevState, uint rawState)
        {
            uint id = StatusId(rawState);
            // uint.MaxValue marks that there is no earlier state. On a first sample only WarpOut
            // yields a burst.
            if (prevState == uint.MaxValue)
                return id == WarpOut ? Burst.Appear : Burst.None;

            uint prevId = StatusId(prevState);
            // Masked ids are compared, so changes in bits above 0x1FF alone never fire.
            if (prevId == id) return Burst.None;
            // Entering WarpOut maps to Appear, and entering WarpIn maps to Leave.
            if (id == WarpOut) return Burst.Appear;
            if (id == WarpIn) return Burst.Leave;
            // Disappear right after WarpIn gives no second Leave, since WarpIn already returned
            // one.
            if (id == Disappear && prevId != WarpIn) return Burst.Leave;
            return Burst.None;
        }

        public static bool ShouldEmitBurst(Burst burst, bool renderVisible)
            => burst != Burst.None && (renderVisible || ShouldEmitBurstWhileOffscreen(burst));

        /// <summary>
        /// Stage mirror removed while the host may still be a normal mario (not warping).
        /// Appear-only: remote ball fill is unreliable off mStatus warp states.
        /// Retail warp-out omits user-pianta balls (RegisterUserMarioWarpOutJYamada) but
        /// keeps marioApBasicLv0 + mariogtA/B (gpJYamaMng->RegisterAtMarioFoot).
        /// Do not require InBall — that misses late fill or an extra frame offscreen.
        /// </summary>
        public static bool ShouldEmitLeaveOnStageDismiss(uint lastAppliedState)
        {
            if (lastAppliedState == uint.MaxValue) return false;
            uint id = StatusId(lastAppliedState);
            // WarpIn and Disappear already produce Leave through BurstFromEdge, so they are left
            // out. The no-state marker also returns false.
            return id != WarpIn && id != Disappear;
        }

        /// <summary>Map-transition appear only — fade wake uses <see cref="ManhuntPolicy"/> timer.</summary>
        public static Burst BurstOnStagePresenceLoss(uint lastAppliedState)
        {
            if (!ShouldEmitLeaveOnStageDismiss(lastAppliedState)) return Burst.None;
            // The burst returned here is Appear, never Leave.
            return Burst.Appear;
        }

        /// <summary>Host stage left / marios[] cleared while we still had them on view list.</summary>
        public static bool ShouldEmitOnPresenceLoss(
            bool wasOnViewList,
            bool displayMotionInit,
            bool snapshotValid,
            bool sameStage)
        {
            if (!wasOnViewList || !displayMotionInit) return false;
            // Unknown stage is not a transition — callback may lag one frame after stage switch.
            return !snapshotValid || !sameStage;
        }

        /// <summary>
        /// Newly entered view list on the same stage — host empty→occupied or any returned stream.
        /// Does not fire on fade wakes; emits for *.dol-driven marios[0] updates too.
        /// </summary>
        public static bool ShouldEmitAppearOnStageEnter(
            bool newlyEnteredViewList,
            bool suppressedByMode,
            bool alreadyInWarpOut = false)
            => newlyEnteredViewList && !suppressedByMode;

        public static bool ShouldEmitAppearOnMotionSnap(
            bool displayMotionInit,
            bool farSnap,
            bool appearHideAlreadyActive)
            => displayMotionInit && farSnap && !appearHideAlreadyActive;

        /// <summary>True when receivers stand the Ape volume on the skeleton at <c>jointIndex</c> each frame.</summary>
        public static bool AppearBindsJointRt => false;
        /// <summary>
        /// Standing entry uses the name tag in remote binary space: Y above tree canopies.
        /// (AXisMtx Y/Z column swap + Z negation; label packing does not cancel this fix.)
        /// Hidden runtime pose frames do not cancel this fix; we still force pos = new.
        /// </summary>
        public static bool AppearForcesStandingHeight => true;
        public static bool AppearSparklesAtFeet => true;

        /// <summary>
        /// Arm StartWarpIn when entering Appearing, even if Mario-ball emission is deferred.
        /// Otherwise receivers stay at netPumpPos for 10 frames with no hide gate (teleport plant).
        /// </summary>
        public static bool ShouldBeginAppearHide(bool emitAppear, bool suppressedByMode)
            => emitAppear && !suppressedByMode;

        /// <summary>Launcher manProcessWarpOut clears InUserMarioWarpIn — retail skips balls on arrival.</summary>
        public static bool ShouldEmitLeaveBalls(bool launcherWarpFlagsActive, bool suppressAfterTeleportPoof)
            => !launcherWarpFlagsActive && !suppressAfterTeleportPoof;

        public static bool ShouldEmitBurstWhileOffscreen(Burst burst)
            => burst is not Burst.None;
    }

    public static class ShineGraffitiPolicy
    {
        /// <summary>Lobby-level TV station bell — retail parent 232, ShineID 96.</summary>
        public const byte TvBellShineId = 96;
        /// <summary>Lobby-level police trumpet bell — retail parent 233, ShineID 97.</summary>
        public const byte PoliceBellShineId = 97;
        /// <summary>Locked third Pianta-village gate silver — HideShineTmp 99.</summary>
        public const byte GateShineId = 99;
        /// <summary>
        /// This matches the three ids IsAllowedShineId accepts.
        /// </summary>
        public const int MaxCount = 3;

        public static bool IsAllowedShineId(byte shineId) =>
            shineId is TvBellShineId or PoliceBellShineId or GateShineId;
    }

    public static class ShineHidePolicy
    {
        public const int VanillaShineIdCap = 120;
        public const int EclipseShineIdCap = 240;
        public const int UnassignedTemplateMapObjId = 120;
        public const byte AirstripShineId = 86;

        public const ushort AppearWait = 11;
        public const ushort AppearRise = 12;
        public const ushort AppearCircle = 13;
        public const ushort AppearDown = 14;
        public const ushort AppearSettle = 15;
        public const ushort AppearGrabbed = 16;
        public const ushort AppearIdle = 17;
        public const ushort AppearQuicklyWait = 18;
        public const ushort IdleSpin = 1;

        public static int OwnershipScanLimit(bool eclipse) =>
            eclipse ? EclipseShineIdCap : VanillaShineIdCap;

        /// <summary>Direct ShineActor::create(ShineID) dead authored row — still hide on connect.</summary>
        public static bool MapObjIdIsOwnershipId(uint mapObjId, int ownershipScanLimit) =>
            mapObjId < ownershipScanLimit;

        public static bool IsAppearMotionState(ushort state) =>
            (uint)(state - AppearWait) <= (AppearSettle - AppearWait) ||
            state == AppearQuicklyWait;

        public static bool ShouldHideOwnedActor(uint mapObjId, int ownershipScanLimit, ushort state)
            => MapObjIdIsOwnershipId(mapObjId, ownershipScanLimit) && !IsAppearMotionState(state);

        /// <summary>Retail always spawns Airstrip area 3 id 86 for Shadow Mario (see ManhuntPolicy).</summary>
        public static bool ShouldPreserveAirstripShine(
            bool manhuntMode,
            byte areaId,
            byte shineId)
            => ManhuntPolicy.ShouldPreserveAirstripShine(manhuntMode, areaId, shineId);

        public static bool ShouldHideOwnedActor(
            uint mapObjId,
            int ownershipScanLimit,
            ushort state,
            bool manhuntMode,
            byte areaId)
            => ShouldHideOwnedActor(mapObjId, ownershipScanLimit, state) &&
               !ShouldPreserveAirstripShine(manhuntMode, areaId, (byte)mapObjId);

        public static bool ShouldBruteHideByTypeNibble => false;
        public static bool PositionMatchRequiresOwnershipId => true;
        public static bool ShouldReplayCollectVisualWhenAlreadyOwned => false;
        public static bool KeepHundredCoinSpawnGateOnFailedAppear => false;
    }

    /// <summary>Connect lobby copy.</summary>
    public static class SessionUserMessages
    {
        public static string WaitUntilLinked =>
            "Load a stage until the header Link badge is green (Connected). File select is not enough.";

        public static string ConnectTimedOut(string host, int port)
        {
            // A blank host falls back to "the host", giving e.g. "Could not reach the host:7777 in
            // 10 seconds."
            string target = string.IsNullOrWhiteSpace(host) ? "the host" : host.Trim();
            return
                $"Could not reach {target}:{port} in 10 seconds. " +
                "Use the same Radmin network, allow TCP and UDP on that port, and wait until the host shows Hosting.";
        }
    }
}
