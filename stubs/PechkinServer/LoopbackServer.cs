// Stand-in for the Pechkin message server: home, receiving-init and long-poll receiving-poll over HTTP, a room store and HS256 JWTs.
using System.Buffers.Text;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json.Nodes;

namespace PechkinServer;

public sealed class LoopbackServer : IDisposable
{
    private readonly HttpListener _listener = new HttpListener();
    private readonly string _basePath;
    private readonly TimeSpan _pollWait;
    private readonly byte[] _secret = RandomNumberGenerator.GetBytes(32);
    private readonly Dictionary<string, List<string>> _rooms = new Dictionary<string, List<string>>();
    private TaskCompletionSource _published = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);

    /// <summary>Serves the client base URL given (e.g. http://localhost:5380/pechkin); a poll waits up to pollWait for messages.</summary>
    public LoopbackServer(string url, TimeSpan pollWait)
    {
        var uri = new Uri(url);
        _basePath = uri.AbsolutePath.TrimEnd('/');
        _pollWait = pollWait;
        _listener.Prefixes.Add(uri.GetLeftPart(UriPartial.Authority) + "/");
        _listener.Start();
        _ = AcceptAsync();
    }

    public void Dispose() => _listener.Close();

    /// <summary>Appends a JSON value to the room and returns its offset (the first is 1).</summary>
    public ulong Publish(string roomId, string json)
    {
        lock (_rooms)
        {
            if (!_rooms.TryGetValue(roomId, out var messages))
                _rooms[roomId] = messages = new List<string>();
            messages.Add(json);
            _published.TrySetResult();
            _published = new TaskCompletionSource(TaskCreationOptions.RunContinuationsAsynchronously);
            return (ulong)messages.Count;
        }
    }

    public string IssueJwt(TimeSpan lifetime)
    {
        var head = Base64Url.EncodeToString("{\"alg\":\"HS256\",\"typ\":\"JWT\"}"u8);
        var body = Base64Url.EncodeToString(Encoding.UTF8.GetBytes($"{{\"exp\":{DateTimeOffset.UtcNow.Add(lifetime).ToUnixTimeSeconds()}}}"));
        return $"{head}.{body}.{Sign(head + "." + body)}";
    }

    private string Sign(string data) => Base64Url.EncodeToString(HMACSHA256.HashData(_secret, Encoding.UTF8.GetBytes(data)));

    private bool IsValid(string authorization)
    {
        var parts = authorization != null && authorization.StartsWith("Bearer ") ? authorization.Substring(7).Split('.') : [];
        if (parts.Length != 3 || Sign(parts[0] + "." + parts[1]) != parts[2])
            return false;
        var exp = JsonNode.Parse(Base64Url.DecodeFromChars(parts[1]))!["exp"]!.GetValue<long>();
        return DateTimeOffset.UtcNow.ToUnixTimeSeconds() < exp;
    }

    private async Task AcceptAsync()
    {
        while (true)
        {
            HttpListenerContext context;
            try { context = await _listener.GetContextAsync(); }
            catch (Exception) { return; }
            _ = HandleAsync(context);
        }
    }

    private async Task HandleAsync(HttpListenerContext context)
    {
        var response = context.Response;
        try
        {
            var path = context.Request.Url!.AbsolutePath.TrimEnd('/');
            var action = path == _basePath ? "home" : path == _basePath + "/receiving/init" ? "init" : path == _basePath + "/receiving/poll" ? "poll" : null;
            if (action == null || context.Request.HttpMethod != "POST")
                response.StatusCode = action == null ? 404 : 405;
            else if (!IsValid(context.Request.Headers["Authorization"]))
                response.StatusCode = 401;
            else
            {
                using var reader = new StreamReader(context.Request.InputStream);
                var request = JsonNode.Parse(await reader.ReadToEndAsync())!;
                var answer = action == "home" ? Home() : action == "init" ? Init(request) : await PollAsync(request);
                response.ContentType = "application/json";
                await response.OutputStream.WriteAsync(Encoding.UTF8.GetBytes(answer.ToJsonString()));
            }
        }
        catch (Exception)
        {
            response.StatusCode = 400;
        }
        try { response.Close(); } catch (Exception) { }
    }

    private static JsonObject Action(string name, string relativeUrl, uint timeout)
        => new JsonObject { ["name"] = name, ["relativeUrl"] = relativeUrl, ["timeout"] = timeout };

    private uint PollTimeout => (uint)_pollWait.TotalSeconds + 30;

    private JsonNode Home() => new JsonObject
    {
        ["configuration"] = new JsonObject { ["actions"] = new JsonArray(Action("receiving-init", "/receiving/init", 30)) }
    };

    private JsonNode Init(JsonNode request)
    {
        var rooms = request["rooms"]!.AsArray().Select(room => (JsonNode)new JsonObject
        {
            ["roomId"] = room!["roomId"]!.GetValue<string>(),
            ["startingAtOffset"] = room["latestKnownOffset"]?.GetValue<ulong>() ?? 0
        });
        return new JsonObject
        {
            ["polls"] = new JsonArray(new JsonObject { ["action"] = Action("receiving-poll", "/receiving/poll", PollTimeout), ["rooms"] = new JsonArray(rooms.ToArray()) })
        };
    }

    /// <summary>Long poll: answers as soon as any asked room has messages after its offset, or empty once the wait is over.</summary>
    private async Task<JsonNode> PollAsync(JsonNode request)
    {
        var asked = request["rooms"]!.AsArray().Select(room => (Id: room!["roomId"]!.GetValue<string>(), Offset: room["offset"]!.GetValue<ulong>())).ToList();
        var until = DateTime.UtcNow + _pollWait;
        while (true)
        {
            Task published;
            var rooms = new JsonArray();
            lock (_rooms)
            {
                published = _published.Task;
                foreach (var (id, offset) in asked)
                {
                    var stored = _rooms.TryGetValue(id, out var list) ? list : new List<string>();
                    var messages = stored.Select((json, i) => (Offset: (ulong)i + 1, Json: json)).Where(m => m.Offset > offset)
                        .Select(m => (JsonNode)new JsonObject { ["offset"] = m.Offset, ["value"] = JsonNode.Parse(m.Json) });
                    rooms.Add(new JsonObject { ["roomId"] = id, ["messages"] = new JsonArray(messages.ToArray()) });
                }
            }
            var remaining = until - DateTime.UtcNow;
            if (rooms.Any(room => room!["messages"]!.AsArray().Count > 0) || remaining <= TimeSpan.Zero)
                return new JsonObject { ["rooms"] = rooms };
            await Task.WhenAny(published, Task.Delay(remaining));
        }
    }
}
