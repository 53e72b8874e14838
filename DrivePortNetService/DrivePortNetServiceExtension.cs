/*
 * Registers the drive-port services in the dependency injection container as single shared
 * instances and binds the DMX widget interface to the USB Pro driver. It also adds two hosted
 * workers that the host starts and stops. It returns the same collection so registration calls can
 * be chained.
 */
using Microsoft.Extensions.DependencyInjection;
using SerialDmxDriver.API;
using SerialDmxDriver.DmxUsbPro;
using DrivePortNetService.BackgroundServices;
using DrivePortNetService.Services;

namespace DrivePortNetService
{
    public static class DrivePortNetServiceExtension
    {
        public static IServiceCollection AddDrivePortNetService(this IServiceCollection services)
        {
            services.AddSingleton<DrivePortService>();
            services.AddSingleton<IDmxWidget, DmxUsbProDriver>();
            services.AddSingleton<HwCommunicatorService>();
            services.AddSingleton<SystemStateService>();
            services.AddSingleton<DrivePortConfigUpdater>();
            services.AddSingleton<DrivePortProjectService>();

            services.AddHostedService<HwCommunicationWorker>();

            services.AddHostedService<DrivePortProjectServiceWorker>();

            return services;
        }
    }
}
