/*
 * Binds the DI container and a culture-change subscription to one CompositeDisposable, so one
 * Dispose in Unsubscribe releases both. Each culture change resets the current and default thread
 * cultures.
 */
using System;
using System.Globalization;
using System.Reactive.Disposables;
using Resto.Front.Api.Data.Organization;

namespace Resto.Front.Api.ZatcaCashRegSA.Extensions
{
    internal static class SubscriptionExtension
    {
        /// <summary>
        /// These are read once, when the class is first used, so PluginContext must already be set
        /// up by then.
        /// </summary>
        private static readonly IOperationService operationService = PluginContext.Operations;
        private static readonly INotificationService notificationService = PluginContext.Notifications;

		internal static void Subscribe(this CompositeDisposable subscriptions)
        {
			subscriptions.Add(DIContainer.Instance);
			subscriptions.Add(notificationService.CurrentCultureChanged.Subscribe(xc => ReinitializeCultureSubscribe(xc.Item1, xc.Item2)));
			_ = DIContainer.Instance.ServiceHost.Services;
        }

        private static void ReinitializeCultureSubscribe(CultureInfo culture = null, CultureInfo uiCulture = null)
        {
            // When both cultures are null, the terminal's own settings are used instead.
            if (culture == null && uiCulture == null)
            {
				var termSettings = operationService.GetHostTerminalSettings();
				culture = termSettings.Culture;
				uiCulture = termSettings.UICulture;
            }

			CultureInfo.CurrentCulture = culture;
			CultureInfo.CurrentUICulture = uiCulture;
			// The default thread cultures cover threads that start later without a culture of
			// their own.
			CultureInfo.DefaultThreadCurrentCulture = culture;
			CultureInfo.DefaultThreadCurrentUICulture = uiCulture;
        }

        internal static void Unsubscribe(this CompositeDisposable subscriptions)
        {
			subscriptions.Dispose();
        }
    }
}
