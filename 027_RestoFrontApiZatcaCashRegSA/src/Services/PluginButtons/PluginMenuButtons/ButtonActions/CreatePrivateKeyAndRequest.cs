/*
 * Generates a private key and certificate signing request from the company settings, then stores
 * both in the key container for the compliance step. Non-empty address fields are joined with
 * commas into a single location value. The CompanyID fills several of the generator's fields, and
 * its first ten characters fill another. The container is saved and then reloaded. Any exception
 * is logged and shown as an error popup instead of propagating.
 */
using Microsoft.Extensions.DependencyInjection;
using Resto.Front.Api.UI;
using Resto.Front.Api.ZatcaCashRegSA.Extensions;
using Resto.Front.Api.ZatcaCashRegSA.Resources;
using Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement;
using Resto.Front.Api.ZatcaCashRegSA.Services.SettingsHangling;
using System;
using System.Collections.Generic;
using ZatcaParser;
using static Resto.Front.Api.ZatcaCashRegSA.Resources.Language;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.PluginButtons.PluginMenuButtons.ButtonActions
{
    internal class CreatePrivateKeyAndRequest : IButtonAction
    {
        private readonly IViewManager _viewManager;
        private readonly SettingsService _settingsService;
        private readonly IKeyContainerManager _keyContainerManager;
       
        public CreatePrivateKeyAndRequest(IViewManager viewManager, SettingsService settingsService, IKeyContainerManager keyContainerManager)
        {
            _viewManager = viewManager;
            _settingsService = settingsService;
            _keyContainerManager = keyContainerManager;
        }
        public void Execute()
        {
            PluginLog.StartMethod(PluginContext.Log);

            try
            {
                List<string> locKeys = new List<string>()
                {
                    _settingsService.PostalZone,
                    _settingsService.CountrySubentity,
                    _settingsService.CitySubdivision,
                    _settingsService.CityName,
                    _settingsService.StreetName,
                    _settingsService.BuildingNumber,
                    _settingsService.PlotIdentification
                };
                // Drops unset address fields. For example, only PostalZone "12345" and CityName
                // "Riyadh" set gives "12345,Riyadh".
                locKeys.RemoveAll(string.IsNullOrEmpty);

                // The first tuple element is discarded. Substring(0,10) throws when CompanyID is
                // shorter than ten characters, and that error reaches the popup through the catch.
                var (_, privateKey, csr) = ZatcaSignClass.CsrGenerator(_settingsService.PortalType, _settingsService.CompanyID, _settingsService.EgsSerialNumber, _settingsService.CompanyID, _settingsService.CompanyID.Substring(0,10), _settingsService.CompanyID, "SA", "0100", string.Join(",", locKeys) ?? "", "Restaurant");

                PluginLog.DebugInfo(PluginContext.Log, csr);
                _keyContainerManager.Certificates.ZatcaPrivateKey = privateKey;
                _keyContainerManager.Certificates.ZatcaCsr = csr;
                _keyContainerManager.Save();
                // Reloaded right after saving, so the in-memory certificates reflect what was
                // persisted.
                _keyContainerManager.Reload();

                _viewManager.ShowOkPopup("Zatca CR", PrivateKeyAndRequestSuccess);
               
            }
            catch (Exception ex)
            {
                PluginLog.DebugError(PluginContext.Log, "Create PrivateKey and Request failed.", ex);
                _viewManager.ShowErrorPopup(ex.Message);
            }
            PluginLog.FinishMethod(PluginContext.Log);
        }
    }
}
