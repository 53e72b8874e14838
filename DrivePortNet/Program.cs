/*
 * Starts the web host with the Startup class for the web pipeline and replaces the default logging
 * with Serilog. Serilog writes to the console and to rolling files, then takes further settings
 * from the host configuration.
 */
namespace DrivePortNet
{
    using System;
    using Microsoft.AspNetCore.Hosting;
    using Microsoft.Extensions.Hosting;
    using Serilog;
    using Serilog.Events;
    using Serilog.Sinks.SystemConsole.Themes;
    public class Program
    {
        /// <summary>
        /// Shared by the console and file sinks so both show the same layout: time to milliseconds,
        /// source class name, three-letter level, message, then any exception.
        /// </summary>
        public static readonly String SERILOG_TEMPLATE = "[{Timestamp:HH:mm:ss:fff} {SourceContext:l} {Level:u3}] {Message:lj}{NewLine}{Exception}";



        public static void Main(String[] args)
        {
            CreateHostBuilder(args).Build().Run();
        }

        public static IHostBuilder CreateHostBuilder(String[] args) =>
            Host.CreateDefaultBuilder(args)
                .ConfigureWebHostDefaults(webBuilder =>
                {
                    webBuilder.UseStartup<Startup>();
                }).UseSerilog((hostingContext, loggerConfiguration) =>
                {
                    // Each log file is capped at 1 GiB (1 * 1024 * 1024 * 1024 = 1073741824 bytes,
                    // within Int32 range). When a file is full a new one is started, and at most
                    // 50 files are kept.
                    loggerConfiguration.WriteTo.Console(theme: AnsiConsoleTheme.Literate, outputTemplate: SERILOG_TEMPLATE).WriteTo.File("logs/log.txt", fileSizeLimitBytes: (1 * 1024 * 1024 * 1024), rollOnFileSizeLimit: true, retainedFileCountLimit: 50, outputTemplate: SERILOG_TEMPLATE).ReadFrom
                    .Configuration(hostingContext.Configuration)
                    .Enrich.FromLogContext();
                });
    }
}
