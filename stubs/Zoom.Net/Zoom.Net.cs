// Stand-in for Zoom.Net and Zoom.Net.YazSharp, the Z39.50 client over the native YAZ library, which is
// neither served nor present here. It keeps the connection's settings; a search reports the server as
// unavailable, as the real client does when no Z39.50 server answers. Only what 026_MacMarcEdit uses.
using System;
using System.Collections.Generic;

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
	}

	public class Connection : IDisposable
	{
		public Connection(string host, int port) { Host = host; Port = port; }
		public string Host { get; }
		public int Port { get; }
		public string DatabaseName { get; set; }
		public string Username { get; set; }
		public string Password { get; set; }
		public RecordSyntax Syntax { get; set; } = RecordSyntax.USMARC;
		public Dictionary<string, string> Options { get; } = new Dictionary<string, string>();
		/// <summary>There is no YAZ library here: no server can be reached.</summary>
		public IResultSet Search(IQuery query)
		{
			if (query == null || string.IsNullOrWhiteSpace(query.QueryString)) throw new InvalidQueryException("empty query");
			throw new ConnectionUnavailableException("Z39.50 (YAZ) is not available: " + Host + ":" + Port);
		}
		public void Dispose() { }
	}
}
