// Stand-in for Saxon-HE's .NET API (namespace Saxon.Api), which no package registry serves.
// It holds only the members that 020_braveNoHtmlTransform and 022_mengine60 call, and hands the
// transformation itself to Debian's Java Saxon-HE (libsaxonhe-java):
//   java -cp /usr/share/java/Saxon-HE.jar net.sf.saxon.Transform|Query ...
// The jar path can be set with the SAXON_JAR environment variable.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;

namespace Saxon.Api
{
	public class Processor
	{
		public Processor() { }
		public Processor(bool licensedEdition) { }
		public DocumentBuilder NewDocumentBuilder() { return new DocumentBuilder(); }
		public XsltCompiler NewXsltCompiler() { return new XsltCompiler(); }
		public XQueryCompiler NewXQueryCompiler() { return new XQueryCompiler(); }
		public Serializer NewSerializer() { return new Serializer(); }

		internal static string JarPath
		{
			get
			{
				string jar = Environment.GetEnvironmentVariable("SAXON_JAR");
				return string.IsNullOrEmpty(jar) ? "/usr/share/java/Saxon-HE.jar" : jar;
			}
		}

		internal static string Quote(string s)
		{
			return "\"" + s.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
		}

		// Runs a Saxon command-line class; the serialized result is handed to the serializer.
		internal static void Run(string mainClass, List<string> args, Dictionary<QName, XdmValue> parameters, Serializer serializer)
		{
			string outFile = Path.GetTempFileName();
			try
			{
				var sb = new StringBuilder("-cp " + Quote(JarPath) + " " + mainClass);
				foreach (string a in args) sb.Append(" " + Quote(a));
				sb.Append(" " + Quote("-o:" + outFile));
				foreach (var p in serializer.Properties) sb.Append(" " + Quote("!" + p.Key.ClarkName + "=" + p.Value));
				// A TextWriter takes characters, so the file is read back as the UTF-8 it is written in.
				if (serializer.ToWriter) sb.Append(" " + Quote("!encoding=UTF-8"));
				foreach (var p in parameters) sb.Append(" " + Quote(p.Key.ClarkName + "=" + p.Value.ToString()));
				var psi = new ProcessStartInfo("java", sb.ToString());
				psi.UseShellExecute = false;
				psi.RedirectStandardError = true;
				psi.RedirectStandardOutput = true;
				using (Process proc = Process.Start(psi))
				{
					var stdout = proc.StandardOutput.ReadToEndAsync();
					string err = proc.StandardError.ReadToEnd();
					proc.WaitForExit();
					if (proc.ExitCode != 0)
						throw new DynamicError("Saxon " + mainClass + " failed (" + proc.ExitCode + "): " + err.Trim());
				}
				serializer.Deliver(outFile);
			}
			finally
			{
				File.Delete(outFile);
			}
		}
	}

	public class DynamicError : Exception
	{
		public DynamicError(string message) : base(message) { }
	}

	public class QName
	{
		private readonly string uri;
		private readonly string local;
		public QName(string local) : this("", "", local) { }
		public QName(string prefix, string uri, string local)
		{
			this.uri = uri ?? "";
			this.local = local;
		}
		internal string ClarkName { get { return uri.Length == 0 ? local : "{" + uri + "}" + local; } }
		public override bool Equals(object obj) { return obj is QName q && q.ClarkName == ClarkName; }
		public override int GetHashCode() { return ClarkName.GetHashCode(); }
	}

	public class XdmValue
	{
		public XdmValue Simplify { get { return this; } }
	}

	public class XdmItem : XdmValue { }

	public class XdmAtomicValue : XdmItem
	{
		private readonly string value;
		public XdmAtomicValue(string value) { this.value = value; }
		public override string ToString() { return value; }
	}

	// A document, kept as the file or URI that Saxon reads.
	public class XdmNode : XdmItem
	{
		internal readonly string Location;
		internal XdmNode(string location) { Location = location; }
	}

	public class DocumentBuilder
	{
		public XdmNode Build(Uri uri)
		{
			return new XdmNode(uri.IsFile ? uri.LocalPath : uri.AbsoluteUri);
		}

		public XdmNode Build(XmlReader reader)
		{
			string file = Path.GetTempFileName();
			using (XmlWriter w = XmlWriter.Create(file))
				w.WriteNode(reader, true);
			return new XdmNode(file);
		}
	}

	public class XsltCompiler
	{
		public XmlResolver XmlResolver { get; set; }
		public XsltExecutable Compile(Uri uri)
		{
			string location = uri.IsFile ? uri.LocalPath : uri.AbsoluteUri;
			if (uri.IsFile && !File.Exists(location))
				throw new FileNotFoundException("Stylesheet not found", location);
			return new XsltExecutable(location);
		}
	}

	public class XsltExecutable
	{
		internal readonly string Stylesheet;
		internal XsltExecutable(string stylesheet) { Stylesheet = stylesheet; }
		public XsltTransformer Load() { return new XsltTransformer(Stylesheet); }
		public Xslt30Transformer Load30() { return new Xslt30Transformer(Stylesheet); }
	}

	public class XsltTransformer
	{
		private readonly string stylesheet;
		private readonly Dictionary<QName, XdmValue> parameters = new Dictionary<QName, XdmValue>();
		internal XsltTransformer(string stylesheet) { this.stylesheet = stylesheet; }
		public XdmNode InitialContextNode { get; set; }
		public void SetParameter(QName name, XdmValue value) { parameters[name] = value; }
		public void Run(Serializer destination)
		{
			Processor.Run("net.sf.saxon.Transform", new List<string> { "-s:" + InitialContextNode.Location, "-xsl:" + stylesheet }, parameters, destination);
		}
	}

	public class Xslt30Transformer
	{
		private readonly string stylesheet;
		internal Xslt30Transformer(string stylesheet) { this.stylesheet = stylesheet; }
		// Saxon's command line makes the source document the global context item as well.
		public XdmItem GlobalContextItem { get; set; }
		public void ApplyTemplates(XdmNode selection, Serializer destination)
		{
			Processor.Run("net.sf.saxon.Transform", new List<string> { "-s:" + selection.Location, "-xsl:" + stylesheet }, new Dictionary<QName, XdmValue>(), destination);
		}
	}

	public class XQueryCompiler
	{
		public string BaseUri { get; set; }
		public XQueryExecutable Compile(string query)
		{
			if (!string.IsNullOrEmpty(BaseUri) && !Regex.IsMatch(query, @"declare\s+base-uri"))
			{
				// The base URI goes into the prolog, after a version declaration if there is one.
				Match m = Regex.Match(query, @"^\s*xquery\s+version\s+[^;]*;");
				string decl = "declare base-uri \"" + BaseUri.Replace("\"", "\"\"") + "\";\n";
				query = m.Success ? query.Insert(m.Length, "\n" + decl) : decl + query;
			}
			return new XQueryExecutable(query);
		}
	}

	public class XQueryExecutable
	{
		private readonly string query;
		internal XQueryExecutable(string query) { this.query = query; }
		public XQueryEvaluator Load() { return new XQueryEvaluator(query); }
	}

	public class XQueryEvaluator
	{
		private readonly string query;
		private readonly Dictionary<QName, XdmValue> variables = new Dictionary<QName, XdmValue>();
		internal XQueryEvaluator(string query) { this.query = query; }
		public void SetExternalVariable(QName name, XdmValue value) { variables[name] = value; }
		public void Run(Serializer destination)
		{
			string file = Path.GetTempFileName();
			try
			{
				File.WriteAllText(file, query, new UTF8Encoding(false));
				Processor.Run("net.sf.saxon.Query", new List<string> { "-q:" + file }, variables, destination);
			}
			finally
			{
				File.Delete(file);
			}
		}
	}

	public class Serializer
	{
		public static readonly QName METHOD = new QName("method");
		public static readonly QName INDENT = new QName("indent");
		internal readonly Dictionary<QName, string> Properties = new Dictionary<QName, string>();
		private TextWriter writer;
		private Stream stream;

		internal bool ToWriter { get { return writer != null; } }

		public void SetOutputProperty(QName name, string value) { Properties[name] = value; }
		public void SetOutputWriter(TextWriter textWriter) { writer = textWriter; stream = null; }
		public void SetOutputStream(Stream output) { stream = output; writer = null; }
		public void Close()
		{
			if (stream != null) stream.Close();
		}

		internal void Deliver(string file)
		{
			if (writer != null)
			{
				writer.Write(File.ReadAllText(file, Encoding.UTF8));
				writer.Flush();
			}
			else if (stream != null)
			{
				using (FileStream fs = File.OpenRead(file)) fs.CopyTo(stream);
				stream.Flush();
			}
		}
	}
}
