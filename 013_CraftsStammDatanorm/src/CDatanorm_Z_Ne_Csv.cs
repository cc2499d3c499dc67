using craftsMgt;
using craftsMgt.CsvObjects;

namespace CraftsStammDatanorm
{
	/// <summary>
	/// Record for a metal surcharge line. Its 8 columns are indexed in the order of the Attach
	/// string.
	/// </summary>
	public class CDatanorm_Z_Ne_Csv : SqlCsvResult
	{
		public CDatanorm_Z_Ne_Csv()
		{
			base.Attach("RecId;Lkz;Artnr;Art;JeMenge;BasisPreis;KgJeBasis;KgNe");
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
            set { setFieldValue(1, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value, 2))); }
		}
        /// <summary>
        /// Datanorm: Ländercode (AT)
        /// </summary>
        public string 
        core_Lkz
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
            set { setFieldValue(2, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value, 18))); }
		}
        /// <summary>
        /// Datanorm: Artikelnummer (1-ARTIKEL)
        /// </summary>
        public string 
        core_Artnr
        {
            get { return getFieldValue(2); }
            set { setFieldValue(2, value); }
        }
		/// <summary>
        /// Datanorm: Art (K=Kupferzuschlag, L=Legierungszuschlag, Z=Kupferabschlag, V=Edelstahlabschlag)
		/// </summary>
        public string m_Art
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(3), false); }
            // The surcharge type is trimmed to 2 characters, although the listed codes are only
            // one letter long.
            set { setFieldValue(3, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value, 2))); }
		}
        /// <summary>
        /// Datanorm: Art (K=Kupferzuschlag, L=Legierungszuschlag, Z=Kupferabschlag, V=Edelstahlabschlag)
        /// </summary>
        public string 
        core_Art
        {
            get { return getFieldValue(3); }
            set { setFieldValue(3, value); }
        }
		/// <summary>
        /// Datanorm: basierend auf der jeweiligen Menge
		/// </summary>
        public double m_JeMenge
		{
            get { return craftsMgt.craftsMgtTools.StringToDouble(getFieldValue(4)); }
            // Quantity, base price and both weight fields are doubles written with the
            // culture-independent _EN formatter.
            set { setFieldValue(4, craftsMgt.craftsMgtTools.DoubleToCoreString_EN(value)); }
		}
        /// <summary>
        /// Datanorm: basierend auf der jeweiligen Menge
        /// </summary>
        public string 
        core_JeMenge
        {
            get { return getFieldValue(4); }
            set { setFieldValue(4, value); }
        }
		/// <summary>
        /// Datanorm: Kupfer-Legierungs-Edelstahlpreis
		/// </summary>
        public double m_BasisPreis
		{
            get { return craftsMgt.craftsMgtTools.StringToDouble(getFieldValue(5)); }
            set { setFieldValue(5, craftsMgt.craftsMgtTools.DoubleToCoreString_EN(value)); }
		}
        /// <summary>
        /// Datanorm: Kupfer-Legierungs-Edelstahlpreis
        /// </summary>
        public string 
        core_BasisPreis
        {
            get { return getFieldValue(5); }
            set { setFieldValue(5, value); }
        }
		/// <summary>
        /// Datanorm: Kg je basis
		/// </summary>
        public double m_KgJeBasis
		{
            get { return craftsMgt.craftsMgtTools.StringToDouble(getFieldValue(6)); }
            set { setFieldValue(6, craftsMgt.craftsMgtTools.DoubleToCoreString_EN(value)); }
		}
        /// <summary>
        /// Datanorm: Kg je basis
        /// </summary>
        public string 
        core_KgJeBasis
        {
            get { return getFieldValue(6); }
            set { setFieldValue(6, value); }
        }
		/// <summary>
        /// Datanorm: Kg netto
		/// </summary>
        public double m_KgNe
		{
            get { return craftsMgt.craftsMgtTools.StringToDouble(getFieldValue(7)); }
            set { setFieldValue(7, craftsMgt.craftsMgtTools.DoubleToCoreString_EN(value)); }
		}
        /// <summary>
        /// Datanorm: Kg netto
        /// </summary>
        public string 
        core_KgNe
        {
            get { return getFieldValue(7); }
            set { setFieldValue(7, value); }
        }
	}
}
