/*
 * Registers the ZATCA parser services: it routes the parser's logging into the plug-in log and
 * adds one shared IUploader.
 */
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using ZatcaParser;
using ZatcaParser.Logging;

namespace Resto.Front.Api.ZatcaCashRegSA.Extensions
{
    internal static class ServiceCollectionExtensions
    {
        internal static IServiceCollection AddZatcaParser(this IServiceCollection services)
        {
            // The four callbacks map to Info, Warn, Error and Info on the plug-in log, in that
            // order.
            ZatcaLogger.Configure(
            obj => PluginLog.DebugInfo(PluginContext.Log, obj),
            obj => PluginLog.DebugWarn(PluginContext.Log, obj),
            obj => PluginLog.DebugError(PluginContext.Log, obj),
            obj => PluginLog.DebugInfo(PluginContext.Log, obj));
            services.AddSingleton<IUploader>(serviceProvider =>
            {
                // The singleton factory runs once, so the settings are read at first resolution,
                // and SettingsService must be registered in this container.
                var settings = serviceProvider.GetService<SettingsService>();
                return new Uploader(
                    serverName: "Zatca CR", timeoutSeconds: settings.ConnectionTimeout
                    , portalType: settings.PortalType, gatewayUrl: settings.ZatcaGatewayUrl
                    );
            });

            return services;
        }
    }
}
