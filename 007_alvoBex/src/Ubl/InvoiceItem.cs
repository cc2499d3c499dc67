/*
 * An invoice line adding line number, product number, quantity, unit, unit price, price basis and
 * discount to the shared description, net amount and VAT fields. CalcNetAmount works forward from
 * price, quantity and discount percent; CalcUnitPrice works backwards from the net amount. Getters
 * turn null strings into empty strings and NaN numbers into 0, except the price basis, which reads
 * NaN as 1.
 */
using braveNoHtml.Interfaces.Ubl;
using alvoBex.Intern;
using System;
using System.Text;

namespace alvoBex.Ubl
{
	public class InvoiceItem : InvoiceItemBase, IXmlInvoiceItem
	{
		private string m_LineNo;

		public string LineNo
		{
			get { return m_LineNo != null ? m_LineNo : ""; }
			set { m_LineNo = value; }
		}

		private string m_ProductNo;

		public string ProductNo
		{
			get { return m_ProductNo != null ? m_ProductNo : ""; }
			set { m_ProductNo = value; }
		}

		private double m_Quantity;

		public double Quantity
		{
			get { return !double.IsNaN(m_Quantity) ? m_Quantity : 0; }
			set { m_Quantity = value; }
		}

		private string m_UnitCode;

		public string UnitCode
		{
			get { return m_UnitCode != null ? m_UnitCode : ""; }
			set { m_UnitCode = value; }
		}

		private double m_UnitPrice;

		public double UnitPrice
		{
			get { return !double.IsNaN(m_UnitPrice) ? m_UnitPrice : 0; }
			set { m_UnitPrice = value; }
		}

		private double m_DiscountPercent;

		public double DiscountPercent
		{
			get { return !double.IsNaN(m_DiscountPercent) ? m_DiscountPercent : 0; }
			set { m_DiscountPercent = value; }
		}

		private double m_DiscountAmount;

		public double DiscountAmount
		{
			get { return !double.IsNaN(m_DiscountAmount) ? m_DiscountAmount : 0; }
			set { m_DiscountAmount = value; }
		}

		private double m_UnitPricePerQuantity;

		public double UnitPricePerQuantity
		{
			// NaN reads as 1, so a price basis is never NaN when CalcUnitPrice uses it.
			get { return !double.IsNaN(m_UnitPricePerQuantity) ? m_UnitPricePerQuantity : 1; }
			set { m_UnitPricePerQuantity = value; }
		}

		public InvoiceItem()
		{
			LineNo = "";
			ProductNo = "";
			Quantity = 1;
			UnitCode = "";
			UnitPrice = 0;
			DiscountPercent = 0;
			DiscountAmount = 0;
			UnitPricePerQuantity = 1;
		}

		/// <summary>
		/// Overwrites DiscountAmount and NetAmount, rounding each step to cents away from zero.
		/// Example: price 2.5, quantity 3, discount 10 percent give 7.50, a discount of 0.75 and a
		/// net amount of 6.75.
		/// </summary>
		public double CalcNetAmount()
		{
			double d = Math.Round(UnitPrice * Quantity, 2, MidpointRounding.AwayFromZero);
			DiscountAmount = Math.Round(DiscountPercent * d / 100, 2, MidpointRounding.AwayFromZero);
			NetAmount = Math.Round(d - DiscountAmount, 2, MidpointRounding.AwayFromZero);
			return NetAmount;
		}

		/// <summary>
		/// Clears both discount fields, then sets unit price to net times price basis over
		/// quantity, rounded to four decimals. Example: net 10, basis 100, quantity 3 give
		/// 333.3333. A zero basis becomes 1, and a zero quantity leaves the unit price equal to the
		/// net amount.
		/// </summary>
		public double CalcUnitPrice()
		{
			DiscountAmount = 0;
			DiscountPercent = 0;
			UnitPrice = NetAmount;
			if (Tools.DoubleCompare(UnitPricePerQuantity, 0) == 0)
				UnitPricePerQuantity = 1;
			if (Tools.DoubleCompare(Quantity, 0) != 0)
				UnitPrice = Math.Round(NetAmount * UnitPricePerQuantity / Quantity, 4, MidpointRounding.AwayFromZero);
			return UnitPrice;
		}

		/// <summary>
		/// Columns: VAT code, line number, quantity, unit, product number, unit price, price basis,
		/// net amount, description.
		/// </summary>
		public string GetInfo()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat
				(
				"{0}\t{1}\t{2}\t{3}\t{4}\t{5}\t{6}\t{7}\t{8}\r\n",
				VatCode, LineNo, Tools.DoubleToCoreString(Quantity, ","), UnitCode, ProductNo, Tools.DoubleToCoreString(UnitPrice, ","), Tools.DoubleToCoreString(UnitPricePerQuantity, ","), Tools.DoubleToCoreString(NetAmount, ","), Description
				);
			return sb.ToString();
		}
	}
}
