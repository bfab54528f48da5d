namespace SMSO.Net;

/// <summary>
/// Wire packing for puppet → mailbox spray metadata (1 byte).
/// <para>
/// Low 7 bits hold the 0..127 normalized pressure (or tank amount in tank
/// mode); bit7 marks <b>tank mode</b>, where the payload is the remote tank
/// amount rather than a pressure.
/// </para>
/// </summary>
public static class FluddSprayWaterCodec
{
    /// <summary>
    /// Bit 7 separates tank mode from pressure, leaving 7 bits of payload.
    /// </summary>
    public const byte TankModeBit = 0x80;

    public const byte PayloadMask = 0x7F;

    /// <summary>
    /// Pressure ≥ 2 is not a valid unit pressure (vanilla unit pressure is
    /// 0..1). Encode tank mode here.
    /// </summary>
    public const float TankModeMinPressure = 2f;

    public const int DefaultAmountMax = 2100;

    public static byte EncodeUnit7(float unit)
    {
        if (unit <= 0f)
            return 0;
        if (unit >= 1f)
            return PayloadMask;
        // This rounds to nearest, so 0.5 encodes to 64.
        return (byte)(unit * PayloadMask + 0.5f);
    }

    public static float DecodeUnit7(byte payload) =>
        (payload & PayloadMask) / (float)PayloadMask;

    public static byte EncodeTank7(int tank, int amountMax)
    {
        if (tank <= 0 || amountMax <= 0)
            return 0;
        if (tank >= amountMax)
            return PayloadMask;
        // Ceiling division makes any non-empty tank encode to at least 1. For example, tank 1000
        // of 2100 gives 61.
        var enc = (tank * PayloadMask + amountMax - 1) / amountMax;
        if (enc < 1)
            enc = 1;
        if (enc > PayloadMask)
            enc = PayloadMask;
        return (byte)enc;
    }

    public static int DecodeTankFrom7(byte payload, int amountMax)
    {
        var enc = payload & PayloadMask;
        if (enc == 0 || amountMax <= 0)
            return 0;
        // Floor decode is lossy: 61 of 2100 decodes to 1008, not 1000.
        var tank = enc * amountMax / PayloadMask;
        // A non-zero payload never decodes to an empty tank.
        if (tank <= 0)
            tank = 1;
        if (tank > amountMax)
            tank = amountMax;
        return tank;
    }

    /// <summary>
    /// Quantize remote tank for the HUD nozzle icon (0..255); any non-empty
    /// tank encodes to at least 1.
    /// </summary>
    public static byte EncodeTank255(int tank, int amountMax)
    {
        if (tank <= 0 || amountMax <= 0)
            return 0;
        if (tank >= amountMax)
            return 255;
        // Tank 1000 of 2100 gives ceiling(255000 / 2100) = 122.
        var enc = (tank * 255 + amountMax - 1) / amountMax;
        if (enc < 1)
            enc = 1;
        if (enc > 255)
            enc = 255;
        return (byte)enc;
    }

    public static int DecodeTank255(byte enc, int amountMax)
    {
        if (enc == 0 || amountMax <= 0)
            return 0;
        // 122 of 2100 decodes back to 1004.
        var tank = enc * amountMax / 255;
        if (tank <= 0)
            tank = 1;
        if (tank > amountMax)
            tank = amountMax;
        return tank;
    }

    /// <param name="pressure">0..1 unit or mailbox-only tank-mode pressure.</param>
    /// <param name="tank">Retail <c>fixed.tank</c> draw-down (0..amountMax).</param>
    public static byte Encode(float pressure, int tank, int amountMax)
    {
        // The tank-mode test runs before clamping, or pressures of 2 and above would collapse to
        // full pressure. Values between 1 and 2 clamp to 127.
        if (pressure >= TankModeMinPressure)
            return (byte)(TankModeBit | EncodeTank7(tank, amountMax));
        if (pressure < 0f)
            pressure = 0f;
        if (pressure > 1f)
            pressure = 1f;
        return EncodeUnit7(pressure);
    }

    /// <summary>
    /// Any byte with bit 7 set is tank mode, whatever its payload.
    /// </summary>
    public static bool IsTankMode(byte enc) => (enc & TankModeBit) != 0;

    /// <summary>
    /// Strength proxy for emit/timing. Tank-mode puppet fire is not vanilla
    /// unit pressure — use 1 so remote effects / sfx gates open normally.
    /// </summary>
    public static float DecodePressure(byte enc) =>
        IsTankMode(enc) ? 1f : DecodeUnit7(enc);
}
