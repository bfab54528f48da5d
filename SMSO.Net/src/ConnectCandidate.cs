using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;

namespace SMSO.Net;

/// <summary>
/// RC6.1: LAN-aware endpoint ordering.
///
/// Candidates come from every local interface plus the public endpoint
/// reported by STUN. A host often has several addresses at once:
///   - Radmin VPN 26.x.x.x       (VPN, only reachable inside the Radmin network)
///   - Wi-Fi      192.168.x.x    (LAN, only reachable when on the same Wi-Fi)
///   - public     203.0.113.x    (router WAN, what port-forward actually maps)
///
/// Two separate problems:
///   1. The HOST share string for Radmin users must be the 26.x address,
///      not the public IP — the friend is on the same VPN.
///   2. The CONNECT algorithm should try the LAN/loopback path first
///      because if both peers are on the same LAN the public IP is
///      likely to fail at the router hairpin.
///
/// Ranges are tested in priority order:
///   Radmin VPN      26.0.0.0/8
///   10.0.0.0/8      10.0.0.0 - 10.255.255.255
///   172.16.0.0/12   172.16.0.0 - 172.31.255.255
///   192.168.0.0/16  192.168.0.0 - 192.168.255.255
///   loopback        127.0.0.0/8 — only used if the user pinned the
///                   host to 127.0.0.1 by hand
///   link-local      169.254.0.0/16 — exclude from candidate lists
/// </summary>
public static class ConnectCandidate
{
    /// <summary>
    /// Collect every network interface's IPv4 unicast address, format
    /// it as a candidate string, then add the STUN result.
    /// </summary>
    public static async Task<List<string>> CollectAsync(
        int port,
        bool includeStun = true,
        string stunHost = StunClient.DefaultServerHost,
        int stunPort = StunClient.DefaultServerPort,
        CancellationToken ct = default)
    {
        // Results keep discovery order, with interfaces first and then the STUN address. Callers
        // reorder them with OrderForShare or OrderForConnect.
        var results = new List<string>();
        // Keyed on the full "address:port" text, so a STUN address equal to a local one is listed
        // only once.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

        // 1) Every local interface, in the order Windows hands them to us.
        //    This catches Radmin VPN (26.x), Wi-Fi (192.168.x), and
        //    any other VPN/dial-up adapter the user has installed.
        try
        {
            foreach (var iface in NetworkInterface.GetAllNetworkInterfaces())
            {
                // Down adapters are skipped. Loopback adapters are skipped here too, and
                // AddCandidate also drops 127.x reported by any other adapter.
                if (iface.OperationalStatus != OperationalStatus.Up) continue;
                if (iface.NetworkInterfaceType == NetworkInterfaceType.Loopback) continue;

                // IPv6 entries arrive here as well; AddCandidate discards everything but IPv4.
                foreach (var ua in iface.GetIPProperties().UnicastAddresses)
                {
                    AddCandidate(ua.Address, port, results, seen);
                }
            }
        }
        catch
        {
            // Interface enumeration can fail; fall through to the STUN probe.
        }

        // 2) Public IP via STUN.
        if (includeStun)
        {
            // This call sits outside the try above, so an exception or cancellation from it is not
            // caught here and reaches the caller.
            var ep = await StunClient
                .QueryPublicEndPointAsync(stunHost, stunPort, 2000, ct)
                .ConfigureAwait(false);
            if (ep is not null)
            {
                AddCandidate(ep.Address, port, results, seen);
            }
        }

        return results;
    }

    /// <summary>Parse "host:port" -> (host, port). Returns false on malformed.</summary>
    public static bool TryParse(string candidate, out string host, out int port)
    {
        host = "";
        port = 0;
        if (string.IsNullOrWhiteSpace(candidate)) return false;
        int colon = candidate.LastIndexOf(':');
        if (colon <= 0 || colon == candidate.Length - 1) return false;
        host = candidate[..colon].Trim();
        // int.TryParse tolerates whitespace around the port digits; the host is trimmed
        // separately.
        if (!int.TryParse(candidate[(colon + 1)..], out port)) return false;
        // Port 0 is rejected; only 1–65535 pass.
        if (port <= 0 || port > 65535) return false;
        return !string.IsNullOrWhiteSpace(host);
    }

    /// <summary>Sort key for the host share string. Radmin first (the
    /// host wants the friend to be able to reach them through it),
    /// LAN second, public last.</summary>
    public static IEnumerable<string> OrderForShare(IEnumerable<string> candidates)
        => candidates
            .Where(c => !string.IsNullOrWhiteSpace(c))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(c => ScoreForShare(c));

    /// <summary>Sort key for the connect path. Loopback first, then
    /// private ranges, public IPs last as a fallback when
    /// the LAN path is unreachable (firewall, AP isolation).</summary>
    public static IEnumerable<string> OrderForConnect(IEnumerable<string> candidates)
        => candidates
            .Where(c => !string.IsNullOrWhiteSpace(c))
            .Distinct(StringComparer.OrdinalIgnoreCase)
            .OrderBy(c => ScoreForConnect(c));

    /// <summary>Friend-facing host label from configured and probed candidates.</summary>
    public static HostShareOffer BuildShareOffer(IEnumerable<string> candidates)
    {
        var ordered = new List<string>();
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var raw in OrderForShare(candidates))
        {
            // Entries without a valid port are kept as trimmed bare hosts.
            if (!TryParse(raw, out var hostOnly, out _))
                hostOnly = raw.Trim();
            if (string.IsNullOrWhiteSpace(hostOnly)) continue;
            if (seen.Add(hostOnly))
                ordered.Add(hostOnly);
        }

        // Empty when no candidate survives.
        var preferred = ordered.Count > 0 ? ordered[0] : "";
        var hasRadmin = ordered.Any(IsRadminHost);
        var warnLan = IsRfc1918Host(preferred) && !IsRadminHost(preferred) && !hasRadmin;

        return new HostShareOffer(preferred, ordered, warnLan);
    }

    private static int ScoreForConnect(string candidate)
    {
        // Lower scores sort first, and OrderBy is stable, so equal scores keep input order.
        // Entries without a valid port sort last (100), and DNS names sort just before them (50).
        if (!TryParse(candidate, out var host, out _)) return 100;
        if (!IPAddress.TryParse(host, out var ip)) return 50;
        // IPv6 loopback counts too. CollectAsync never emits loopback, so only caller-supplied
        // candidates reach score 0.
        if (IPAddress.IsLoopback(ip)) return 0;
        // Radmin 26.x ranks equal with RFC 1918 here, unlike the share order.
        if (IsPrivate(ip)) return 1;
        return 10;
    }

    private static int ScoreForShare(string candidate)
    {
        // Unlike connect scoring, a bare host without a port is still ranked by its address.
        if (!TryGetHost(candidate, out var host)) return 100;
        if (!IPAddress.TryParse(host, out var ip)) return 50;
        // 26.x comes before LAN addresses, and public addresses (10) come after both.
        if (IsRadmin(ip)) return 0;
        if (IsRfc1918(ip)) return 1;
        if (IsPrivate(ip)) return 2;
        return 10;
    }

    private static bool TryGetHost(string candidate, out string host)
    {
        if (TryParse(candidate, out host, out _)) return true;
        host = candidate.Trim();
        return !string.IsNullOrWhiteSpace(host);
    }

    public static bool IsRadminHost(string host)
        => IPAddress.TryParse(host, out var ip) && IsRadmin(ip);

    public static bool IsRfc1918Host(string host)
        => IPAddress.TryParse(host, out var ip) && IsRfc1918(ip);

    /// <summary>Radmin VPN assigns 26.0.0.0/8. Treat as private for connect
    /// ordering but call it out explicitly in the Host-share string.</summary>
    public static bool IsRadmin(IPAddress ip)
    {
        if (ip.AddressFamily != AddressFamily.InterNetwork) return false;
        var bytes = ip.GetAddressBytes();
        return bytes[0] == 26;
    }

    public static bool IsRfc1918(IPAddress ip)
    {
        if (ip.AddressFamily != AddressFamily.InterNetwork) return false;
        var bytes = ip.GetAddressBytes();
        return bytes[0] == 10
            || (bytes[0] == 172 && bytes[1] >= 16 && bytes[1] <= 31)
            || (bytes[0] == 192 && bytes[1] == 168);
    }

    public static bool IsLinkLocal(IPAddress ip)
    {
        if (ip.AddressFamily != AddressFamily.InterNetwork) return false;
        var bytes = ip.GetAddressBytes();
        return bytes[0] == 169 && bytes[1] == 254;
    }

    public static bool IsPrivate(IPAddress ip)
    {
        if (ip.AddressFamily != AddressFamily.InterNetwork) return false;
        return IsRadmin(ip) || IsRfc1918(ip);
    }

    private static void AddCandidate(
        IPAddress address,
        int port,
        List<string> results,
        HashSet<string> seen)
    {
        // Only IPv4 candidates are emitted. Loopback and 169.254.x.x are excluded even when an
        // adapter reports them.
        if (address.AddressFamily != AddressFamily.InterNetwork) return;
        if (IPAddress.IsLoopback(address)) return;
        if (IsLinkLocal(address)) return;

        string s = $"{address}:{port}";
        if (seen.Add(s))
        {
            results.Add(s);
        }
    }
}

/// <summary>
/// AllIps is host-only, share-ordered and free of duplicates. PreferredIp is its first entry, or
/// empty when there is none.
/// </summary>
public sealed record HostShareOffer(
    string PreferredIp,
    IReadOnlyList<string> AllIps,
    bool WarnLanWithoutRadmin);
