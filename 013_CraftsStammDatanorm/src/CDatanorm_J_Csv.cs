using craftsMgt;
using craftsMgt.CsvObjects;
using System.Windows.Forms;

namespace CraftsStammDatanorm
{
	/// <summary>
	/// Record for a service position. It has no Lkz column, and index 1 holds the validity code.
	/// </summary>
	public class CDatanorm_J_Csv : SqlCsvResult
	{
		public CDatanorm_J_Csv()
		{
			// The column order here sets the index used by every property, so changes must be kept
			// in step.
			base.Attach("RecId;Vkz;PktNr;LfdNr;Suchen;Txt1;ArtLkz;ArtNr;Aufwand");
		}
		public int RecId
		{
			get { return craftsMgt.craftsMgtTools.StringToInt(getFieldValue(0)); }
			// RecId uses ToString rather than IntToString.
			set { setFieldValue(0, value.ToString()); }
		}
        /// <summary>
        /// Datanorm: Gültigkeitskennzeichen (Ä = geändert, N = neu)
        /// </summary>
        public string m_Vkz
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(1), false); }
            set { setFieldValue(1, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value, 1))); }
		}
        /// <summary>
        /// Datanorm: Gültigkeitskennzeichen (Ä = geändert, N = neu)
        /// </summary>
        public string core_Vkz
        {
            get { return getFieldValue(1); }
            set { setFieldValue(1, value); }
        }
		/// <summary>
        /// Datanorm: Positionsnummer im Satz 'J'; steigende Nummerierung 1 bis n...
		/// </summary>
        public string m_PktNr
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(2), false); }
            // The position number is text cut to 17 characters, so it sorts and compares as a
            // string, not as a number.
            set { setFieldValue(2, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value, 17))); }
		}
        /// <summary>
        /// Datanorm: Positionsnummer im Satz 'J'; steigende Nummerierung 1 bis n...
        /// </summary>
        public string core_PktNr
        {
            get { return getFieldValue(2); }
            set { setFieldValue(2, value); }
        }
		/// <summary>
        /// Datanorm: Laufende Nummerierung 1 1-9, 2 a-z
		/// </summary>
        public string m_LfdNr
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(3), false); }
            set { setFieldValue(3, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value, 3))); }
		}
        /// <summary>
        /// Datanorm: Laufende Nummerierung 1 1-9, 2 a-z
        /// </summary>
        public string core_LfdNr
        {
            get { return getFieldValue(3); }
            set { setFieldValue(3, value); }
        }
		/// <summary>
        /// Datanorm: Suchbegriff für den Positionstext sowie weiterer Informationstext. Wird mit @ an den letzen Charakter angehangen, wenn er mit Pos. 43 weitergeht.
		/// </summary>
        public string m_Suchen
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(4), false); }
            // The search term is cut to 15 characters before encoding, so an @ placed after the
            // 15th character is lost.
            set { setFieldValue(4, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value, 15))); }
		}
        /// <summary>
        /// Datanorm: Suchbegriff für den Positionstext sowie weiterer Informationstext. Wird mit @ an den letzen Charakter angehangen, wenn er mit Pos. 43 weitergeht.
        /// </summary>
        public string core_Suchen
        {
            get { return getFieldValue(4); }
            set { setFieldValue(4, value); }
        }
		/// <summary>
        /// Datanorm: Funktionale Position im Satz 'J'; Angabe von Pos. 1 inkl. Beschreibung oder Handlungshinweise zur Erstellung des Angebotes oder zum Verhalten nach der Vergabe.
		/// </summary>
        public string m_Txt1
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(5), false); }
            // The text line is cut to 42 characters before encoding.
            set { setFieldValue(5, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value, 42))); }
		}
        /// <summary>
        /// Datanorm: Funktionale Position im Satz 'J'; Angabe von Pos. 1 inkl. Beschreibung oder Handlungshinweise zur Erstellung des Angebotes oder zum Verhalten nach der Vergabe.
        /// </summary>
        public string core_Txt1
        {
            get { return getFieldValue(5); }
            set { setFieldValue(5, value); }
        }
		/// <summary>
        /// Datanorm: Ländercode Artikelnummer
		/// </summary>
        public string m_ArtLkz
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(6), false); }
            set { setFieldValue(6, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value, 2))); }
		}
        /// <summary>
        /// Datanorm: Ländercode Artikelnummer
        /// </summary>
        public string core_ArtLkz
        {
            get { return getFieldValue(6); }
            set { setFieldValue(6, value); }
        }
		/// <summary>
        /// Datanorm: Artikelnummer (1-ARTIKEL)
		/// </summary>
        public string m_ArtNr
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(7), false); }
            set { setFieldValue(7, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value, 18))); }
		}
        /// <summary>
        /// Datanorm: Artikelnummer (1-ARTIKEL)
        /// </summary>
        public string core_ArtNr
        {
            get { return getFieldValue(7); }
            set { setFieldValue(7, value); }
        }
		/// <summary>
        /// Datanorm: erforderlicher Aufwand
		/// </summary>
        public double m_Aufwand
		{
            get { return craftsMgt.craftsMgtTools.StringToDouble(getFieldValue(8)); }
            // The effort value is a double written with the culture-independent _EN formatter.
            set { setFieldValue(8, craftsMgt.craftsMgtTools.DoubleToCoreString_EN(value)); }
		}
        /// <summary>
        /// Datanorm: erforderlicher Aufwand
        /// </summary>
        public string core_Aufwand
        {
            get { return getFieldValue(8); }
            set { setFieldValue(8, value); }
        }
	}
}
