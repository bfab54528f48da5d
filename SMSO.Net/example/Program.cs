// A caller of SMSO.Net: looks up the game profile of a boot game id, orders host candidates and,
// given a STUN server, asks it for this machine's public endpoint.
// Usage: Example <boot-game-id> [host:port ...] [--stun host:port]
using SMSO.Net;

if (args.Length == 0)
{
    Console.Error.WriteLine("usage: Example <boot-game-id> [host:port ...] [--stun host:port]");
    return 2;
}

var profile = GameCompatRegistry.FindByBootGameId(args[0]);
Console.WriteLine(profile is null
    ? $"No profile boots as {args[0]}."
    : $"Profile: {profile.DisplayName} ({profile.ShortName}), up to {profile.MaxShineCount} shines, bridge {profile.CollectibleBridgeFlagMask}");

var candidates = new List<string>();
string? stun = null;
for (var i = 1; i < args.Length; i++)
{
    if (args[i] == "--stun" && i + 1 < args.Length)
        stun = args[++i];
    else
        candidates.Add(args[i]);
}

Console.WriteLine("Connect order: " + string.Join(", ", ConnectCandidate.OrderForConnect(candidates)));
var offer = ConnectCandidate.BuildShareOffer(candidates);
Console.WriteLine($"Share: {offer.PreferredIp} (all: {string.Join(", ", offer.AllIps)})" +
                  (offer.WarnLanWithoutRadmin ? " - LAN address only, friends outside this network cannot reach it" : ""));

if (stun is not null && ConnectCandidate.TryParse(stun, out var stunHost, out var stunPort))
{
    var mapped = await StunClient.QueryPublicEndPointAsync(stunHost, stunPort);
    Console.WriteLine("STUN says: " + (mapped?.ToString() ?? "no answer"));
}

return 0;
