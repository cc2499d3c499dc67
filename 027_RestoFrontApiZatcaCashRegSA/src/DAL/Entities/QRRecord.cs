/*
 * QR content stored per order Guid, with a sent flag and a creation time that defaults to local
 * now.
 */
using System;
using System.ComponentModel.DataAnnotations;

namespace Resto.Front.Api.ZatcaCashRegSA.DAL.Entities
{
    public class QRRecord : BaseEntity<int>
    {
        public Guid OrderId { get; set; }
        public string Content { get; set; }
        public bool IsSent { get; set; }
        public DateTime CreatedAt { get; set; } = DateTime.Now;
    }
}
