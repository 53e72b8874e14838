namespace DrivePortNet.Websocket
{
    using System;
    using System.Net.WebSockets;
    using System.Text;
    using System.Threading;
    using System.Threading.Tasks;
    /// <summary>
    /// Base of the WebSocket endpoint: keeps the connections in the ConnectionManager and sends
    /// text messages to one or all of them. Subclasses handle what is received.
    /// </summary>
    public abstract class WebSocketHandler
    {
        protected ConnectionManager WebSocketConnectionManager { get; }

        /// <summary>
        /// A WebSocket allows one send at a time, and answers, hints and the periodic snapshot are
        /// sent from different threads, so every send waits here.
        /// </summary>
        private readonly SemaphoreSlim _sendLock = new SemaphoreSlim(1, 1);

        public WebSocketHandler(ConnectionManager webSocketConnectionManager)
        {
            WebSocketConnectionManager = webSocketConnectionManager;
        }

        public virtual async Task OnConnected(WebSocket socket)
        {
            await WebSocketConnectionManager.AddSocket(socket);
        }

        /// <summary>
        /// Removing the socket releases master access if this connection held it.
        /// </summary>
        public virtual async Task OnDisconnected(WebSocket socket)
        {
            await WebSocketConnectionManager.RemoveSocket(WebSocketConnectionManager.GetId(socket));
        }

        /// <summary>
        /// A socket that is gone (null) or no longer open is skipped without error.
        /// </summary>
        public async Task SendMessageAsync(WebSocket socket, String message)
        {
            if (socket == null || socket.State != WebSocketState.Open)
            {
                return;
            }

            var bytes = Encoding.UTF8.GetBytes(message);
            await _sendLock.WaitAsync();
            try
            {
                await socket.SendAsync(new ArraySegment<byte>(bytes), WebSocketMessageType.Text, true, CancellationToken.None);
            }
            finally
            {
                _sendLock.Release();
            }
        }

        public async Task SendMessageAsync(String socketId, String message)
        {
            await SendMessageAsync(WebSocketConnectionManager.GetSocketById(socketId), message);
        }

        public async Task SendMessageToAllAsync(String message)
        {
            foreach (var pair in WebSocketConnectionManager.GetAll())
            {
                await SendMessageAsync(pair.Value, message);
            }
        }

        public abstract Task ReceiveAsync(WebSocket socket, WebSocketReceiveResult result, byte[] buffer);
    }
}
