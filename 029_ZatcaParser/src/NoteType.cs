/*
 * Maps each EnumNoteType to the pair of invoice type code and subtype given in the table below, so
 * callers get both strings from one enum value.
 */
using System.Collections.Generic;
using System.Linq;

namespace ZatcaParser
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
        /// Being expression-bodied, a fresh list is built on every access. Entries share a type
        /// code across the standard and simplified forms and differ in subtype; for example,
        /// SimplifiedDebitNote gives ("383", "0200000").
        /// </summary>
        private static List<NoteType> NoteTypes => new List<NoteType>()
        {
            new NoteType(EnumNoteType.TaxInvoice, "388", "0100000"),
            new NoteType(EnumNoteType.SimplifiedTaxInvoice, "388", "0200000"),
            new NoteType(EnumNoteType.InvoiceDebitNote, "383", "0100000"),
            new NoteType(EnumNoteType.SimplifiedDebitNote, "383", "0200000"),
            new NoteType(EnumNoteType.InvoiceCreditNote, "381", "0100000"),
            new NoteType(EnumNoteType.SimplifiedCreditNote, "381", "0200000"),
        };

        public static (string type, string subType) GetNoteType(EnumNoteType taxEnumNoteType)
        {
            var result = NoteTypes.FirstOrDefault(x => x.EnumNoteType == taxEnumNoteType);
            // An enum value missing from the table throws ArgumentNullException with parameter
            // name EnumNoteType.
            if (result == null) throw new System.ArgumentNullException($"{nameof(EnumNoteType)}","Incorrect EnumNoteType");
            return (result.InvoiceTypeCode, result.InvoiceSubType);
        }
    }
}
