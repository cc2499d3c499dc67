using System;
using System.Collections.Generic;
using galveRa;

namespace lorriNo
{
	/// <summary>
	/// Makes the XRechnung (UN/CEFACT CII) from the settings and the X89B position list, by
	/// driving X86toXR_XRechnungWriter through its steps S010 to S180.
	/// </summary>
	public class X86toXR_XRechnung
	{
		private X86toXR_Settings m_Settings;

		// VAT rows by category and rate: base amount, rate and exemption reason.
		private class VatRow
		{
			public string Category;
			public double Percent;
			public string Exemption;
			public double BaseAmount;
		}

		public X86toXR_XRechnung(X86toXR_Settings settings)
		{
			m_Settings = settings;
		}

		public NavXmlDocument Konvert(X86toXR_X89B x89b)
		{
			X86toXR_Settings s = m_Settings;
			X86toXR_XRechnungWriter w = new X86toXR_XRechnungWriter();
			Dictionary<string, VatRow> vatRows = new Dictionary<string, VatRow>();

			w.S010m1_StartDocument(s.InvoiceTypeCode, s.InvoiceNo, s.InvoiceDate, s.InvoiceOutline, s.EN16931only, false);

			// Lines: every Position of the position list; negative ones become allowances (S145).
			for (INavXml pos = x89b.xmlPositionList.FirstChild; pos != null; pos = pos.NextSibling)
			{
				if (pos.Node.LocalName != "Position")
					continue;
				double lineTotal = pos.GetDouble("LineTotal");
				double quantity = pos.GetDouble("Quantity");
				double unitPrice = pos.GetDouble("UnitPrice");
				double discountPcnt = pos.GetDouble("DiscountPcnt");
				string unit = pos.Get("Unit");
				// An entry without quantity (a discount or flat sum of a title) is one lump sum.
				if (quantity == 0)
				{
					quantity = 1;
					unitPrice = lineTotal;
					discountPcnt = 0;
					if (unit == "")
						unit = "PSCH";
				}
				string unitCode = unit == "" ? s.Unitcodes.DefaultUnitCode : s.Unitcodes.GetPublicCode(unit);
				// The line discount is the difference between quantity x price and the line total.
				double discount = (discountPcnt != 0) ? -NavSystemTools.round(NavSystemTools.round(quantity * unitPrice, 2) - lineTotal, 2) : 0;

				VatRow vat = GetVatRow(x89b, pos.Get("BuchGrp"), pos.Get("KzMwst"), vatRows);
				vat.BaseAmount = NavSystemTools.round(vat.BaseAmount + lineTotal, 2);

				w.S030mm_AddItem(pos.Get("ID"), pos.Get("Description"), pos.Get("Description2"),
					vat.Percent, vat.Category, vat.Exemption, unitPrice, lineTotal,
					quantity, unitCode, discount, discountPcnt);
			}
			w.S040m1_ResumeItems();

			// Parties and references
			w.S050m1_AddBuyerReference(s.Recipient.LeitwegID ?? "");
			w.S060m1_AddSellerTradeParty(s.Issuer, s.Issuer.AcctsPayNo);
			w.S070m1_AddBuyerTradeParty(s.Recipient, s.Recipient.DebitorenNr, s.OrderNo, s.ContractNo, s.AssignmentNo);
			w.S080om_AddDocumentReference(s.AwardNo, "50", null);
			w.S080om_AddDocumentReference(s.ObjectNo, "130", null);
			for (int i = 0; i < s.AttachmentCount; i++)
			{
				string name = s.GetAttachmentName(i);
				string mime = s.MimeTypes.GetMimeTypeFromFileName(name) ?? s.GetAttachmentHeader(name).Split(';')[0];
				w.S080om_AddAttachmentBase64(name, name, mime, name, s.GetAttachmentData(name));
			}
			if (s.AttachmentX89b)
			{
				string ext = s.GetExtension_x89b();
				w.S080om_AddAttachmentBase64("X89B", "GAEB DA XML 89B", s.MimeTypes.GetMimeTypeFromExtension(ext), s.InvoiceNo + ext, x89b.xmlDocument.toBase64());
			}
			w.S090o1_AddProjectInfo(s.ProjectID, s.ProjectName);
			w.S098o1_AddShipToTradeParty(s.CnstSite, s.CnstSite.CnstSiteIDNo);
			// Without a service period the invoice date stands for the delivery date.
			if (s.StartingDate <= NavSystemTools.noDate && s.EndingDate <= NavSystemTools.noDate)
				w.S100o1_AddOccurrenceDate(s.InvoiceDate);

			// Settlement
			w.S110m1_AddCurrencyCode(x89b.xmlDocument.Get("PrjInfo/Cur"));
			foreach (X86toXR_Bank bank in s.Issuer.Bank)
			{
				if (!string.IsNullOrEmpty(bank.IBAN))
					w.S120om_AddPaymentMeans(bank.IBAN, bank.BIC, bank.LblBank, s.Issuer.Name1);
			}
			foreach (VatRow vat in vatRows.Values)
			{
				w.S130mm_AddVAT(vat.BaseAmount, vat.Percent, NavSystemTools.round(vat.BaseAmount * vat.Percent / 100, 2), vat.Category, vat.Exemption);
			}
			w.S140o1_AddBillingPeriod(s.StartingDate, s.EndingDate);
			w.S145m1_ResolvePostPhoned();
			w.S160o1_AddPaymentTermsDescription(s.PaymentTerms, s.DueDate);
			w.S170m1_AddSummation(s.AdvancePayment);
			return w.S180mm_GetXmlDocument();
		}

		/// <summary>
		/// The VAT row of a position: from the GAEB file's VAT key list when there is one, else
		/// the rate of the settings (0 gives the zero-rate category and reason of the settings).
		/// </summary>
		private VatRow GetVatRow(X86toXR_X89B x89b, string bsBuchGrp, string bsKzMwst, Dictionary<string, VatRow> rows)
		{
			X86toXR_Settings s = m_Settings;
			double percent = s.VAT < 0 ? 19 : s.VAT;
			string category = percent > 0 ? "S" : s.ZeroVatCategory;
			string exemption = percent > 0 ? "" : s.ZeroVatReason;

			CMwstKennzeichen kz = x89b.GetMwstKategorie(bsBuchGrp, bsKzMwst);
			if (kz != null)
			{
				percent = kz.Satz;
				string text = string.IsNullOrEmpty(kz.Text) ? s.ZeroVatReason : kz.Text;
				switch (kz.Reason)
				{
					case CMwstReason.GermanP13b:
						category = "AE"; percent = 0; exemption = text; break;
					case CMwstReason.Free:
						category = "E"; percent = 0; exemption = text; break;
					case CMwstReason.Zero:
						category = "Z"; percent = 0; exemption = ""; break;
					default:
						category = percent > 0 ? "S" : s.ZeroVatCategory;
						exemption = percent > 0 ? "" : text;
						break;
				}
			}

			string key = category + "|" + NavSystemTools.DoubleToCoreString(percent, ".");
			if (!rows.ContainsKey(key))
				rows.Add(key, new VatRow { Category = category, Percent = percent, Exemption = exemption });
			return rows[key];
		}
	}
}
