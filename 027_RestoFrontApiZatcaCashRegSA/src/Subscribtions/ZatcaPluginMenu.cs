using System.Collections.Generic;
using System.Linq;

using ZatcaParser;

namespace Resto.Front.Api.ZatcaCashRegSA.Subscribtions
{
    /// <summary>
    /// Пункты меню плагина в РМС
    /// </summary>
    internal class ZatcaPluginMenu
    {
        /// <summary>
        /// ИД пункта меню
        /// Может быть от 20 000 и выше
        /// </summary>
        public int Id { get; }

        /// <summary>
        /// Наименован пункта меню в РМС
        /// </summary>
        public string Name { get; }

        public ZatcaPluginMenu(int id, string name)
        {
            Id = id;
            Name = name;
        }

        /// <summary>
        /// Получить список менюшек по роли пользователя входящего в плагин
        /// Подписываемся в РМС на ИД менюшек вернувшихся из функции
        /// </summary>
        /// <returns>Список кастомных менюшек для плагина</returns>
        public static List<ZatcaPluginMenu> GetMenusByCurrentUserRole()
        {
            // Any error, such as no current user, leaves the list empty, so no menu entries are
            // shown.
            var result = new List<ZatcaPluginMenu>();
            try
            {
                var user = PluginContext.Operations.GetCurrentUser();
                var userRole = PluginContext.Operations.GetStrictAccordanceToScheduleUserRole(user);
                var cer = ZatcaCertificates.Instance;

                // All entries are for users with the B_ADM permission only.
                if (PluginContext.Operations.CheckPermission(user, "B_ADM", userRole))
                {
                    // The steps follow the certificate state: first a private key, then both
                    // certificates, then expiry and renewal.
                    if (string.IsNullOrEmpty(cer.ZatcaPrivateKey))
                        result.Add(new ZatcaPluginMenu(20001, "Create PrivateKey and Request"));
                    else
                    {
                        if (string.IsNullOrEmpty(cer.ZatcaCsId) || string.IsNullOrEmpty(cer.ZatcaProdId))
                            result.Add(new ZatcaPluginMenu(20002, "Create Compliance & Production certificates"));

                        // Shown only once both certificate ids are set, the exact opposite of
                        // entry 20002.
                        if (!(string.IsNullOrEmpty(cer.ZatcaCsId) || string.IsNullOrEmpty(cer.ZatcaProdId)))
                            result.Add(new ZatcaPluginMenu(20003, "Show expiration date of certificate"));

                        if (!string.IsNullOrEmpty(cer.ZatcaProdId))
                            result.Add(new ZatcaPluginMenu(20004, "Renew Production certificate"));
                    }
                }
            }
            catch (System.Exception)
            {
            }
            // Sorted by id so entries appear in step order.
            return result.OrderBy(x => x.Id).ToList();
        }
    }
}
