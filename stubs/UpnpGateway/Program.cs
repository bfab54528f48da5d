// Stand-in for a UPnP internet gateway (the router is a device and is not rebuilt): answers an SSDP
// M-SEARCH on a loopback UDP port, serves a device description with one WANIPConnection service, and
// answers GetExternalIPAddress and AddPortMapping on its control URL.
// Usage: UpnpGateway <external-ipv4> <ssdp-port> <http-port>
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml.Linq;

// Imitates a UPnP internet gateway on loopback. A background UDP loop answers SSDP searches with
// the description URL, and the HTTP loop serves that description and handles two SOAP actions on
// the control path. Port mappings are kept only in memory.
const string ServiceType = "urn:schemas-upnp-org:service:WANIPConnection:1";
const string ControlPath = "/ctl/IPConn";

if (args.Length < 3 || !IPAddress.TryParse(args[0], out var externalAddress)
    || !int.TryParse(args[1], out var ssdpPort) || !int.TryParse(args[2], out var httpPort))
{
    Console.Error.WriteLine("usage: UpnpGateway <external-ipv4> <ssdp-port> <http-port>");
    return 2;
}

var location = $"http://127.0.0.1:{httpPort}/rootDesc.xml";
// (external port, protocol) -> internal client:port
var mappings = new Dictionary<(int Port, string Protocol), string>();

var http = new HttpListener();
http.Prefixes.Add($"http://127.0.0.1:{httpPort}/");
http.Start();
using var udp = new UdpClient(new IPEndPoint(IPAddress.Loopback, ssdpPort));
_ = Task.Run(AnswerSearchesAsync);
// Printed once both ports listen.
Console.WriteLine($"UPnP gateway stand-in: SSDP 127.0.0.1:{ssdpPort}, HTTP 127.0.0.1:{httpPort}, external {externalAddress}");

while (true)
{
    var context = await http.GetContextAsync();
    try
    {
        Serve(context);
    }
    catch (Exception ex)
    {
        Console.Error.WriteLine("request failed: " + ex.Message);
        context.Response.Abort();
    }
}

async Task AnswerSearchesAsync()
{
    while (true)
    {
        var request = await udp.ReceiveAsync();
        var text = Encoding.ASCII.GetString(request.Buffer);
        // Any M-SEARCH gets the same reply whatever its ST header asks for, unlike a real gateway,
        // which answers only the search targets it matches.
        if (!text.StartsWith("M-SEARCH", StringComparison.OrdinalIgnoreCase))
            continue;
        var reply = Encoding.ASCII.GetBytes(
            "HTTP/1.1 200 OK\r\n" +
            "CACHE-CONTROL: max-age=120\r\n" +
            "ST: urn:schemas-upnp-org:device:InternetGatewayDevice:1\r\n" +
            "USN: uuid:00000000-0000-0000-0000-000000000001::urn:schemas-upnp-org:device:InternetGatewayDevice:1\r\n" +
            $"LOCATION: {location}\r\n\r\n");
        await udp.SendAsync(reply, request.RemoteEndPoint);
    }
}

void Serve(HttpListenerContext context)
{
    var path = context.Request.Url?.AbsolutePath ?? "";
    if (context.Request.HttpMethod == "GET" && path == "/rootDesc.xml")
    {
        Reply(context, 200,
            "<?xml version=\"1.0\"?><root xmlns=\"urn:schemas-upnp-org:device-1-0\"><device>" +
            "<deviceType>urn:schemas-upnp-org:device:InternetGatewayDevice:1</deviceType><friendlyName>Gateway stand-in</friendlyName>" +
            $"<serviceList><service><serviceType>{ServiceType}</serviceType><serviceId>urn:upnp-org:serviceId:WANIPConn1</serviceId>" +
            $"<controlURL>{ControlPath}</controlURL></service></serviceList></device></root>");
        return;
    }

    if (context.Request.HttpMethod != "POST" || path != ControlPath)
    {
        Reply(context, 404, "");
        return;
    }

    using var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8);
    var body = XDocument.Parse(reader.ReadToEnd());
    string Arg(string name) => body.Descendants().FirstOrDefault(e => e.Name.LocalName == name)?.Value.Trim() ?? "";
    var action = context.Request.Headers["SOAPACTION"]?.Trim('"') ?? "";

    if (action.EndsWith("#GetExternalIPAddress", StringComparison.Ordinal))
    {
        Reply(context, 200, Envelope($"<u:GetExternalIPAddressResponse xmlns:u=\"{ServiceType}\"><NewExternalIPAddress>{externalAddress}</NewExternalIPAddress></u:GetExternalIPAddressResponse>"));
        return;
    }

    if (action.EndsWith("#AddPortMapping", StringComparison.Ordinal))
    {
        // Only the two ports, the protocol and the internal client are read. NewRemoteHost,
        // NewEnabled and NewLeaseDuration are ignored, so a mapping here never lapses or gets
        // disabled as it can on a real gateway.
        if (!int.TryParse(Arg("NewExternalPort"), out var port) || !int.TryParse(Arg("NewInternalPort"), out var internalPort))
        {
            Fault(context, 402, "Invalid Args");
            return;
        }

        var key = (port, Arg("NewProtocol").ToUpperInvariant());
        var client = $"{Arg("NewInternalClient")}:{internalPort}";
        if (mappings.TryGetValue(key, out var existing) && existing != client)
        {
            Console.WriteLine($"refused {key.Item2} {port} -> {client}: mapped to {existing}");
            Fault(context, 718, "ConflictInMappingEntry");
            return;
        }

        mappings[key] = client;
        Console.WriteLine("mappings:");
        foreach (var (k, v) in mappings)
            Console.WriteLine($"  {k.Protocol} {k.Port} -> {v}");
        Reply(context, 200, Envelope($"<u:AddPortMappingResponse xmlns:u=\"{ServiceType}\"/>"));
        return;
    }

    Fault(context, 401, "Invalid Action");
}

static string Envelope(string inner) =>
    "<?xml version=\"1.0\"?><s:Envelope xmlns:s=\"http://schemas.xmlsoap.org/soap/envelope/\" s:encodingStyle=\"http://schemas.xmlsoap.org/soap/encoding/\">" +
    $"<s:Body>{inner}</s:Body></s:Envelope>";

static void Fault(HttpListenerContext context, int code, string description) =>
    Reply(context, 500, Envelope(
        "<s:Fault><faultcode>s:Client</faultcode><faultstring>UPnPError</faultstring><detail>" +
        $"<UPnPError xmlns=\"urn:schemas-upnp-org:control-1-0\"><errorCode>{code}</errorCode><errorDescription>{description}</errorDescription></UPnPError>" +
        "</detail></s:Fault>"));

static void Reply(HttpListenerContext context, int status, string text)
{
    var bytes = Encoding.UTF8.GetBytes(text);
    context.Response.StatusCode = status;
    context.Response.ContentType = "text/xml; charset=\"utf-8\"";
    context.Response.ContentLength64 = bytes.Length;
    context.Response.OutputStream.Write(bytes);
    context.Response.Close();
}
