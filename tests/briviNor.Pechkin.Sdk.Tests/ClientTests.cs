using System.Net;
using System.Net.Sockets;
using briviNor.Pechkin.Sdk;
using briviNor.Pechkin.Sdk.Exceptions;
using PechkinServer;

namespace briviNor.Pechkin.Sdk.Tests;

public class ClientTests : IDisposable
{
    private static readonly RoomId Room = new RoomId("room-1");
    private readonly string _url;
    private readonly LoopbackServer _server;

    public ClientTests()
    {
        // Binding port 0 lets the OS pick a free port. Stopping the probe frees it for the server,
        // though another process could take it in between.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _url = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/pechkin";
        probe.Stop();
        _server = new LoopbackServer(_url, TimeSpan.FromSeconds(2));
    }

    public void Dispose() => _server.Dispose();

    private Client NewClient(Func<IJwtProviderContext, CancellationToken, Task<string>> jwt, string url = null)
        => new Client.Builder().WithUrl(url ?? _url).WithCompanyId("lab").WithJwtProvider(jwt).WithHostApp("tests", "1").Build();

    private Client NewClient() => NewClient((ctx, ct) => Task.FromResult(_server.IssueJwt(TimeSpan.FromMinutes(1))));

    /// <summary>Consumes until the message at stopOffset, recording "offset:value".</summary>
    private static async Task<(ConsumeResult Result, List<string> Seen)> ConsumeAsync(Client client, ulong stopOffset, ulong? latestKnownOffset = null,
        Action<IConsumeContext> onMessage = null)
    {
        var seen = new List<string>();
        // Safety net: if the stop offset never arrives, the consume ends after 20 s and the test
        // fails on its assertions instead of hanging.
        using var stop = new CancellationTokenSource(TimeSpan.FromSeconds(20));
        var result = await client.ConsumeAsync(new ConsumeArgs.Builder().WithRoomId(Room).WithLatestKnownOffset(latestKnownOffset)
            .WithConsume((ctx, ct) =>
            {
                seen.Add($"{ctx.Offset}:{ctx.Message.Value}");
                onMessage?.Invoke(ctx);
                // Cancelling is the normal way out of the loop. The tests expect this to end with
                // a null Exception in the result, not with a thrown cancellation.
                if (ctx.Offset == stopOffset)
                    stop.Cancel();
                return Task.CompletedTask;
            }).Build(), stop.Token);
        return (result, seen);
    }

    [Fact]
    public async Task Consume_GetsMessagesAfterKnownOffsetInOrder_IncludingOnesPublishedWhilePolling()
    {
        foreach (var json in new[] { "\"a\"", "\"b\"", "{\"c\":3}" })
            _server.Publish((string)Room, json);
        using var client = NewClient();

        // Known offset 1 means delivery starts at offset 2. "d" is published 300 ms after offset 3
        // is handled, so it can only arrive through a later poll.
        var (result, seen) = await ConsumeAsync(client, 4, latestKnownOffset: 1,
            onMessage: ctx => { if (ctx.Offset == 3) _ = Task.Delay(300).ContinueWith(_ => _server.Publish((string)Room, "\"d\"")); });

        Assert.Null(result.Exception);
        Assert.Equal(new[] { "2:\"b\"", "3:{\"c\":3}", "4:\"d\"" }, seen);
        Assert.Equal(4UL, result.LatestConsumedOffset);
    }

    [Fact]
    public async Task Consume_ExpiredJwt_GetsRefreshedOnceWithTheRejectedTokenAsKnown()
    {
        _server.Publish((string)Room, "\"a\"");
        var contexts = new List<(bool HasKnown, string Known)>();
        // A negative lifetime gives a token that is already expired.
        var expired = _server.IssueJwt(TimeSpan.FromMinutes(-1));
        using var client = NewClient((ctx, ct) =>
        {
            contexts.Add((ctx.HasKnownJwt, ctx.KnownJwt));
            // The first call has no known token and hands out the expired one. The refresh after
            // rejection must carry that token as known.
            return Task.FromResult(ctx.HasKnownJwt ? _server.IssueJwt(TimeSpan.FromMinutes(1)) : expired);
        });

        var (result, seen) = await ConsumeAsync(client, 1);

        Assert.Null(result.Exception);
        Assert.Equal(new[] { "1:\"a\"" }, seen);
        // Exactly two provider calls: the initial one and a single refresh.
        Assert.Equal(new[] { (false, (string)null), (true, expired) }, contexts);
    }

    [Fact]
    public async Task Consume_Failures_ComeBackInTheResult()
    {
        using (var wrongPath = NewClient((ctx, ct) => Task.FromResult(_server.IssueJwt(TimeSpan.FromMinutes(1))), _url + "/missing"))
        {
            var (result, seen) = await ConsumeAsync(wrongPath, 1);
            Assert.IsType<ConfigurationException>(result.Exception);
            Assert.Null(result.LatestConsumedOffset);
        }

        _server.Publish((string)Room, "1");
        _server.Publish((string)Room, "2");
        using var client = NewClient();
        // Offset 1 is handled and offset 2 throws, so the last consumed offset stays at 1. The
        // handler's exception comes back wrapped, with the same message.
        var (failed, _) = await ConsumeAsync(client, 2, onMessage: ctx => { if (ctx.Offset == 2) throw new InvalidOperationException("handler broke"); });
        Assert.Equal("handler broke", failed.Exception.Message);
        Assert.IsType<InvalidOperationException>(failed.Exception.InnerException);
        Assert.Equal(1UL, failed.LatestConsumedOffset);
    }

    [Fact]
    public async Task Build_And_Consume_RejectMissingSettingsAndUseAfterDispose()
    {
        // No company id is set.
        Assert.Throws<InvalidOperationException>(() => new Client.Builder().WithUrl(_url).Build());
        // A relative URL is rejected at build time.
        Assert.Throws<InvalidOperationException>(() => new Client.Builder().WithCompanyId("lab").WithUrl(new Uri("pechkin", UriKind.Relative)).Build());
        var client = NewClient();
        client.Dispose();
        await Assert.ThrowsAsync<ObjectDisposedException>(() => client.ConsumeAsync(new ConsumeArgs.Builder().WithRoomId(Room).WithConsume((c, t) => Task.CompletedTask).Build(), CancellationToken.None));
    }
}
