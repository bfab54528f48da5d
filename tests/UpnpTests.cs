/*
 * Runs UpnpPortMapper against a separate gateway process on loopback. Gateway.Start launches
 * UpnpGateway.dll with an external address and two free ports, waits for its first output line,
 * and then points the static UpnpPortMapper.SsdpEndPoint at it. Every test sets that shared
 * endpoint before calling the mapper. The tests cover mapping both protocols, refusal of a port
 * another client holds, filtering of non-public external addresses, and the empty results when
 * nothing answers discovery.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;

namespace MIRETO.Tests;

/// <summary>UpnpPortMapper against the gateway stand-in on loopback.</summary>
public sealed class UpnpTests
{
    private static readonly IPAddress ClientA = IPAddress.Parse("127.0.0.2");
    private static readonly IPAddress ClientB = IPAddress.Parse("127.0.0.3");

    [Fact]
    public async Task MapsBothProtocolsAndRefusesOneTakenByAnotherClient()
    {
        using var gateway = Gateway.Start("203.0.113.7");
        var tcp = new UpnpPortMapper.MappingRequest(27015, 27015, "TCP", "game <tcp>");
        var udp = new UpnpPortMapper.MappingRequest(27015, 27015, "UDP", "game <udp>");

        Assert.Equal([tcp, udp], await UpnpPortMapper.TryMapPortsAsync(ClientA, [tcp, udp]));
        // A second identical request from the same client must return both mappings again.
        Assert.Equal([tcp, udp], await UpnpPortMapper.TryMapPortsAsync(ClientA, [tcp, udp]));

        var log = new List<string>();
        var other = new UpnpPortMapper.MappingRequest(27016, 27016, "UDP", "other");
        // ClientB asks for the TCP port ClientA already holds, so only the new UDP mapping comes
        // back and the refusal goes to the log callback.
        Assert.Equal([other], await UpnpPortMapper.TryMapPortsAsync(ClientB, [tcp, other], log.Add));
        Assert.Contains(log, l => l.Contains("TCP/27015 failed: HTTP 500"));
    }

    [Fact]
    public async Task ExternalAddressIsGivenOnlyWhenPublic()
    {
        using (Gateway.Start("203.0.113.7"))
            Assert.Equal(IPAddress.Parse("203.0.113.7"), await UpnpPortMapper.TryGetExternalIpv4Async());
        using (Gateway.Start("100.64.1.1"))
            Assert.Null(await UpnpPortMapper.TryGetExternalIpv4Async());
        using (Gateway.Start("192.168.0.1"))
            Assert.Null(await UpnpPortMapper.TryGetExternalIpv4Async());
    }

    [Fact]
    public async Task NoGatewayGivesAnEmptyResult()
    {
        // Nothing listens on this freshly freed port, so discovery gets no reply.
        UpnpPortMapper.SsdpEndPoint = new IPEndPoint(IPAddress.Loopback, FreePort());

        Assert.Empty(await UpnpPortMapper.TryMapPortsAsync(ClientA, [new(1, 1, "TCP", "x")]));
        Assert.Null(await UpnpPortMapper.TryGetExternalIpv4Async());
    }

    private static int FreePort()
    {
        // Binding to port 0 makes the system pick a free port, which is read back and released
        // when the listener is disposed.
        using var l = new TcpListener(IPAddress.Loopback, 0);
        l.Start();
        return ((IPEndPoint)l.LocalEndpoint).Port;
    }

    /// <summary>Runs the stand-in and points discovery at it.</summary>
    private sealed class Gateway : IDisposable
    {
        private readonly Process _process;

        private Gateway(Process process) => _process = process;

        public static Gateway Start(string externalAddress)
        {
            // The gateway takes its arguments in this order: external address, SSDP port, HTTP
            // port.
            int ssdp = FreePort(), http = FreePort();
            var psi = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
            foreach (var a in new[] { Path.Combine(AppContext.BaseDirectory, "UpnpGateway.dll"), externalAddress, ssdp.ToString(), http.ToString() })
                psi.ArgumentList.Add(a);
            var process = Process.Start(psi)!;
            // Its first line comes once it listens.
            Assert.StartsWith("UPnP gateway stand-in", process.StandardOutput.ReadLine());
            // The rest of the output is drained in the background so the child never blocks
            // writing to a full pipe.
            _ = process.StandardOutput.ReadToEndAsync();
            UpnpPortMapper.SsdpEndPoint = new IPEndPoint(IPAddress.Loopback, ssdp);
            return new Gateway(process);
        }

        public void Dispose()
        {
            // Waiting for the exit makes sure the old gateway is gone before the next Start, since
            // the next test reuses the static endpoint.
            _process.Kill();
            _process.WaitForExit();
            _process.Dispose();
        }
    }
}
