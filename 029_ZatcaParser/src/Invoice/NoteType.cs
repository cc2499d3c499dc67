/*
 * Maps each invoice or note kind to a pair of strings, a type code and a subtype, through a fixed
 * lookup table. Callers pass an EnumNoteType to GetNoteType and get back the matching codes as a
 * tuple.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace ZatcaParser.Invoice
{
    public class NoteType
    {
        public EnumNoteType EnumNoteType { get; private set; }
        public string InvoiceTypeCode { get; private set; }
        public string InvoiceSubType { get; private set; }
        public NoteType(EnumNoteType enumNoteType, string invoiceTypeCode, string invoiceSubType)
        {
            EnumNoteType = enumNoteType;
            InvoiceTypeCode = invoiceTypeCode;
            InvoiceSubType = invoiceSubType;
        }
        /// <summary>
        /// Because this property is expression-bodied, every access builds a fresh list. Its
        /// entries pair the codes 388, 383 and 381 with the subtype 0100000 or 0200000.
        /// </summary>
        static List<NoteType> NoteTypes => new List<NoteType>()
        {
            new NoteType(EnumNoteType.TaxInvoice, "388","0100000"),
            new NoteType(EnumNoteType.SimplifiedTaxInvoice, "388","0200000"),
            new NoteType(EnumNoteType.InvoiceDebitNote, "383","0100000"),
            new NoteType(EnumNoteType.SimplifiedDebitNote, "383","0200000"),
            new NoteType(EnumNoteType.InvoiceCreditNote, "381","0100000"),
            new NoteType(EnumNoteType.SimplifiedCreditNote, "381","0200000")
        };
        public static (string, string) GetNoteType(EnumNoteType taxEnumNoteType)
        {
            // For a value with no entry, FirstOrDefault returns null and the method throws. For
            // example, SimplifiedDebitNote yields ("383","0200000").
            var noteType = NoteTypes.FirstOrDefault(x => x.EnumNoteType == taxEnumNoteType) ?? throw new ArgumentNullException("EnumNoteType", "Incorrect EnumNoteType");
            return (noteType.InvoiceTypeCode, noteType.InvoiceSubType);
        }
    }
}
