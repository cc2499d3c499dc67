/*
 * Helpers for building electronic invoices: a holder for one invoice line's values, a unit table
 * that turns free-text units into public unit codes, a two-step XSLT pipeline that renders an
 * invoice XML as HTML, and a lookup from file extension to MIME type. The unit and MIME tables
 * both read a "table" root of "record" elements, keep only promoted records, and index them by a
 * normalized key where the first occurrence wins. The unit table keeps the parsed document, so
 * SetKinds can edit records in place and Save can write them back. When no file name is given,
 * reading looks in a per-user folder and falls back to the module folder if the file is not there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using galveRa;
using saDtaConvert2;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using System.Runtime.InteropServices;


namespace lorriNo
{
    /// <summary>
    /// Plain value holder for one invoice position; the constructor only copies its arguments into
    /// the properties.
    /// </summary>
    class X86toXR_XRechnungWriter_Postphoned
    {
        public string PositionNo { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public double VatPercent { get; set; }
        public string VatCategory { get; set; }
        public string VatExemption { get; set; }
        public double UnitPrice { get; set; }
        public double LineAmount { get; set; }
        public double Quantity { get; set; }
        public string QuantityUnit { get; set; }
        public double Discount { get; set; }
        public double DiscountPercent { get; set; }
        public double PricePerQuantity { get; set; }
        public string ItemNo { get; set; }
        public string BarCode { get; set; }
        public string Note { get; set; }

        /// <summary>
        /// Optional arguments default to quantity 0, unit code C62, no discount, a price per
        /// quantity of 1 and null item number, barcode and note.
        /// </summary>
        public X86toXR_XRechnungWriter_Postphoned(string parPositionNo, string parName, string parDescription, double parVatPercent, string parVatCategory, string parVatExemption, double parUnitPrice, double parLineAmount, double parQuantity = 0.0, string parQuantityUnit = "C62", double parDiscount = 0.0, double parDiscountPercent = 0.0, double parPricePerQuantity = 1.0, string parItemNo = null, string parBarcode = null, string parNote = null)
        {
            this.PositionNo = parPositionNo;
            this.Name = parName;
            this.Description = parDescription;
            this.VatPercent = parVatPercent;
            this.VatCategory = parVatCategory;
            this.VatExemption = parVatExemption;
            this.UnitPrice = parUnitPrice;
            this.LineAmount = parLineAmount;
            this.Quantity = parQuantity;
            this.QuantityUnit = parQuantityUnit;
            this.Discount = parDiscount;
            this.DiscountPercent = parDiscountPercent;
            this.PricePerQuantity = parPricePerQuantity;
            this.ItemNo = parItemNo;
            this.BarCode = parBarcode;
            this.Note = parNote;
        }

    }


    [ComVisible(true)]
    public class X86toXR_Units // Einheiten-Tabelle zur Übersetzung von unbekannten Einheiten auf Einheiten (ISO-Code) bekannt bei XRechnungen
    {
        /// <summary>
        /// True after SetKinds has changed a record; reset to false by Load and by a successful
        /// Save.
        /// </summary>
        public bool Modified
        {
            get
            {
                return this.m_Modified;
            }
        }

        /// <summary>
        /// Counts the distinct promoted ISO codes; returns 0 after a failed load, because the index
        /// is then null.
        /// </summary>
        public int Count
        {
            get
            {
                if (this.m_indexIso == null) return 0;
                return this.m_indexIso.Keys.Count;
            }
        }

        /// <summary>
        /// Parsed unit table; m_indexIso points at its record nodes, so edits through the index
        /// change this document and Save writes them out.
        /// </summary>
        private NavXmlDocument m_xml;
        private System.Collections.Generic.Dictionary<string, INavXml> m_indexIso;
        /// <summary>
        /// Maps an uppercased alternative spelling of a unit to the uppercased ISO code it stands
        /// for.
        /// </summary>
        private System.Collections.Generic.Dictionary<string, string> m_indexKinds;

        private bool m_Modified;

        public X86toXR_Units(string bsFileName = null)
        {
            this.Load(bsFileName);
        }

        /// <summary>
        /// Positions follow the key order of m_indexIso, so callers walk 0 to Count-1; the keys are
        /// copied to a new array on each call and out-of-range indexes give null.
        /// </summary>
        public string GetCode(int nIndex)
        {
            if (nIndex < 0 || nIndex >= this.Count)
            {
                return null;
            }
            return this.m_indexIso.Keys.ToArray<string>()[nIndex];
        }

        /// <summary>
        /// Keys were uppercased in Load, so the code must be passed in uppercase; an unknown code
        /// gives an empty string.
        /// </summary>
        public string GetDescription(string code)
        {
            if (!this.m_indexIso.ContainsKey(code))
            {
                return "";
            }
            return this.m_indexIso[code].Get("description");
        }

        /// <summary>
        /// Joins the record's non-empty kind codes with single spaces in document order, e.g. kinds
        /// "Stk" and "St" give "Stk St"; an unknown code gives "".
        /// </summary>
        public string GetKinds(string code)
        {
            string text = "";
            if (this.m_indexIso.ContainsKey(code))
            {
                for (INavXml navXml = this.m_indexIso[code].FirstChild; navXml != null; navXml = navXml.NextSibling)
                {
                    if (navXml.Name == "kind")
                    {
                        string text2 = navXml.Get("code");
                        if (!string.IsNullOrEmpty(text2))
                        {
                            if (!string.IsNullOrEmpty(text))
                            {
                                text += " ";
                            }
                            text += text2;
                        }
                    }
                }
            }
            return text;
        }

        /// <summary>
        /// Replaces a record's alias list: the old aliases leave the reverse index first, then the
        /// record's elements are cleared and rebuilt from the space-separated list.
        /// </summary>
        public void SetKinds(string code, string kinds)
        {
            if (this.m_indexIso.ContainsKey(code))
            {
                INavXml navXml = this.m_indexIso[code];
                for (INavXml navXml2 = navXml.FirstChild; navXml2 != null; navXml2 = navXml2.NextSibling)
                {
                    if (navXml2.Name == "kind")
                    {
                        // Dropping these keys first lets the new list reuse aliases the record had
                        // before.
                        string key = navXml2.Get("code").ToUpperInvariant();
                        if (this.m_indexKinds.ContainsKey(key))
                        {
                            this.m_indexKinds.Remove(key);
                        }
                    }
                }
                navXml.RemoveElements();
                // Example: " Stk  St Stk " is trimmed and collapsed to "Stk St Stk"; the second
                // "Stk" is skipped because the first one is already indexed.
                string text = kinds.Trim().Replace("  ", " ");
                string[] array = text.Split(new char[]
                {
                    ' '
                });
                foreach (string text2 in array)
                {
                    string key2 = text2.ToUpperInvariant();
                    // An alias that already maps to any code, this one or another, is neither
                    // indexed nor written again.
                    if (!this.m_indexKinds.ContainsKey(key2))
                    {
                        this.m_indexKinds.Add(key2, code);
                        navXml.AppendElement("kind").AppendAttribute("code").Text = text2;
                    }
                }
                // Set even when no alias was added, so Save is flagged after any call for a known
                // code.
                this.m_Modified = true;
            }
        }

        /// <summary>
        /// Returns false if the file cannot be loaded or its root is not "table"; a record counts
        /// only if it is promoted and has a non-empty iso value.
        /// </summary>
        public bool Load(string bsFileName = null)
        {
            if (string.IsNullOrEmpty(bsFileName))
            {
                bsFileName = this.GetDefaulFileName(false);
            }
            // A freshly loaded table is unmodified; only SetKinds marks it for Save.
            this.m_Modified = false;
            // Cleared before loading so a failed load leaves no entries from an earlier file.
            this.m_indexIso = null;
            this.m_indexKinds = null;
            this.m_xml = new NavXmlDocument();
            if (this.m_xml.Load(bsFileName) && this.m_xml.Name == "table")
            {
                this.m_indexIso = new System.Collections.Generic.Dictionary<string, INavXml>();
                this.m_indexKinds = new System.Collections.Generic.Dictionary<string, string>();
                for (INavXml navXml = this.m_xml.FirstChild; navXml != null; navXml = navXml.NextSibling)
                {
                    if (navXml.Name == "record" && navXml.GetBool("promoted"))
                    {
                        // Uppercasing makes "c62" and "C62" one key; a later record with the same
                        // code is ignored.
                        string text = navXml.Get("iso").ToUpperInvariant();
                        if (!string.IsNullOrEmpty(text) && !this.m_indexIso.ContainsKey(text))
                        {
                            this.m_indexIso.Add(text, navXml);
                            for (INavXml navXml2 = navXml.FirstChild; navXml2 != null; navXml2 = navXml2.NextSibling)
                            {
                                if (navXml2.Name == "kind")
                                {
                                    string text2 = navXml2.Get("code").ToUpperInvariant();
                                    // When two records list the same alias, the first record in
                                    // the file keeps it.
                                    if (!this.m_indexKinds.ContainsKey(text2))
                                    {
                                        this.m_indexKinds.Add(text2, text);
                                    }
                                }
                            }
                        }
                    }
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Writes the retained document with any SetKinds edits; without a name it always targets
        /// the per-user file, never the module folder, and Modified is cleared only on success.
        /// </summary>
        public bool Save(string bsFileName = null)
        {
            if (string.IsNullOrEmpty(bsFileName))
            {
                bsFileName = this.GetDefaulFileName(true);
            }
            if (!this.m_xml.Save(bsFileName))
            {
                return false;
            }
            this.m_Modified = false;
            return true;
        }

        /// <summary>
        /// For loading, the per-user file is used if it exists, otherwise the copy next to the
        /// module; for saving, the per-user path is returned whether or not the file exists.
        /// </summary>
        private string GetDefaulFileName(bool forSave)
        {
            string text = NavSystemTools.GetTelvoViaUserFolder("X86toXR");
            string text2 = "\\X86toXR_UnitCodes.xml";
            if (!forSave && !File.Exists(text + text2))
            {
                text = NavSystemTools.GetModuleFolder();
            }
            return text + text2;
        }

        /// <summary>
        /// Code returned for any unit found neither as an ISO code nor as an alias.
        /// </summary>
        public string DefaultUnitCode
        {
            get
            {
                return "C62";
            }
        }
        /// <summary>
        /// After resolving, PCE is swapped for H87; e.g. "pce." becomes PCE and then H87, but only
        /// if PCE is in the table, otherwise the result is C62.
        /// </summary>
        public string GetPublicCode(string unit)
        {
            unit = _GetPublicCode(unit);
            if (unit != null)
            {
                if (unit == "PCE")
                {
                    unit = "H87";
                }
            }
            return unit;
        }

        private string _GetPublicCode(string unit)
        {
            // Normalizes by trimming whitespace, dropping trailing dots and uppercasing, e.g. "
            // kg. " becomes "KG".
            unit = unit.Trim().TrimEnd(new char[] { '.' }).ToUpperInvariant();
            // ISO codes are tried first, then aliases, then the default code.
            if (this.m_indexIso.ContainsKey(unit))
            {
                return unit;
            }
            if (this.m_indexKinds.ContainsKey(unit))
            {
                return this.m_indexKinds[unit];
            }
            return this.DefaultUnitCode;
        }
    }


    /// <summary>
    /// Renders an invoice XML as HTML in two XSLT steps and collects a text log of the run in
    /// Messages, which grows across calls.
    /// </summary>
    public class X86toXR_Html
    {
        private StringBuilder m_Messages = new StringBuilder("");

        public string Messages
        {
            get
            {
                return this.m_Messages.ToString();
            }
        }

        /// <summary>
        /// Returns true only if both steps succeed; the optional display step does not change the
        /// result.
        /// </summary>
        public bool Transform(string bsXRechnungFileName, string bsHtmlFileName, bool fShowWithShell)
        {
            XsltTransformer xslTransformer = new XsltTransformer();
            string componentFolder = "kosit\\xsl\\";
            // The intermediate result of step one goes to this temporary file and is deleted after
            // step two.
            string bsHtmlTempFileName = NavSystemTools.GetTempFileName(".xml");
            string componentFileName = NavHtmlTools.GetComponentFileName("cii-xr.xsl", componentFolder);
            string componentFileName2 = NavHtmlTools.GetComponentFileName("xrechnung-html.xsl", componentFolder);

            bool fResult = false;
            this.m_Messages.AppendFormat("Input: {0}\r\n", bsXRechnungFileName);
            this.m_Messages.AppendFormat("Schritt-1: {0}\r\n", componentFileName);
            this.m_Messages.AppendFormat("temporär: {0}\r\n", bsHtmlTempFileName);
            this.m_Messages.AppendFormat("Schritt-2: {0}\r\n", componentFileName2);
            this.m_Messages.AppendFormat("Output: {0}\r\n", bsHtmlFileName);

            // Step two runs only if step one succeeded, since it reads step one's output.
            if (xslTransformer.Transform(bsXRechnungFileName, componentFileName, bsHtmlTempFileName))
            {
                fResult = xslTransformer.Transform(bsHtmlTempFileName, componentFileName2, bsHtmlFileName);
            }
            // The transformer's messages are appended whether the steps failed or not.
            this.m_Messages.AppendLine(xslTransformer.Messages);
            // Dropped on success and on failure, so no intermediate file is left behind.
            NavSystemTools.DropFile(bsHtmlTempFileName);
            if (fShowWithShell)
            {
                if (fResult)
                {
                    // Opens the HTML with the shell's default handler; if the start throws, the
                    // error text goes into Messages and true is still returned.
                    try
                    {
                        ProcessStartInfo p = new ProcessStartInfo(bsHtmlFileName);
                        p.UseShellExecute = true;
                        Process s = new Process();
                        s.StartInfo = p;
                        s.Start();
                    }
                    catch (System.Exception ex)
                    {
                        m_Messages.AppendLine(NavSystemTools.GetMessageFromException(ex));
                    }
                }
            }
            return fResult;
        }
    }


    /// <summary>
    /// Lookup from file extension to MIME type, loaded from an XML table at construction.
    /// </summary>
    [ComVisible(true)]
    public class X86toXR_MimeTypes
    {
        private System.Collections.Generic.Dictionary<string, string> m_MimeTypes;

        public X86toXR_MimeTypes(string bsFileName = null)
        {
            this.Load(bsFileName);
        }

        public string GetMimeTypeFromFileName(string name)
        {
            // Path.GetExtension keeps the leading dot, so "Rechnung.PDF" is looked up as ".pdf".
            return this.GetMimeTypeFromExtension(Path.GetExtension(name));
        }

        /// <summary>
        /// Extensions are lowercased before lookup; null means the extension is not in the table.
        /// </summary>
        public string GetMimeTypeFromExtension(string ext)
        {
            ext = ext.ToLowerInvariant();
            if (m_MimeTypes.ContainsKey(ext))
            {
                return m_MimeTypes[ext];
            }
            return null;
        }

        /// <summary>
        /// Rebuilds the map from promoted records keyed by lowercased extension; the first record
        /// for an extension wins, and the method returns false if the file cannot be loaded or its
        /// root is not "table".
        /// </summary>
        public bool Load(string bsFileName = null)
        {
            if (string.IsNullOrEmpty(bsFileName))
            {
                bsFileName = this.GetDefaulFileName(false);
            }
            this.m_MimeTypes = null;
            NavXmlDocument xml = new NavXmlDocument();
            if (xml.Load(bsFileName) && xml.Name == "table")
            {
                this.m_MimeTypes = new System.Collections.Generic.Dictionary<string, string>();
                for (INavXml record = xml.FirstChild; record != null; record = record.NextSibling)
                {
                    if (record.Name == "record" && record.GetBool("promoted"))
                    {
                        string text = record.Get("extension").ToLowerInvariant();
                        string value = record.Get("mimetype");
                        if (!string.IsNullOrEmpty(text) && !this.m_MimeTypes.ContainsKey(text))
                        {
                            this.m_MimeTypes.Add(text, value);
                        }
                    }
                }
                return true;
            }
            return false;
        }


        /// <summary>
        /// Same fallback rule as in the unit table, applied to the MIME type file.
        /// </summary>
        private string GetDefaulFileName(bool forSave)
        {
            string text = NavSystemTools.GetTelvoViaUserFolder("X86toXR");
            string text2 = "\\X86toXR_MimeTypes.xml";
            if (!forSave && !File.Exists(text + text2))
            {
                text = NavSystemTools.GetModuleFolder();
            }
            return text + text2;
        }
    }

}
