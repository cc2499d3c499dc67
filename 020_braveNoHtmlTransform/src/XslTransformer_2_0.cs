/*
 * Runs a Saxon XSLT transformation from a source file and stylesheet into an output file.
 * Transform returns success as a bool, and on failure GetErrorMessage gives the call's file names
 * plus each nested exception message.
 */
using System;
using System.IO;
using Saxon.Api;
using braveNoHtml.Interfaces.Xsl;

namespace braveNoHtml.Transform {
	public class XslTransformer_2_0 : IXslTransformer {
		public string GetErrorMessage() {
			return m_LastErrorMessage;
		}

		public bool Transform(string bsSourceFileName, string bsStylesheetFileName, string bsOutputFileName) {
			// Reset on every call, even on success, so the message holds only the latest call's
			// context.
			m_LastErrorMessage = GetType().ToString() + "\r\n" + bsSourceFileName + "\r\n" + bsStylesheetFileName + "\r\n" + bsOutputFileName + "\r\n";
			try {
				// The output file is created before anything else, so it exists even when a later
				// step fails.
				using (var outStream = File.CreateText(bsOutputFileName)) {
					var processor = new Processor();
					var source = processor.NewDocumentBuilder().Build(new Uri(bsSourceFileName));
					var s30Transformer = processor.NewXsltCompiler().Compile(new Uri(bsStylesheetFileName)).Load30();
					s30Transformer.GlobalContextItem = source;

					var serializer = processor.NewSerializer();
					serializer.SetOutputWriter(outStream);
					s30Transformer.ApplyTemplates(source, serializer);
				}
				return true;
			}
			catch (Exception e) {
				m_LastErrorMessage += GetMessageFromException(e);
				return false;
			}
		}

		#region private

		private static string GetMessageFromException(Exception e) {
			// Walks the InnerException chain, one message per line, and ends with an empty string
			// at null.
			return e == null ? "" : e.Message + "\r\n" + GetMessageFromException(e.InnerException);
		}

		private string m_LastErrorMessage = "";

		#endregion
	}
}
