namespace DrivePortNet.Websocket
{
    using System;
    using DrivePortNet.Websocket.Handler;
    using Microsoft.Extensions.DependencyInjection;
    /// <summary>
    /// Finds the handler of a topic by name: "masterAccess" is served by MasterAccessHandler. Only
    /// handlers registered in AddWebSocketEventHandler resolve.
    /// </summary>
    public class WebSocketEventHandlerResolver : IWebSocketEventHandlerResolver
    {
        private readonly IServiceProvider _serviceProvider;

        public WebSocketEventHandlerResolver(IServiceProvider serviceProvider)
        {
            _serviceProvider = serviceProvider;
        }

        public WebSocketEventHandlerBase GetWebSocketEventHandlerByName(string name)
        {
            var typeName = $"{typeof(WelcomeHandler).Namespace}.{char.ToUpperInvariant(name[0])}{name.Substring(1)}Handler";
            var type = typeof(WelcomeHandler).Assembly.GetType(typeName)
                ?? throw new ArgumentException($"No handler for topic {name}");
            return (WebSocketEventHandlerBase)_serviceProvider.GetRequiredService(type);
        }
    }
}
