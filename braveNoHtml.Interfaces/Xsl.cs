using System.Runtime.InteropServices;

namespace braveNoHtml.Interfaces.Xsl
{
	/// <summary>One XSLT run: source file, stylesheet file, output file; the reason of a failure in GetErrorMessage.</summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IXslTransformer
	{
		string GetErrorMessage();
		bool Transform(string bsSourceFileName, string bsStylesheetFileName, string bsOutputFileName);
	}

	/// <summary>Creates the transformer for an XSLT version ("1.0", "2.0"); null when there is none.</summary>
	[ComVisible(true)]
	[InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IXslTransformerFactory
	{
		IXslTransformer CreateTransformer(string bsVersion);
	}
}
