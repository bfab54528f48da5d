/*
 * Defines the bit layout of a voice status byte, a 16-slot speaking mask, and the mapping from a
 * 0–100 sensitivity setting to a voice-activity RMS threshold. PackFlags and IsEnabled build and
 * read the byte, BitForSlot and SlotSpeaking read the mask, and VadRmsThreshold interpolates
 * between the three fixed levels.
 */
namespace SMSO.Net;

/// <summary>HUD / VAD constants for the voice client. No Unity dependency.</summary>
public static class VoiceHudPolicy
{
    public const byte FlagEnabled = 0x01;
    public const byte FlagSelfMuted = 0x02;
    public const byte FlagDeafened = 0x04;
    public const byte FlagTransmitting = 0x08;
    public const int Size = 4;

    public const float VadRmsLoud = 0.08f;
    public const float VadRmsDefault = 0.02f;
    public const float VadRmsWhisper = 0.005f;

    /// <summary>Linear map: 0 = loud, 50 = default, 100 = whisper.</summary>
    public const int DefaultVadSensitivityPercent = 50;

    /// <summary>
    /// Each flag sets its own bit, e.g. enabled plus transmitting gives 0x09.
    /// </summary>
    public static byte PackFlags(bool enabled, bool muted, bool deafened, bool transmitting)
    {
        byte f = 0;
        if (enabled)
        {
            f |= FlagEnabled;
        }

        if (muted)
        {
            f |= FlagSelfMuted;
        }

        if (deafened)
        {
            f |= FlagDeafened;
        }

        if (transmitting)
        {
            f |= FlagTransmitting;
        }

        return f;
    }

    public static bool IsEnabled(byte flags) => (flags & FlagEnabled) != 0;

    /// <summary>
    /// Slots 0–15 map to single bits, e.g. slot 3 → 0x0008. Any other slot gives 0, so SlotSpeaking
    /// reports false instead of shifting out of range.
    /// </summary>
    public static ushort BitForSlot(int slot)
    {
        if (slot is < 0 or >= 16)
        {
            return 0;
        }

        return (ushort)(1 << slot);
    }

    public static bool SlotSpeaking(ushort mask, int slot) => (mask & BitForSlot(slot)) != 0;

    /// <summary>
    /// VAD RMS gate (0–1 normalized amplitude) from 0–100 sensitivity.
    /// 0 → <see cref="VadRmsLoud"/>, 50 → <see cref="VadRmsDefault"/>, 100 → <see cref="VadRmsWhisper"/>.
    /// </summary>
    public static float VadRmsThreshold(int sensitivityPercent)
    {
        // Two linear segments meet at 50, e.g. 25 → 0.05 and 75 → 0.0125. Inputs outside 0–100 are
        // clamped first, so -10 gives 0.08.
        int p = Math.Clamp(sensitivityPercent, 0, 100);
        if (p <= DefaultVadSensitivityPercent)
        {
            float t = p / (float)DefaultVadSensitivityPercent;
            return VadRmsLoud + (VadRmsDefault - VadRmsLoud) * t;
        }

        float t2 = (p - DefaultVadSensitivityPercent) / (float)(100 - DefaultVadSensitivityPercent);
        return VadRmsDefault + (VadRmsWhisper - VadRmsDefault) * t2;
    }
}
