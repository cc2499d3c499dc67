using craftsMgt;
using craftsMgt.CsvObjects;

namespace CraftsStammDatanorm
{
	/// <summary>
	/// Record for one accessory or set line. It links an article to a referenced article and a
	/// quantity.
	/// </summary>
	public class CDatanorm_J_Zubehoer_Csv : SqlCsvResult
	{
		public CDatanorm_J_Zubehoer_Csv()
		{
			// The column order sets each property's index.
			base.Attach("RecId;Lkz;Artnr;LfdNr;RefLkz;RefArtnr;RefMenge");
		}
		public int RecId
		{
			get { return craftsMgt.craftsMgtTools.StringToInt(getFieldValue(0)); }
			// RecId uses ToString rather than IntToString.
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
        /// Datanorm: Laufende Zubehör-Nummer von 1-99 zum Artikel
		/// </summary>
        public string m_LfdNr
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(3), false); }
            // The running number is text trimmed to 2 characters, which fits values up to 99.
            set { setFieldValue(3, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,2))); }
		}
        /// <summary>
        /// Datanorm: Laufende Zubehör-Nummer von 1-99 zum Artikel
        /// </summary>
        public string core_LfdNr
        {
            get { return getFieldValue(3); }
            set { setFieldValue(3, value); }
        }
		/// <summary>
        /// Datanorm: Ländercode des zugehörigen Artikelsatzes
		/// </summary>
        public string m_RefLkz
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(4), false); }
            set { setFieldValue(4, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,2))); }
		}
        /// <summary>
        /// Datanorm: Ländercode des zugehörigen Artikelsatzes
        /// </summary>
        public string core_RefLkz
        {
            get { return getFieldValue(4); }
            set { setFieldValue(4, value); }
        }
		/// <summary>
        /// Datanorm: Artikelnummer des zugehörenden Artikelsatzes
		/// </summary>
        public string m_RefArtnr
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(5), false); }
            // The reference article number is trimmed to 18 characters, the same length as Artnr,
            // so the two can be matched.
            set { setFieldValue(5, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,18))); }
		}
        /// <summary>
        /// Datanorm: Artikelnummer des zugehörenden Artikelsatzes
        /// </summary>
        public string core_RefArtnr
        {
            get { return getFieldValue(5); }
            set { setFieldValue(5, value); }
        }
		/// <summary>
        /// Datanorm: Menge des Bezugsartikel für ein Set oder eine Baugruppe
		/// </summary>
        public double m_RefMenge
		{
            get { return craftsMgt.craftsMgtTools.StringToDouble(getFieldValue(6)); }
            // The reference quantity is a double written with the culture-independent _EN
            // formatter.
            set { setFieldValue(6, craftsMgt.craftsMgtTools.DoubleToCoreString_EN(value)); }
		}
        /// <summary>
        /// Datanorm: Menge des Bezugsartikel für ein Set oder eine Baugruppe
        /// </summary>
        public string core_RefMenge
        {
            get { return getFieldValue(6); }
            set { setFieldValue(6, value); }
        }
	}
}
