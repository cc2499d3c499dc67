/*
 * An invoice surcharge line that inherits the VAT and net amount fields and writes them as one
 * tab-separated summary line.
 */
using braveNoHtml.Interfaces.Ubl;
using alvoBex.Intern;
using System.Text;

namespace alvoBex.Ubl
{
	public class InvoiceCharge : InvoiceItemBase, IXmlInvoiceCharge
	{
		public string GetInfo()
		{
			StringBuilder sb = new StringBuilder();
			sb.AppendFormat("{0}\t{1}\t{2}\r\n", VatCode, Tools.DoubleToCoreString(NetAmount, ","), Description);
			return sb.ToString();
		}
	}
}
