/*
 * Starts the built server as a child process, connects WebSocket clients on port 8081 and compares
 * the JSON they receive with fixed strings. xUnit makes a new instance for each test, so each test
 * gets its own process, which Dispose kills.
 */
using System.Diagnostics;
using System.Net.WebSockets;
using System.Text;
using Xunit;

public class ServerTests : IDisposable
{
    /// <summary>
    /// Paths is the shared prefix: Whole adds the scenes property and the render target, while
    /// Found closes the JSON right after textures.
    /// </summary>
    const string Paths = """{"Action":"data","Data":{"Name":"Demo","Targets":[{"Name":"paths","Properties":[{"Key":"textures","Value":"p:\\Demo\\Tex"}""";
    const string Whole = Paths + """,{"Key":"scenes","Value":"p:\\Demo\\Scenes"}]},{"Name":"render","Properties":[{"Key":"width","Value":"1920"}]}]}}""";
    const string Found = Paths + "]}]}}";
    Process program = Process.Start(new ProcessStartInfo("dotnet", "ServerTest.dll") { RedirectStandardInput = true });
    byte[] buffer = new byte[4096];

    public void Dispose()
    {
        program.Kill();
        program.WaitForExit();
    }

    async Task<ClientWebSocket> Connect()
    {
        // Retries every 100 ms while the server starts; after 300 retries, about 30 seconds, the
        // next failure escapes.
        for(int i = 0; ; i++)
        {
            var client = new ClientWebSocket();
            try
            {
                await client.ConnectAsync(new Uri("ws://localhost:8081"), default);
                // Every new connection must first receive the whole project.
                Assert.Equal(Whole, await Receive(client));
                return client;
            }
            catch(WebSocketException) when(i < 300)
            {
                await Task.Delay(100);
            }
        }
    }

    /// <summary>
    /// All reads share one 4096-byte buffer and give up after 10 seconds.
    /// </summary>
    async Task<string> Receive(ClientWebSocket client) =>
        Encoding.UTF8.GetString(buffer, 0, (await client.ReceiveAsync(buffer, new CancellationTokenSource(10000).Token)).Count);

    Task Send(ClientWebSocket client, string message) =>
        client.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, default);

    [Fact]
    public Task ConnectingClientGetsWholeProject() => Connect();

    [Fact]
    public async Task SearchSendsEveryOpenClientTheFilteredProject()
    {
        var a = await Connect();
        var b = await Connect();
        var third = await Connect();
        // Neither message may produce a reply, since the next message third receives must be
        // Found.
        await Send(third, "hello");
        await Send(third, "search");
        // The needle matches the textures value only if case is ignored, and every open client,
        // not just the sender, must get the result.
        await Send(a, @"search:P:\DEMO\te");
        Assert.Equal(Found, await Receive(a));
        Assert.Equal(Found, await Receive(b));
        Assert.Equal(Found, await Receive(third));
    }

    [Fact]
    public async Task ConsoleLineEndsProgram()
    {
        await Connect();
        program.StandardInput.WriteLine();
        Assert.True(program.WaitForExit(10000));
    }
}
