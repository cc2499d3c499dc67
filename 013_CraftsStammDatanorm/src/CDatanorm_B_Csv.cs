/*
 * Wraps one row of a semicolon-separated result set with sixteen columns as typed properties,
 * built on SqlCsvResult. The constructor registers the column names with Attach, and every
 * property then reads or writes its column by zero-based position through getFieldValue and
 * setFieldValue. Most columns have two views of one stored slot: an m_ property that converts to
 * string, int, double or bool through craftsMgtTools, and a core_ property that hands over the
 * stored text unchanged. A write through either view changes what the other one returns, because
 * both use the same slot.
 */
using craftsMgt;
using craftsMgt.CsvObjects;

namespace CraftsStammDatanorm
{
	public class CDatanorm_B_Csv : SqlCsvResult
	{
		/// <summary>
		/// The order of names in this header fixes the indexes used below: RecId is 0, Lkz 1, Artnr
		/// 2, and so on up to ChgEAN at 15. Inserting or reordering a name shifts every later
		/// column, so each getFieldValue and setFieldValue index after it would have to move too.
		/// </summary>
		public CDatanorm_B_Csv()
		{
			base.Attach("RecId;Lkz;Artnr;Matchcode;Bstnr;Katalogseite;CuMerker;CuBasispreis;CuGewicht;EANcode;AnbindeNr;Warengruppe;Kostenart;VPE;ChgSuchen;ChgEAN");
		}
		public int RecId
		{
			// Column 0 is read through StringToInt, but the setter writes plain ToString output
			// rather than going through IntToString like the other int columns.
			get { return craftsMgt.craftsMgtTools.StringToInt(getFieldValue(0)); }
			set { setFieldValue(0, value.ToString()); }
		}
        /// <summary>
        /// Datanorm: Ländercode (AT)
        /// </summary>
        public string m_Lkz
		{
            // On read the stored text goes through csvDecode with false; on write the value first
            // goes through NormalizeString with 2 and then csvEncode, so the slot holds the
            // normalized, encoded form, not the raw input.
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(1), false); }
            set { setFieldValue(1, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,2))); }
		}
        /// <summary>
        /// Datanorm: Ländercode (AT)
        /// </summary>
        public string core_Lkz {
            // Raw access to column 1 with no decoding on read and no normalizing or encoding on
            // write, so text assigned here must already be in stored form for m_Lkz to read it
            // back correctly.
            get { return getFieldValue(1); }
            set { setFieldValue(1, value); }
        }
		/// <summary>
        /// Datanorm: Artikelnummer (1-ARTIKEL)
		/// </summary>
        public string m_Artnr
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(2), false); }
            // Same pattern as m_Lkz on column 2, with 18 passed to NormalizeString.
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
        /// Datanorm: Matchcode
		/// </summary>
        public string m_Matchcode
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(3), false); }
            // Column 3 here and column 4 in m_Bstnr both pass 20 to NormalizeString; the decode
            // and encode steps match the other text columns.
            set { setFieldValue(3, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,20))); }
		}
        /// <summary>
        /// Datanorm: Matchcode
        /// </summary>
        public string core_Matchcode
        {
            get { return getFieldValue(3); }
            set { setFieldValue(3, value); }
        }
		/// <summary>
        /// Datanorm: Bestellnummer des Herstellers
		/// </summary>
        public string m_Bstnr
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(4), false); }
            set { setFieldValue(4, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,20))); }
		}
        /// <summary>
        /// Datanorm: Bestellnummer des Herstellers
        /// </summary>
        public string core_Bstnr
        {
            get { return getFieldValue(4); }
            set { setFieldValue(4, value); }
        }
		/// <summary>
        /// Datanorm: Seitennummer im Katalog
		/// </summary>
        public string m_Katalogseite
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(5), false); }
            set { setFieldValue(5, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,8))); }
		}
        /// <summary>
        /// Datanorm: Seitennummer im Katalog
        /// </summary>
        public string core_Katalogseite
        {
            get { return getFieldValue(5); }
            set { setFieldValue(5, value); }
        }
		/// <summary>
        /// Datanorm: Kupferpreis-Merker
		/// </summary>
        public int m_CuMerker
		{
            // Integer columns go through StringToInt and IntToString rather than the csv encode
            // and decode pair, so no NormalizeString step applies to them.
            get { return craftsMgt.craftsMgtTools.StringToInt(getFieldValue(6)); }
            set { setFieldValue(6, craftsMgt.craftsMgtTools.IntToString(value)); }
		}
        /// <summary>
        /// Datanorm: Kupferpreis-Merker
        /// </summary>
        public string core_CuMerker
        {
            get { return getFieldValue(6); }
            set { setFieldValue(6, value); }
        }
		/// <summary>
        /// Datanorm: Kupferpreis-Basis
		/// </summary>
        public int m_CuBasispreis
		{
            // Column 7 uses the same int conversion pair as column 6.
            get { return craftsMgt.craftsMgtTools.StringToInt(getFieldValue(7)); }
            set { setFieldValue(7, craftsMgt.craftsMgtTools.IntToString(value)); }
		}
        /// <summary>
        /// Datanorm: Kupferpreis-Basis
        /// </summary>
        public string core_CuBasispreis
        {
            get { return getFieldValue(7); }
            set { setFieldValue(7, value); }
        }
		/// <summary>
        /// Datanorm: Metergewicht für Kupferpreis (kg/m)
		/// </summary>
        public double m_CuGewicht
		{
            // Doubles are written with DoubleToCoreString_EN and read with StringToDouble;
            // core_CuGewicht exposes the written text directly, for example to copy a value
            // between rows without a round trip through double.
            get { return craftsMgt.craftsMgtTools.StringToDouble(getFieldValue(8)); }
            set { setFieldValue(8, craftsMgt.craftsMgtTools.DoubleToCoreString_EN(value)); }
		}
        /// <summary>
        /// Datanorm: Metergewicht für Kupferpreis (kg/m)
        /// </summary>
        public string core_CuGewicht
        {
            get { return getFieldValue(8); }
            set { setFieldValue(8, value); }
        }
		/// <summary>
        /// Datanorm: EAN-Artikelcode
		/// </summary>
        public string m_EANcode
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(9), false); }
            // The code is handled as text, normalized with 14 and csv-encoded, and never converted
            // to a number here.
            set { setFieldValue(9, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,14))); }
		}
        /// <summary>
        /// Datanorm: EAN-Artikelcode
        /// </summary>
        public string core_EANcode
        {
            get { return getFieldValue(9); }
            set { setFieldValue(9, value); }
        }
		/// <summary>
        /// Datanorm: Anbinderung an Artikelnummer
		/// </summary>
        public string m_AnbindeNr
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(10), false); }
            // Column 10 is text normalized with 20, the same limit as m_Matchcode and m_Bstnr.
            set { setFieldValue(10, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,20))); }
		}
        /// <summary>
        /// Datanorm: Anbinderung an Artikelnummer
        /// </summary>
        public string core_AnbindeNr
        {
            get { return getFieldValue(10); }
            set { setFieldValue(10, value); }
        }
		/// <summary>
        /// Datanorm: Datanorm-Warengruppe
		/// </summary>
        public string m_Warengruppe
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(11), false); }
            // Column 11 is normalized with 10, and column 12 in m_Kostenart with 2, before
            // encoding.
            set { setFieldValue(11, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,10))); }
		}
        /// <summary>
        /// Datanorm: Datanorm-Warengruppe
        /// </summary>
        public string core_Warengruppe
        {
            get { return getFieldValue(11); }
            set { setFieldValue(11, value); }
        }
		/// <summary>
        /// Datanorm: Kostenart für Garantie (Kostenartenschlüssel)
		/// </summary>
        public string m_Kostenart
		{
            get { return craftsMgt.craftsMgtTools.csvDecode(getFieldValue(12), false); }
            set { setFieldValue(12, craftsMgt.craftsMgtTools.csvEncode(craftsMgt.craftsMgtTools.NormalizeString(value,2))); }
		}
        /// <summary>
        /// Datanorm: Kostenart für Garantie (Kostenartenschlüssel)
        /// </summary>
        public string core_Kostenart
        {
            get { return getFieldValue(12); }
            set { setFieldValue(12, value); }
        }
		/// <summary>
        /// Datanorm: Verpackungseinheit (Anzahl Grundpreiseinheiten)
		/// </summary>
        public int m_VPE
		{
            get { return craftsMgt.craftsMgtTools.StringToInt(getFieldValue(13)); }
            // Column 13 is the last int column and uses StringToInt and IntToString.
            set { setFieldValue(13, craftsMgt.craftsMgtTools.IntToString(value)); }
		}
        /// <summary>
        /// Datanorm: Verpackungseinheit (Anzahl Grundpreiseinheiten)
        /// </summary>
        public string core_VPE
        {
            get { return getFieldValue(13); }
            set { setFieldValue(13, value); }
        }
		/// <summary>
        /// boolean
		/// </summary>
        public bool m_ChgSuchen
		{
            // The two flag columns, 14 and 15, go through StringToBool and BoolToString; their
            // core_ views return whatever text BoolToString or a direct core_ write left in the
            // slot.
            get { return craftsMgt.craftsMgtTools.StringToBool(getFieldValue(14)); }
            set { setFieldValue(14, craftsMgt.craftsMgtTools.BoolToString(value)); }
		}
        /// <summary>
        /// boolean
        /// </summary>
        public string core_ChgSuchen
        {
            get { return getFieldValue(14); }
            set { setFieldValue(14, value); }
        }
		/// <summary>
        /// boolean
		/// </summary>
        public bool m_ChgEAN
		{
            get { return craftsMgt.craftsMgtTools.StringToBool(getFieldValue(15)); }
            set { setFieldValue(15, craftsMgt.craftsMgtTools.BoolToString(value)); }
		}
        /// <summary>
        /// boolean
        /// </summary>
        public string core_ChgEAN
        {
            get { return getFieldValue(15); }
            set { setFieldValue(15, value); }
        }
	}
}
