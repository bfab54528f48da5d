using System;

namespace SMSO.Net;

/// <summary>
/// Diversion enemy-Mario hunt: HP hits bypass active Mario damage states on Hider victims.
/// Norms until decision surface: global HP cap 8; damage-only i-frames 5 s (300 f).
/// </summary>
public static class ManhuntPolicy
{
    /// <summary>
    /// Mode byte for the hunt; kept as a byte alongside the other byte-sized mailbox ids below.
    /// </summary>
    public const byte ModeId = 3;

    /// <summary>UP+B HP spray (mode 3). DLL 0x11.</summary>
    public const int SprayDamageHp = 0;

    /// <summary>Block torpedo dive facing target (long-side). DLL 0x10 (was 0x09).</summary>
    public const int DiveDamageHp = 1;

    /// <summary>B+UP above target torso. DLL 0x12 (was 0x10).</summary>
    public const int PoundDamageHp = 2;

    /// <summary>At most two runners per hunt.</summary>
    public const int MaxRunners = 2;

    /// <summary>Floor for proximity spray cycles before run end.</summary>
    public const int MinHuntLives = 1;

    /// <summary>
    /// Upper bound for ClampHuntLives. Together with MinHuntLives, hunt lives always land in 1–4.
    /// </summary>
    public const int MaxHuntLives = 4;

    /// <summary>Damage-only i-frames, 5 s.</summary>
    public const int InvincibilityFrames = 300;

    /// <summary>
    /// Same 5 s as InvincibilityFrames at 60 frames per second (300 / 60 = 5).
    /// </summary>
    public const int InvincibilityMs = 5000;

    /// <summary>Seeker attacker-only immunity after dealing damage.</summary>
    public const int HunterInvincibilityFrames = 180;

    /// <summary>
    /// Hunter counterpart of InvincibilityMs: 180 frames at 60 per second is 3 s.
    /// </summary>
    public const int HunterInvincibilityMs = 3000;

    /// <summary>Global shine: both runners alive when this shine is collected (issue #23).</summary>
    public const byte RunnerWinShineId = 119;

    /// <summary>Bianco Hills Airstrip course shine — shared hub course for retail + Manhunt.</summary>
    public const byte AirstripShineId = 86;

    /// <summary>Bianco Hills world area (mailbox / WorldMap key).</summary>
    public const byte AirstripAreaId = 0;

    /// <summary>Slot B mailbox: Mario flags lives display (0–4).</summary>
    public const uint LivesFlagId = 131073u;

    /// <summary>Slot B mailbox: death/stage-miss latch; Stage.MissReload death branch (0–7).</summary>
    public const uint MissReloadFlagId = 196610u;

    /// <summary>Stage.Director state=<c>7</c> — Mario miss/death (Diversion <c>SociusMario.FallPit</c>).</summary>
    public const byte MissDirectorState = 7;

    /// <summary>Global persisted HP cap.</summary>
    public const int HpMax = 8;

    /// <summary>
    /// Pre–hunt <c>RaceMinigameScheduler.GameStart</c> (1010) lives seed. Applied to Slot B
    /// <c>RaceFlags</c> only in <c>ManhuntPacket.ApplyPendingGameStartSeed</c> when hunt
    /// is live (slot occupancy + pending start latch), not from
    /// speedrun start publish — retail GetRaceMode passes until hunt start.
    /// </summary>
    public const int HuntStartLives = 3;

    /// <summary>Peach intro + hunter freeze latch (ms). First runner shine gate only.</summary>
    public const int HunterGraceMs = 5000;

    /// <summary>
    /// SMSO.BSE shadow Mario bonk Next id 132196 — <c>SociusBonkJumpBase::TalkBegin</c>
    /// BL 0x80B47E7C. State<c>(sTALK+132)</c> registered before Stage warp in mail0.
    /// </summary>
    public const uint ShadowMarioBonkState = 132196u;

    /// <summary>
    /// Backward shadow bonk exit id 132197 — BL 0x80B47FAC. Startup-retried like forward.
    /// </summary>
    public const uint ShadowMarioBonkBackState = 132197u;

    /// <summary>Shadow forward ground bonk locomotion (<c>bonk_jump_to</c>).</summary>
    public const int ShadowMarioBonkAnimId = 116;

    /// <summary>Shadow backward ground bonk locomotion (<c>bonk_jump_back_to</c>).</summary>
    public const int ShadowMarioBonkBackAnimId = 117;

    /// <summary>
    /// Hard-bonk visible time: retail <c>HipDropLand</c> to sit briefly so the launch velocity
    /// coasts distance while the JUMP pose is kept.
    /// </summary>
    public const int ShadowMarioBonkHoldFrames = 200;

    /// <summary>
    /// SMSO.BSE large <c>burn_flamememario1</c> Next id used as a flinch when
    /// Mario victims are knocked back. DLL 0x40.
    /// </summary>
    public const uint FireKnockbackState = 133296u;

    /// <summary>Max XZ reach of the hunter spray (also the forward cone length).</summary>
    public const float SprayRange = 2500f;

    /// <summary>Max |dy| between runner and hunter at contact.</summary>
    public const float SprayMaxYDelta = 400f;

    /// <summary>Lateral half-width of the spray beam ahead of the hunter.</summary>
    public const float SprayBeamRadius = 145f;

    /// <summary>Close-range radius around the hunter that always counts as a spray hit.</summary>
    public const float SprayPuddleRadius = 135f;

    /// <summary>Retail empty-hold <c>startSpray</c> emit pow.</summary>
    public const float RetailSprayEmitPow = 40f;

    /// <summary>Retail empty-hold <c>startSpray</c> particle size.</summary>
    public const float RetailSpraySize = 40f;

    /// <summary>BSE empty-hold <c>startSpray</c> emit pow — matches retail; combat uses <see cref="ManhuntSprayCombatPow"/>.</summary>
    public const float ManhuntSprayEmitPow = 40f;

    /// <summary>BSE empty-hold <c>startSpray</c> size — matches retail; combat uses <see cref="ManhuntSprayCombatSize"/>.</summary>
    public const float ManhuntSpraySize = 40f;

    /// <summary>
    /// Launch speed per unit direction for the hunter-spray ballistic test
    /// (<see cref="SprayBallisticHitsTarget"/>).
    /// </summary>
    public const float ManhuntSprayCombatPow = 128f;

    /// <summary>Combat spray particle size.</summary>
    public const float ManhuntSprayCombatSize = 128f;

    /// <summary>
    /// Gravity per physics step on the spray projectile.
    /// </summary>
    public const float SprayGravity = -0.4f;

    /// <summary>Horizontal hit radius of a spray particle.</summary>
    public const float ParticleHitRadius = 85f;

    /// <summary>Vertical extent of a spray particle below which a victim still counts as hit.</summary>
    public const float ParticleHitHeight = 80f;

    /// <summary>Remote spray flag bit.</summary>
    public const int ManhuntRemoteSprayFlag = 1 << 8;

    public const int ManhuntSprayParticleType = 0;

    /// <summary>Max physics steps to find a ballistic hit up to <see cref="SprayRange"/>.</summary>
    public const int SprayBallisticMaxSteps = 255;

    /// <summary>
    /// Per-frame spray stream reach, also the horizontal speed cap of the ballistic sim.
    /// </summary>
    public const float SprayEmitSpeed = 127.9f;

    /// <summary>
    /// Ground-pound XZ reach; added to <see cref="MeleeReceiveRadius"/> for the hit disc.
    /// </summary>
    public const float PoundAttackRadius = 100f;

    /// <summary>
    /// Stomp XZ reach; added to <see cref="MeleeReceiveRadius"/> for the hit disc.
    /// </summary>
    public const float MeleeAttackRadius = 105f;

    /// <summary>
    /// Vertical reach of the attack below the attacker pivot.
    /// </summary>
    public const float MeleeAttackHeight = 50f;

    /// <summary>
    /// Victim horizontal half-width.
    /// </summary>
    public const float MeleeReceiveRadius = 42f;

    /// <summary>
    /// Victim receive ceiling above the victim pivot.
    /// </summary>
    public const float MeleeReceiveHeight = 110f;

    /// <summary>
    /// Only a count below zero means the last life is gone. Zero is still a live last life.
    /// </summary>
    public static bool IsLastLifeDeath(int lives) => lives < 0;

    /// <summary>
    /// Both VfxFlags bits 0x0010 and 0x8000 must be set. Either bit alone does not count as a
    /// last-life death.
    /// </summary>
    public static bool IsLastLifeDead(in PlayerSnapshot snap) =>
        (snap.VfxFlags & 0x0010) != 0 && (snap.VfxFlags & 0x8000) != 0;

    public static bool ShouldBlockRunnerLifeGain(
        bool huntLive,
        bool localIsRunner,
        int lives,
        int floor)
    {
        // Blocks only for a local runner in a live hunt. A negative floor turns the block off, and
        // lives equal to the floor are not a gain.
        return huntLive && localIsRunner && floor >= 0 && lives > floor;
    }

    public static bool ShouldRemountRunnerLifeHud(bool blockedLifeGain)
    {
        return blockedLifeGain;
    }

    /// <summary>
    /// Quest <c>incMario</c> for a blocked runner 1-UP. Do not clear the Miss card while
    /// the miss-reload latch is set.
    /// </summary>
    public static bool ShouldCancelOneUpLifeCardAppear(bool blockedLifeGain, bool missReloadFlag)
    {
        return blockedLifeGain && !missReloadFlag;
    }

    public static bool ShouldSkipRunnerIncMario(bool huntLive, bool localIsRunner, int amount)
    {
        // Only positive amounts are skipped, so decrements still reach a runner during a hunt.
        return huntLive && localIsRunner && amount > 0;
    }

    /// <summary>
    /// Blocked runner 1-UP coin: put HP back when anything (obj_eatcoin, visible heal,
    /// shared mailbox) raised current HP above the persisted floor from the previous beat.
    /// </summary>
    public static bool ShouldUndoRunnerOneUpHeal(
        bool blockedLifeGain,
        int currentHp,
        int persistedHp)
    {
        // A zero persisted HP means nothing has been captured yet, so no heal is undone.
        return blockedLifeGain
            && persistedHp > 0
            && currentHp > persistedHp;
    }

    /// <summary>Mail0 latch or live Stage.Director miss — treat as respawn, not player heal.</summary>
    public static bool ShouldTreatStageLoadAsDeathMiss(
        bool deadOrDying,
        bool missReloadFlag)
    {
        return deadOrDying || missReloadFlag;
    }

    /// <summary>In-world <c>deathMissReload</c> vs HUD latch in <see cref="RuntimeBootEventAvailability"/>.</summary>
    public static bool IsDeathMissReload(bool latched, bool missReloadFlag)
    {
        return latched || missReloadFlag;
    }

    /// <summary>
    /// Eclipse <c>TalkBegin</c>/<c>TalkEnd</c> pose is data-only — never enable extra Mark3 model
    /// scaling inside the bonk window (issue #144).
    /// </summary>
    public static bool ShouldBoostSprayVisuals(bool eclipseOrRandomizer)
    {
        return !eclipseOrRandomizer;
    }

    /// <summary>Manhunt role mapping: runners=Hider (odd room), hunters=Seeker (even room).</summary>
    public static HideSeekRole RunnerRole => HideSeekRole.Hider;

    public static HideSeekRole HunterRole => HideSeekRole.Seeker;

    public static bool IsRunner(HideSeekRole role) => role == HideSeekRole.Hider;

    public static bool IsHunter(HideSeekRole role) => role == HideSeekRole.Seeker;

    public static int ClampHuntLives(int lives)
    {
        // Math.Clamp to 1–4, e.g. 0 becomes 1 and 9 becomes 4.
        return Math.Clamp(lives, MinHuntLives, MaxHuntLives);
    }

    public static int HuntLivesFromGameMode(byte geoTotalRounds)
    {
        // Zero rounds means unset and falls back to HuntStartLives (3). Other values are clamped,
        // e.g. 7 gives 4.
        int writeId = geoTotalRounds == 0 ? HuntStartLives : geoTotalRounds;
        return ClampHuntLives(writeId);
    }

    /// <summary>GameMode write id 1–4 → SMS level counter 0–3 (retail coin rule +1).</summary>
    public static int SmsLifeCounter(byte geoTotalRounds) =>
        Math.Max(0, HuntLivesFromGameMode(geoTotalRounds) - 1);

    public static int MeleeDamageHp(int baseHp, bool attackerIsRunner)
    {
        // Non-positive base damage deals nothing, even for a runner.
        if (baseHp <= 0)
        {
            return 0;
        }

        // A runner attacker deals double, e.g. PoundDamageHp 2 becomes 4.
        return attackerIsRunner ? baseHp * 2 : baseHp;
    }

    /// <summary>
    /// Runner attacker vs live Mario victim uses the backward Diversion/Peach animation, matching
    /// the Eclipse hunter/runner hit presentation.
    /// </summary>
    public static bool ShouldUseShadowMarioBonk(bool attackerIsRunner, bool victimIsRunner)
    {
        return attackerIsRunner && !victimIsRunner;
    }

    /// <summary>
    /// Pass-2 enemy-Mario exec in <see cref="CoronaBadModManhuntPatch"/>. True only for the
    /// runner-attacker case that used the hijack/shadow pass (see <see cref="ShouldUseShadowMarioBonk"/>).
    /// </summary>
    public static bool ShouldApplyEnemyMarioDamageExec(bool attackerIsRunner, bool victimIsRunner)
    {
        return ShouldUseShadowMarioBonk(attackerIsRunner, victimIsRunner);
    }

    public static uint KnockbackState(
        bool attackerIsRunner,
        bool victimIsRunner,
        bool victimTrulyAirborne = false)
    {
        // Fire knockback is the default for every pairing except runner-on-hunter.
        if (!ShouldUseShadowMarioBonk(attackerIsRunner, victimIsRunner))
        {
            return FireKnockbackState;
        }

        // Even in the runner-on-hunter case, a truly airborne victim keeps the fire state. Only
        // grounded victims get the forward shadow bonk.
        return victimTrulyAirborne ? FireKnockbackState : ShadowMarioBonkState;
    }

    public static bool IsShadowMarioGroundBonkState(uint state)
    {
        // Only the low 12 bits are compared. ShadowMarioBonkState 132196 masks to 1124 and
        // ShadowMarioBonkBackState 132197 to 1125.
        var logic = state & 0x0FFFu;
        return logic is 1124u or 1125u;
    }

    public static int ShadowMarioBonkAnimIdForState(uint state)
    {
        // Only 1125 picks the backward anim. Every other state, bonk or not, falls back to the
        // forward anim id.
        return IsShadowMarioGroundBonkState(state) && (state & 0x0FFFu) == 1125u
            ? ShadowMarioBonkBackAnimId
            : ShadowMarioBonkAnimId;
    }

    public static bool IsFireKnockbackState(uint state)
    {
        var logic = state & 0x0FFFu;
        // FireKnockbackState 133296 masks to 2224, the low end of this range.
        return logic is >= 2224u and <= 2227u;
    }

    /// <summary>
    /// HUD lives: slim retail path follows GameMode write.
    /// Manhunt: slot-B remote lives when live and mailbox has a value; otherwise geo points.
    /// </summary>
    public static int DisplayedRunnerLives(
        int flagLives,
        ushort geoPoints,
        byte geoTotalRounds,
        bool preferFlag,
        bool huntLive)
    {
        // Outside a live hunt the HUD follows the GameMode write, e.g. rounds 0 gives 3 lives,
        // shown as counter 2.
        if (!huntLive)
        {
            return SmsLifeCounter(geoTotalRounds);
        }

        if (preferFlag)
        {
            // Negative mailbox lives are shown as 0.
            return flagLives >= 0 ? flagLives : 0;
        }

        // geoPoints is shown as it stands, without a clamp.
        return geoPoints;
    }

    public static int NextDisplayedLivesAfterDeath(int current)
    {
        // Never goes below zero: 0 stays 0 and 3 becomes 2.
        return current <= 0 ? 0 : current - 1;
    }

    /// <summary>
    /// Runner victims get 5 s and hunter victims 3 s.
    /// </summary>
    public static int InvincibilityMsForVictim(bool victimIsRunner) =>
        victimIsRunner ? InvincibilityMs : HunterInvincibilityMs;

    public static int InvincibilityFramesForVictim(bool victimIsRunner) =>
        victimIsRunner ? InvincibilityFrames : HunterInvincibilityFrames;

    public static bool ShouldPreserveAirstripShine(bool manhuntMode, byte areaId, byte shineId)
    {
        // Area and shine must both match; the Airstrip shine id in any other area is not
        // preserved.
        return areaId == AirstripAreaId && shineId == AirstripShineId;
    }

    public static bool IsStartSequence(GameModeFlags flags)
        => SpeedrunPolicy.IsStartCountdown(flags);

    public static bool IsStartSequence(bool graceActive, bool tagActive, bool roundComplete)
        => SpeedrunPolicy.IsStartCountdown(graceActive, tagActive, roundComplete);

    public static bool IsAwaitingPeachIntro(GameModeFlags flags, ushort remainingMs)
        => SpeedrunPolicy.IsAwaitingPeachIntro(flags, remainingMs);

    public static bool IsHunterGraceCountdown(GameModeFlags flags, ushort remainingMs)
        => SpeedrunPolicy.IsCountingDown(flags, remainingMs);

    public static bool ShouldFreezeHunter(
        bool localIsHunter,
        bool countdown,
        bool awaitingPeach,
        bool peachDone,
        bool stagePlayable,
        bool dying,
        bool talking)
    {
        // Runners are never frozen here. Hunters freeze on either the countdown rule or the
        // post-Peach-intro rule.
        if (!localIsHunter)
        {
            return false;
        }

        return SpeedrunPolicy.ShouldFreezePlayers(countdown, stagePlayable, dying, talking)
            || SpeedrunPolicy.ShouldFreezeAfterPeachIntro(awaitingPeach, peachDone, talking, stagePlayable, dying);
    }

    /// <summary>Local Mario name tag modes (runner=Hider, hunter=Seeker).</summary>
    public static bool UsesRoleNameTags(GameMode mode) =>
        mode == GameMode.HideSeek || mode == GameMode.Manhunt;

    public static bool NeedsGameModeMailboxFlush(GameMode mode) =>
        mode == GameMode.HideSeek || mode == GameMode.GeoGuessr || mode == GameMode.Manhunt || mode == GameMode.Speedrun;

    public static bool CanCombatDamage(bool attackerIsRunner, bool victimIsRunner)
    {
        // Damage needs opposite roles, so runner-on-runner and hunter-on-hunter never hurt.
        return attackerIsRunner != victimIsRunner;
    }

    public static bool CanSprayDamage(bool attackerIsRunner, bool victimIsRunner) => false;

    public static bool CanMeleeDamage(bool attackerIsRunner, bool victimIsRunner) =>
        CanCombatDamage(attackerIsRunner, victimIsRunner);

    /// <summary>
    /// Arm a fresh i-frame cooldown on the stage-load edge only when the previous cooldown has
    /// already run out.
    /// </summary>
    public static bool ShouldArmIframesOnUnlock(int remainingIframes)
    {
        // Zero or below means the previous cooldown ended. A running cooldown is not restarted.
        return remainingIframes <= 0;
    }

    /// <summary>
    /// Gamemode transitions reset; Manhunt keeps persisted HP while the hunt-live state is unchanged.
    /// </summary>
    public static bool ShouldResetPersistedHp(bool modeIsManhunt, bool huntLive, bool previousHuntLive)
    {
        // Resets in any non-Manhunt mode, or when hunt-live flips either way (e.g. Manhunt going
        // false to true).
        return !(modeIsManhunt && huntLive == previousHuntLive);
    }

    public static bool ShouldRestorePersistedHp(
        bool huntLive,
        bool controllable,
        bool deadOrDying,
        int persistedHp,
        bool pendingRestore,
        bool deathMissReload = false)
    {
        // Every guard must hold. A zero persisted HP or a death-miss reload leaves the stage's own
        // HP in place.
        return huntLive && controllable && !deadOrDying && pendingRestore
            && persistedHp > 0 && !deathMissReload;
    }

    /// <summary>
    /// Capture in-stage HP while the hunt is live and the player is controllable and alive;
    /// a pending restore blocks capture unless this is a death-miss reload.
    /// </summary>
    public static bool ShouldCapturePersistedHp(
        bool huntLive,
        bool controllable,
        bool deadOrDying,
        bool pendingRestore,
        int currentHp,
        bool deathMissReload = false)
    {
        // A zero current HP is never captured, so a dead reading cannot overwrite the floor.
        return huntLive && controllable && !deadOrDying && currentHp > 0
            && (!pendingRestore || deathMissReload);
    }

    /// <summary>Lock gameplay HP display/snapshot on the persisted floor.</summary>
    public static int HealthTowardPersisted(int currentHp, int persistedHp)
    {
        // A zero persisted HP means no floor, so the live HP passes through.
        return persistedHp > 0 ? persistedHp : currentHp;
    }

    public static bool IsDiveAttackState(uint state)
    {
        return state == StateDive || state == StateDiveSlide;
    }

    public static bool IsPoundAttackState(uint state)
    {
        return state == StatePoundFall || state == StatePoundSlam;
    }

    public const uint StateDive = 8390794u;
    public const uint StateDiveJump = 33556617u;
    public const uint StateDiveSlide = 8389718u;
    public const uint StateRocketing = 2187u;
    public const uint StatePoundFall = 8390825u;
    public const uint StatePoundSlam = 8389180u;
    public const byte EnemyMarioDamageDownType = 0;

    public static bool IsActivePound(uint state, bool falling)
    {
        // The slam counts at once. The fall state counts only while the attacker is actually
        // falling.
        return state == StatePoundSlam
            || (state == StatePoundFall && falling);
    }

    /// <summary>
    /// Diversion enemy-Mario stomp near a victim (XZ disc + vertical band), pine DamageCode=2.
    /// </summary>
    public static bool MeleeHitsTarget(
        float attackerX,
        float attackerY,
        float attackerZ,
        float victimX,
        float victimY,
        float victimZ)
    {
        // Half-open vertical band, e.g. an attacker at y=100 reaches victims with y above -10 and
        // below 150.
        var verticalOk = attackerY < victimY + MeleeReceiveHeight
            && victimY < attackerY + MeleeAttackHeight;

        if (!verticalOk)
        {
            return false;
        }

        var dx = attackerX - victimX;
        var dz = attackerZ - victimZ;
        // Hit disc radius is 105 + 42 = 147, compared squared (21609) to skip the square root. A
        // victim exactly on the edge misses.
        var horizontalOk = (MeleeAttackRadius + MeleeReceiveRadius) * (MeleeAttackRadius + MeleeReceiveRadius)
            > (dx * dx) + (dz * dz);

        return horizontalOk;
    }

    /// <summary>
    /// B+Up above a target torso: same vertical band as the stomp, XZ reach
    /// <see cref="PoundAttackRadius"/> plus the victim half-width.
    /// </summary>
    public static bool PoundHitsTarget(
        float attackerX,
        float attackerY,
        float attackerZ,
        float victimX,
        float victimY,
        float victimZ)
    {
        var verticalOk = attackerY < victimY + MeleeReceiveHeight
            && victimY < attackerY + MeleeAttackHeight;

        if (!verticalOk)
        {
            return false;
        }

        var dx = attackerX - victimX;
        var dz = attackerZ - victimZ;
        // Disc radius is 100 + 42 = 142 (squared 20164), slightly smaller than the stomp's 147.
        var horizontalOk = (PoundAttackRadius + MeleeReceiveRadius) * (PoundAttackRadius + MeleeReceiveRadius)
            > (dx * dx) + (dz * dz);

        return horizontalOk;
    }

    public static bool SprayParticleHitsTarget(
        float particleX,
        float particleY,
        float particleZ,
        float victimX,
        float victimY,
        float victimZ)
    {
        // A particle above the victim's 110-unit ceiling misses.
        if (particleY > victimY + MeleeReceiveHeight)
        {
            return false;
        }

        // A particle whose 80-unit extent ends below the victim pivot misses.
        if (particleY + ParticleHitHeight < victimY)
        {
            return false;
        }

        var dx = particleX - victimX;
        var dz = particleZ - victimZ;
        // Disc radius is 85 + 42 = 127.
        return (ParticleHitRadius + MeleeReceiveRadius) * (ParticleHitRadius + MeleeReceiveRadius)
            > (dx * dx) + (dz * dz);
    }

    /// <summary>
    /// Empty-hold <c>startSpray</c> reach: the XZ distance from the hunter to the runner is
    /// covered by the stream reach plus the particle hit circle (<see cref="ParticleHitRadius"/>).
    /// </summary>
    public static bool SprayStreamReached(float dist, float reach)
    {
        // Inclusive at the edge. A reach of 0 still hits anything within 85 units.
        return reach + ParticleHitRadius >= dist;
    }

    public static bool SprayCombatHitsTarget(
        float attackerX,
        float attackerY,
        float attackerZ,
        float attackerYawS16,
        float victimX,
        float victimY,
        float victimZ,
        int sprayFrames)
    {
        // The cone test runs first. The stream must then have travelled far enough, e.g. 10 frames
        // give 1279 units of reach and hit up to 1364.
        if (!SprayHitsTarget(attackerX, attackerY, attackerZ, attackerYawS16, victimX, victimY, victimZ))
        {
            return false;
        }

        var flatDx = attackerX - victimX;
        var dz = attackerZ - victimZ;
        var dist = MathF.Sqrt((flatDx * flatDx) + (dz * dz));
        var reach = sprayFrames * SprayEmitSpeed;
        return SprayStreamReached(dist, reach);
    }

    /// <summary>
    /// Falling-idle retail hunter spray: integrate the spray shot until any particle
    /// intersects the victim, leaves <see cref="SprayRange"/>, or the step budget runs out.
    /// </summary>
    public static bool SprayBallisticHitsTarget(
        float originX,
        float originY,
        float originZ,
        float dirX,
        float dirY,
        float dirZ,
        float victimX,
        float victimY,
        float victimZ)
    {
        var len = MathF.Sqrt((dirX * dirX) + (dirY * dirY) + (dirZ * dirZ));
        // A near-zero direction has no heading, so it reports no hit instead of dividing by zero.
        if (len < 0.0001f)
        {
            return false;
        }

        var inv = 1f / len;
        // The direction is normalised, then scaled to 128 per step.
        var vx = dirX * inv * ManhuntSprayCombatPow;
        var vy = dirY * inv * ManhuntSprayCombatPow;
        var vz = dirZ * inv * ManhuntSprayCombatPow;
        var x = originX;
        var y = originY;
        var z = originZ;
        const float maxSpeedSq = SprayEmitSpeed * SprayEmitSpeed;
        for (var step = 0; step < SprayBallisticMaxSteps; step++)
        {
            var horizSq = (vx * vx) + (vz * vz);
            // Horizontal speed is capped at 127.9 every step, so the 128 launch speed is trimmed
            // on the first step. Vertical speed is never capped.
            if (horizSq > maxSpeedSq && horizSq > 1e-8f)
            {
                var horizLen = MathF.Sqrt(horizSq);
                var scale = SprayEmitSpeed / horizLen;
                vx *= scale;
                vz *= scale;
            }

            // Gravity is applied before moving, so even the first step drops by 0.4.
            vy += SprayGravity;
            x += vx;
            y += vy;
            z += vz;

            var dx = x - originX;
            var dz = z - originZ;
            // Range is measured flat from the origin; height plays no part here.
            if (dx * dx + dz * dz > SprayRange * SprayRange)
            {
                return false;
            }

            if (SprayParticleHitsTarget(x, y, z, victimX, victimY, victimZ))
            {
                return true;
            }

            // Once the particle is descending and its 80-unit extent ends below the victim pivot,
            // no more hits are reachable.
            if (vy < 0f && y + ParticleHitHeight < victimY)
            {
                return false;
            }
        }

        // 255 steps of up to 127.9 is about 32600 units horizontally, far past 2500. The budget
        // only runs out on shots with little horizontal speed.
        return false;
    }

    public static bool SprayHitsTarget(
        float attackerX,
        float attackerY,
        float attackerZ,
        float attackerYawS16,
        float victimX,
        float victimY,
        float victimZ)
    {
        var dx = victimX - attackerX;
        var dy = victimY - attackerY;
        var dz = victimZ - attackerZ;
        // A height gap over 400 misses, even inside the puddle radius, because this runs first.
        if (dy * dy > SprayMaxYDelta * SprayMaxYDelta)
        {
            return false;
        }

        var distSq = (dx * dx) + (dz * dz);
        // Within 135 flat units a hit needs no facing check.
        if (distSq <= SprayPuddleRadius * SprayPuddleRadius)
        {
            return true;
        }

        if (distSq > SprayRange * SprayRange)
        {
            return false;
        }

        // Yaw is read as a signed 16-bit angle where 32768 units is half a turn. For example,
        // 16384 faces +X.
        var yawRad = (short)attackerYawS16 * (Math.PI / 32768.0);
        var sin = (float)Math.Sin(yawRad);
        var cos = (float)Math.Cos(yawRad);
        // Yaw 0 faces +Z, so forward is the projection on (sin, cos).
        var forward = (dx * sin) + (dz * cos);
        // Targets behind the hunter miss.
        if (forward < 0f || forward > SprayRange)
        {
            return false;
        }

        // The beam keeps a constant 145 half-width along its whole length.
        var lateral = (dx * cos) - (dz * sin);
        var horizontalOk = (lateral * lateral) <= (SprayBeamRadius * SprayBeamRadius);

        return horizontalOk;
    }
}
