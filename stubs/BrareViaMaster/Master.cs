// Stand-in for the BrareVia Master and the BrareVia cloud (servers). Its state is a JSON data file,
// read on each request and written back on each change, so that calls can be raised or changed by
// editing the file while it runs. It answers "ALLM" on the multicast group and serves the HTTP API
// on port 80 of its address. Settings: BRAREVIA_MASTER_DATA (the data file), BRAREVIA_MASTER_ADDRESS.
using System.Collections.Specialized;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

namespace BrareViaMaster;

public static class Master
{
    const string MulticastAddress = "224.3.0.5"; // GlobalClass.multicastAddress
    const int MulticastPort = 22113;             // GlobalClass.multicastDataPort
    static readonly object fileLock = new();
    static string dataPath = "";

    public static void Main()
    {
        var address = Environment.GetEnvironmentVariable("BRAREVIA_MASTER_ADDRESS") ?? "127.0.0.1";
        Start(Environment.GetEnvironmentVariable("BRAREVIA_MASTER_DATA") ?? Path.Combine(AppContext.BaseDirectory, "data.json"), address);
        Console.WriteLine("BrareVia Master stand-in on " + address + ", data in " + dataPath);
        Thread.Sleep(Timeout.Infinite);
    }

    public static void Start(string path, string address)
    {
        dataPath = path;
        var http = new HttpListener();
        http.Prefixes.Add("http://" + address + ":80/");
        http.Start();
        var udp = new UdpClient();
        udp.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, true);
        udp.Client.Bind(new IPEndPoint(IPAddress.Any, MulticastPort));
        udp.JoinMulticastGroup(IPAddress.Parse(MulticastAddress));
        var reply = new UdpClient(new IPEndPoint(IPAddress.Parse(address), 0));
        Task.Run(async () =>
        {
            while (true)
            {
                var request = await udp.ReceiveAsync();
                if (!Encoding.UTF8.GetString(request.Buffer).StartsWith("ALLM"))
                    continue;
                JsonObject data;
                lock (fileLock)
                    data = Read();
                var answer = Encoding.UTF8.GetBytes(string.Join('\0', "MAST", address, data["masterName"], data["installationId"], data["logoutStaff"]));
                await reply.SendAsync(answer, answer.Length, new IPEndPoint(IPAddress.Parse(MulticastAddress), MulticastPort));
            }
        });
        Task.Run(async () =>
        {
            while (true)
                Serve(await http.GetContextAsync());
        });
    }

    static JsonObject Read() => JsonNode.Parse(File.ReadAllText(dataPath))!.AsObject();

    static void Serve(HttpListenerContext context)
    {
        byte[]? body = null;
        try
        {
            var path = context.Request.Url!.AbsolutePath.Substring(1).Split('/').Select(Uri.UnescapeDataString).ToArray();
            lock (fileLock)
            {
                var data = Read();
                var before = data.ToJsonString();
                if (path[0] == "photos" || path[0] == "floorPlan")
                {
                    var picture = path[0] == "photos"
                        ? Calls(data).Any(c => c["resId"]!.ToString() == path[1] && c["photo"]!.ToString() != "") ? "photo.png" : null
                        : Calls(data).Any(c => c["floorPlanId"]!.ToString() == path[1]) ? "floorplan.png" : null;
                    if (picture != null)
                        body = File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, picture));
                    context.Response.ContentType = "image/png";
                }
                else
                {
                    body = Encoding.UTF8.GetBytes(Answer(data, path, context.Request.QueryString).ToJsonString());
                    context.Response.ContentType = "application/json";
                }
                if (data.ToJsonString() != before)
                {
                    File.WriteAllText(dataPath + ".new", data.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
                    File.Move(dataPath + ".new", dataPath, true);
                }
            }
        }
        catch (Exception e)
        {
            Console.Error.WriteLine(context.Request.Url + ": " + e.Message);
        }
        context.Response.StatusCode = body == null ? 404 : 200;
        if (body != null)
            context.Response.OutputStream.Write(body);
        context.Response.Close();
    }

    static JsonNode Answer(JsonObject data, string[] path, NameValueCollection query)
    {
        var now = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        JsonNode? Staff(string id) => data["staff"]!.AsArray().FirstOrDefault(s => s!["id"]!.ToString() == id);
        JsonNode? Call(string id) => Calls(data).FirstOrDefault(c => (c["callType"]!.GetValue<int>() == 1 ? "i" : "s") + c["id"] == id);
        JsonNode[] OtherTokens(string? token) => data["tokens"]!.AsArray().Where(t => t!["token"]!.ToString() != token).Select(t => t!.DeepClone()).ToArray();
        switch (path[1])
        {
            case "staffLogin":
                var staff = data["staff"]!.AsArray().FirstOrDefault(s => path[2] != "" && s!["code"]!.ToString() == path[2]);
                if (staff == null)
                    return Reply("ERROR", "Invalid Staff Security Code");
                var login = Reply("OK", staff["id"]!.ToString());
                login["staffName"] = staff["name"]!.ToString();
                login["installationId"] = data["installationId"]!.ToString();
                return login;
            case "currentCalls":
                return new JsonArray(Calls(data).Select(c =>
                {
                    var call = c.DeepClone();
                    call["callResidents"] = data["callResidents"]!.DeepClone();
                    return call;
                }).ToArray());
            case "alerts":
                return data["alerts"]!.DeepClone();
            case "closeCall":
                var closed = Call(path[2]);
                if (closed == null)
                    return Reply("ERROR", "This call is no longer active");
                closed["closed"] = now;
                closed["closedBy"] = path[3];
                return Reply("OK", "");
            case "toneOff":
                if (Staff(path[2]) == null)
                    return Reply("ERROR", "Unknown staff member");
                foreach (var c in Calls(data).Where(c => c["silenced"]!.ToString() == ""))
                    c["silenced"] = now;
                return Reply("OK", "");
            case "illHandleThis":
                var handled = Call(path[3]);
                var by = Staff(path[4]);
                if (handled == null || by == null || handled["resId"]!.ToString() != path[2])
                    return Reply("ERROR", "This call is no longer active");
                if (handled["handled"]!.ToString() != "")
                    return Reply("ERROR", "This call is already being handled by " + handled["handledBy"]);
                handled["handled"] = now;
                handled["handledBy"] = by["name"]!.ToString();
                return Reply("OK", "");
            case "logEvent":
                data["events"]!.AsArray().Add(new JsonObject { ["type"] = path[2], ["data"] = path[3], ["callId"] = path[4], ["time"] = now });
                return Reply("OK", "");
            case "setAndroidRegId.php":
            case "setIOSToken.php":
                if (query["instId"] != data["installationId"]!.ToString())
                    return Reply("ERROR", "Unknown installation");
                var token = query["gcmId"] ?? query["token"];
                data["tokens"] = new JsonArray(OtherTokens(token)
                    .Append(new JsonObject { ["type"] = path[1] == "setIOSToken.php" ? "iOS" : "Android", ["token"] = token, ["instId"] = query["instId"], ["staffId"] = query["staffId"] })
                    .ToArray());
                return Reply("OK", "");
            case "logoutDo.php":
                data["tokens"] = new JsonArray(OtherTokens(query["removeGcmId"] ?? query["removeToken"]));
                return Reply("OK", "");
        }
        return Reply("ERROR", "Unknown request");
    }

    // The calls that have not been closed.
    static IEnumerable<JsonNode> Calls(JsonObject data) => data["calls"]!.AsArray().Where(c => c!["closed"] == null).Select(c => c!);

    static JsonObject Reply(string status, string message) => new() { ["status"] = status, ["message"] = message };
}
