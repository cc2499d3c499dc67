/*
 * Shared base for item and charge lines, adding a description and a net amount to the VAT fields;
 * a null description reads as empty and a NaN amount as 0, and new lines start as "n.a." with 0.
 */
namespace alvoBex.Ubl
{
	public class InvoiceItemBase : InvoiceVatDescriptor
	{
		private string m_Description;
		private double m_NetAmount;

		public string Description
		{
			get { return m_Description != null ? m_Description : ""; }
			set { m_Description = value; }
		}

		public double NetAmount
		{
			get { return !double.IsNaN(m_NetAmount) ? m_NetAmount : 0; }
			set { m_NetAmount = value; }
		}

		public InvoiceItemBase()
		{
			Description = "n.a.";
			NetAmount = 0;
		}
	}
}
