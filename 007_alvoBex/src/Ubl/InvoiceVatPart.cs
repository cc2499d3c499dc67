namespace alvoBex.Ubl
{
    using braveNoHtml.Interfaces.Ubl;
    using System.Text;
    using alvoBex.Intern;

    /// <summary>
    ///     Description of a summary of a 'Tax' of a Invoice
    ///     With a summary of the 'Item''s assigned for this 'Tax'
    /// </summary>
    public class InvoiceVatPart : InvoiceVatDescriptor, IXmlInvoiceVatPart
    {
        private double m_BaseAmount;
        /// <summary>
        /// Basisbetrag
        /// </summary>
        public double BaseAmount
        {
            // A NaN set here reads back as 0, so sums and output never see NaN.
            get { return (double.IsNaN(m_BaseAmount)) ? 0 : m_BaseAmount; }
            set { m_BaseAmount = value; }
        }

        private double m_VatAmount;
        /// <summary>
        /// Steuerbetrag
        /// </summary>
        public double VatAmount
        {
            get { return (double.IsNaN(m_VatAmount)) ? 0 : m_VatAmount; }
            set { m_VatAmount = value; }
        }

        private string? m_Description;
        /// <summary>
        /// Falls back to the 'code' if no 'description' is set
        /// </summary>
        public string Description
        {
            // Only null falls back to VatCode; an empty string is returned as it is.
            get { return m_Description == null ? VatCode : m_Description; }
            set { m_Description = value; }
        }

        /// <summary>
        ///     InvoiceVatPart
        /// </summary>
        public InvoiceVatPart()
        {
            BaseAmount = 0;
            VatAmount = 0;
            // Stores null, so Description reads as VatCode until a value is set.
            Description = null;
        }

        /// <summary>
        /// To be able to display the VAT in a test-window.
        /// </summary>
        public string GetInfo()
        {
            var sb = new StringBuilder();
            // One tab-separated line per rate: code, percent, base, amount, each with ',' as
            // decimal separator.
            sb.AppendFormat("{0}\t{1}\t{2}\t{3}\r\n", VatCode, Tools.DoubleToCoreString(VatPercent, ","), Tools.DoubleToCoreString(BaseAmount, ","), Tools.DoubleToCoreString(VatAmount, ","));
            return sb.ToString();
        }
    }
}
