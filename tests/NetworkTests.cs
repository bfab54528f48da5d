/*
 * Checks STUN queries, STUN message encoding and the connect candidates built on them.
 * CoturnFixture finds a free loopback UDP port, starts turnserver there in STUN-only mode, and
 * polls with Binding Requests until it answers. xUnit builds the fixture once and passes that
 * instance to the StunTests tests. XorMapped and Reply assemble STUN bytes in network order, so
 * the parser tests need no server, and the candidate tests work on plain strings.
 */
using System.Buffers.Binary;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace MIRETO.Tests;

/// <summary>A real STUN server, Debian's coturn, on a free loopback port for the tests that use it.</summary>
public sealed class CoturnFixture : IDisposable
{
    public int Port { get; }
    private readonly Process _server;

    public CoturnFixture()
    {
        // Binding port 0 lets the OS pick an unused loopback port. The socket closes at the end of
        // the using, which frees that number for turnserver to bind.
        using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            Port = ((IPEndPoint)probe.Client.LocalEndPoint!).Port;
        _server = Process.Start(new ProcessStartInfo("turnserver",
            $"-n --stun-only --listening-ip=127.0.0.1 --listening-port={Port} --no-cli --no-tls --no-dtls --log-file=stdout")
        { RedirectStandardOutput = true })!;
        // Redirected output is read asynchronously and thrown away, because an unread pipe can
        // fill up and stall the child.
        _server.OutputDataReceived += (_, _) => { };
        _server.BeginOutputReadLine();
        // Ready once it answers a Binding Request.
        for (var i = 0; i < 50 && StunClient.QueryPublicEndPointAsync("127.0.0.1", Port, 200).Result is null; i++) { }
    }

    /// <summary>
    /// Kill and WaitForExit run before Dispose, so the process has ended before its handle is
    /// released.
    /// </summary>
    public void Dispose()
    {
        _server.Kill();
        _server.WaitForExit();
        _server.Dispose();
    }
}

/// <summary>STUN against coturn, and the connect candidates built on it.</summary>
public sealed class StunTests(CoturnFixture coturn) : IClassFixture<CoturnFixture>
{
    private static readonly byte[] TxnId = [1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12];

    [Fact]
    public async Task QueryReturnsTheLoopbackEndpointTheServerSaw()
    {
        var ep = await StunClient.QueryPublicEndPointAsync("127.0.0.1", coturn.Port);

        Assert.NotNull(ep);
        Assert.Equal(IPAddress.Loopback, ep.Address);
        // The port is whatever the OS gave the client's socket, so only its range is checked.
        Assert.InRange(ep.Port, 1, 65535);
    }

    [Fact]
    public async Task CollectListsInterfacesWithoutLoopbackOrLinkLocal()
    {
        // Uses game port 27015 with the boolean switch on, and the fixture's server for the STUN
        // step.
        var candidates = await ConnectCandidate.CollectAsync(27015, true, "127.0.0.1", coturn.Port);

        // The STUN answer here is the loopback address, which candidates never carry.
        Assert.All(candidates, c =>
        {
            Assert.True(ConnectCandidate.TryParse(c, out var host, out var port));
            var ip = IPAddress.Parse(host);
            Assert.Equal(AddressFamily.InterNetwork, ip.AddressFamily);
            Assert.False(IPAddress.IsLoopback(ip) || ConnectCandidate.IsLinkLocal(ip));
            Assert.Equal(27015, port);
        });
        Assert.Equal(candidates.Count, candidates.Distinct().Count());
    }

    [Fact]
    public void ExamplePrintsProfileShareOfferAndStunAnswer()
    {
        // Runs the Example program from the test output folder as a child dotnet process. It
        // passes a boot id, a host:port to share and the fixture's STUN server.
        var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        foreach (var a in new[] { Path.Combine(AppContext.BaseDirectory, "Example.dll"), "GMSE01", "192.168.1.20:27015", "--stun", $"127.0.0.1:{coturn.Port}" })
            psi.ArgumentList.Add(a);
        using var p = Process.Start(psi)!;
        // Reading stdout to the end before WaitForExit keeps the child from blocking on a full
        // pipe.
        var output = p.StandardOutput.ReadToEnd();
        p.WaitForExit();

        Assert.Equal(0, p.ExitCode);
        Assert.Contains("Profile: Super Mario Sunshine (vanilla)", output);
        Assert.Contains("Share: 192.168.1.20", output);
        Assert.Contains("STUN says: 127.0.0.1:", output);
    }

    [Fact]
    public void BindingRequestIsAHeaderWithTheTransactionId()
    {
        var req = StunClient.BuildBindingRequest(TxnId);

        // The first 8 bytes are type 0x0001 (Binding Request), length 0 and the magic cookie
        // 0x2112A442. The 12-byte id follows unchanged, and an 11-byte id throws.
        Assert.Equal("000100002112a442", Convert.ToHexStringLower(req.AsSpan(0, 8)));
        Assert.Equal(TxnId, req[8..]);
        Assert.Throws<ArgumentException>(() => StunClient.BuildBindingRequest(new byte[11]));
    }

    [Fact]
    public void ParseRefusesForeignOrWrongReplies()
    {
        var reply = Reply(0x0101, TxnId, XorMapped(IPAddress.Parse("198.51.100.7"), 40000));

        Assert.Equal(new IPEndPoint(IPAddress.Parse("198.51.100.7"), 40000), StunClient.TryParseMappedAddress(reply, TxnId));
        // Three cases return null: an all-zero id that does not match the request, an error
        // response of type 0x0111, and a reply cut to 19 bytes, one short of the header.
        Assert.Null(StunClient.TryParseMappedAddress(reply, new byte[12]));
        Assert.Null(StunClient.TryParseMappedAddress(Reply(0x0111, TxnId, XorMapped(IPAddress.Loopback, 1)), TxnId));
        Assert.Null(StunClient.TryParseMappedAddress(reply.AsSpan(0, 19), TxnId));
        // An IPv6 family is not decoded.
        var v6 = XorMapped(IPAddress.Loopback, 1);
        // Byte 5 is the address family. 0x02 marks IPv6, where the helper wrote 0x01.
        v6[5] = 0x02;
        Assert.Null(StunClient.TryParseMappedAddress(Reply(0x0101, TxnId, v6), TxnId));
    }

    [Fact]
    public void XorMappedWinsOverAnEarlierMapped()
    {
        var mapped = XorMapped(IPAddress.Parse("192.0.2.1"), 1000);
        // Setting the low type byte turns XOR-MAPPED (0x0020) into MAPPED (0x0001).
        mapped[1] = 0x01;   // MAPPED-ADDRESS carries the address as it is
        BinaryPrimitives.WriteUInt16BigEndian(mapped.AsSpan(6), 1000);
        IPAddress.Parse("192.0.2.1").GetAddressBytes().CopyTo(mapped, 8);
        // MAPPED comes before XOR-MAPPED here, and XOR-MAPPED is still the one returned. When
        // MAPPED is the only attribute, it is used.
        var reply = Reply(0x0101, TxnId, [.. mapped, .. XorMapped(IPAddress.Parse("198.51.100.7"), 40000)]);

        Assert.Equal(new IPEndPoint(IPAddress.Parse("198.51.100.7"), 40000), StunClient.TryParseMappedAddress(reply, TxnId));
        Assert.Equal(new IPEndPoint(IPAddress.Parse("192.0.2.1"), 1000), StunClient.TryParseMappedAddress(Reply(0x0101, TxnId, mapped), TxnId));
    }

    [Fact]
    public void ConnectOrderPutsLoopbackThenPrivateThenPublic()
    {
        var ordered = ConnectCandidate.OrderForConnect(
            ["203.0.113.9:1", "example.org:1", "garbage", "192.168.1.2:1", "127.0.0.1:1", "26.1.1.1:1", "192.168.1.2:1"]);

        Assert.Equal(["127.0.0.1:1", "192.168.1.2:1", "26.1.1.1:1", "203.0.113.9:1", "example.org:1", "garbage"], ordered);
    }

    [Fact]
    public void ShareOfferPrefersRadminAndWarnsOnALanOnlyHost()
    {
        var withRadmin = ConnectCandidate.BuildShareOffer(["203.0.113.9:1", "192.168.1.2:1", "26.1.1.1:1", "26.1.1.1:2"]);
        Assert.Equal("26.1.1.1", withRadmin.PreferredIp);
        Assert.Equal(["26.1.1.1", "192.168.1.2", "203.0.113.9"], withRadmin.AllIps);
        Assert.False(withRadmin.WarnLanWithoutRadmin);

        var lanOnly = ConnectCandidate.BuildShareOffer(["203.0.113.9:1", "10.0.0.5:1"]);
        Assert.Equal("10.0.0.5", lanOnly.PreferredIp);
        Assert.True(lanOnly.WarnLanWithoutRadmin);

        // A candidate that is only a blank gives an empty preferred IP rather than an exception.
        Assert.Equal("", ConnectCandidate.BuildShareOffer([" "]).PreferredIp);
    }

    /// <summary>
    /// Each case lacks one part: "" has nothing, then no colon, no host, no port text, a zero port,
    /// and a port that is not a number.
    /// </summary>
    [Theory]
    [InlineData("")]
    [InlineData("host")]
    [InlineData(":80")]
    [InlineData("host:")]
    [InlineData("host:0")]
    [InlineData("host:x")]
    public void TryParseRefusesMalformedCandidates(string candidate) =>
        Assert.False(ConnectCandidate.TryParse(candidate, out _, out _));

    private static byte[] XorMapped(IPAddress address, int port)
    {
        var value = new byte[12];
        BinaryPrimitives.WriteUInt16BigEndian(value, 0x0020);
        BinaryPrimitives.WriteUInt16BigEndian(value.AsSpan(2), 8);
        value[5] = 0x01;
        BinaryPrimitives.WriteUInt16BigEndian(value.AsSpan(6), (ushort)(port ^ 0x2112));
        BinaryPrimitives.WriteUInt32BigEndian(value.AsSpan(8),
            BinaryPrimitives.ReadUInt32BigEndian(address.GetAddressBytes()) ^ 0x2112A442u);
        return value;
    }

    /// <summary>
    /// Wraps the attributes in a 20-byte STUN header: type, attribute byte count, magic cookie,
    /// then the 12-byte transaction id.
    /// </summary>
    private static byte[] Reply(ushort type, byte[] txnId, byte[] attributes)
    {
        var msg = new byte[20 + attributes.Length];
        BinaryPrimitives.WriteUInt16BigEndian(msg, type);
        BinaryPrimitives.WriteUInt16BigEndian(msg.AsSpan(2), (ushort)attributes.Length);
        BinaryPrimitives.WriteUInt32BigEndian(msg.AsSpan(4), 0x2112A442u);
        txnId.CopyTo(msg, 8);
        attributes.CopyTo(msg, 20);
        return msg;
    }
}
