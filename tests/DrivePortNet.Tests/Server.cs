using System;
using System.IO;
using System.Linq;
using System.Net.WebSockets;
using System.Text;
using System.Threading;
using System.Threading.Channels;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Mvc.Testing;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

// One serial line and one stand-in serve the whole run, so the tests take turns.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DrivePortNet.Tests
{
    /// <summary>
    /// The server as Program builds it, in this process, with its project files in a HOME of its
    /// own. Runs and tests go through stubs/with-widget.sh, so the worker drives the stand-in.
    /// </summary>
    public sealed class Server : IDisposable
    {
        public const string NoneGroup = "00000000-0000-0000-0000-000000000000";

        private readonly WebApplicationFactory<Program> _factory;
        public string Home { get; }

        public Server() : this(null) { }

        /// <summary>A server on the project files a former one left in home.</summary>
        public static Server At(string home) => new Server(home);

        private Server(string home)
        {
            Home = home ?? Directory.CreateTempSubdirectory("driveportnet-home").FullName;
            Environment.SetEnvironmentVariable("HOME", Home);
            _factory = new WebApplicationFactory<Program>();
            _factory.StartServer();
        }

        public System.Net.Http.HttpClient Http() => _factory.CreateClient();

        public IServiceProvider Services => _factory.Services;

        public async Task<Client> Connect()
        {
            var socket = await _factory.Server.CreateWebSocketClient()
                .ConnectAsync(new Uri(_factory.Server.BaseAddress, "ws"), CancellationToken.None);
            return new Client(socket);
        }

        /// <summary>A client that holds master access, after the welcome and the master answer.</summary>
        public async Task<Client> ConnectAsMaster()
        {
            var client = await Connect();
            await client.Send("masterAccess", new { type = "request", pin = "1234" });
            await client.Receive(m => m["masterAnswer"]?.Value<bool>("isMaster") == true);
            return client;
        }

        public void Dispose() => _factory.Dispose();
    }

    /// <summary>One WebSocket connection; messages are read in the order they come.</summary>
    public sealed class Client : IDisposable
    {
        private readonly WebSocket _socket;
        private readonly Channel<JObject> _received = Channel.CreateUnbounded<JObject>();
        private readonly Task _receiving;

        public Client(WebSocket socket)
        {
            _socket = socket;
            _receiving = Task.Run(ReceiveLoop);
        }

        private async Task ReceiveLoop()
        {
            var buffer = new byte[1 << 20];
            try
            {
                while (_socket.State is WebSocketState.Open or WebSocketState.CloseSent)
                {
                    int count = 0;
                    WebSocketReceiveResult result;
                    do
                    {
                        result = await _socket.ReceiveAsync(new ArraySegment<byte>(buffer, count, buffer.Length - count), CancellationToken.None);
                        count += result.Count;
                    } while (!result.EndOfMessage);
                    if (result.MessageType == WebSocketMessageType.Close) break;
                    var token = JToken.Parse(Encoding.UTF8.GetString(buffer, 0, count));
                    await _received.Writer.WriteAsync(token as JObject ?? new JObject { ["list"] = token });
                }
            }
            catch (Exception) { }
            _received.Writer.TryComplete();
        }

        public Task Send(string topic, object content) => SendRaw(JsonConvert.SerializeObject(new JObject { [topic] = JObject.FromObject(content) }));

        public Task SendRaw(string text) =>
            _socket.SendAsync(Encoding.UTF8.GetBytes(text), WebSocketMessageType.Text, true, CancellationToken.None);

        /// <summary>The next message that matches; those before it are passed over.</summary>
        public async Task<JObject> Receive(Func<JObject, bool> match, int seconds = 10)
        {
            using var timeout = new CancellationTokenSource(TimeSpan.FromSeconds(seconds));
            while (true)
            {
                var message = await _received.Reader.ReadAsync(timeout.Token);
                if (match(message)) return message;
            }
        }

        public Task<JObject> Receive(string key, int seconds = 10) => Receive(m => m[key] != null, seconds);

        /// <summary>Asks for full data until a snapshot satisfies the condition.</summary>
        public async Task<JObject> WaitForSnapshot(Func<JObject, bool> condition, int seconds = 15)
        {
            var end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                await Send("requestFullData", new { });
                var snapshot = await Receive("systemState");
                if (condition(snapshot)) return snapshot;
                if (DateTime.Now > end) throw new TimeoutException("Snapshot condition not met: " + snapshot);
                await Task.Delay(200);
            }
        }

        /// <summary>Closes and waits for the server's close, so it has let go of the connection.</summary>
        public void Dispose()
        {
            if (_socket.State == WebSocketState.Open)
            {
                _socket.CloseOutputAsync(WebSocketCloseStatus.NormalClosure, "done", CancellationToken.None).Wait(2000);
            }
            _receiving.Wait(2000);
        }
    }
}
