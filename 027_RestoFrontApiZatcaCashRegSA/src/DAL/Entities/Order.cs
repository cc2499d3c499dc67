using System;
using System.ComponentModel.DataAnnotations.Schema;
using System.Data.Entity.ModelConfiguration.Conventions;

namespace Resto.Front.Api.ZatcaCashRegSA.DAL.Entities
{
    public class Order : BaseEntity<int>
    {
        public DateTime? CompletedAt { get; set; }
        public DateTime CreatedAt { get; set; }

        public Guid OrderId { get; set; }
        public EInvoice Invoice { get; set; }
        public bool IsRefund { get; set; }

        /// <summary>
        /// Holds this order's own invoice hash once completed. The latest completed order's value
        /// becomes the next invoice's previous hash.
        /// </summary>
        public string PIH { get; set; }

        // Сбхраняем вместе с хешами позиций в сериализованом виде. В зависимости от режима ведения кассы
        // Здесь может находится протокол смены, как данные по текущему чеку
        public byte[] Data { get; set; }

        /// <summary>
        /// The serialized cheque is kept for retries and cleared on completion.
        /// </summary>
        public byte[] ChequeTask { get; set; }

        /// <summary>
        /// Флаг успешной отправки чека
        /// </summary>
        public bool Completed { get; set; }

        /// <summary>
        /// When set, the retry loop skips this order until ResetStopRetry is called.
        /// </summary>
        public bool StopRetry { get; set; }
    }
}
