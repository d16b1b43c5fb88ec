// Starts the loopback Pechkin server stand-in, publishes three messages to a room and consumes them with the SDK client.
using briviNor.Pechkin.Sdk;
using PechkinServer;

var url = args.Length > 0 ? args[0] : "http://localhost:5380/pechkin";
var room = new RoomId("lab-orders");

// Started and filled before the client is built, so all three messages are waiting when consuming
// begins.
using var server = new LoopbackServer(url, TimeSpan.FromSeconds(5));
ulong last = 0;
foreach (var json in new[] { "{\"case\":\"A-1\",\"tooth\":11}", "{\"case\":\"A-2\",\"tooth\":21}", "{\"case\":\"A-3\",\"tooth\":36}" })
    last = server.Publish((string)room, json);

using var client = new Client.Builder()
    .WithUrl(url)
    .WithCompanyId("example-lab")
    .WithJwtProvider(ct => Task.FromResult(server.IssueJwt(TimeSpan.FromMinutes(5))))
    .WithHostApp("PechkinConsume", "1.0")
    .Build();

// Ends consuming after 30 seconds even if the last offset never arrives.
using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(30));
var result = await client.ConsumeAsync(new ConsumeArgs.Builder()
    .WithRoomId(room)
    .WithConsume((ctx, ct) =>
    {
        Console.WriteLine($"{ctx.Offset}: {ctx.Message.Value}");
        if (ctx.Offset == last)
            stop.Cancel();
        return Task.CompletedTask;
    })
    .Build(), stop.Token);

Console.WriteLine(result.Exception == null ? $"last offset: {result.LatestConsumedOffset}" : $"failed: {result.Exception.Message}");
