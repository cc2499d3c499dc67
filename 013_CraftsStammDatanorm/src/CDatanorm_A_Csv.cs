using craftsMgt;
using craftsMgt.CsvObjects;
using System.Windows.Forms;

namespace CraftsStammDatanorm
{
	/// <summary>
	/// Record for a Datanorm article line. The column list passed to Attach fixes each field's
	/// index, so the properties below must keep the same order as that string.
	/// </summary>
	public class CDatanorm_A_Csv : SqlCsvResult
	{
		public CDatanorm_A_Csv()
		{
			// Reordering or inserting a name here shifts every index used by the getters and
			// setters that follow.
			base.Attach("RecId;Lkz;Artnr;Vkz;KzDrk1;Ktxt1;Ktxt2;Preiskz;PE;ME;Preis;Rabgru;HWgru;TextNr;ChgVkm2");
		}
		public int RecId
		{
			// RecId is written with plain ToString rather than IntToString, so its text form can
			// differ from the other integer columns.
			get { return craftsMgt.craftsMgtTools.StringToInt(getFieldValue(0)); }
			set { setFieldValue(0, value.ToString()); }
		}
        /// <summary>
        /// Datanorm: Ländercode (AT)
        /// </summary>
        public string m_Lkz
		{
			// Each field has two accessors. The m_ ones decode and encode the text and trim it to
			// the field length, while the core_ ones read and write the raw stored text unchanged.
			get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(1), false); }
			// The value is trimmed to the length first and encoded afterwards, so the stored text
			// can be longer than 2 characters once escaping is added.
			set { setFieldValue(1, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,2))); }
		}
        /// <summary>
        /// Datanorm: Ländercode (AT)
        /// </summary>
        public string core_Lkz
        {
            // Raw access skips trimming and encoding, so text set here must already be in encoded
            // form and within the field length.
            get { return getFieldValue(1); }
            set { setFieldValue(1, value); }
        }
		/// <summary>
        /// Datanorm: Artikelnummer (1-ARTIKEL)
		/// </summary>
        public string m_Artnr
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(2), false); }
            // Article numbers are cut to 18 characters, so two longer numbers that share their
            // first 18 characters end up identical.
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
        /// Datanorm: Gültigkeitskennzeichen für Preisänderung (Ä bzw. N)
		/// </summary>
        public string m_Vkz
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(3), false); }
            set { setFieldValue(3, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,1))); }
		}
        /// <summary>
        /// Datanorm: Gültigkeitskennzeichen für Preisänderung (Ä bzw. N)
        /// </summary>
        public string core_Vkz
        {
            get { return getFieldValue(3); }
            set { setFieldValue(3, value); }
        }
		/// <summary>
        /// Datanorm: DRK1 verwenden (Datenlieferant)
		/// </summary>
        public int m_KzDrk1
		{
            get { return craftsMgt.craftsMgtTools.StringToInt(getFieldValue(4)); }
            // The integer fields go through IntToString and StringToInt, so they read back only in
            // the form those helpers produce.
            set { setFieldValue(4, craftsMgt.craftsMgtTools.IntToString(value)); }
		}
        /// <summary>
        /// Datanorm: DRK1 verwenden (Datenlieferant)
        /// </summary>
        public string core_KzDrk1
        {
            get { return getFieldValue(4); }
            set { setFieldValue(4, value); }
        }
		/// <summary>
        /// Datanorm: Beschreibung (Zeile 1)
		/// </summary>
        public string m_Ktxt1
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(5), false); }
            set { setFieldValue(5, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,40))); }
		}
        /// <summary>
        /// Datanorm: Beschreibung (Zeile 1)
        /// </summary>
        public string core_Ktxt1
        {
            get { return getFieldValue(5); }
            set { setFieldValue(5, value); }
        }
		/// <summary>
        /// Datanorm: Beschreibung (Zeile 2)
		/// </summary>
        public string m_Ktxt2
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(6), false); }
            set { setFieldValue(6, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,40))); }
		}
        /// <summary>
        /// Datanorm: Beschreibung (Zeile 2)
        /// </summary>
        public string core_Ktxt2
        {
            get { return getFieldValue(6); }
            set { setFieldValue(6, value); }
        }
		/// <summary>
        /// Datanorm: Preiskennzeichen (S=Stukcpreis, P=Pauschalpreis, M=Meterpreis)
		/// </summary>
        public string m_Preiskz
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(7), false); }
            // In this record the price code is kept as one character of text, whereas the P record
            // holds the same column as an integer.
            set { setFieldValue(7, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,1))); }
		}
        /// <summary>
        /// Datanorm: Preiskennzeichen (S=Stukcpreis, P=Pauschalpreis, M=Meterpreis)
        /// </summary>
        public string core_Preiskz
        {
            get { return getFieldValue(7); }
            set { setFieldValue(7, value); }
        }
		/// <summary>
        /// Datanorm: Preiseinheit
		/// </summary>
        public int m_PE
		{
            get { return craftsMgt.craftsMgtTools.StringToInt(getFieldValue(8)); }
            set { setFieldValue(8, craftsMgt.craftsMgtTools.IntToString(value)); }
		}
        /// <summary>
        /// Datanorm: Preiseinheit
        /// </summary>
        public string core_PE
        {
            get { return getFieldValue(8); }
            set { setFieldValue(8, value); }
        }
		/// <summary>
        /// Datanorm: Mengeneinheit (ME, 1=Stk, 2=Pau, 4=kg, 5=t, 6=l, 7=m, 9=m², 10=m³, 11=kWh)
		/// </summary>
        public int m_ME
		{
            get { return craftsMgt.craftsMgtTools.StringToInt(getFieldValue(9)); }
            set { setFieldValue(9, craftsMgt.craftsMgtTools.IntToString(value)); }
		}
        /// <summary>
        /// Datanorm: Mengeneinheit (ME, 1=Stk, 2=Pau, 4=kg, 5=t, 6=l, 7=m, 9=m², 10=m³, 11=kWh)
        /// </summary>
        public string core_ME
        {
            get { return getFieldValue(9); }
            set { setFieldValue(9, value); }
        }
		/// <summary>
        /// Datanorm: Preis
		/// </summary>
        public double m_Preis
		{
            get { return craftsMgt.craftsMgtTools.StringToDouble(getFieldValue(10)); }
            // Prices are written through the _EN formatter, which keeps the stored text the same
            // whatever the current UI culture is.
            set { setFieldValue(10, craftsMgt.craftsMgtTools.DoubleToCoreString_EN(value)); }
		}
        /// <summary>
        /// Datanorm: Preis
        /// </summary>
        public string core_Preis
        {
            get { return getFieldValue(10); }
            set { setFieldValue(10, value); }
        }
		/// <summary>
        /// Datanorm: Datanorm-Rabattgruppe
		/// </summary>
        public string m_Rabgru
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(11), false); }
            set { setFieldValue(11, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,6))); }
		}
        /// <summary>
        /// Datanorm: Datanorm-Rabattgruppe
        /// </summary>
        public string core_Rabgru
        {
            get { return getFieldValue(11); }
            set { setFieldValue(11, value); }
        }
		/// <summary>
        /// Datanorm: Herstellgruppe des Datenlieferanten
		/// </summary>
        public string m_HWgru
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(12), false); }
            set { setFieldValue(12, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,3))); }
		}
        /// <summary>
        /// Datanorm: Herstellgruppe des Datenlieferanten
        /// </summary>
        public string core_HWgru
        {
            get { return getFieldValue(12); }
            set { setFieldValue(12, value); }
        }
		/// <summary>
        /// Datanorm: Textnummer für Artikeltext beim Datenlieferanten
		/// </summary>
        public string m_TextNr
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(13), false); }
            set { setFieldValue(13, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,8))); }
		}
        /// <summary>
        /// Datanorm: Textnummer für Artikeltext beim Datenlieferanten
        /// </summary>
        public string core_TextNr
        {
            get { return getFieldValue(13); }
            set { setFieldValue(13, value); }
        }
		/// <summary>
        /// boolean
		/// </summary>
        public bool m_ChgVkm2
		{
            get { return craftsMgt.craftsMgtTools.StringToBool(getFieldValue(14)); }
            // The flag column holds whatever BoolToString produces. Raw text written through
            // core_ChgVkm2 must use that same form for StringToBool to read it back.
            set { setFieldValue(14, craftsMgt.craftsMgtTools.BoolToString(value)); }
		}
        /// <summary>
        /// boolean
        /// </summary>
        public string core_ChgVkm2
        {
            get { return getFieldValue(14); }
            set { setFieldValue(14, value); }
        }
	}
}
