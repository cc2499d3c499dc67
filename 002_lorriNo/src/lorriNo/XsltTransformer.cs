using braveNoHtml.Transform;

namespace lorriNo
{
	/// <summary>
	/// XSLT 2.0 transform for the HTML view, through 020's XslTransformer_2_0 (Saxon).
	/// </summary>
	public class XsltTransformer
	{
		public string Messages { get; private set; } = "";

		public bool Transform(string bsSourceFileName, string bsStylesheetFileName, string bsOutputFileName)
		{
			XslTransformer_2_0 transformer = new XslTransformer_2_0();
			bool bResult = transformer.Transform(bsSourceFileName, bsStylesheetFileName, bsOutputFileName);
			Messages += transformer.GetErrorMessage();
			return bResult;
		}
	}
}
