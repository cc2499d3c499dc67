/*
 * Maps the numeric id of a chosen plugin-menu item to a newly built button action. Each action
 * gets only the services it needs, plus the view manager of the current popup. The ids are the
 * ones ZatcaPluginMenu puts into the menu, so the two lists must stay in step.
 */
using System;
using Resto.Front.Api.UI;
using Resto.Front.Api.ZatcaCashRegSA.DAL;
using Resto.Front.Api.ZatcaCashRegSA.Services.CommonConfig;
using Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement;
using Resto.Front.Api.ZatcaCashRegSA.Services.PluginButtons.PluginMenuButtons.ButtonActions;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using ZatcaParser;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.PluginButtons.PluginMenuButtons
{
    /// <summary>
    /// Provides the button action associated with a plugin-menu item id.
    /// </summary>
    internal class PluginMenuActionFactory : IPluginMenuActionFactory
    {
        /// <summary>
        /// These dependencies are only passed on to the actions built below; none is used directly
        /// here.
        /// </summary>
        private readonly SettingsService _settingsService;
        private readonly IZatcaCommonConfigFactory _zatcaCommonConfigFactory;
        private readonly IUploader _uploader;
        private readonly IKeyContainerManager _keyContainerManager;
        private readonly IZatcaStorage _zatcaStorage;

        public PluginMenuActionFactory(SettingsService settingsService, IZatcaCommonConfigFactory zatcaCommonConfigFactory, IUploader uploader, IKeyContainerManager keyContainerManager, IZatcaStorage zatcaStorage)
        {
            _settingsService = settingsService;
            _zatcaCommonConfigFactory = zatcaCommonConfigFactory;
            _uploader = uploader;
            _keyContainerManager = keyContainerManager;
            _zatcaStorage = zatcaStorage;
        }

        /// <summary>
        /// A new action is built on every call, and for 20002 the config is fetched at that moment.
        /// Any id outside 20001–20005 throws NotSupportedException, which propagates out of the
        /// caller's chooser loop.
        /// </summary>
        public IButtonAction GetAction(int actionId, IViewManager viewManager) =>
            actionId switch
            {
                20001 => new CreatePrivateKeyAndRequest(viewManager, _settingsService, _keyContainerManager),
                20002 => new CreateComplianceAndProductionCertificates(viewManager, _zatcaCommonConfigFactory.GetConfig(), _uploader, _keyContainerManager),
                20003 => new ShowExpirationDate(viewManager, _keyContainerManager),
                20004 => new RenewProductionCertificate(_uploader, viewManager, _keyContainerManager),
                20005 => new ResetOrderRetry(_zatcaStorage, viewManager),
                _ => throw new NotSupportedException(),
            };
    }
}
