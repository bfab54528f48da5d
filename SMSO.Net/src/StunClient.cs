using System.Buffers.Binary;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;

namespace SMSO.Net;

// RFC 5389 minimal client - just enough to fire one Binding Request and
// recover the NAT-mapped public endpoint. No integrity, no fingerprint, no
// long-term auth, no TCP/TLS - UDP only, Google-anonymous-friendly.
public static partial class StunClient
{
    // Public STUN endpoint - Google's anonymous STUN server. Hostname so DNS
    // can rotate the underlying IP without us shipping a new binary.
    public const string DefaultServerHost = "stun.l.google.com";
    public const int DefaultServerPort = 19302;

    // 0x2112A442 per RFC 5389 §6.
    private const uint MagicCookie = 0x2112A442u;
    private const ushort BindingRequest = 0x0001;
    private const ushort BindingSuccess = 0x0101;
    private const ushort AttrXorMappedAddress = 0x0020;
    private const ushort AttrMappedAddress = 0x0001;

    // Run one Binding Request and return the parsed public endpoint, or null
    // if anything went wrong (DNS failure, timeout, malformed reply, ...).
    // Non-throwing on purpose - the caller treats null as "STUN failed".
    public static async Task<IPEndPoint?> QueryPublicEndPointAsync(
        string stunHost = DefaultServerHost,
        int stunPort = DefaultServerPort,
        int timeoutMs = 2000,
        CancellationToken ct = default)
    {
        try
        {
            // DNS lookup uses only the caller's token, so the timeoutMs budget does not cover name
            // resolution.
            var ips = await Dns.GetHostAddressesAsync(stunHost, ct).ConfigureAwait(false);
            // The socket below is IPv4 only, so a host that resolves to IPv6 addresses alone
            // yields null.
            var v4 = ips.FirstOrDefault(a => a.AddressFamily == AddressFamily.InterNetwork);
            if (v4 is null) return null;

            var stunEp = new IPEndPoint(v4, stunPort);

            // Bind to a random local port (we don't care which). IPv4 only.
            using var udp = new UdpClient(AddressFamily.InterNetwork);
            // These socket timeouts apply to synchronous calls; the async send and receive below
            // are bounded by timeoutCts instead.
            udp.Client.ReceiveTimeout = timeoutMs;
            udp.Client.SendTimeout = timeoutMs;

            // 96-bit txn ID. Random; we never reuse.
            var txnId = new byte[12];
            RandomNumberGenerator.Fill(txnId);

            var req = BuildBindingRequest(txnId);
            using var timeoutCts = CancellationTokenSource.CreateLinkedTokenSource(ct);
            // One timeoutMs budget, 2000 ms by default, covers send and receive together, not each
            // separately.
            timeoutCts.CancelAfter(timeoutMs);

            await udp.SendAsync(req, stunEp, timeoutCts.Token).ConfigureAwait(false);
            // Only the first datagram is read, with no retry; if it is malformed or carries
            // another transaction id, the query returns null.
            var reply = await udp.ReceiveAsync(timeoutCts.Token).ConfigureAwait(false);

            return TryParseMappedAddress(reply.Buffer, txnId);
        }
        catch (OperationCanceledException) when (!ct.IsCancellationRequested)
        {
            // Caller didn't cancel, so this is the receive-timeout path.
            // Treat as no-public-info, same as a transport failure.
            return null;
        }
        catch
        {
            // Caller cancellation also lands here, so it returns null rather than throwing.
            return null;
        }
    }

    // 20-byte STUN header + 0 attributes. (Most servers reject a Request
    // with unknown mandatory attributes; we send none so this is safe.)
    public static byte[] BuildBindingRequest(ReadOnlySpan<byte> transactionId)
    {
        if (transactionId.Length != 12)
            throw new ArgumentException("STUN transaction id must be 12 bytes.", nameof(transactionId));

        var pkt = new byte[20];
        BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(0), BindingRequest);
        // The length field counts attribute bytes only, never the 20-byte header.
        BinaryPrimitives.WriteUInt16BigEndian(pkt.AsSpan(2), 0); // length = 0
        BinaryPrimitives.WriteUInt32BigEndian(pkt.AsSpan(4), MagicCookie);
        transactionId.CopyTo(pkt.AsSpan(8));
        return pkt;
    }

    // Walk the attribute list and pick out XOR-MAPPED-ADDRESS (preferred,
    // RFC 5389) or MAPPED-ADDRESS (legacy RFC 3489 fallback). Returns null
    // if the response isn't a parseable Binding Success, or has neither
    // attribute we recognise.
    public static IPEndPoint? TryParseMappedAddress(
        ReadOnlySpan<byte> message,
        ReadOnlySpan<byte> expectedTxnId)
    {
        if (message.Length < 20) return null;
        var msgType = BinaryPrimitives.ReadUInt16BigEndian(message);
        if (msgType != BindingSuccess) return null;

        var attrLen = BinaryPrimitives.ReadUInt16BigEndian(message[2..]);
        var magic = BinaryPrimitives.ReadUInt32BigEndian(message[4..]);
        if (magic != MagicCookie) return null;
        // A response with the right magic but wrong txnId is a
        // malformed/forged packet; discard it.
        if (!message.Slice(8, 12).SequenceEqual(expectedTxnId)) return null;
        // Bytes past 20 + attrLen are ignored; for example, attrLen 12 needs at least 32 bytes.
        if (message.Length < 20 + attrLen) return null;

        var attrs = message.Slice(20, attrLen);
        IPEndPoint? xorMapped   = null;
        IPEndPoint? mappedOnly  = null;

        // TLV walk. Each attr is type(2) + length(2) + value, padded to a
        // 4-byte boundary. We don't decode attributes we don't know - skip
        // by length and keep walking.
        int i = 0;
        while (i + 4 <= attrs.Length)
        {
            var type   = BinaryPrimitives.ReadUInt16BigEndian(attrs[i..]);
            var length = BinaryPrimitives.ReadUInt16BigEndian(attrs[(i + 2)..]);
            i += 4;
            // A truncated attribute ends the walk; addresses found before it are still returned.
            if (i + length > attrs.Length) break;

            var value = attrs.Slice(i, length);
            // Only the first occurrence of each attribute type is kept; later duplicates are
            // skipped.
            if (type == AttrXorMappedAddress && xorMapped is null)
                xorMapped = ParseAddressAttribute(value, xorToPublic: true);
            else if (type == AttrMappedAddress && mappedOnly is null)
                mappedOnly = ParseAddressAttribute(value, xorToPublic: false);

            // Length 6 advances 6 bytes plus 2 of padding, so the next attribute starts 8 bytes
            // after this value.
            i += length;
            // Pad to a 32-bit boundary if needed (RFC 5389 §15).
            if ((length & 0x3) != 0)
                i += 4 - (length & 0x3);
        }

        // XOR-MAPPED-ADDRESS wins even when MAPPED-ADDRESS appears earlier in the message.
        return xorMapped ?? mappedOnly;
    }

    // MAPPED-ADDRESS / XOR-MAPPED-ADDRESS value (RFC 5389 §15.1-15.2):
    // reserved(1) + family(1) + port(2) + address. IPv4 only - an IPv6 XOR
    // address also needs the transaction id, which this signature lacks.
    private static IPEndPoint? ParseAddressAttribute(ReadOnlySpan<byte> value, bool xorToPublic)
    {
        if (value.Length < 8 || value[1] != 0x01) return null;

        var port = BinaryPrimitives.ReadUInt16BigEndian(value[2..]);
        var address = BinaryPrimitives.ReadUInt32BigEndian(value[4..]);
        if (xorToPublic)
        {
            port ^= (ushort)(MagicCookie >> 16);
            address ^= MagicCookie;
        }

        var bytes = new byte[4];
        BinaryPrimitives.WriteUInt32BigEndian(bytes, address);
        return new IPEndPoint(new IPAddress(bytes), port);
    }
}
