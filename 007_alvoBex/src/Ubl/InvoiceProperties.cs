/*
 * Invoice header values: document number, name, type code, dates, references and totals. Null
 * strings read as empty strings. Each date also has a string form converted through Tools, and the
 * day counts and payable amount are derived on read, not stored.
 */
using braveNoHtml.Interfaces.Ubl;
using alvoBex.Intern;
using System;

namespace alvoBex.Ubl
{
	public class InvoiceProperties : IXmlInvoiceProperties
	{
		private string m_DocNumber;

		public string DocNumber
		{
			get { return m_DocNumber != null ? m_DocNumber : ""; }
			set { m_DocNumber = value; }
		}

		private string m_DocName;

		public string DocName
		{
			get { return m_DocName != null ? m_DocName : ""; }
			set { m_DocName = value; }
		}

		private string m_DocTypeCode;

		public string DocTypeCode
		{
			get { return m_DocTypeCode != null ? m_DocTypeCode : ""; }
			set { m_DocTypeCode = value; }
		}

		public DateTime DocDate
		{
			get;
			set;
		}
		/// <summary>
		/// String form of DocDate; setting it parses the text through Tools into the date.
		/// </summary>
		public string bsDocDate
		{
			get { return Tools.DateToString(DocDate); }
			set { DocDate = Tools.DateFromString(value); }
		}

		public DateTime DueDate
		{
			get;
			set;
		}
		public string bsDueDate
		{
			get { return Tools.DateToString(DueDate); }
			set { DueDate = Tools.DateFromString(value); }
		}
		/// <summary>
		/// Days from the document date to the due date, counted through Tools.DateToTagzahl; 0 when
		/// the due date is not after the document date. Example: day numbers 100 and 130 give 30.
		/// </summary>
		public int DueDays
		{
			get
			{
				int d0 = Tools.DateToTagzahl(DocDate);
				int d1 = Tools.DateToTagzahl(DueDate);
				if (d1 <= d0)
					return 0;
				return d1 - d0;
			}
		}

		public DateTime PmntDiscDate
		{
			get;
			set;
		}
		public string bsPmntDiscDate
		{
			get { return Tools.DateToString(PmntDiscDate); }
			set { PmntDiscDate = Tools.DateFromString(value); }
		}
		/// <summary>
		/// Same count as DueDays, up to the discount date.
		/// </summary>
		public int PmntDiscDays
		{
			get
			{
				int d0 = Tools.DateToTagzahl(DocDate);
				int d1 = Tools.DateToTagzahl(PmntDiscDate);
				if (d1 <= d0)
					return 0;
				return d1 - d0;
			}
		}

		public double PmntDiscBase
		{
			get;
			set;
		}
		public double PmntDiscPercent
		{
			get;
			set;
		}

		private string m_BuyerReference;

		public string BuyerReference
		{
			get { return m_BuyerReference != null ? m_BuyerReference : ""; }
			set { m_BuyerReference = value; }
		}
		private string m_BuyerOrderReference;

		public string BuyerOrderReference
		{
			get { return m_BuyerOrderReference != null ? m_BuyerOrderReference : ""; }
			set { m_BuyerOrderReference = value; }
		}

		public double LineTotalAmount
		{
			get;
			set;
		}
		public double ChargeTotalAmount
		{
			get;
			set;
		}
		public double AllowanceTotalAmount
		{
			get;
			set;
		}
		public double TaxBasisTotalAmount
		{
			get;
			set;
		}
		public double TaxTotalAmount
		{
			get;
			set;
		}
		public double GrandTotalAmount
		{
			get;
			set;
		}
		public double PrepaidAmount
		{
			get;
			set;
		}

		/// <summary>
		/// Derived on every read, e.g. a grand total of 119.00 with 19.00 prepaid gives 100.00.
		/// </summary>
		public double PayableAmount
		{
			get { return GrandTotalAmount - PrepaidAmount; }
		}
	}
}
