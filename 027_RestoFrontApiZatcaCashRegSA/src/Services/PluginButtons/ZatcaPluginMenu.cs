/*
 * Builds the list of ZATCA menu items for the current user from the certificate state held by
 * IKeyContainerManager, so that only the steps that fit that state are offered.
 */
using System.Collections.Generic;
using System.Linq;
using Resto.Front.Api.Data.Security;
using Resto.Front.Api.ZatcaCashRegSA.Resources;
using Resto.Front.Api.ZatcaCashRegSA.Services.EncriptionManagement;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.PluginButtons
{
    /// <summary>
    /// Provides the Zatca plugin menu items based on the current state of the certificates and user role.
    /// </summary>
    internal class ZatcaPluginMenu : IZatcaPluginMenu
    {
        // Read on each use: Reload (after a new key) replaces the container's instance.
        private ZatcaCertificates _zatcaCertificates => _keyContainerManager.Certificates;
        private readonly IKeyContainerManager _keyContainerManager;

        public ZatcaPluginMenu(IKeyContainerManager keyContainerManager)
        {
            _keyContainerManager = keyContainerManager;
        }

        public IList<PluginMenuItem> GetButtonsByCurrentUserRole()
        {
            var user = PluginContext.Operations.GetCurrentUser();
            var userRole = PluginContext.Operations.GetStrictAccordanceToScheduleUserRole(user);
            
            // Users without the B_ADM permission get an empty list and so see no ZATCA actions.
            if (!PluginContext.Operations.CheckPermission(user, "B_ADM", userRole))
            {
                return new List<PluginMenuItem>();
            }
            
            var menuItems = new List<PluginMenuItem>();

            // Without a private key the only item is 20001; every other item needs a key.
            if (string.IsNullOrEmpty(_zatcaCertificates.ZatcaPrivateKey))
            {
                menuItems.Add(new PluginMenuItem(20001, Language.CreatePrivateKeyAndRequest));
            }
            else
            {
                // If either id is empty, 20002 is offered; with both ids set, 20003 is offered
                // instead. Example: ZatcaProdId set but ZatcaCsId empty gives 20002, 20004 and
                // 20005.
                if (string.IsNullOrEmpty(_zatcaCertificates.ZatcaCsId) || string.IsNullOrEmpty(_zatcaCertificates.ZatcaProdId))
                {
                    menuItems.Add(new PluginMenuItem(20002, Language.CreateComplianceAndProductionCertificates));
                }
                else
                {
                    menuItems.Add(new PluginMenuItem(20003, Language.ShowExpirationDate));
                }

                if (!string.IsNullOrEmpty(_zatcaCertificates.ZatcaProdId))
                {
                    menuItems.Add(new PluginMenuItem(20004, Language.RenewProductionCertificate));
                }

                // 20005 is offered whenever a key exists, whatever the certificate ids are.
                menuItems.Add(new PluginMenuItem(20005, Language.ResetOrderRetry));
            }

            // Sorting by Id fixes the popup order regardless of the order of the Add calls above.
            var menuItemsSorted = new List<PluginMenuItem>();
            menuItemsSorted.AddRange(menuItems.OrderBy(x => x.Id));

            return menuItemsSorted;
        }
    }
}
