using System;

namespace SMSO.Net;

/// <summary>Pure spatial voice math — no RAM, clock, or session state.</summary>
public static class ProximityVoiceMath {
    /// <summary>Low-pass strength applied when either side is underwater
    /// (action_id &amp; 0x2000), used by <see cref="MuffleAmountForPeer"/>.</summary>
    public const float UnderwaterMuffle = 0.75f;
    /// <summary>Max low-pass strength from geometric occlusion of a peer.</summary>
    public const float OcclusionMuffleMax = 0.65f;

    /// <summary>Per-peer listen multiplier ceiling: 0–200%, persisted as
    /// <see cref="AppSettings.ProximityPeerListenVolumePercents"/>.</summary>
    public const int MaxPeerListenVolumePercent = 200;

    public static float Distance3(in Vec3 a, in Vec3 b) {
        float dx = a.X - b.X;
        float dy = a.Y - b.Y;
        float dz = a.Z - b.Z;
        return MathF.Sqrt(dx * dx + dy * dy + dz * dz);
    }

    /// <summary>False until RAM has published a real player position (fail-silent startup).</summary>
    public static bool IsUsableVoiceListenerPosition(in Vec3 position) {
        if (!float.IsFinite(position.X) || !float.IsFinite(position.Y) || !float.IsFinite(position.Z))
            return false;
        // Any nonzero X or Z counts as real. With X = Z = 0, only a Y other than 0 or 1 is
        // accepted.
        if (position.X != 0f || position.Z != 0f)
            return true;
        // 0,0,0 and 0,1,0 are placeholder positions, not a real player position.
        if (position.Y != 0f)
            return position.Y != 1f;
        return false;
    }

    /// <summary>Full volume inside <paramref name="near"/>, silent past <paramref name="far"/>,
    /// inverse falloff between.</summary>
    public static float VolumeAtDistance(float distance, float near = 1500f, float far = 4000f) {
        if (distance <= near)
            return 1f;
        // Bad bounds (far ≤ near, or near ≤ 0) give silence, not a division by zero or a negative
        // gain.
        if (distance >= far || far <= near || near <= 0f)
            return 0f;
        // The curve is 1 at near and 0 at far. For example, 2750 with the defaults gives
        // 1500·1250/(2750·2500) ≈ 0.27.
        return near * (far - distance) / (distance * (far - near));
    }

    public static bool CanHear(in PlayerSnapshot local, in PlayerSnapshot remote) {
        if (local.Connected == 0 || remote.Connected == 0)
            return false;
        // Stage 15 never carries voice on either side, even when both players are on it.
        if (local.StageId == 15 || remote.StageId == 15)
            return false;
        if (local.StageId != remote.StageId)
            return false;
        return LevelCatalog.EpisodesEquivalent(local.StageId, local.EpisodeId, remote.EpisodeId);
    }

    public static float GainForPeer(in PlayerSnapshot local, in PlayerSnapshot remote)
        => GainForPeer(in local, in remote, local.Position);

    /// <summary>Same-level distance gain with the listener ear resolved by the caller
    /// (local player origin vs. foot+height+orbit).</summary>
    public static float GainForPeer(in PlayerSnapshot local, in PlayerSnapshot remote, in Vec3 listenerPosition) {
        if (!CanHear(local, remote))
            return 0f;
        return VolumeAtDistance(Distance3(listenerPosition, remote.Position), 1500f, 4000f);
    }

    /// <summary>GeoGuessr hider-team radio: spatial gain first; when out of range,
    /// full gain while the round is active and both sides are on the hider team.</summary>
    public static float GainForGeoGuessrFoundTeam(
        in PlayerSnapshot local,
        in PlayerSnapshot remote,
        bool roundActive,
        bool localIsHider,
        bool localFound,
        bool remoteIsHider,
        bool remoteFound)
        => GainForGeoGuessrFoundTeam(in local, in remote, local.Position, roundActive, localIsHider, localFound, remoteIsHider, remoteFound);

    public static float GainForGeoGuessrFoundTeam(
        in PlayerSnapshot local,
        in PlayerSnapshot remote,
        in Vec3 listenerPosition,
        bool roundActive,
        bool localIsHider,
        bool localFound,
        bool remoteIsHider,
        bool remoteFound) {
        var spatial = GainForPeer(in local, in remote, listenerPosition);
        if (!roundActive)
            return spatial;

        // Only applies when both sides are on the hider team (hider or found).
        if (!((localIsHider || localFound) && (remoteIsHider || remoteFound)))
            return spatial;
        // Team radio only fills in when the spatial gain is zero. In range, the distance falloff
        // still applies.
        if (spatial > 0f)
            return spatial;

        // These checks are repeated because the radio path skips the stage and episode match but
        // must keep the connection and stage-15 rules.
        if (local.Connected == 0 || remote.Connected == 0)
            return 0f;
        if (local.StageId == 15 || remote.StageId == 15)
            return 0f;
        return 1f;
    }

    /// <summary>True when playback uses team radio gain, not spatial gain.</summary>
    public static bool IsGeoGuessrFoundTeamRadio(float spatialGain, float foundTeamGain)
        => foundTeamGain > 0f && spatialGain <= 0f;

    /// <summary>0% between a hider and a player who has not found them (either direction).</summary>
    public static float ApplyGeoGuessrFrozenHiderMute(
        float gain,
        bool optionEnabled,
        bool roundActive,
        bool localIsHider,
        bool localFound,
        bool remoteIsHider,
        bool remoteFound) {
        if (!optionEnabled || !roundActive || gain <= 0f)
            return gain;
        // Two hiders always hear each other.
        if (localIsHider && remoteIsHider)
            return gain;

        // A hider and a non-hider are muted both ways until the non-hider's found flag is set.
        if (localIsHider) {
            if (!remoteFound)
                return 0f;
            return gain;
        }
        if (remoteIsHider) {
            if (!localFound)
                return 0f;
            return gain;
        }
        return gain;
    }

    /// <summary>After any hider is found, players only hear their own team.</summary>
    public static float ApplyGeoGuessrFoundTeamIsolation(
        float gain,
        bool roundActive,
        bool anySearcherFound,
        bool localIsHider,
        bool localFound,
        bool remoteIsHider,
        bool remoteFound) {
        if (!roundActive || gain <= 0f || !anySearcherFound)
            return gain;

        var localTeam = localIsHider || localFound;
        var remoteTeam = remoteIsHider || remoteFound;
        // Team means hider or found. Once any hider is found, cross-team pairs get 0 and same-team
        // pairs keep their gain.
        if (localTeam != remoteTeam)
            return 0f;
        return gain;
    }

    /// <summary>Per-peer listen slider (0–200%) applied on top of the distance gain.</summary>
    public static float ApplyPeerListenGain(float distanceGain, int volumePercent, bool muted) {
        if (muted || distanceGain <= 0f)
            return 0f;
        if (volumePercent <= 0)
            return 0f;
        // Gain can exceed 1. For example, 0.5 at 150% gives 0.75.
        return distanceGain * (volumePercent / 100f);
    }

    public static float PanForPeer(in PlayerSnapshot local, in PlayerSnapshot remote) {
        return 0f;
    }

    /// <summary>Stereo pan always 0. See <see cref="PanForPeer(in Vec3, short, in Vec3)"/>.</summary>
    public static float PanForPeer(in Vec3 listenerPosition, short lookYawS16, in PlayerSnapshot remote)
        => 0f;

    /// <summary>Stereo pan is disabled; voices are mixed mono.</summary>
    public static float PanForPeer(in Vec3 listenerPosition, short lookYawS16, in Vec3 speakerPosition) {
        return 0f;
    }

    /// <summary>Frame-rate independent exponential ease toward <paramref name="target"/>.
    /// At <paramref name="elapsedMs"/> = <paramref name="tauMs"/> (one time constant) the
    /// value has closed 1−1/e ≈ 63% of the gap.</summary>
    public static Vec3 EaseVec3(in Vec3 current, in Vec3 target, float elapsedMs, float tauMs) {
        float a = EaseAlpha(elapsedMs, tauMs);
        return new Vec3 {
            X = current.X + (target.X - current.X) * a,
            Y = current.Y + (target.Y - current.Y) * a,
            Z = current.Z + (target.Z - current.Z) * a,
        };
    }

    /// <summary>Exponential ease for an s16 yaw angle, taking the shortest arc across
    /// the ±32768 wrap. Result stays in [-32768, 32768].</summary>
    public static float EaseAngleS16(float current, float target, float elapsedMs, float tauMs) {
        float delta = target - current;
        // Wraps the difference onto the shortest arc. For example, 32000 → -32000 gives a delta of
        // +1536, not -64000.
        while (delta > 32768f)
            delta -= 65536f;
        while (delta < -32768f)
            delta += 65536f;
        float result = current + delta * EaseAlpha(elapsedMs, tauMs);
        // Re-wraps after easing so the result stays in the s16 yaw range.
        while (result > 32768f)
            result -= 65536f;
        while (result < -32768f)
            result += 65536f;
        return result;
    }

    private static float EaseAlpha(float elapsedMs, float tauMs) {
        // A near-zero time constant snaps straight to the target.
        if (tauMs <= 0.001f)
            return 1f;
        // Clamp elapsed time to 0.1–100 ms.
        if (elapsedMs < 0.1f)
            elapsedMs = 0.1f;
        if (elapsedMs > 100f)
            elapsedMs = 100f;
        return 1f - MathF.Exp(-elapsedMs / tauMs);
    }

    public static void EqualPowerGains(float pan, out float left, out float right) {
        float clamped = Math.Clamp(pan, -1f, 1f);
        // The constant is π/4, so pan -1 maps to angle 0 (left 1, right 0), pan 0 maps to π/4
        // (both ≈ 0.707), and left² + right² is always 1.
        float norm = (clamped + 1f) * 0.78539816f;
        left = MathF.Cos(norm);
        right = MathF.Sin(norm);
    }

    public static short SnapshotYawS16(float rotationY) {
        // Out-of-range values saturate at the short limits instead of wrapping.
        int raw = (int)MathF.Round(rotationY);
        if (raw > 32767)
            return 32767;
        if (raw < -32768)
            return -32768;
        return (short)raw;
    }

    public static bool IsWaterborn(in PlayerSnapshot snap) {
        // The shift binds tighter than |, so the high half lands in bits 16 and up. The 0x2000
        // test reads bit 13.
        return ((snap.ActionId | snap.ActionIdHi << 16) & 0x2000) != 0;
    }

    /// <summary>0–255 occlusion wire value to 0–1 clearance.</summary>
    public static float OcclusionClearance01(byte clearance255) {
        return clearance255 / 255f;
    }

    /// <summary>Muffle for a peer: strongest of geometric occlusion and underwater muffle.</summary>
    public static float MuffleAmountForPeer(in PlayerSnapshot local, in PlayerSnapshot remote, float occlusionClearance01) {
        // Muffle is the larger source, not the sum. Clearance 0.5 alone gives 0.325, and
        // underwater raises it to 0.75.
        float fromOcc = (1f - Math.Clamp(occlusionClearance01, 0f, 1f)) * OcclusionMuffleMax;
        float fromWater = (IsWaterborn(local) || IsWaterborn(remote)) ? UnderwaterMuffle : 0f;
        return Math.Max(fromOcc, fromWater);
    }

    /// <summary>Voice-only receiver eligibility (presence).</summary>
    public static bool IsVoicePlayable(DolphinState state) => state == DolphinState.None || state == DolphinState.Active;

    /// <summary>Whether a sender's voice should be relayed to a receiver.</summary>
    public static bool ShouldRelayVoice(
        in PlayerSnapshot sender,
        in PlayerSnapshot receiver,
        bool geoGuessrRoundActive,
        DolphinState senderState = DolphinState.None,
        DolphinState receiverState = DolphinState.None,
        bool receiverDeafened = false,
        bool receiverVoiceEnabled = true,
        bool senderMuted = false,
        bool senderVoiceEnabled = true) {
        if (receiverDeafened || !receiverVoiceEnabled)
            return false;
        if (senderMuted || !senderVoiceEnabled)
            return false;
        if (!IsVoicePlayable(senderState) || !IsVoicePlayable(receiverState))
            return false;

        // After the mute, deafen and state checks, a disconnected snapshot on either side relays
        // instead of dropping, and an active round relays at any distance.
        if (sender.Connected == 0 || receiver.Connected == 0)
            return true;
        if (geoGuessrRoundActive)
            return true;
        if (!CanHear(sender, receiver))
            return false;
        // The 4000 radius matches the far bound of the gain curve, beyond which the gain is 0
        // anyway.
        return Distance3(sender.Position, receiver.Position) < 4000f;
    }
}
