/*
 * Entity for an invoice tied to one Order. RequestData is not a database column: it lives in
 * plugin custom data under a key built from the order's Id.
 */
using System.ComponentModel.DataAnnotations.Schema;

namespace Resto.Front.Api.ZatcaCashRegSA.DAL.Entities
{
    public class EInvoice : BaseEntity<int>
    {
        public Order Order { get; set; }
        /// <summary>
        /// Флаг отправки счетов на eInvoice сервер
        /// </summary>
        public bool IsSent { get; set; }

        public string ValidationStatus { get; set; }

        [NotMapped]
        private string RequestDataKey => $"requestData_{Order.Id}";

        [NotMapped]
        public string RequestData
        {
            get => PluginContext.Operations.TryGetCustomData(RequestDataKey);
            set => PluginContext.Operations.AddOrUpdateCustomData(RequestDataKey, value);
        }
    }
}
