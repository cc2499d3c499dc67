/*
 * Holds a party's address, contact, tax and bank data as plain strings and converts it between
 * three forms. It reads a GAEB 2000 structure through IsaGaeb2kStructure, reads and writes a GAEB
 * XML tree through INavXml, and holds the values in this object. Init empties every field, creates
 * a new bank list and sets the country ID to "DE"; both readers call it first, so a reused object
 * keeps nothing from before. ToGaebXml appends an Address element, limits field lengths and writes
 * optional fields only when they are not blank. Tax and extension fields go on the passed node
 * itself.
 */
using System;
using System.Runtime.InteropServices;
using saDtaConvert2;
using galveRa;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Schema;

namespace lorriNo
{
    /// <summary>
    /// Exposed to COM, so the public members make up its COM interface.
    /// </summary>
    [ComVisible(true)]
    public class X86toXR_Address
    {
        public string Name1
        {
            set; get;
        }
        public string Name2
        {
            set; get;
        }
        public string Name3
        {
            set; get;
        }
        public string Name4
        {
            set; get;
        }
        public string Street
        {
            set; get;
        }
        public string PCode
        {
            set; get;
        }
        public string City
        {
            set; get;
        }
        public string Country
        {
            set; get;
        }
        public string ILN
        {
            set; get;
        }
        public string Contact
        {
            set; get;
        }
        public string Phone
        {
            set; get;
        }
        public string Fax
        {
            set; get;
        }
        public string EMail
        {
            set; get;
        }
        public string VATID
        {
            set; get;
        }
        /// <summary>
        /// Init replaces this with a new empty list, so a list reference taken earlier stops
        /// reflecting this object after a reload.
        /// </summary>
        public List<X86toXR_Bank> Bank
        {
            set; get;
        }
        /// <summary>
        /// Pads the list with empty entries until index n exists, then returns that entry. Example:
        /// with one entry, getBank(2) adds two empty banks and returns the third. ToArray copies
        /// only the references, so the returned bank is the stored object and edits to it change
        /// the list.
        /// </summary>
        public X86toXR_Bank getBank(int n)
        {
            while (Bank.Count < (n + 1))
                Bank.Add(new X86toXR_Bank());

            return (X86toXR_Bank)Bank.ToArray().GetValue(n);
        }

        public string TaxNo
        {
            set; get;
        }

        /// <summary>
        /// Written only when ToGaebXml gets settings, as an Additional element with the settings'
        /// prefix. It is read back from Additional in GAEB XML, or from _GaebXml_Additional in GAEB
        /// 2000.
        /// </summary>
        public string _bridetia_Additional
        {
            set; get;
        }
        public string _bridetia_CountryID
        {
            set; get;
        }

        /// <summary>
        /// Init is virtual, so the override in a derived type already runs during this base
        /// constructor.
        /// </summary>
        public X86toXR_Address()
        {
            Init();
        }

        public virtual void Init()
        {
            Name1 = "";
            Name2 = "";
            Name3 = "";
            Name4 = "";
            Street = "";
            PCode = "";
            City = "";
            Country = "";
            ILN = "";
            Contact = "";
            Phone = "";
            Fax = "";
            EMail = "";
            VATID = "";
            Bank = new List<X86toXR_Bank>();
            TaxNo = "";

            _bridetia_Additional = "";
            // Default country ID. Both readers set it again whenever the source leaves the field
            // empty.
            _bridetia_CountryID = "DE";
        }
        /// <summary>
        /// Reads the GAEB 2000 Adresse element, whose fields have German names. Without that
        /// element, the address fields keep Init's empty values, but the tax and extension fields
        /// are still read from the passed structure itself.
        /// </summary>
        public virtual void FromGaeb2k(IsaGaeb2kStructure gaeb)
        {
            Init();

            IsaGaeb2kStructure xGaeb;
            xGaeb = gaeb.GetElementByName("Adresse", false);
            if (xGaeb != null)
            {
                Name1 = xGaeb.GetValue("Name1");
                Name2 = xGaeb.GetValue("Name2");
                Name3 = xGaeb.GetValue("Name3");
                Name4 = xGaeb.GetValue("Name4");
                Street = xGaeb.GetValue("Strasse");
                PCode = xGaeb.GetValue("PLZ");
                City = xGaeb.GetValue("Ort");
                Country = xGaeb.GetValue("LandBez");
                ILN = xGaeb.GetValue("ILN");
                Contact = xGaeb.GetValue("AnsprPartner");
                Phone = xGaeb.GetValue("Telefon");
                Fax = xGaeb.GetValue("Fax");
                EMail = xGaeb.GetValue("Email");
                VATID = xGaeb.GetValue("UStIdent");

                IsaGaeb2kStructure bankStruct;
                // Starts at the first Bank item and follows siblings while they are still named
                // Bank. The first sibling with another name ends the list, so the Bank entries
                // must be consecutive.
                for (bankStruct = xGaeb.GetElementByName("Bank", false); (bankStruct != null) && (bankStruct.GetName() == "Bank"); bankStruct = bankStruct.GetNextSibling())
                {
                    X86toXR_Bank data = new X86toXR_Bank();
                    data.LblBank = bankStruct.GetValue("Bez");
                    data.BIC = bankStruct.GetValue("_GaebXml_BIC");
                    data.IBAN = bankStruct.GetValue("_GaebXml_IBAN");
                    Bank.Add(data);
                }
            }
            TaxNo = gaeb.GetValue("_GaebXml_TaxNo");
            _bridetia_Additional = gaeb.GetValue("_GaebXml_Additional");
            _bridetia_CountryID = gaeb.GetValue("_GaebXml_CountryID");
            if (_bridetia_CountryID == "")
                _bridetia_CountryID = "DE";
        }
        /// <summary>
        /// Reads the element names that ToGaebXml writes, including Email for EMail. If Address is
        /// missing, the address fields and banks stay empty, but TaxNo, Additional and CountryID
        /// are still read from gaeb.
        /// </summary>
        public virtual void FromGaebXml(INavXml gaeb)
        {
            Init();

            INavXml xXml;
            xXml = gaeb.GetChildByName("Address");
            if (xXml != null)
            {
                Name1 = xXml.Get("Name1");
                Name2 = xXml.Get("Name2");
                Name3 = xXml.Get("Name3");
                Name4 = xXml.Get("Name4");
                Street = xXml.Get("Street");
                PCode = xXml.Get("PCode");
                City = xXml.Get("City");
                Country = xXml.Get("Country");
                ILN = xXml.Get("ILN");
                Contact = xXml.Get("Contact");
                Phone = xXml.Get("Phone");
                Fax = xXml.Get("Fax");
                EMail = xXml.Get("Email");
                VATID = xXml.Get("VATID");

                INavXml bankStruct;
                // NextSibling skips non-element nodes, so whitespace kept between Bank elements
                // does not end the loop.
                for (bankStruct = xXml.GetChildByName("Bank"); (bankStruct != null) && (bankStruct.Name == "Bank"); bankStruct = bankStruct.NextSibling)
                {
                    X86toXR_Bank data = new X86toXR_Bank();
                    data.LblBank = bankStruct.Get("LblBank");
                    data.BIC = bankStruct.Get("BIC");
                    data.IBAN = bankStruct.Get("IBAN");
                    Bank.Add(data);
                }
            }
            TaxNo = gaeb.Get("TaxNo");
            _bridetia_Additional = gaeb.Get("Additional");
            _bridetia_CountryID = gaeb.Get("CountryID");
            if (_bridetia_CountryID == "")
                _bridetia_CountryID = "DE";
        }
        /// <summary>
        /// Each call appends a new Address under gaeb, so calling it twice on the same node
        /// produces two Address elements. Name1, Street, PCode and City always go through
        /// StrMaxNotBlank. The other fields are written only when they contain more than spaces.
        /// </summary>
        public virtual void ToGaebXml(INavXml gaeb, X86toXR_Settings settings)
        {
            INavXml xXml;
            xXml = gaeb.AppendElement("Address");
            if (xXml != null)
            {
                // Set on the freshly appended element finds no match and appends each field, so
                // the elements appear in the order of these calls.
                xXml.Set("Name1", NavSystemTools.StrMaxNotBlank(Name1, 40));
                if (Name2.Trim() != "")
                    xXml.Set("Name2", NavSystemTools.StrMax(Name2, 40));
                if (Name3.Trim() != "")
                    xXml.Set("Name3", NavSystemTools.StrMax(Name3, 40));
                if (Name4.Trim() != "")
                    xXml.Set("Name4", NavSystemTools.StrMax(Name4, 40));

                xXml.Set("Street", NavSystemTools.StrMaxNotBlank(Street, 40));
                xXml.Set("PCode", NavSystemTools.StrMaxNotBlank(PCode, 20));
                xXml.Set("City", NavSystemTools.StrMaxNotBlank(City, 40));

                if (Country.Trim() != "")
                    xXml.Set("Country", NavSystemTools.StrMax(Country, 40));
                if (ILN.Trim() != "")
                    xXml.Set("ILN", NavSystemTools.StrMax(ILN, 20));
                if (Contact.Trim() != "")
                    xXml.Set("Contact", NavSystemTools.StrMax(Contact, 40));
                if (Phone.Trim() != "")
                    xXml.Set("Phone", NavSystemTools.StrMax(Phone, 20));
                if (Fax.Trim() != "")
                    xXml.Set("Fax", NavSystemTools.StrMax(Fax, 20));
                if (EMail.Trim() != "")
                    xXml.Set("Email", NavSystemTools.StrMax(EMail, 80));
                if (VATID.Trim() != "")
                    xXml.Set("VATID", NavSystemTools.StrMax(VATID, 80));
            }

            foreach (X86toXR_Bank dataBank in Bank)
            {
                // A bank is skipped when its trimmed IBAN is empty or equals "n.a." in any letter
                // case, for example " N.A. ". BRNo and AcctNo are always built from empty strings.
                if (dataBank.IBAN.Trim() != "" && dataBank.IBAN.Trim().ToLower() != "n.a.")
                {
                    INavXml bankXml;
                    bankXml = xXml.AppendElement("Bank");
                    bankXml.Set("LblBank", NavSystemTools.StrMaxNotBlank(dataBank.LblBank, 80));
                    bankXml.Set("BRNo", NavSystemTools.StrMaxNotBlank("", 10));
                    bankXml.Set("AcctNo", NavSystemTools.StrMaxNotBlank("", 10));
                    bankXml.Set("BIC", NavSystemTools.StrMaxNotBlank(dataBank.BIC, 12));
                    bankXml.Set("IBAN", NavSystemTools.StrMaxNotBlank(dataBank.IBAN, 34));
                }
            }


            // TaxNo goes on gaeb itself, not into Address. When gaeb is named InvoiceCreator,
            // TaxNo is written even if it is empty.
            if (TaxNo.Trim() != "" || gaeb.Name == "InvoiceCreator")
                gaeb.Set("TaxNo", NavSystemTools.StrMaxNotBlank(TaxNo.Trim(), 80));



            // Without settings, neither extension field is written. Both are appended rather than
            // set, so repeated calls add duplicates.
            if (settings != null)
            {
                if (_bridetia_Additional.Trim() != "")
                    gaeb.AppendElement("Additional", settings.BRIDETIA_prefix).Text = _bridetia_Additional;
                if (_bridetia_CountryID.Trim() != "")
                    gaeb.AppendElement("CountryID", settings.BRIDETIA_prefix).Text = _bridetia_CountryID;
            }
        }
    }
}
