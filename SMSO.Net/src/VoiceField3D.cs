namespace SMSO.Net;

/// <summary>
/// Listener→speaker gain in the 3D voice domain (cm, Unity left-handed). No Unity reference — tests and bot clients can use it.
/// </summary>
public static class VoiceField3D
{
    /// <summary>Near reference distance (cm, Unity scale) — full gain inside this range.</summary>
    public const float RefDistance = 800f;

    /// <summary>Beyond this distance (cm) voice is inaudible.</summary>
    public const float MaxDistance = 4500f;

    /// <summary>Distance rolloff factor (1.0 = plain inverse distance).</summary>
    public const float RolloffFactor = 1.2f;

    /// <summary>
    /// These are full cone widths that ConeGainForAngleDeg halves. Gain is 1 within 60° of forward
    /// and 0.35 from 130° on, with a linear ramp between.
    /// </summary>
    public const float InnerConeDeg = 120f;
    public const float OuterConeDeg = 260f;
    public const float ConeOuterGain = 0.35f;

    /// <summary>Upward offset from on-wire <c>Position</c> (feet) to speaker head for spatialization.</summary>
    public const float HeadOffsetY = 160f;

    /// <summary>
    /// Voice needs both players connected on the same stage, with episodes LevelCatalog treats as
    /// equivalent. Stage 15 always returns false.
    /// </summary>
    public static bool CanHear(in PlayerSnapshot local, in PlayerSnapshot remote)
    {
        if (local.Connected == 0 || remote.Connected == 0)
        {
            return false;
        }

        if (local.StageId == 15 || remote.StageId == 15)
        {
            return false;
        }

        if (local.StageId != remote.StageId)
        {
            return false;
        }

        return LevelCatalog.EpisodesEquivalent(local.StageId, local.EpisodeId, remote.EpisodeId);
    }

    public static Vec3 SpeakerHeadFromFeet(in Vec3 feet) => new() { X = feet.X, Y = feet.Y + HeadOffsetY, Z = feet.Z };

    /// <summary>
    /// Unity forward from camera eye YPR (wire s16: value / 65536 * 2π). Yaw is around Y; pitch positive = down.
    /// </summary>
    public static Vec3 ForwardFromLookS16(short yawS16, short pitchS16)
    {
        // One s16 unit is 2π/65536 rad, so 16384 is 90°. Yaw 0 and pitch 0 give (0,0,1), and yaw
        // 16384 gives (1,0,0).
        const float k = (float)(2.0 * Math.PI / 65536.0);
        float yaw = yawS16 * k;
        float pitch = pitchS16 * k;
        float cp = MathF.Cos(pitch);
        float sp = MathF.Sin(pitch);
        float sy = MathF.Sin(yaw);
        float cy = MathF.Cos(yaw);
        return new Vec3
        {
            X = sy * cp,
            Y = -sp,
            Z = cy * cp,
        };
    }

    /// <summary>
    /// Inverse distance in cm (minDistance=<see cref="RefDistance"/>, rolloff=<see cref="RolloffFactor"/>) times the listener cone gain.
    /// Muffle rises linearly from 0 at <see cref="RefDistance"/> to 1 at <see cref="MaxDistance"/>.
    /// </summary>
    public static Result Evaluate(in Vec3 listenerEye, in Vec3 listenerForward, in Vec3 speakerHead)
    {
        // The default Result has Gain 0 and Muffle 0. That differs from the out-of-range result
        // below, which has Muffle 1.
        if (!IsFiniteVec(listenerEye) || !IsFiniteVec(speakerHead))
        {
            return default;
        }

        float dx = speakerHead.X - listenerEye.X;
        float dy = speakerHead.Y - listenerEye.Y;
        float dz = speakerHead.Z - listenerEye.Z;
        float distance = MathF.Sqrt(dx * dx + dy * dy + dz * dz);

        float distanceGain = InverseDistanceGain(distance);
        if (distanceGain <= 0f)
        {
            return new Result { Gain = 0f, Muffle = 1f, Distance = distance, ConeGain = 0f, DistanceGain = 0f };
        }

        var fwd = NormalizeOrZero(listenerForward);
        // With a nonzero forward, a speaker at the eye takes the listener's direction and gets
        // full cone gain.
        var toSpeaker = distance > 0.0001f
            ? new Vec3 { X = dx / distance, Y = dy / distance, Z = dz / distance }
            : fwd;
        // A zero or non-finite forward falls back to +Z.
        if (fwd.X == 0f && fwd.Y == 0f && fwd.Z == 0f)
        {
            fwd = new Vec3 { X = 0f, Y = 0f, Z = 1f };
        }

        float dot = fwd.X * toSpeaker.X + fwd.Y * toSpeaker.Y + fwd.Z * toSpeaker.Z;
        float angleDeg = MathF.Acos(Math.Clamp(dot, -1f, 1f)) * (180f / MathF.PI);
        float coneGain = ConeGainForAngleDeg(angleDeg);

        float gain = Math.Clamp(distanceGain * coneGain, 0f, 1f);
        float muffle = AirAbsorptionMuffle(distance);

        return new Result { Gain = gain, Muffle = muffle, Distance = distance, ConeGain = coneGain, DistanceGain = distanceGain };
    }

    /// <summary>
    /// 800 cm or closer gives 1. At 2000 cm, 800/(800+1.2·1200) ≈ 0.357. At 4499 cm it is about
    /// 0.153, then there is a hard cutoff to 0 at 4500.
    /// </summary>
    public static float InverseDistanceGain(float distance)
    {
        if (!float.IsFinite(distance) || distance < 0f)
        {
            return 0f;
        }

        if (distance >= MaxDistance)
        {
            return 0f;
        }

        float d = MathF.Max(distance, RefDistance);
        float denom = RefDistance + RolloffFactor * (d - RefDistance);
        if (denom <= 1e-6f)
        {
            return 0f;
        }

        return Math.Clamp(RefDistance / denom, 0f, 1f);
    }

    public static float ConeGainForAngleDeg(float angleDeg)
    {
        if (!float.IsFinite(angleDeg))
        {
            return ConeOuterGain;
        }

        float a = Math.Clamp(angleDeg, 0f, 180f);
        float inner = InnerConeDeg * 0.5f;
        float outer = OuterConeDeg * 0.5f;
        if (a <= inner)
        {
            return 1f;
        }

        if (a >= outer || outer <= inner)
        {
            return ConeOuterGain;
        }

        // At 95°, t = (95-60)/70 = 0.5, so the gain is 0.675.
        float t = (a - inner) / (outer - inner);
        return 1f + t * (ConeOuterGain - 1f);
    }

    public static float AirAbsorptionMuffle(float distance)
    {
        if (!float.IsFinite(distance) || distance <= RefDistance)
        {
            return 0f;
        }

        if (distance >= MaxDistance)
        {
            return 1f;
        }

        // At 2650 cm, (2650-800)/3700 = 0.5.
        return Math.Clamp((distance - RefDistance) / (MaxDistance - RefDistance), 0f, 1f);
    }

    private static bool IsFiniteVec(in Vec3 v) =>
        float.IsFinite(v.X) && float.IsFinite(v.Y) && float.IsFinite(v.Z);

    private static Vec3 NormalizeOrZero(in Vec3 v)
    {
        float len2 = v.X * v.X + v.Y * v.Y + v.Z * v.Z;
        // A near-zero or non-finite length returns the zero vector, which Evaluate treats as "no
        // forward".
        if (len2 < 1e-12f || !float.IsFinite(len2))
        {
            return default;
        }

        float inv = 1f / MathF.Sqrt(len2);
        return new Vec3 { X = v.X * inv, Y = v.Y * inv, Z = v.Z * inv };
    }

    public readonly struct Result
    {
        /// <summary>0–1: combined distance and cone gain for this speaker.</summary>
        public float Gain { get; init; }
        /// <summary>0–1: low-pass mix (0 = clear, 1 = heavy muffle).</summary>
        public float Muffle { get; init; }
        public float Distance { get; init; }
        /// <summary>Angular attenuation only (see <see cref="ConeGainForAngleDeg"/>).</summary>
        public float ConeGain { get; init; }
        /// <summary>Inverse distance only (see <see cref="InverseDistanceGain"/>).</summary>
        public float DistanceGain { get; init; }
    }
}
