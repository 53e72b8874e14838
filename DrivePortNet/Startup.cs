/*
 * Registers the app's services and builds the HTTP pipeline: MVC controllers, the single-page
 * client served from ClientApp/dist, the drive-port service layer and the WebSocket singletons.
 * Requests under /ws are branched off to the WebSocket middleware before static files, routing and
 * the SPA fallback see them. Other requests go to controllers and finally to the SPA.
 */
namespace DrivePortNet
{
    using System;
    using Microsoft.AspNetCore.Builder;
    using Microsoft.AspNetCore.Hosting;
    using DrivePortNetService;
    using Microsoft.Extensions.Configuration;
    using Microsoft.Extensions.DependencyInjection;
    using Microsoft.Extensions.Hosting;
    using DrivePortNet.Websocket;
    using Microsoft.AspNetCore.Http;
    using System.Text.Json;
    using Microsoft.AspNetCore.Mvc;

    public class Startup
    {
        public Startup(IConfiguration configuration)
        {
            Configuration = configuration;
        }

        public IConfiguration Configuration
        {
            get;
        }

        public void ConfigureServices(IServiceCollection services)
        {
            services.AddControllersWithViews();

            services.AddSpaStaticFiles(configuration =>
            {
                configuration.RootPath = "ClientApp/dist";
            });

            services.AddDrivePortNetService();

            // Singletons, so every connection shares one periodic push timer and one master-access
            // state.
            services.AddSingleton<DrivePortPeriodicDataProvider>();
            services.AddSingleton<DrivePortMasterAccessManager>();
            services.AddWebSocketManager();
            services.AddWebSocketEventHandler();
            services.AddSingleton<IWebSocketEventHandlerResolver, WebSocketEventHandlerResolver>();

            // Resolving IServiceProvider yields the same provider that performs the resolution.
            services.AddSingleton<IServiceProvider>(sp => sp);

            services.Configure<JsonOptions>(options =>
            {
                // camelCase applies to JSON written by MVC controllers only; WebSocket messages go
                // through Newtonsoft with names spelled out in anonymous objects.
                options.JsonSerializerOptions.PropertyNamingPolicy = JsonNamingPolicy.CamelCase;
            });
        }

        public void Configure(IApplicationBuilder app, IWebHostEnvironment env)
        {
            if (env.IsDevelopment())
            {
                app.UseDeveloperExceptionPage();
            }
            else
            {
                // Unhandled exceptions outside development are re-run against the /Error route,
                // which the default controller route must be able to reach.
                app.UseExceptionHandler("/Error");
                app.UseHsts();
            }

            // The server sends keep-alive pings every two hours and uses a 4 KiB receive buffer.
            var webSocketOptions = new WebSocketOptions
            {
                KeepAliveInterval = TimeSpan.FromHours(2),
                ReceiveBufferSize = 4 * 1024
            };
            // Must come before the /ws mapping so the branch there can accept upgrade requests.
            app.UseWebSockets(webSocketOptions);
            // The handler instance is resolved once, at startup, from the root services and then
            // used for every connection.
            app.MapWebSocketManager("/ws", app.ApplicationServices.GetService<DrivePortWsHandler>());

            app.UseStaticFiles();

            if (!env.IsDevelopment())
            {
                app.UseSpaStaticFiles();
            }

            app.UseRouting();

            app.UseEndpoints(endpoints =>
            {
                // A request must name a controller; the action defaults to Index and the id is
                // optional.
                endpoints.MapControllerRoute(
                    name: "default",
                    pattern: "{controller}/{action=Index}/{id?}");
            });


            // Placed last so any request not handled above is answered with the client app's
            // default page.
            app.UseSpa(spa =>
            {
                spa.Options.SourcePath = "ClientApp";

                if (env.IsDevelopment())
                {
                }
            });
        }
    }
}
