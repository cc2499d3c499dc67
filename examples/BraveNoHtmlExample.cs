using System;
using System.IO;
using alvoBex.Ubl;
using alvoBex.Xsl;
using braveNoHtml.Interfaces.Ubl;
using braveNoHtml.Interfaces.Xsl;

namespace Examples
{
	// Does what a COM caller of alvoBex does: imports an e-invoice and prints GetInfo(), then runs
	// an XSLT 1.0 and an XSLT 2.0 transform through XslTransformerFactory.
	// bravenohtml <invoice.xml> [<source.xml> <stylesheet-1.0.xsl> <stylesheet-2.0.xsl>]
	public static class BraveNoHtmlExample
	{
		public static int Run(string[] args)
		{
			if (args.Length != 1 && args.Length != 4)
			{
				Console.WriteLine("usage: bravenohtml <invoice.xml> [<source.xml> <stylesheet-1.0.xsl> <stylesheet-2.0.xsl>]");
				return 1;
			}
			IXmlInvoiceDocument invoice = new InvoiceDocument();
			bool imported = invoice.Import(args[0]);
			Console.WriteLine(imported ? invoice.GetInfo() : invoice.Messages);
			if (args.Length == 1)
				return imported ? 0 : 2;

			IXslTransformerFactory factory = new XslTransformerFactory();
			bool transformed = Transform(factory, "1.0", args[1], args[2]) & Transform(factory, "2.0", args[1], args[3]);
			return imported && transformed ? 0 : 2;
		}

		static bool Transform(IXslTransformerFactory factory, string version, string source, string stylesheet)
		{
			IXslTransformer transformer = factory.CreateTransformer(version);
			if (transformer == null)
			{
				Console.WriteLine("XSLT " + version + ": kein Transformer");
				return false;
			}
			string output = Path.Combine(Path.GetTempPath(), Path.GetFileNameWithoutExtension(stylesheet) + ".out");
			bool ok = transformer.Transform(Path.GetFullPath(source), Path.GetFullPath(stylesheet), output);
			Console.WriteLine("XSLT " + version + " -> " + output);
			Console.WriteLine(ok ? File.ReadAllText(output) : transformer.GetErrorMessage());
			return ok;
		}
	}
}
