/*
 * Maps a twelve-column SqlCsvResult row to typed properties for price and discount data: country
 * code, article number, price marker, price, two discount markers, a discount group, two
 * discounts, a per-unit price and a change flag. Attach in the constructor fixes the column order,
 * and each property then addresses its column by that zero-based position. Every column except
 * RecId has an m_ view that converts through craftsMgtTools and a core_ view onto the same stored
 * text, so a write through either view is seen by both.
 */
using craftsMgt;
using craftsMgt.CsvObjects;
using System.Windows.Forms;

namespace CraftsStammDatanorm
{
	public class CDatanorm_P_Csv : SqlCsvResult
	{
		public CDatanorm_P_Csv()
		{
			// Indexes follow this list: Preiskz 3, Preis 4, Rabkz1 5, Rabgru 6, Rabatt1 7, Rabkz2
			// 8, Rabatt2 9, PreisJe 10, ChgVkm2 11. Changing the list means renumbering every
			// property after the change.
			base.Attach("RecId;Lkz;Artnr;Preiskz;Preis;Rabkz1;Rabgru;Rabatt1;Rabkz2;Rabatt2;PreisJe;ChgVkm2");
		}
		public int RecId
		{
			// RecId is read with StringToInt but written with plain ToString.
			get { return craftsMgt.craftsMgtTools.StringToInt(getFieldValue(0)); }
			set { setFieldValue(0, value.ToString()); }
		}
        /// <summary>
        /// Datanorm: Ländercode (AT)
        /// </summary>
        public string m_Lkz
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(1), false); }
            // Text is normalized with 2 and csv-encoded on write, and decoded with
            // csvDecode(false) on read.
            set { setFieldValue(1, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,2))); }
		}
        /// <summary>
        /// Datanorm: Ländercode (AT)
        /// </summary>
        public string core_Lkz
        {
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
        /// Datanorm: Preiskennzeichen (S=Stukcpreis, P=Pauschalpreis, M=Meterpreis)
		/// </summary>
        public int m_Preiskz
		{
            // The price marker is held as an int through StringToInt and IntToString, so the slot
            // holds whatever text IntToString produces, and core_Preiskz returns that text.
            get { return craftsMgt.craftsMgtTools.StringToInt(getFieldValue(3)); }
            set { setFieldValue(3, craftsMgt.craftsMgtTools.IntToString(value)); }
		}
        /// <summary>
        /// Datanorm: Preiskennzeichen (S=Stukcpreis, P=Pauschalpreis, M=Meterpreis)
        /// </summary>
        public string core_Preiskz
        {
            get { return getFieldValue(3); }
            set { setFieldValue(3, value); }
        }
		/// <summary>
        /// Datanorm: Preis
		/// </summary>
        public double m_Preis
		{
            // Prices make the round trip through DoubleToCoreString_EN and StringToDouble;
            // assigning core_Preis skips that formatting, so text set there must be readable by
            // StringToDouble for m_Preis to return it.
            get { return craftsMgt.craftsMgtTools.StringToDouble(getFieldValue(4)); }
            set { setFieldValue(4, craftsMgt.craftsMgtTools.DoubleToCoreString_EN(value)); }
		}
        /// <summary>
        /// Datanorm: Preis
        /// </summary>
        public string core_Preis
        {
            get { return getFieldValue(4); }
            set { setFieldValue(4, value); }
        }
		/// <summary>
        /// Datanorm: Kennzeichen Rabattänderung
		/// </summary>
        public int m_Rabkz1
		{
            // The discount markers at 5 and 8 are int columns using StringToInt and IntToString.
            get { return craftsMgt.craftsMgtTools.StringToInt(getFieldValue(5)); }
            set { setFieldValue(5, craftsMgt.craftsMgtTools.IntToString(value)); }
		}
        /// <summary>
        /// Datanorm: Kennzeichen Rabattänderung
        /// </summary>
        public string core_Rabkz1
        {
            get { return getFieldValue(5); }
            set { setFieldValue(5, value); }
        }
		/// <summary>
        /// Datanorm: Rabattgruppe
		/// </summary>
        public string m_Rabgru
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(6), false); }
            // The discount group is text normalized with 6 before encoding.
            set { setFieldValue(6, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,6))); }
		}
        /// <summary>
        /// Datanorm: Rabattgruppe
        /// </summary>
        public string core_Rabgru
        {
            get { return getFieldValue(6); }
            set { setFieldValue(6, value); }
        }
		/// <summary>
        /// Datanorm: Rabatt
		/// </summary>
        public double m_Rabatt1
		{
            // Both discount values, at 7 and 9, are doubles using the same conversion pair as
            // m_Preis.
            get { return craftsMgt.craftsMgtTools.StringToDouble(getFieldValue(7)); }
            set { setFieldValue(7, craftsMgt.craftsMgtTools.DoubleToCoreString_EN(value)); }
		}
        /// <summary>
        /// Datanorm: Rabatt
        /// </summary>
        public string core_Rabatt1
        {
            get { return getFieldValue(7); }
            set { setFieldValue(7, value); }
        }
		/// <summary>
        /// Datanorm: Kennzeichen Rabattänderung
		/// </summary>
        public int m_Rabkz2
		{
            get { return craftsMgt.craftsMgtTools.StringToInt(getFieldValue(8)); }
            set { setFieldValue(8, craftsMgt.craftsMgtTools.IntToString(value)); }
		}
        /// <summary>
        /// Datanorm: Kennzeichen Rabattänderung
        /// </summary>
        public string core_Rabkz2
        {
            get { return getFieldValue(8); }
            set { setFieldValue(8, value); }
        }
		/// <summary>
        /// Datanorm: Rabatt
		/// </summary>
        public double m_Rabatt2
		{
            get { return craftsMgt.craftsMgtTools.StringToDouble(getFieldValue(9)); }
            set { setFieldValue(9, craftsMgt.craftsMgtTools.DoubleToCoreString_EN(value)); }
		}
        /// <summary>
        /// Datanorm: Rabatt
        /// </summary>
        public string core_Rabatt2
        {
            get { return getFieldValue(9); }
            set { setFieldValue(9, value); }
        }
		/// <summary>
        /// Datanorm: tatsächlicher Preis je Grundpreiseinheit
		/// </summary>
        public double m_PreisJe
		{
            // PreisJe is stored separately from Preis; nothing in this class derives one from the
            // other, so each one has to be set on its own.
            get { return craftsMgt.craftsMgtTools.StringToDouble(getFieldValue(10)); }
            set { setFieldValue(10, craftsMgt.craftsMgtTools.DoubleToCoreString_EN(value)); }
		}
        /// <summary>
        /// Datanorm: tatsächlicher Preis je Grundpreiseinheit
        /// </summary>
        public string core_PreisJe
        {
            get { return getFieldValue(10); }
            set { setFieldValue(10, value); }
        }
		/// <summary>
        /// boolean
		/// </summary>
        public bool m_ChgVkm2
		{
            // The trailing flag at 11 uses StringToBool and BoolToString.
            get { return craftsMgt.craftsMgtTools.StringToBool(getFieldValue(11)); }
            set { setFieldValue(11, craftsMgt.craftsMgtTools.BoolToString(value)); }
		}
        /// <summary>
        /// boolean
        /// </summary>
        public string core_ChgVkm2
        {
            get { return getFieldValue(11); }
            set { setFieldValue(11, value); }
        }
	}
}
