/*
 * Gives typed access to a four-column SqlCsvResult row: RecId, Lkz, Artnr and Minuten, which
 * Attach registers in that order, so their indexes are 0 to 3. Text columns pass through
 * NormalizeString and csvEncode on write and through csvDecode on read. Minuten uses the double
 * conversion pair, and each core_ property exposes the stored text of the same slot unchanged.
 */
using craftsMgt;
using craftsMgt.CsvObjects;

namespace CraftsStammDatanorm
{
	public class CDatanorm_C_Montage_Csv : SqlCsvResult
	{
		public CDatanorm_C_Montage_Csv()
		{
			base.Attach("RecId;Lkz;Artnr;Minuten");
		}
		public int RecId
		{
			get { return craftsMgt.craftsMgtTools.StringToInt(getFieldValue(0)); }
			set { setFieldValue(0, value.ToString()); }
		}
        /// <summary>
        /// Datanorm: Ländercode (AT)
        /// </summary>
        public string m_Lkz
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(1), false); }
            set { setFieldValue(1, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,2))); }
		}
        /// <summary>
        /// Datanorm: Ländercode (AT)
        /// </summary>
        public string core_Lkz {
            get { return getFieldValue(1); }
            set { setFieldValue(1, value); }
        }
        /// <summary>
        /// Datanorm: Artikelnummer (1-ARTIKEL)
        /// </summary>
        public string m_Artnr
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(2), false); }
            set { setFieldValue(2, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,18))); }
		}
        /// <summary>
        /// Datanorm: Artikelnummer (1-ARTIKEL)
        /// </summary>
        public string core_Artnr
        {
            get { return getFieldValue(2); }
            set { setFieldValue(2, value); }
        }
		/// <summary>
        /// Datanorm: erforderliche Montage-Minuten
		/// </summary>
        public double m_Minuten
		{
            // Minuten is a double, so fractional minutes can be held; the setter writes
            // DoubleToCoreString_EN text, and core_Minuten returns exactly that text.
            get { return craftsMgt.craftsMgtTools.StringToDouble(getFieldValue(3)); }
            set { setFieldValue(3, craftsMgt.craftsMgtTools.DoubleToCoreString_EN(value)); }
		}
        /// <summary>
        /// Datanorm: erforderliche Montage-Minuten
        /// </summary>
        public string core_Minuten
        {
            get { return getFieldValue(3); }
            set { setFieldValue(3, value); }
        }
	}
}
