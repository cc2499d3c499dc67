/*
 * Registers one entry in the front's plugins menu at start-up. When that entry is pressed, it
 * keeps showing a chooser of ZATCA actions until the user closes it. The item list comes from
 * IZatcaPluginMenu, and each pick is turned into an action by IPluginMenuActionFactory and run at
 * once. The registration handle lives in a CompositeDisposable that Dispose releases.
 */
using Microsoft.Extensions.Hosting;
using Resto.Front.Api.Extensions;
using Resto.Front.Api.UI;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.Services.CommonConfig;
using Resto.Front.Api.ZatcaCashRegSA.Services.PluginButtons.PluginMenuButtons;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using System;
using System.Reactive.Disposables;
using System.Threading;
using System.Threading.Tasks;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.PluginButtons
{
    /// <summary>
    /// Handles plugin-menu button registration and their chooser popup.
    /// </summary>
    internal class PluginMenuButtonsHandler : IHostedService, IDisposable
    {
        private readonly IZatcaCommonConfigFactory _configFactory;
        private readonly IZatcaPluginMenu _zatcaPluginMenu;
        private readonly IPluginMenuActionFactory _pluginMenuActionFactory;

        private readonly CompositeDisposable _subscribtions = new CompositeDisposable();

        /// <summary>
        /// The chooser shows each item by its Name.
        /// </summary>
        private readonly Func<PluginMenuItem, string> menuSelectPluginMenu = item => item.Name;

        public PluginMenuButtonsHandler(
            IZatcaCommonConfigFactory configFactory,
            IZatcaPluginMenu zatcaPluginMenu,
            IPluginMenuActionFactory pluginMenuActionFactory)
        {
            _configFactory = configFactory;
            _zatcaPluginMenu = zatcaPluginMenu;
            _pluginMenuActionFactory = pluginMenuActionFactory;
        }
        
        public Task StartAsync(CancellationToken cancellationToken)
        {
            // The returned handle is kept so the button is removed on Dispose; StopAsync leaves it
            // in place.
            _subscribtions.Add(PluginContext.Operations.AddButtonToPluginsMenu(SettingsService.FrontName, ZatcaButtonToPluginsMenu));
            return Task.CompletedTask;
        }

        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        
        private void ZatcaButtonToPluginsMenu((IViewManager, IReceiptPrinter) obj)
        {
            _configFactory.GetConfig();

            // The item list is rebuilt on every pass. So after an action changes the certificate
            // state, for example by creating a private key, the next popup already offers the
            // follow-up steps.
            while (true)
            {
                var chooseMenuItem = obj.Item1.ShowChooserPopup(
                    SettingsService.FrontName,
                    _zatcaPluginMenu.GetButtonsByCurrentUserRole(),
                    menuSelectPluginMenu);

                // A null result means the popup was closed without a choice; apart from an
                // exception thrown by an action, this is the only way out of the loop.
                if (chooseMenuItem == null)
                    return;

                _pluginMenuActionFactory
                    .GetAction(chooseMenuItem.Id, obj.Item1)
                    .Execute();
            }
        }
        
        public void Dispose()
        {
            _subscribtions?.Dispose();
        }
    }
}
