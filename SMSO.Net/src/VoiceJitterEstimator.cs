/*
 * Tracks a smoothed difference between the spacing of packet arrivals and the spacing their RTP
 * timestamps predict, and steps a playout buffer target toward four times that jitter plus 20 ms.
 * Call Observe once per received packet. The first call after construction or Reset only records a
 * reference point.
 */
namespace SMSO.Net;

/// <summary>
/// RFC 3550-style RTP inter-arrival jitter for Opus at 48 kHz (1 ms = 48 RTP samples).
/// Drives adaptive playout target depth (40–120 ms).
/// </summary>
public sealed class VoiceJitterEstimator
{
    public const int MinTargetMs = 40;
    public const int MaxTargetMs = 120;
    public const int DefaultTargetMs = 60;

    private int _targetMs = DefaultTargetMs;
    private bool _hasReference;
    private long _lastArrivalMs;
    private double _lastTimestampMs;
    private double _jitterMs;

    public float JitterMs => (float)_jitterMs;

    public int TargetBufferMs => _targetMs;

    public void Observe(uint rtpTimestampSamples, long arrivalMs)
    {
        // At 48 samples per millisecond, a 960-sample timestamp step is 20 ms.
        double tsMs = rtpTimestampSamples / 48.0;
        if (!_hasReference)
        {
            _hasReference = true;
            _lastArrivalMs = arrivalMs;
            _lastTimestampMs = tsMs;
            return;
        }

        long dArrival = arrivalMs - _lastArrivalMs;
        double dTs = tsMs - _lastTimestampMs;
        double transit = Math.Abs(dArrival - dTs);
        // Moves the estimate 1/16 of the way toward the newest deviation, so a single 32 ms spike
        // starting from zero raises it to 2 ms.
        _jitterMs += (transit - _jitterMs) / 16.0;
        _lastArrivalMs = arrivalMs;
        _lastTimestampMs = tsMs;

        // For example, 15 ms of jitter gives a desired depth of 80. The target climbs 10 ms per
        // packet but falls only 5 ms per packet, so it grows quickly and drains slowly.
        int desired = (int)Math.Clamp(Math.Round(_jitterMs * 4.0 + 20.0), MinTargetMs, MaxTargetMs);
        if (desired > _targetMs)
        {
            _targetMs = Math.Min(MaxTargetMs, _targetMs + 10);
        }
        else if (desired < _targetMs)
        {
            _targetMs = Math.Max(MinTargetMs, _targetMs - 5);
        }
    }

    /// <summary>
    /// After this, the next Observe becomes a fresh reference and the target returns to 60 ms.
    /// </summary>
    public void Reset()
    {
        _hasReference = false;
        _lastArrivalMs = 0;
        _lastTimestampMs = 0;
        _jitterMs = 0;
        _targetMs = DefaultTargetMs;
    }
}
