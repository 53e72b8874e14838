namespace DrivePortNet.Websocket
{
    /// <summary>
    /// Maps an incoming event name to the handler that processes that event.
    /// </summary>
    public interface IWebSocketEventHandlerResolver
    {
        /// <summary>
        /// Searches for the event handler, that carries out events of the given name.
        /// </summary>
        /// <param name="name">The name associated with a specific event.</param>
        /// <returns>The event handler, associated with this event.</returns>
        WebSocketEventHandlerBase GetWebSocketEventHandlerByName(string name);
    }
}
