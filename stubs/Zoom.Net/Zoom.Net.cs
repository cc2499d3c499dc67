// Stand-in for Zoom.Net and Zoom.Net.YazSharp, the Z39.50 client over the native YAZ library, which is
// neither served nor present here. A plain Z39.50 client of its own over TCP (BER, Ber.cs): Init (with
// the user name and password), Search with the prefix (PQF) query as a type-1 RPN query on Bib-1, and
// Present of the records in the preferred record syntax. Only what 026_MacMarcEdit uses.
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zoom.Net
{
	public enum RecordSyntax { USMARC, UKMARC, UNIMARC, XML, SUTRS, OPAC, GRS1 }

	public interface IQuery { string QueryString { get; } }
	public interface IPrefixQuery : IQuery { }

	public interface IRecord
	{
		byte[] Content { get; }
		RecordSyntax Syntax { get; }
	}

	public interface IResultSet : IDisposable
	{
		IRecord this[uint index] { get; }
		IRecord this[int index] { get; }
		uint Size { get; }
		int Count { get; }
		Dictionary<string, string> Options { get; }
	}

	public class ZoomException : Exception { public ZoomException(string m) : base(m) { } }
	public class Bib1Exception : ZoomException { public Bib1Exception(string m) : base(m) { } }
	public class ConnectionTimeoutException : ZoomException { public ConnectionTimeoutException(string m) : base(m) { } }
	public class ConnectionUnavailableException : ZoomException { public ConnectionUnavailableException(string m) : base(m) { } }
	public class InitRejectedException : ZoomException { public InitRejectedException(string m) : base(m) { } }
	public class InvalidQueryException : ZoomException { public InvalidQueryException(string m) : base(m) { } }
	public class QueryException : ZoomException { public QueryException(string m) : base(m) { } }
	public class ZoomImplementationException : ZoomException { public ZoomImplementationException(string m) : base(m) { } }
}

namespace Zoom.Net.YazSharp
{
	public class PrefixQuery : IPrefixQuery
	{
		public PrefixQuery(string query) { QueryString = query; }
		public string QueryString { get; }

		static readonly System.Text.RegularExpressions.Regex Token = new System.Text.RegularExpressions.Regex("\\s*(\"((?:\\\\.|[^\"\\\\])*)\"|\\S+)");

		/// <summary>The query as a type-1 RPN query (Bib-1 attributes).</summary>
		internal Ber ToRpn()
		{
			var tokens = new Queue<Tuple<string, bool>>();
			foreach (System.Text.RegularExpressions.Match m in Token.Matches(QueryString ?? ""))
				tokens.Enqueue(m.Groups[2].Success ? Tuple.Create(System.Text.RegularExpressions.Regex.Replace(m.Groups[2].Value, "\\\\(.)", "$1"), true) : Tuple.Create(m.Value.Trim(), false));
			if (tokens.Count > 0 && tokens.Peek().Item1 == "@attrset") { tokens.Dequeue(); tokens.Dequeue(); }
			var rpn = Structure(tokens);
			if (tokens.Count > 0) throw new InvalidQueryException("unexpected " + tokens.Peek().Item1 + " in " + QueryString);
			return Ber.Con(Ber.Context, 1, Ber.Oid("1.2.840.10003.3.1"), rpn);
		}

		static Ber Structure(Queue<Tuple<string, bool>> t)
		{
			if (t.Count == 0) throw new InvalidQueryException("incomplete query");
			var attrs = new List<Ber>();
			while (true)
			{
				var tok = t.Dequeue();
				if (!tok.Item2 && (tok.Item1 == "@and" || tok.Item1 == "@or" || tok.Item1 == "@not") && attrs.Count == 0)
				{
					int op = tok.Item1 == "@and" ? 0 : tok.Item1 == "@or" ? 1 : 2;
					var a = Structure(t);
					var b = Structure(t);
					return Ber.Con(Ber.Context, 1, a, b, Ber.Con(Ber.Context, 46, Ber.Prim(Ber.Context, op, new byte[0])));
				}
				if (!tok.Item2 && tok.Item1 == "@attr")
				{
					if (t.Count == 0) throw new InvalidQueryException("incomplete @attr");
					string spec = t.Dequeue().Item1;
					if (!spec.Contains("=") && t.Count > 0) spec = t.Dequeue().Item1;
					var kv = spec.Split('=');
					if (kv.Length != 2 || !int.TryParse(kv[0], out int type) || !int.TryParse(kv[1], out int value)) throw new InvalidQueryException("bad attribute " + spec);
					attrs.Add(Ber.Con(Ber.Universal, 16, Ber.Int(120, type), Ber.Int(121, value)));
					if (t.Count == 0) throw new InvalidQueryException("no term");
					continue;
				}
				if (!tok.Item2 && tok.Item1.StartsWith("@")) throw new InvalidQueryException("unknown operator " + tok.Item1);
				var apt = Ber.Con(Ber.Context, 102, Ber.Con(Ber.Context, 44, attrs.ToArray()), Ber.Prim(Ber.Context, 45, System.Text.Encoding.UTF8.GetBytes(tok.Item1)));
				return Ber.Con(Ber.Context, 0, apt);
			}
		}
	}

	/// <summary>A Z39.50 association with one server, opened by the first search.</summary>
	public class Connection : IDisposable
	{
		System.Net.Sockets.TcpClient client;
		System.IO.Stream stream;
		int sets;

		public Connection(string host, int port) { Host = host; Port = port; }
		public string Host { get; }
		public int Port { get; }
		public string DatabaseName { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public RecordSyntax Syntax { get; set; } = RecordSyntax.USMARC;
		public Dictionary<string, string> Options { get; } = new Dictionary<string, string>();
		const int Timeout = 30000;

		static readonly Dictionary<string, string> SyntaxOids = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
		{
			{ "usmarc", "1.2.840.10003.5.10" }, { "marc21", "1.2.840.10003.5.10" }, { "ukmarc", "1.2.840.10003.5.11" }, { "unimarc", "1.2.840.10003.5.1" },
			{ "xml", "1.2.840.10003.5.109.10" }, { "sutrs", "1.2.840.10003.5.101" }, { "opac", "1.2.840.10003.5.102" }, { "grs1", "1.2.840.10003.5.105" }
		};

		internal string SyntaxOid
		{
			get
			{
				string name = Options.TryGetValue("preferredRecordSyntax", out string n) && !string.IsNullOrEmpty(n) ? n : Syntax.ToString();
				return SyntaxOids.TryGetValue(name, out string oid) ? oid : System.Text.RegularExpressions.Regex.IsMatch(name, @"^\d+(\.\d+)+$") ? name : SyntaxOids["usmarc"];
			}
		}

		internal Ber Send(Ber pdu)
		{
			try
			{
				byte[] b = pdu.Encode();
				stream.Write(b, 0, b.Length);
				return Ber.Read(stream) ?? throw new ConnectionUnavailableException("the server closed the connection: " + Host + ":" + Port);
			}
			catch (System.IO.IOException e) when (e.InnerException is System.Net.Sockets.SocketException se && se.SocketErrorCode == System.Net.Sockets.SocketError.TimedOut)
			{
				throw new ConnectionTimeoutException("no answer from " + Host + ":" + Port);
			}
			catch (System.IO.IOException e) { throw new ConnectionUnavailableException(e.Message); }
		}

		void Open()
		{
			if (stream != null) return;
			try
			{
				client = new System.Net.Sockets.TcpClient();
				if (!client.ConnectAsync(Host, Port).Wait(Timeout)) throw new ConnectionTimeoutException("no answer from " + Host + ":" + Port);
				client.ReceiveTimeout = client.SendTimeout = Timeout;
				stream = client.GetStream();
			}
			catch (ZoomException) { throw; }
			catch (Exception e) { throw new ConnectionUnavailableException((e.InnerException ?? e).Message + ": " + Host + ":" + Port); }
			var init = Ber.Con(Ber.Context, 20, Ber.Bits(3, 3, 0, 1, 2), Ber.Bits(4, 16, 0, 1), Ber.Int(5, 1048576), Ber.Int(6, 1048576),
				string.IsNullOrEmpty(Username) ? null : Ber.Con(Ber.Context, 7, Ber.Prim(Ber.Universal, 26, System.Text.Encoding.UTF8.GetBytes(Username + "/" + Password))),
				Ber.Str(110, "Zoom.Net"), Ber.Str(111, "Zoom.Net stand-in"), Ber.Str(112, "1.0"));
			var answer = Send(init);
			if (answer.Tag != 21 || !(answer[12]?.AsBool() ?? false))
			{
				Dispose();
				throw new InitRejectedException("the server refused the connection: " + Host + ":" + Port);
			}
		}

		public IResultSet Search(IQuery query)
		{
			if (query == null || string.IsNullOrWhiteSpace(query.QueryString)) throw new InvalidQueryException("empty query");
			var rpn = (query as PrefixQuery ?? new PrefixQuery(query.QueryString)).ToRpn();
			Open();
			string name = "set" + (++sets);
			var answer = Send(Ber.Con(Ber.Context, 22, Ber.Int(13, 0), Ber.Int(14, 1), Ber.Int(15, 0), Ber.Bool(16, true), Ber.Str(17, name),
				Ber.Con(Ber.Context, 18, Ber.Str(105, string.IsNullOrEmpty(DatabaseName) ? "Default" : DatabaseName)),
				Ber.Oid(SyntaxOid, 104, Ber.Context), Ber.Con(Ber.Context, 21, rpn)));
			ResultSet.ThrowDiagnostic(answer);
			if (answer.Tag != 23 || !(answer[22]?.AsBool() ?? false)) throw new QueryException("the search failed");
			return new ResultSet(this, name, (int)(answer[23]?.AsInt() ?? 0));
		}

		public void Dispose()
		{
			stream?.Dispose();
			client?.Close();
			stream = null;
		}
	}

	class Record : IRecord
	{
		public byte[] Content { get; set; }
		public RecordSyntax Syntax { get; set; }
	}

	/// <summary>The records of a search, fetched with Present when first asked for.</summary>
	class ResultSet : IResultSet
	{
		readonly Connection con;
		readonly string name;
		readonly Dictionary<int, IRecord> records = new Dictionary<int, IRecord>();

		public ResultSet(Connection con, string name, int count) { this.con = con; this.name = name; Count = count; }
		public int Count { get; }
		public uint Size => (uint)Count;
		public Dictionary<string, string> Options { get; } = new Dictionary<string, string>();
		public IRecord this[uint index] => this[(int)index];

		/// <summary>A diagnostic in the answer's records becomes a Bib-1 exception.</summary>
		internal static void ThrowDiagnostic(Ber answer)
		{
			var diag = answer[130];
			if (diag == null) return;
			var parts = diag.Children;
			throw new Bib1Exception("Bib-1 diagnostic " + parts.FirstOrDefault(p => p.Tag == 2 && p.Class == Ber.Universal)?.AsInt() + ": " + parts.LastOrDefault()?.AsString());
		}

		public IRecord this[int index]
		{
			get
			{
				if (index < 0 || index >= Count) throw new ArgumentOutOfRangeException(nameof(index));
				if (!records.ContainsKey(index))
				{
					int n = Math.Min(10, Count - index);
					var answer = con.Send(Ber.Con(Ber.Context, 24, Ber.Str(31, name), Ber.Int(30, index + 1), Ber.Int(29, n),
						Options.TryGetValue("elementSetName", out string es) && es.Length > 0 ? Ber.Con(Ber.Context, 19, Ber.Str(0, es)) : null, Ber.Oid(con.SyntaxOid, 104, Ber.Context)));
					ThrowDiagnostic(answer);
					int i = index;
					foreach (var npr in answer[28]?.Children ?? new List<Ber>())
					{
						var ext = npr[1]?.Children?.FirstOrDefault();
						var external = ext?.Children?.FirstOrDefault(c => c.Class == Ber.Universal && c.Tag == 8) ?? ext;
						string oid = external?.Children?.FirstOrDefault(c => c.Class == Ber.Universal && c.Tag == 6)?.AsOid() ?? "";
						byte[] data = external?[1]?.Value ?? new byte[0];
						records[i++] = new Record { Content = data, Syntax = oid.EndsWith(".5.109.10") ? RecordSyntax.XML : oid.EndsWith(".5.11") ? RecordSyntax.UKMARC : oid.EndsWith(".5.1") ? RecordSyntax.UNIMARC : RecordSyntax.USMARC };
					}
					if (!records.ContainsKey(index)) throw new ZoomImplementationException("the server sent no record " + (index + 1));
				}
				return records[index];
			}
		}

		public void Dispose() { }
	}
}
