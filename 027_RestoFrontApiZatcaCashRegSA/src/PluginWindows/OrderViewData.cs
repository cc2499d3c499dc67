/*
 * Plain property bag carrying one order's date and time, number, type and result sum, with no
 * behaviour of its own.
 */
using System;

namespace Resto.Front.Api.ZatcaCashRegSA.PluginWindows
{
    public class OrderViewData
    {
        public DateTime DateTime { get; set; }
        public int OrderNumber { get; set; }
        public string OrderType { get; set; }
        public decimal ResultSum { get; set; }
    }
}
