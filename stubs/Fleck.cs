// Stand-in for the Fleck WebSocket server, which no registry here serves, on HttpListener.
using System;
using System.Net;
using System.Net.WebSockets;
using System.Text;
using System.Threading.Tasks;

namespace Fleck;

public interface IWebSocketConnection
{
    Action OnOpen { get; set; }
    Action OnClose { get; set; }
    Action<string> OnMessage { get; set; }
    void Send(string message);
}

public class WebSocketServer(string location)
{
    public void Start(Action<IWebSocketConnection> config)
    {
        var listener = new HttpListener();
        // Uses only the port of location, on all hosts, while Fleck binds the address given in
        // location.
        listener.Prefixes.Add($"http://*:{new Uri(location).Port}/");
        listener.Start();
        Task.Run(async () =>
        {
            while(true)
            {
                var connection = new WebSocketConnection(await listener.GetContextAsync());
                config(connection);
                _ = connection.Run();
            }
        });
    }
}

class WebSocketConnection(HttpListenerContext context) : IWebSocketConnection
{
    public Action OnOpen { get; set; }
    public Action OnClose { get; set; }
    public Action<string> OnMessage { get; set; }
    WebSocket socket;

    public async Task Run()
    {
        try
        {
            socket = (await context.AcceptWebSocketAsync(null)).WebSocket;
            OnOpen();
            var buffer = new byte[4096];
            WebSocketReceiveResult result;
            while((result = await socket.ReceiveAsync(buffer, default)).MessageType != WebSocketMessageType.Close)
            {
                // Each receive of up to 4096 bytes is passed on as one message, while Fleck joins
                // fragments into whole messages.
                OnMessage(Encoding.UTF8.GetString(buffer, 0, result.Count));
            }
        }
        catch(Exception e)
        {
            Console.WriteLine(e.Message);
        }
        context.Response.Abort();
        OnClose();
    }

    // One send at a time, from any thread; a failed one is dropped.
    public void Send(string message)
    {
        lock(this)
        {
            socket.SendAsync(Encoding.UTF8.GetBytes(message), WebSocketMessageType.Text, true, default)
                .ContinueWith(send => send.Exception).Wait();
        }
    }
}
