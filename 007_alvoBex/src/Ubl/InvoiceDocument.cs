/*
 * Holds one imported invoice: header properties, seller and buyer addresses, and lists of items,
 * charges and VAT parts. Import loads an XML file, reads the descriptor file alvoBex.txt to pick
 * an import definition by root element name and a match element, then loads that definition and
 * lets ImportContentByDefinition fill every part from it. Credit notes (type code 381) flip the
 * sign of amounts through Faktor. Messages collects errors and progress lines and is cleared at
 * each Import call. GetInfo and the Calc methods give a German text summary and totals recomputed
 * from the lists, rounded to cents.
 */
using braveNoHtml.Interfaces.Ubl;
using alvoBex.Xml;
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using System.Xml;

namespace alvoBex.Ubl
{
	// =================================================================================
	[ComVisible(true)]
	[ClassInterface(ClassInterfaceType.None)]
	[Guid("4c8c4d63-2127-4620-b78c-ea009b99ea48")]
	public class InvoiceDocument : IXmlInvoiceDocument
	{
		// ---------------------------------------------
		// Property Document
		// ---------------------------------------------
		public string DocumentDescription => m_DocumentDescription;
		/// <summary>
		/// Both values stay "(unknown)" until an import sets them: the description when a
		/// descriptor matches, the profile when the definition is read.
		/// </summary>
		public string DocumentProfile => m_DocumentProfile;

		private string m_DocumentDescription = "(unknown)";
		private string m_DocumentProfile = "(unknown)";

		// ---------------------------------------------
		// Property Messages
		// ---------------------------------------------
		public string Messages => m_Messages != null ? m_Messages.ToString() : "";

		/// <summary>
		/// Import clears this buffer first, so it only holds messages from the latest import.
		/// </summary>
		private StringBuilder m_Messages = new StringBuilder();

		// ---------------------------------------------
		// Property Properties
		// ---------------------------------------------
		public InvoiceProperties _Properties { get; private set; }

		/// <summary>
		/// Created on first access, so reading Properties (as GetInfo does) never yields null, even
		/// before an import.
		/// </summary>
		public IXmlInvoiceProperties Properties
		{
			get
			{
				if (_Properties == null)
					_Properties = new InvoiceProperties();
				return _Properties;
			}
		}

		// ---------------------------------------------
		// Property Seller
		// ---------------------------------------------
		public InvoiceAddress _Seller { get; private set; }

		/// <summary>
		/// Created on first access; GetInfo reads _Seller instead, so it prints no seller block
		/// unless one was created here or by an import.
		/// </summary>
		public IXmlInvoiceAddress Seller
		{
			get
			{
				if (_Seller == null)
					_Seller = new InvoiceAddress();
				return _Seller;
			}
		}

		// ---------------------------------------------
		// Property Buyer
		// ---------------------------------------------
		public InvoiceAddress _Buyer { get; private set; }

		public IXmlInvoiceAddress Buyer
		{
			get
			{
				if (_Buyer == null)
					_Buyer = new InvoiceAddress();
				return _Buyer;
			}
		}

		// ---------------------------------------------
		// Positionen
		// ---------------------------------------------
		public InvoiceItem[] Items => m_Items != null ? m_Items.ToArray() : null;
		/// <summary>
		/// Null until AddItem or an import creates it; Items then returns null and GetInfo skips
		/// the section. Each Items access returns a new array copy.
		/// </summary>
		private List<InvoiceItem> m_Items;

		public int GetItemCount()
		{
			return m_Items != null ? m_Items.Count : 0;
		}

		public IXmlInvoiceItem GetItem(int nIndex)
		{
			// An index outside 0 to count minus 1 returns null instead of throwing, which also
			// covers the empty or null list.
			if (nIndex < 0 || nIndex >= GetItemCount())
				return null;
			return m_Items[nIndex];
		}

		public IXmlInvoiceItem AddItem()
		{
			// The list is created on the first add.
			if (m_Items == null)
				m_Items = new List<InvoiceItem>();
			InvoiceItem item = new InvoiceItem();
			m_Items.Add(item);
			return item;
		}

		// ---------------------------------------------
		// Zuschläge
		// ---------------------------------------------
		public InvoiceCharge[] Charges => m_Charges != null ? m_Charges.ToArray() : null;
		/// <summary>
		/// Null until AddCharge or an import; imported allowances are stored here as negative
		/// charges.
		/// </summary>
		private List<InvoiceCharge> m_Charges;

		public int GetChargeCount()
		{
			return m_Charges != null ? m_Charges.Count : 0;
		}

		public IXmlInvoiceCharge GetCharge(int nIndex)
		{
			// Out-of-range indexes return null rather than throwing.
			if (nIndex < 0 || nIndex >= GetChargeCount())
				return null;
			return m_Charges[nIndex];
		}

		public IXmlInvoiceCharge AddCharge()
		{
			if (m_Charges == null)
				m_Charges = new List<InvoiceCharge>();
			InvoiceCharge item = new InvoiceCharge();
			m_Charges.Add(item);
			return item;
		}

		// ---------------------------------------------
		// USt-Teilbeträge
		// ---------------------------------------------
		public InvoiceVatPart[] VatParts => m_VatParts != null ? m_VatParts.ToArray() : null;
		/// <summary>
		/// Null until AddVatPart or an import; CalcTotalVat reads only these parts, not the items.
		/// </summary>
		private List<InvoiceVatPart> m_VatParts;

		public int GetVatPartCount()
		{
			return m_VatParts != null ? m_VatParts.Count : 0;
		}

		public IXmlInvoiceVatPart GetVatPart(int nIndex)
		{
			// Out-of-range indexes return null rather than throwing.
			if (nIndex < 0 || nIndex >= GetVatPartCount())
				return null;
			return m_VatParts[nIndex];
		}

		public IXmlInvoiceVatPart AddVatPart()
		{
			if (m_VatParts == null)
				m_VatParts = new List<InvoiceVatPart>();
			InvoiceVatPart item = new InvoiceVatPart();
			m_VatParts.Add(item);
			return item;
		}

		// ---------------------------------------------
		// Import content
		// ---------------------------------------------
		private XmlDocument m_xmlDocument;
		/// <summary>
		/// Both fields are set after a successful load and set back to null when loading fails.
		/// </summary>
		private string m_FileName;
		/// <summary>
		/// Format code passed to GetDate; the import accepts 102 or 120 from the definition and
		/// uses 102 for any other value.
		/// </summary>
		private int m_DateFormat = 102;
		/// <summary>
		/// Set from the document type code during import and read only through Faktor.
		/// </summary>
		private bool m_Inverted;

		/// <summary>
		/// The header part prints the totals read from the file; the "Berechnete Summen" part
		/// recomputes them from the lists, so the two can be compared side by side.
		/// </summary>
		public string GetInfo()
		{
			StringBuilder sb = new StringBuilder();

			sb.AppendFormat("Dokumentenart: {0}\r\n", DocumentDescription);
			sb.AppendFormat("Spezifikation: {0}\r\n", DocumentProfile);
			// Reads through Properties, which creates an empty property set if none exists yet.
			sb.AppendFormat("{0}({1}) {2}\r\n", Properties.DocName, Properties.DocTypeCode, Properties.DocNumber);
			sb.AppendFormat("Referenz: {0}\r\n", Properties.BuyerReference);
			sb.AppendFormat("Auftrag: {0}\r\n", Properties.BuyerOrderReference);
			sb.AppendFormat("Datum: {0}\r\n", Intern.Tools.DateToString(Properties.DocDate));
			sb.AppendFormat("Positionen:\t{0}\r\n", Intern.Tools.DoubleToCoreString(Properties.LineTotalAmount, ","));
			sb.AppendFormat("Zuschläge:\t{0}\r\n", Intern.Tools.DoubleToCoreString(Properties.ChargeTotalAmount, ","));
			sb.AppendFormat("Abschläge:\t{0}\r\n", Intern.Tools.DoubleToCoreString(Properties.AllowanceTotalAmount, ","));
			sb.AppendFormat("USt. Basis:\t{0}\r\n", Intern.Tools.DoubleToCoreString(Properties.TaxBasisTotalAmount, ","));
			sb.AppendFormat("MWSt.:\t{0}\r\n", Intern.Tools.DoubleToCoreString(Properties.TaxTotalAmount, ","));
			sb.AppendFormat("Gesamt:\t{0}\r\n", Intern.Tools.DoubleToCoreString(Properties.GrandTotalAmount, ","));
			sb.AppendFormat("Anzahlung:\t{0}\r\n", Intern.Tools.DoubleToCoreString(Properties.PrepaidAmount, ","));
			sb.AppendFormat("Zahlbetrag:\t{0}\r\n", Intern.Tools.DoubleToCoreString(Properties.PayableAmount, ","));
			sb.AppendFormat("Fällig: {0} ({1} Tage)\r\n", Intern.Tools.DateToString(Properties.DueDate), Properties.DueDays);
			sb.AppendFormat("Skonto: {0}% aus {1} bis {2} ({3} Tage)\r\n", Intern.Tools.DoubleToCoreString(Properties.PmntDiscPercent, ","), Intern.Tools.DoubleToCoreString(Properties.PmntDiscBase, ","), Intern.Tools.DateToString(Properties.PmntDiscDate), Properties.PmntDiscDays);

			// From here the sums come from the Calc methods, not from the imported totals.
			sb.AppendLine("\r\nBerechnete Summen");
			sb.AppendFormat("Netto:\t{0}\r\n", Intern.Tools.DoubleToCoreString(CalcTotalNet(), ","));
			sb.AppendFormat("MWSt.:\t{0}\r\n", Intern.Tools.DoubleToCoreString(CalcTotalVat(), ","));
			sb.AppendFormat("Brutto:\t{0}\r\n", Intern.Tools.DoubleToCoreString(CalcTotalGross(), ","));

			if (_Seller != null)
			{
				sb.AppendLine("\r\nVerkäufer");
				sb.Append(_Seller.GetInfo());
			}
			if (_Buyer != null)
			{
				sb.AppendLine("\r\nKäufer");
				sb.Append(_Buyer.GetInfo());
			}
			// Each section is printed only when its list exists; an existing but empty list still
			// prints the heading and a zero total.
			if (Items != null)
			{
				sb.AppendLine("\r\nPositionen");
				foreach (InvoiceItem item in Items)
					sb.Append(item.GetInfo());
				sb.AppendFormat("Total:\t{0}\r\n", Intern.Tools.DoubleToCoreString(CalcItemsTotalNet(), ","));
			}
			if (Charges != null)
			{
				sb.AppendLine("\r\nZuschläge");
				foreach (InvoiceCharge charge in Charges)
					sb.Append(charge.GetInfo());
				sb.AppendFormat("Total:\t{0}\r\n", Intern.Tools.DoubleToCoreString(CalcChargesTotalNet(), ","));
			}
			if (VatParts != null)
			{
				sb.AppendLine("\r\nUSt.\tSatz\tNetto\tSteuer");
				foreach (InvoiceVatPart vat in VatParts)
					sb.Append(vat.GetInfo());
				// The VAT total is the rounded sum of the VAT parts' amounts.
				sb.AppendFormat("Total:\t{0}\r\n", Intern.Tools.DoubleToCoreString(CalcTotalVat(), ","));
			}

			return sb.ToString();
		}

		/// <summary>
		/// Rounds the running sum to two decimals, away from zero, after each addition. Example:
		/// net amounts 10.125 and 0.004 give 10.13 after the first step and 10.134 rounded to 10.13
		/// after the second. Returns 0 when there are no items.
		/// </summary>
		public double CalcItemsTotalNet()
		{
			double d = 0;
			if (Items != null)
			{
				foreach (InvoiceItem item in Items)
					d = Math.Round(d + item.NetAmount, 2, MidpointRounding.AwayFromZero);
			}
			return d;
		}

		/// <summary>
		/// Same stepwise rounding as the items sum, over charges; allowances enter as negative
		/// amounts.
		/// </summary>
		public double CalcChargesTotalNet()
		{
			double d = 0;
			if (Charges != null)
			{
				foreach (InvoiceCharge charge in Charges)
					d = Math.Round(d + charge.NetAmount, 2, MidpointRounding.AwayFromZero);
			}
			return d;
		}

		/// <summary>
		/// Sums VatAmount over the VAT parts with the same stepwise cent rounding; 0 when there are
		/// none.
		/// </summary>
		public double CalcTotalVat()
		{
			double d = 0;
			if (VatParts != null)
			{
				foreach (InvoiceVatPart vat in VatParts)
					d = Math.Round(d + vat.VatAmount, 2, MidpointRounding.AwayFromZero);
			}
			return d;
		}

		/// <summary>
		/// Adds two already rounded sums without rounding the result again.
		/// </summary>
		public double CalcTotalNet()
		{
			return CalcItemsTotalNet() + CalcChargesTotalNet();
		}

		/// <summary>
		/// Gross is the recomputed net plus the VAT parts' total, not any amount read from the
		/// file.
		/// </summary>
		public double CalcTotalGross()
		{
			return CalcTotalNet() + CalcTotalVat();
		}

		/// <summary>
		/// Multiplier applied to imported amounts: -1 for credit notes, so their positive file
		/// amounts become negative, and 1 otherwise.
		/// </summary>
		private int Faktor
		{
			get
			{
				if (m_Inverted)
					return -1;
				return 1;
			}
		}

		/// <summary>
		/// Returns false with a message in Messages on any failure: unreadable XML, descriptor file
		/// not loadable, no matching definition, definition not loadable, or a rejected type code.
		/// </summary>
		public bool Import(string bsFileName)
		{
			m_Messages.Clear();

			XmlDocument xmlDocument = new XmlDocument();
			try
			{
				// Keeps whitespace nodes while loading, so text is read as it stands in the file.
				xmlDocument.PreserveWhitespace = true;
				xmlDocument.Load(bsFileName);
			}
			catch (Exception exception)
			{
				// A failed load leaves no earlier document or file name behind.
				m_xmlDocument = null;
				m_FileName = null;
				m_Messages.AppendLine(exception.Message);
				return false;
			}

			m_xmlDocument = xmlDocument;
			m_FileName = bsFileName;

			// All descriptor matching and value lookups start from the document element.
			XmlDomHelper Root = new XmlDomHelper(m_xmlDocument.DocumentElement);

			const string ImportDefinitionsFile = "alvoBex.txt";
			XmlDomDefinition DefinitionDescriptors = new XmlDomDefinition();
			// The descriptors are first loaded with the flag false; only when none of them matches
			// are they loaded again with the flag true and searched a second time.
			if (!DefinitionDescriptors.LoadFile(ImportDefinitionsFile, false))
			{
				m_Messages.AppendLine("Die Datei "+ ImportDefinitionsFile + " konnte nicht verarbeitet werden.");
				return false;
			}
			string ChosenDefinitionName = GetMatchingDefinitionFileName(Root, DefinitionDescriptors);
			if (string.IsNullOrEmpty(ChosenDefinitionName))
			{
				if (DefinitionDescriptors.LoadFile(ImportDefinitionsFile, true))
				{
					ChosenDefinitionName = GetMatchingDefinitionFileName(Root, DefinitionDescriptors);
					if (string.IsNullOrEmpty(ChosenDefinitionName))
					{
						m_Messages.AppendLine("Es wurde keine Importdefinition für diese Datei gefunden.");
						return false;
					}
				}
			}

			// The chosen definition is a separate file named by the matching descriptor's
			// definition property.
			XmlDomDefinition ImportDefinition = new XmlDomDefinition();
			if (!ImportDefinition.LoadFile(ChosenDefinitionName, false))
			{
				m_Messages.AppendLine("Die Importdefinition " + ChosenDefinitionName + " wurde nicht geladen");
				return false;
			}

			return ImportContentByDefinition(Root, ImportDefinition);
		}

		/// <summary>
		/// Returns the definition file name of the first descriptor that matches, or null. A
		/// descriptor matches when typeOfDefinition is importInvoice, its root equals the
		/// document's root name, and the element named by matchName exists; with an empty
		/// matchValue the element's presence is enough, otherwise its text must equal matchValue. A
		/// descriptor without matchName never matches. On a match it also stores the descriptor's
		/// description.
		/// </summary>
		private string GetMatchingDefinitionFileName(XmlDomHelper Root, XmlDomDefinition DefinitionDescriptors)
		{
			foreach (XmlDomDefinitionElement Definition in DefinitionDescriptors.DefinitionElements)
			{
				if (Definition._GetPropRaw("typeOfDefinition") == "importInvoice")
				{
					string RootName = Definition._GetPropRaw("root");
					if (!string.IsNullOrEmpty(RootName))
					{
						if (Root.Name == RootName)
						{
							string Name = Definition._GetPropRaw("matchName");
							string Value = Definition._GetPropRaw("matchValue");
							if (!string.IsNullOrEmpty(Name))
							{
								XmlDomHelper Element = Root.GetElement(Name, null, null);
								if (Element != null && string.IsNullOrEmpty(Value))
								{
									m_DocumentDescription = Definition._GetPropRaw("description");
									return Definition._GetPropRaw("definition");
								}
								if (Element != null && Value == Element.GetString())
								{
									m_DocumentDescription = Definition._GetPropRaw("description");
									return Definition._GetPropRaw("definition");
								}
							}
						}
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Reads every field through definition keys starting with '#'. The date format is read
		/// first because the dates need it, and the type code is checked before any amount because
		/// it sets the sign used by Faktor. Addresses and the three lists are replaced rather than
		/// merged with earlier data.
		/// </summary>
		private bool ImportContentByDefinition(XmlDomHelper Root, XmlDomDefinition ImportDefinition)
		{
			// Any value other than 102 or 120 falls back to 102.
			m_DateFormat = Intern.Tools.StringToInt(ImportDefinition.GetString(Root, "#DateFormat"));
			switch (m_DateFormat)
			{
				case 102:
				case 120:
					break;
				default:
					m_DateFormat = 102;
					break;
			}
			m_DocumentProfile = ImportDefinition.GetString(Root, "#Profile");

			// These lines are written on every import that gets this far, not only on failure.
			m_Messages.AppendFormat("Dokumentenart: {0}\r\n", DocumentProfile);
			m_Messages.AppendFormat("Datumsformat: {0}\r\n", m_DateFormat);

			Properties.DocNumber = ImportDefinition.GetString(Root, "#DocNumber");
			Properties.DocName = ImportDefinition.GetString(Root, "#DocName");
			Properties.DocTypeCode = ImportDefinition.GetString(Root, "#DocTypeCode");
			Properties.DocDate = ImportDefinition.GetDate(Root, "#DocDate", m_DateFormat);
			Properties.BuyerReference = ImportDefinition.GetString(Root, "#BuyerReference");
			Properties.BuyerOrderReference = ImportDefinition.GetString(Root, "#BuyerOrderReference");

			// Returning here leaves the header fields above already overwritten, while addresses
			// and lists keep their earlier content.
			if (string.IsNullOrEmpty(Properties.DocTypeCode))
			{
				m_Messages.AppendLine("TypeCode ist nicht angegeben.");
				return false;
			}

			// Only these type codes are imported; any other returns false with the code in
			// Messages.
			switch (Properties.DocTypeCode)
			{
				case "326":     // Teilrechnung
				case "380":     // Rechnung
				case "384":     // Korrekturrechnung
				case "875":     // Partial construction invoice–> Rechnung auf Teil...
				case "876":     // Partial final construction invoice –> Endrechnung Baukastenteil
				case "877":     // Final construction invoice –> Endrechnung
					m_Inverted = false;
					break;
				case "381":     // Gutschrift
					// Credit note: amounts are stored with the opposite sign.
					m_Inverted = true;
					break;
				default:
					m_Messages.AppendFormat("Nicht unterstützter TypeCode: {0}\r\n", Properties.DocTypeCode);
					return false;
			}

			// Fresh address objects replace any earlier seller or buyer.
			_Seller = new InvoiceAddress();
			_Seller.Id = ImportDefinition.GetString(Root, "#Seller:ID");
			_Seller.Name = ImportDefinition.GetString(Root, "#Seller:Name");
			_Seller.Street = ImportDefinition.GetString(Root, "#Seller:Street");
			_Seller.ZipCode = ImportDefinition.GetString(Root, "#Seller:ZipCode");
			_Seller.City = ImportDefinition.GetString(Root, "#Seller:City");
			_Seller.Contact = ImportDefinition.GetString(Root, "#Seller:Contact");
			_Seller.VatId = ImportDefinition.GetString(Root, "#Seller:VatId");

			_Buyer = new InvoiceAddress();
			_Buyer.Id = ImportDefinition.GetString(Root, "#Buyer:ID");
			_Buyer.Name = ImportDefinition.GetString(Root, "#Buyer:Name");
			_Buyer.Street = ImportDefinition.GetString(Root, "#Buyer:Street");
			_Buyer.ZipCode = ImportDefinition.GetString(Root, "#Buyer:ZipCode");
			_Buyer.City = ImportDefinition.GetString(Root, "#Buyer:City");
			_Buyer.Contact = ImportDefinition.GetString(Root, "#Buyer:Contact");
			_Buyer.VatId = ImportDefinition.GetString(Root, "#Buyer:VatId");

			m_VatParts = new List<InvoiceVatPart>();
			XmlDomHelper[] xmlVatParts = ImportDefinition.ListElements(Root, "#_VatParts");
			if (xmlVatParts != null)
			{
				foreach (XmlDomHelper xmlVatPart in xmlVatParts)
				{
					InvoiceVatPart VatPart = new InvoiceVatPart();
					// Base and VAT amounts take the document sign; the percent is a rate and is
					// kept as read.
					VatPart.BaseAmount = ImportDefinition.GetDouble(xmlVatPart, "#VatPart_BaseAmount") * Faktor;
					VatPart.VatAmount = ImportDefinition.GetDouble(xmlVatPart, "#VatPart_VatAmount") * Faktor;
					VatPart.VatPercent = ImportDefinition.GetDouble(xmlVatPart, "#VatPart_Percent");
					VatPart.VatCategory = ImportDefinition.GetString(xmlVatPart, "#VatPart_Category");
					m_VatParts.Add(VatPart);
				}
			}

			m_Charges = new List<InvoiceCharge>();
			XmlDomHelper[] xmlCharges = ImportDefinition.ListElements(Root, "#_Charges");
			if (xmlCharges != null)
			{
				foreach (XmlDomHelper xmlCharge in xmlCharges)
				{
					InvoiceCharge Charge = new InvoiceCharge();
					// A charge keeps the sign from Faktor and an allowance gets the opposite one.
					// Example: an allowance of 5.00 is stored as -5.00 on an invoice and as 5.00
					// on a credit note.
					if (ImportDefinition.GetBool(xmlCharge, "#Charge_IsCharge"))
						Charge.NetAmount = ImportDefinition.GetDouble(xmlCharge, "#Charge_NetAmount") * Faktor;
					else
						Charge.NetAmount = 0 - (ImportDefinition.GetDouble(xmlCharge, "#Charge_NetAmount") * Faktor);
					Charge.Description = ImportDefinition.GetString(xmlCharge, "#Charge_Description");
					Charge.VatPercent = ImportDefinition.GetDouble(xmlCharge, "#Charge_VatPercent");
					Charge.VatCategory = ImportDefinition.GetString(xmlCharge, "#Charge_VatCategory");
					m_Charges.Add(Charge);
				}
			}

			// logistics charges are the same as charges
			XmlDomHelper[] xmlLogisticCharges = ImportDefinition.ListElements(Root, "#_LogisticCharges");
			if (xmlLogisticCharges != null)
			{
				foreach (XmlDomHelper xmlCharge in xmlLogisticCharges)
				{
					InvoiceCharge Charge = new InvoiceCharge();
					Charge.NetAmount = ImportDefinition.GetDouble(xmlCharge, "#LogisticCharge_NetAmount") * Faktor;
					Charge.Description = ImportDefinition.GetString(xmlCharge, "#LogisticCharge_Description");
					Charge.VatPercent = ImportDefinition.GetDouble(xmlCharge, "#LogisticCharge_VatPercent");
					Charge.VatCategory = ImportDefinition.GetString(xmlCharge, "#LogisticCharge_VatCategory");
					m_Charges.Add(Charge);
				}
			}

			m_Items = new List<InvoiceItem>();
			XmlDomHelper[] xmlItems = ImportDefinition.ListElements(Root, "#_Items");
			if (xmlItems != null)
			{
				foreach (XmlDomHelper xmlItem in xmlItems)
				{
					InvoiceItem Item = new InvoiceItem();
					// Quantity and net amount both take the document sign, so on a credit note the
					// unit price worked out from them stays positive: net -20 and quantity -4 give
					// 5.
					Item.Quantity = ImportDefinition.GetDouble(xmlItem, "#Item_Quantity") * Faktor;
					Item.UnitCode = ImportDefinition.GetString(xmlItem, "#Item_UnitCode");
					Item.NetAmount = ImportDefinition.GetDouble(xmlItem, "#Item_NetAmount") * Faktor;
					Item.ProductNo = ImportDefinition.GetString(xmlItem, "#Item_ProductNo");
					Item.Description = ImportDefinition.GetString(xmlItem, "#Item_Description");
					Item.VatPercent = ImportDefinition.GetDouble(xmlItem, "#Item_VatPercent");
					Item.VatCategory = ImportDefinition.GetString(xmlItem, "#Item_VatCategory");
					// The price basis quantity must be set, with quantity and net amount, before
					// CalcUnitPrice derives the unit price from them.
					Item.UnitPricePerQuantity = ImportDefinition.GetDouble(xmlItem, "#Item_BasisQuantity");
					Item.CalcUnitPrice();
					m_Items.Add(Item);
				}
			}


			// Totals come from the file, sign-adjusted, and are kept apart from the sums the Calc
			// methods recompute.
			Properties.LineTotalAmount = ImportDefinition.GetDouble(Root, "#LineTotalAmount") * Faktor;
			Properties.ChargeTotalAmount = ImportDefinition.GetDouble(Root, "#ChargeTotalAmount") * Faktor;
			Properties.AllowanceTotalAmount = ImportDefinition.GetDouble(Root, "#AllowanceTotalAmount") * Faktor;
			Properties.TaxBasisTotalAmount = ImportDefinition.GetDouble(Root, "#TaxBasisTotalAmount") * Faktor;
			Properties.TaxTotalAmount = ImportDefinition.GetDouble(Root, "#TaxTotalAmount") * Faktor;
			Properties.GrandTotalAmount = ImportDefinition.GetDouble(Root, "#GrandTotalAmount") * Faktor;
			Properties.PrepaidAmount = ImportDefinition.GetDouble(Root, "#TotalPrepaidAmount") * Faktor;

			// Each term overwrites values set by earlier terms, and a value absent from a term
			// keeps the earlier one.
			XmlDomHelper[] xmlPaymentTerms = ImportDefinition.ListElements(Root, "#_PaymentTerms");
			if (xmlPaymentTerms != null)
			{
				foreach (XmlDomHelper Term in xmlPaymentTerms)
				{
					if (ImportDefinition.HasValue(Term, "#DueDate"))
						Properties.DueDate = ImportDefinition.GetDate(Term, "#DueDate", m_DateFormat);
					// The discount base and percent are read only when the term gives a discount
					// date; the percent is not sign-adjusted.
					if (ImportDefinition.HasValue(Term, "#PmntDiscDate"))
					{
						Properties.PmntDiscDate = ImportDefinition.GetDate(Term, "#PmntDiscDate", m_DateFormat);
						Properties.PmntDiscBase = ImportDefinition.GetDouble(Term, "#PmntDiscBase") * Faktor;
						Properties.PmntDiscPercent = ImportDefinition.GetDouble(Term, "#PmntDiscPercent");
					}
				}
			}

			return true;
		}

	}
}
