/*
 * Registers the websocket plumbing and the message handlers with the Microsoft dependency
 * injection container. Both methods return the same collection, so they can be chained at startup.
 * AddWebSocketManager adds the connection manager and DrivePortWsHandler as singletons.
 * AddWebSocketEventHandler adds each event handler type as transient, so the container builds a
 * fresh handler every time one is resolved.
 */
using DrivePortNet.Websocket.Handler;
using Microsoft.Extensions.DependencyInjection;

namespace DrivePortNet.Websocket
{
    public static class IServiceCollectionExtensions
    {
        /// <summary>
        /// A singleton is created on its first resolve and then shared by every later request for
        /// that registered service type for the life of the app. Any state it keeps, such as open
        /// connections, is therefore seen by all callers.
        /// </summary>
        public static IServiceCollection AddWebSocketManager(this IServiceCollection services)
        {
            services.AddSingleton<ConnectionManager>();
            services.AddSingleton<DrivePortWsHandler>();
            // Maps the abstract WebSocketHandler to DrivePortWsHandler, so code that asks the
            // container for the base type gets the DrivePort implementation.
            services.AddSingleton<WebSocketHandler, DrivePortWsHandler>();
            return services;
        }

        /// <summary>
        /// No transient handler instance outlives a single resolve, so handlers must not keep state
        /// between messages; anything shared has to live in a singleton or another injected
        /// service. A new handler class can only be resolved by its type after a line for it is
        /// added here, and the order of these lines does not matter.
        /// </summary>
        public static IServiceCollection AddWebSocketEventHandler(this IServiceCollection services)
        {
            services.AddTransient<AllDrivePortsHandler>();
            services.AddTransient<AllGroupsHandler>();
            services.AddTransient<AutoMainsCorrectionChangeHandler>();
            services.AddTransient<ChainLengthChangeHandler>();
            services.AddTransient<ChainLengthLowerLimitChangeHandler>();
            services.AddTransient<ChainLengthUpperLimitChangeHandler>();
            services.AddTransient<ChainLinkLengthChangeHandler>();
            services.AddTransient<DeleteGroupHandler>();
            services.AddTransient<Dmx512GroupMovementChangeHandler>();
            services.AddTransient<Dmx512ConsentChangeHandler>();
            services.AddTransient<DrivePortDirectionChangeHandler>();
            services.AddTransient<DrivePortDmxAddressChangeHandler>();
            services.AddTransient<DrivePortGroupChangeHandler>();
            services.AddTransient<DrivePortGroupDirectionChangeHandler>();
            services.AddTransient<DrivePortLabelChangeHandler>();
            services.AddTransient<DrivePortLengthMonitoringChangeHandler>();
            services.AddTransient<DrivePortLengthSensorChangeHandler>();
            services.AddTransient<DrivePortLoadMonitoringChangeHandler>();
            services.AddTransient<DrivePortLoadSensorChangeHandler>();
            services.AddTransient<DrivePortUIPositionChangeHandler>();
            services.AddTransient<GlobalsHandler>();
            services.AddTransient<GroupChangeMaxLoadDiffStatusHandler>();
            services.AddTransient<GroupChangeMaxPosDiffStatusHandler>();
            services.AddTransient<GroupSaveChangesHandler>();
            services.AddTransient<GroupNewGroupHandler>();
            services.AddTransient<LeaveEmergencyModeHandler>();
            services.AddTransient<MasterAccessHandler>();
            services.AddTransient<MovementInvertChangeHandler>();
            services.AddTransient<RdmDiscoverHandler>();
            services.AddTransient<RegisterForPeriodicHandler>();
            services.AddTransient<RequestEmergencyModeHandler>();
            services.AddTransient<RequestFullDataHandler>();
            services.AddTransient<LoadLowerLimitChangeHandler>();
            services.AddTransient<LoadUpperLimitChangeHandler>();
            services.AddTransient<MotorVelocityDownChangeHandler>();
            services.AddTransient<MotorVelocityUpChangeHandler>();
            services.AddTransient<DrivePortTargetPositionChangeHandler>();
            services.AddTransient<GroupDeleteTargetPositionPresetHandler>();
            services.AddTransient<GroupNewTargetPositionPresetHandler>();
            services.AddTransient<GroupResetToTargetPositionPresetHandler>();
            services.AddTransient<GroupSetToTargetPositionPresetHandler>();
            services.AddTransient<ThemeChangeHandler>();
            services.AddTransient<WelcomeHandler>();
            services.AddTransient<ProjectChangeHandler>();
            services.AddTransient<ProjectListAvailableHandler>();
            services.AddTransient<ProjectLoadHandler>();
            services.AddTransient<ProjectNewHandler>();
            services.AddTransient<ProjectSaveHandler>();

            // Returning the same collection lets startup chain this call with AddWebSocketManager
            // and other registrations.
            return services;
        }
    }
}
