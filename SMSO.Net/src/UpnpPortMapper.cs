/*
 * Finds a UPnP internet gateway by sending SSDP M-SEARCH datagrams, reading the LOCATION of each
 * reply and fetching that device description until one offers a WANIPConnection or
 * WANPPPConnection service, then posts SOAP requests to that service's control URL. Each public
 * entry point runs its own discovery, so nothing is cached between calls. TryMapPortsAsync sends
 * one AddPortMapping per request and returns only those the router accepted.
 * TryGetExternalIpv4Async asks for the public address and drops private or carrier-NAT answers.
 * Failures go to the optional log callback and become empty or null results, while cancellation
 * reaching the outer handlers is rethrown.
 */
using System.Net;
using System.Net.Http;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;

namespace SMSO.Net;

/// <summary>
/// Best-effort UPnP IGD (<c>WANIPConnection</c>) port mapping so internet peers with a live external address can reach the host without
/// manual router setup. Also provides <see cref="TryGetExternalIpv4Async"/> to read the router's public address.
/// </summary>
public static class UpnpPortMapper
{
    /// <summary>
    /// Bounds the whole SSDP reply-collection window in DiscoverGatewayAsync and is also used as
    /// the socket receive timeout.
    /// </summary>
    private static readonly TimeSpan DiscoverTimeout = TimeSpan.FromSeconds(3);
    /// <summary>
    /// Per-request HttpClient timeout for the description fetch and for each SOAP call, so each
    /// HTTP step against a silent router stops after four seconds.
    /// </summary>
    private static readonly TimeSpan SoapTimeout = TimeSpan.FromSeconds(4);

    /// <summary>Where the SSDP search goes; the multicast group by default.</summary>
    public static IPEndPoint SsdpEndPoint { get; set; } = new(IPAddress.Parse("239.255.255.250"), 1900);

    /// <summary>Map TCP+UDP for <paramref name="gamePort"/> to this machine's primary IPv4 on <paramref name="gamePort"/>.</summary>
    public static async Task<IReadOnlyList<MappingRequest>> TryMapBsmsoPortsAsync(
        int gamePort = 27015,
        Action<string>? log = null,
        CancellationToken ct = default)
    {
        // The mapping target is the first IPv4 address found on an up, non-loopback, non-tunnel
        // interface. Without one there is no NewInternalClient to send, so discovery is not
        // attempted.
        var local = TryGetLocalIpv4();
        if (local is null)
        {
            log?.Invoke("UPnP skipped — no LAN IPv4 address.");
            return Array.Empty<MappingRequest>();
        }

        // The same port is used on both sides for both protocols, e.g. 27015 → 27015 over TCP and
        // over UDP. The description strings are what the router stores with each mapping.
        var maps = new[]
        {
            new MappingRequest(gamePort, gamePort, "TCP", "BSMSO-Game-TCP"),
            new MappingRequest(gamePort, gamePort, "UDP", "BSMSO-Game-UDP"),
        };

        // The result lists only the accepted requests, so a caller can tell a partial result (say
        // TCP mapped, UDP refused) from full success.
        return await TryMapPortsAsync(local, maps, log, ct).ConfigureAwait(false);
    }

    /// <summary>Ask the router for its public address via <c>GetExternalIPAddress</c>.</summary>
    public static async Task<IPAddress?> TryGetExternalIpv4Async(Action<string>? log = null, CancellationToken ct = default)
    {
        try
        {
            // A null gateway means no SSDP reply within DiscoverTimeout led to a usable WAN
            // connection service.
            var gateway = await DiscoverGatewayAsync(ct).ConfigureAwait(false);
            if (gateway is null)
            {
                return null;
            }

            // The envelope prefix ends inside the xmlns attribute. The discovered service type is
            // appended to close it, so the action is namespaced to whichever WAN service the
            // router advertised.
            const string body =
                "<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\"><s:Body><u:GetExternalIPAddress xmlns:u=\"";

            using var http = new HttpClient { Timeout = SoapTimeout };
            using var request = new HttpRequestMessage(HttpMethod.Post, gateway.ControlUrl);
            request.Content = new StringContent(body + gateway.ServiceType + "\"/></s:Body></s:Envelope>", Encoding.UTF8, "text/xml");
            // The header value is the quoted service type plus "#GetExternalIPAddress". The quotes
            // are part of the value and are added without header validation.
            request.Headers.TryAddWithoutValidation("SOAPACTION", "\"" + gateway.ServiceType + "#GetExternalIPAddress\"");
            using var response = await http.SendAsync(request, ct).ConfigureAwait(false);
            if (!response.IsSuccessStatusCode)
            {
                return null;
            }

            var xml = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            // The reply is scanned with a regex rather than parsed as SOAP, so envelope prefixes
            // do not matter. Only the first NewExternalIPAddress element's text is read.
            var match = Regex.Match(xml, "<NewExternalIPAddress>([^<]+)</NewExternalIPAddress>", RegexOptions.IgnoreCase);
            // An empty, unparsable or IPv6 answer yields null without a log line.
            if (!match.Success ||
                !IPAddress.TryParse(match.Groups[1].Value.Trim(), out var external) ||
                external.AddressFamily != AddressFamily.InterNetwork)
            {
                return null;
            }

            if (!IsPublicIpv4(external))
            {
                log?.Invoke($"UPnP external address {external} is private/CGNAT — not internet-dialable.");
                return null;
            }

            return external;
        }
        catch (OperationCanceledException)
        {
            // Cancellation reaches the caller; every other exception is logged and reported as
            // null.
            throw;
        }
        catch (Exception ex)
        {
            log?.Invoke("UPnP GetExternalIPAddress failed: " + ex.Message);
            return null;
        }
    }

    private static bool IsPublicIpv4(IPAddress ip)
    {
        if (ip.AddressFamily != AddressFamily.InterNetwork || IPAddress.IsLoopback(ip))
        {
            return false;
        }

        byte[] b = ip.GetAddressBytes();
        if (b[0] == 10)
        {
            return false;
        }

        if (b[0] == 172 && b[1] >= 16 && b[1] <= 31)
        {
            return false;
        }

        if (b[0] == 192 && b[1] == 168)
        {
            return false;
        }

        // Link-local
        if (b[0] == 169 && b[1] == 254)
        {
            return false;
        }

        if (b[0] == 26)
        {
            return false;
        }

        // Carrier NAT (CGNAT) — common on ISPs; not routable from the public internet
        if (b[0] == 100 && b[1] >= 64 && b[1] <= 127)
        {
            return false;
        }

        return true;
    }

    /// <summary>
    /// Discovers the gateway once, then sends one AddPortMapping per request in input order. A
    /// failing request is logged and skipped so later requests still run.
    /// </summary>
    public static async Task<IReadOnlyList<MappingRequest>> TryMapPortsAsync(
        IPAddress internalAddress,
        IEnumerable<MappingRequest> mappings,
        Action<string>? log = null,
        CancellationToken ct = default)
    {
        // Created before the try, so a discovery failure still returns an empty list rather than
        // null.
        var succeeded = new List<MappingRequest>();

        try
        {
            var gateway = await DiscoverGatewayAsync(ct).ConfigureAwait(false);
            if (gateway is null)
            {
                log?.Invoke("UPnP: no IGD found (SSDP timed out).");
                return succeeded;
            }

            log?.Invoke($"UPnP: using control URL {gateway.ControlUrl}");
            foreach (var map in mappings)
            {
                // Cancellation is checked between requests. Mappings already added on the router
                // are not rolled back.
                ct.ThrowIfCancellationRequested();
                try
                {
                    await AddPortMappingAsync(gateway, internalAddress, map, ct).ConfigureAwait(false);
                    succeeded.Add(map);
                    log?.Invoke($"UPnP mapped {map.Protocol} {map.ExternalPort} → {internalAddress}:{map.InternalPort}");
                }
                catch (Exception ex)
                {
                    // This also catches a cancellation thrown by the SOAP call, such as an
                    // HttpClient timeout, and logs it like any other failure. If ct itself was
                    // cancelled, the check at the top of the next iteration then ends the loop.
                    log?.Invoke($"UPnP map {map.Protocol}/{map.ExternalPort} failed: {ex.Message}");
                }
            }
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception ex)
        {
            log?.Invoke("UPnP discovery failed: " + ex.Message);
        }

        return succeeded;
    }

    /// <summary>
    /// Sends two M-SEARCH queries, one for the gateway device type and one for the WANIPConnection
    /// service type, then reads replies until DiscoverTimeout elapses. The first reply whose
    /// description yields a WAN connection service wins.
    /// </summary>
    private static async Task<GatewayInfo?> DiscoverGatewayAsync(CancellationToken ct)
    {
        using var udp = new UdpClient();
        // This socket-level timeout is separate from the Task.Delay race below, which is what
        // actually bounds each async receive.
        udp.Client.ReceiveTimeout = (int)DiscoverTimeout.TotalMilliseconds;

        var multicast = SsdpEndPoint;
        var msearch = Encoding.ASCII.GetBytes(
            "M-SEARCH * HTTP/1.1\r\n" +
            "HOST: 239.255.255.250:1900\r\n" +
            "MAN: \"ssdp:discover\"\r\n" +
            "MX: 2\r\n" +
            "ST: urn:schemas-upnp-org:device:InternetGatewayDevice:1\r\n\r\n");
        await udp.SendAsync(msearch, msearch.Length, multicast).ConfigureAwait(false);

        var wanIp = Encoding.ASCII.GetBytes(
            "M-SEARCH * HTTP/1.1\r\n" +
            "HOST: 239.255.255.250:1900\r\n" +
            "MAN: \"ssdp:discover\"\r\n" +
            "MX: 2\r\n" +
            "ST: urn:schemas-upnp-org:service:WANIPConnection:1\r\n\r\n");
        await udp.SendAsync(wanIp, wanIp.Length, multicast).ConfigureAwait(false);

        // The deadline is fixed after both sends. Description fetches inside the loop eat into the
        // same three-second window.
        var deadline = DateTime.UtcNow + DiscoverTimeout;
        while (DateTime.UtcNow < deadline)
        {
            ct.ThrowIfCancellationRequested();
            var remaining = deadline - DateTime.UtcNow;
            if (remaining <= TimeSpan.Zero)
            {
                break;
            }

            // If the delay finishes first, or ends because ct was cancelled, discovery stops and
            // returns null instead of throwing.
            var receiveTask = udp.ReceiveAsync(ct).AsTask();
            var timeoutTask = Task.Delay(remaining, ct);
            var completed = await Task.WhenAny(receiveTask, timeoutTask).ConfigureAwait(false);
            if (completed != receiveTask)
            {
                break;
            }

            UdpReceiveResult result;
            try
            {
                // A receive error, cancellation included, ends discovery rather than propagating.
                result = await receiveTask.ConfigureAwait(false);
            }
            catch
            {
                break;
            }

            // SSDP replies are HTTP-style header blocks. Only LOCATION is read, and replies
            // without it are skipped.
            var text = Encoding.ASCII.GetString(result.Buffer);
            var location = ExtractHeader(text, "LOCATION");
            if (string.IsNullOrWhiteSpace(location))
            {
                continue;
            }

            // The description is fetched inline, so when several devices reply they are tried one
            // at a time in arrival order.
            var gateway = await TryParseDeviceDescriptionAsync(location.Trim(), ct).ConfigureAwait(false);
            if (gateway is not null)
            {
                return gateway;
            }
        }

        return null;
    }

    /// <summary>
    /// Downloads the device description and returns the first service element in the UPnP device
    /// namespace that has a control URL and whose type mentions WANIPConnection or
    /// WANPPPConnection. A download or XML parse error gives null.
    /// </summary>
    private static async Task<GatewayInfo?> TryParseDeviceDescriptionAsync(string location, CancellationToken ct)
    {
        using var http = new HttpClient { Timeout = SoapTimeout };
        string xml;
        try
        {
            xml = await http.GetStringAsync(new Uri(location), ct).ConfigureAwait(false);
        }
        catch
        {
            return null;
        }

        XDocument doc;
        try
        {
            doc = XDocument.Parse(xml);
        }
        catch
        {
            return null;
        }

        // Elements are matched in this namespace only, so a description without it yields no
        // service.
        XNamespace ns = "urn:schemas-upnp-org:device-1-0";
        foreach (var service in doc.Descendants(ns + "service"))
        {
            var type = service.Element(ns + "serviceType")?.Value ?? "";
            if (!type.Contains("WANIPConnection", StringComparison.OrdinalIgnoreCase) &&
                !type.Contains("WANPPPConnection", StringComparison.OrdinalIgnoreCase))
            {
                continue;
            }

            var controlPath = service.Element(ns + "controlURL")?.Value;
            if (string.IsNullOrWhiteSpace(controlPath))
            {
                continue;
            }

            var baseUri = new Uri(location);
            var control = controlPath.StartsWith("http", StringComparison.OrdinalIgnoreCase)
                ? new Uri(controlPath)
                : new Uri(baseUri, controlPath);

            return new GatewayInfo { ControlUrl = control, ServiceType = type };
        }

        return null;
    }

    /// <summary>
    /// Posts one AddPortMapping. A non-success status throws with the status code and up to 180
    /// characters of the router's reply, which TryMapPortsAsync logs.
    /// </summary>
    private static async Task AddPortMappingAsync(GatewayInfo gateway, IPAddress internalAddress, MappingRequest map, CancellationToken ct)
    {
        // An empty NewRemoteHost means any remote host, and NewLeaseDuration 0 asks for a mapping
        // with no expiry. Only the description passes through EscapeXml.
        var body =
            "<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" +
            "<s:Body><u:AddPortMapping xmlns:u=\"" + gateway.ServiceType + "\">" +
            "<NewRemoteHost></NewRemoteHost>" +
            $"<NewExternalPort>{map.ExternalPort}</NewExternalPort>" +
            "<NewProtocol>" + map.Protocol + "</NewProtocol>" +
            $"<NewInternalPort>{map.InternalPort}</NewInternalPort>" +
            $"<NewInternalClient>{internalAddress}</NewInternalClient>" +
            "<NewEnabled>1</NewEnabled>" +
            "<NewPortMappingDescription>" + EscapeXml(map.Description) + "</NewPortMappingDescription>" +
            "<NewLeaseDuration>0</NewLeaseDuration>" +
            "</u:AddPortMapping></s:Body></s:Envelope>";

        using var http = new HttpClient { Timeout = SoapTimeout };
        using var request = new HttpRequestMessage(HttpMethod.Post, gateway.ControlUrl);
        request.Content = new StringContent(body, Encoding.UTF8, "text/xml");
        request.Headers.TryAddWithoutValidation("SOAPACTION", "\"" + gateway.ServiceType + "#AddPortMapping\"");

        using var response = await http.SendAsync(request, ct).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
        {
            var text = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(false);
            throw new InvalidOperationException($"HTTP {(int)response.StatusCode}: {Truncate(text, 180)}");
        }
    }

    /// <summary>
    /// Multiline lets ^ and $ match on any line. The captured value keeps the trailing carriage
    /// return of the \r\n line ending, which Trim then removes.
    /// </summary>
    private static string? ExtractHeader(string response, string name)
    {
        var match = Regex.Match(
            response,
            "^" + Regex.Escape(name) + ":\\s*(.+)$",
            RegexOptions.IgnoreCase | RegexOptions.Multiline);
        return match.Success ? match.Groups[1].Value.Trim() : null;
    }

    /// <summary>
    /// The ampersand is replaced first so the entities added by the later replacements are not
    /// escaped a second time.
    /// </summary>
    private static string EscapeXml(string value)
    {
        return value
            .Replace("&", "&amp;", StringComparison.Ordinal)
            .Replace("<", "&lt;", StringComparison.Ordinal)
            .Replace(">", "&gt;", StringComparison.Ordinal)
            .Replace("\"", "&quot;", StringComparison.Ordinal);
    }

    /// <summary>
    /// For example, a 200-character body becomes its first 180 characters plus an ellipsis.
    /// </summary>
    private static string Truncate(string s, int max) => s.Length <= max ? s : s[..max] + "…";

    /// <summary>
    /// Returns the first IPv4 address in interface enumeration order, so on a machine with several
    /// adapters the choice depends on that order. Any exception while querying interfaces yields
    /// null.
    /// </summary>
    private static IPAddress? TryGetLocalIpv4()
    {
        try
        {
            foreach (var nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                if (nic.OperationalStatus != OperationalStatus.Up)
                {
                    continue;
                }

                if (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback ||
                    nic.NetworkInterfaceType == NetworkInterfaceType.Tunnel)
                {
                    continue;
                }

                foreach (var unicast in nic.GetIPProperties().UnicastAddresses)
                {
                    if (unicast.Address.AddressFamily == AddressFamily.InterNetwork &&
                        !IPAddress.IsLoopback(unicast.Address))
                    {
                        return unicast.Address;
                    }
                }
            }
        }
        catch
        {
            // ignored
        }

        return null;
    }

    /// <summary>
    /// ExternalPort is the router-side port and InternalPort the port on the internal client.
    /// Protocol is inserted into the SOAP body as-is.
    /// </summary>
    public readonly record struct MappingRequest(int ExternalPort, int InternalPort, string Protocol, string Description);

    /// <summary>
    /// Holds the control endpoint and the full service type URN. The URN serves both as the SOAP
    /// body namespace and in the SOAPACTION header.
    /// </summary>
    private sealed class GatewayInfo
    {
        public required Uri ControlUrl { get; init; }
        public required string ServiceType { get; init; }
    }
}
