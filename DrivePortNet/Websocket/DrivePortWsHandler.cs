/*
 * Serves the /ws endpoint on top of the WebSocketHandler base. Each incoming message is a JSON
 * object whose top-level property names pick event handlers from the resolver, and each property's
 * value is passed to the handler it names. A new connection runs the "welcome" handler with no
 * content. The class also serializes objects with Newtonsoft and sends them to one connection by
 * id, including warning hints such as the access-denied prompt.
 */
namespace DrivePortNet.Websocket
{
    using System;
    using System.Linq;
    using System.Net.WebSockets;
    using System.Text;
    using System.Threading.Tasks;
    using DrivePortNetModel;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;

    public class DrivePortWsHandler : WebSocketHandler
    {
        private readonly IWebSocketEventHandlerResolver _webSocketEventHandlerResolver;

        public DrivePortWsHandler(IWebSocketEventHandlerResolver webSocketEventHandlerResolver, ConnectionManager webSocketConnectionManager) : base(webSocketConnectionManager)
        {
            _webSocketEventHandlerResolver = webSocketEventHandlerResolver;
        }

        public async override Task OnConnected(WebSocket socket)
        {
            await base.OnConnected(socket);

            var socketId = WebSocketConnectionManager.GetId(socket);

            // The welcome handler gets null content and this handler instance, so it can reply
            // through it.
            var welcomeWebSocketHandler = _webSocketEventHandlerResolver.GetWebSocketEventHandlerByName("welcome");
            await welcomeWebSocketHandler.HandleEvent(null, socketId, this);
        }


        public async override Task ReceiveAsync(WebSocket socket, WebSocketReceiveResult result, byte[] buffer)
        {
            var socketId = WebSocketConnectionManager.GetId(socket);
            // Only the result.Count bytes filled by this receive are decoded as UTF-8.
            // JObject.Parse throws when the text is not a JSON object.
            var message = JObject.Parse(Encoding.UTF8.GetString(buffer, 0, result.Count));

            // For {"a":{...},"b":{...}} handler a runs and is awaited before handler b, in
            // property order.
            foreach (var topic in message.Properties().Select(p => p.Name).ToList())
            {
                var webSocketEventHandler = _webSocketEventHandlerResolver.GetWebSocketEventHandlerByName(topic);
                // The cast throws InvalidCastException when a topic's value is not a JSON object,
                // for example a number or string.
                var messageContent = (JObject)message.GetValue(topic);

                await webSocketEventHandler.HandleEvent(messageContent, socketId, this);
            }
        }

        public async Task SendHint(
            String socketId,
            String title,
            String message,
            String type,
            String action = "")
        {
            // Produces {"hint":{"title":...,"message":...,"type":...,"action":...}}, where action
            // defaults to an empty string.
            var data = JsonConvert.SerializeObject(new
            {
                hint = new
                {
                    title = title,
                    message = message,
                    type = type,
                    action = action
                }
            });

            // The id is turned into its socket, then the base class's socket overload sends the
            // text.
            await SendMessageAsync(WebSocketConnectionManager.GetSocketById(socketId), data);
        }

        public async Task SendAccessDeniedHint(String socketId)
        {
            await SendHint(socketId,
                "Access denied",
                "Master access was not aquired yet. Please request master access first!",
                "warning",
                "Enter PIN");
        }

        public async Task SendMessageAsync(String socketId, dynamic data)
        {
            // data is serialized here, so callers such as the periodic provider pass plain objects
            // rather than JSON text.
            String jsonData = JsonConvert.SerializeObject(data);
            await SendMessageAsync(WebSocketConnectionManager.GetSocketById(socketId), jsonData);
        }
    }
}
