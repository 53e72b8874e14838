/*
 * Branches the pipeline at a path prefix, so requests under it go only to
 * WebSocketManagerMiddleware with the given handler. Startup uses it for /ws.
 */
namespace DrivePortNet.Websocket
{
    using DrivePortNet.Websocket;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Http;
    public static class IApplicationBuilderExtensions
    {
        public static IApplicationBuilder MapWebSocketManager(this IApplicationBuilder app, PathString path, WebSocketHandler handler)
        {
            return app.Map(path, (_app) => _app.UseMiddleware<WebSocketManagerMiddleware>(handler));
        }
    }
}
