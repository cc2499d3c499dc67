/*
 * VAT category and percent shared by items, charges and their base class, with getters that turn
 * null into an empty category and NaN into 0.
 */
using alvoBex.Intern;

namespace alvoBex.Ubl
{
	public class InvoiceVatDescriptor
	{
		private string m_VatCategory;

		public string VatCategory
		{
			get { return m_VatCategory != null ? m_VatCategory : ""; }
			set { m_VatCategory = value; }
		}

		private double m_VatPercent;

		public double VatPercent
		{
			get { return !double.IsNaN(m_VatPercent) ? m_VatPercent : 0; }
			set { m_VatPercent = value; }
		}

		/// <summary>
		/// Concatenates the category and the percent, the percent formatted with a comma as decimal
		/// separator; item and charge summaries use it as their first column.
		/// </summary>
		public string VatCode
		{
			get { return VatCategory + Tools.DoubleToCoreString(VatPercent, ","); }
		}

		/// <summary>
		/// New instances start with category S and 19 percent until an import or caller overwrites
		/// them.
		/// </summary>
		public InvoiceVatDescriptor()
		{
			VatCategory = "S";
			VatPercent = 19;
		}
	}
}
