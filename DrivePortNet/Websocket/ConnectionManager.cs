/*
 * Keeps the open WebSocket connections in a concurrent map keyed by a new GUID string per socket,
 * and looks them up by id or by socket. Adding a socket sweeps out entries in the Closed or
 * Aborted state first, and removing one sweeps again afterwards. Removing a socket also gives up
 * master access through the shared DrivePortMasterAccessManager if that connection held it, then
 * closes the socket normally.
 */
namespace DrivePortNet.Websocket
{
    using System;
    using System.Collections.Concurrent;
    using System.Linq;
    using System.Net.WebSockets;
    using System.Threading;
    using System.Threading.Tasks;
    public class ConnectionManager
    {
        private ConcurrentDictionary<String, WebSocket> _sockets = new ConcurrentDictionary<String, WebSocket>();
        private readonly DrivePortMasterAccessManager _drivePortMasterAccessManager;

        public ConnectionManager(DrivePortMasterAccessManager drivePortMasterAccessManager)
        {
            _drivePortMasterAccessManager = drivePortMasterAccessManager;
        }

        /// <summary>
        /// Linear scan over the map; returns null when no entry has that id.
        /// </summary>
        public WebSocket GetSocketById(String id) =>
            _sockets.FirstOrDefault(p => p.Key == id).Value;

        public ConcurrentDictionary<String, WebSocket> GetAll() => _sockets;

        /// <summary>
        /// Reverse lookup by reference; returns null for a socket not in the map. Callers need it
        /// because the id is generated here, not passed in.
        /// </summary>
        public String GetId(WebSocket socket) =>
            _sockets.FirstOrDefault(p => p.Value == socket).Key;

        public async Task AddSocket(WebSocket socket)
        {
            await Cleanup();

            _sockets.TryAdd(CreateConnectionId(), socket);
        }

        public async Task RemoveSocket(String id)
        {
            // An unknown id leaves socket null; the resulting exception on close is caught and
            // logged below.
            _sockets.TryRemove(id, out WebSocket socket);

            // Runs before the close so that a waiting candidate takes over, or the global DMX
            // switch goes off, even when closing fails.
            if (_drivePortMasterAccessManager.IsMaster(id))
            {
                _drivePortMasterAccessManager.ReleaseMaster(id);
            }

            try
            {
                await socket.CloseAsync(WebSocketCloseStatus.NormalClosure,
                                       "Closed by the ConnectionManager",
                                       CancellationToken.None);
            }
            catch (Exception e)
            {
                Console.WriteLine("Error closing WebSocket: " + e.Message);
            }

            await Cleanup();
        }


        private String CreateConnectionId() => Guid.NewGuid().ToString();

        private async Task Cleanup()
        {
            // Entries in these states are handed to RemoveSocket, which also releases any master
            // access they held.
            _sockets.Where(s => s.Value.State == WebSocketState.Closed ||
                                s.Value.State == WebSocketState.Aborted)
                                .ToList()
                                .ForEach(async s => await RemoveSocket(s.Key));
        }
    }
}
