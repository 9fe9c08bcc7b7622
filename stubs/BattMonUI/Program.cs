// Stand-in for the Bluetooth monitor tool: a process named BattMonUI that serves the battery
// levels of the devices in a devices file at http://127.0.0.1:<port>/devices (9876 by default).
// Usage: BattMonUI <devices file> [port]. The file is read again at each request, in the shape
// {"devices":[{"name":"Mouse","connected":true,"level":80,"icon":null}]}.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

string devicesFile = args[0];
int port = args.Length > 1 ? int.Parse(args[1]) : 9876;

var listener = new HttpListener();
listener.Prefixes.Add($"http://127.0.0.1:{port}/");
listener.Start();
Console.WriteLine($"BattMonUI: serving {devicesFile} at http://127.0.0.1:{port}/devices");

while (true)
{
    HttpListenerContext context = listener.GetContext();
    HttpListenerResponse response = context.Response;
    byte[] body = Array.Empty<byte>();
    if (context.Request.HttpMethod != "GET" || context.Request.Url.AbsolutePath != "/devices")
    {
        response.StatusCode = 404;
    }
    else
    {
        try
        {
            JsonArray devices = (JsonArray)JsonNode.Parse(File.ReadAllText(devicesFile))["devices"] ?? new JsonArray();
            var reply = new JsonObject
            {
                ["version"] = "1.0",
                ["devices"] = new JsonArray(devices.Select(d => (JsonNode)new JsonObject
                {
                    ["connected"] = (bool?)d["connected"] ?? false,
                    ["extra"] = (string)d["extra"],
                    ["icon"] = (string)d["icon"],
                    ["level"] = (int?)d["level"] ?? -1,
                    ["name"] = (string)d["name"] ?? "",
                    ["secs_since_update"] = 0,
                }).ToArray()),
            };
            body = Encoding.UTF8.GetBytes(reply.ToJsonString());
            response.ContentType = "application/json";
        }
        catch (Exception e) when (e is IOException || e is JsonException)
        {
            // A devices file that is missing or half written.
            response.StatusCode = 500;
        }
    }
    response.OutputStream.Write(body, 0, body.Length);
    response.Close();
}
