/*
 * Shift number and the UTC save time, stored as JSON by ShiftDataManager.
 */
using System;

namespace Resto.Front.Api.ZatcaCashRegSA.Services.ShiftDataManager
{
    public class ShiftData
    {
        public int ShiftNumber {  get; set; }

        public DateTime Date { get; set; }
    }
}
