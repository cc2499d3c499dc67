// Part of the Zoom.Net stand-in (also compiled into stubs/MarcServices, the Z39.50 server stand-in):
// the ASN.1 BER encoding that Z39.50 (ANSI/NISO Z39.50-2003) messages are written in, with definite
// lengths only.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Zoom.Net
{
	/// <summary>One BER element: class (0 universal, 0x80 context), tag, and either bytes or child elements.</summary>
	internal class Ber
	{
		public const int Universal = 0, Context = 0x80;
		public int Class, Tag;
		public byte[] Value = new byte[0];
		public List<Ber> Children;

		public static Ber Con(int cls, int tag, params Ber[] children) { return new Ber { Class = cls, Tag = tag, Children = children.Where(c => c != null).ToList() }; }
		public static Ber Prim(int cls, int tag, byte[] value) { return new Ber { Class = cls, Tag = tag, Value = value }; }
		public static Ber Int(int tag, long v, int cls = Context)
		{
			var b = new List<byte>();
			do { b.Insert(0, (byte)(v & 0xFF)); v >>= 8; } while (v != 0 && v != -1);
			if (v == 0 && (b[0] & 0x80) != 0) b.Insert(0, 0);
			return Prim(cls, tag, b.ToArray());
		}
		public static Ber Bool(int tag, bool v) { return Prim(Context, tag, new[] { (byte)(v ? 0xFF : 0) }); }
		public static Ber Str(int tag, string s, int cls = Context) { return Prim(cls, tag, Encoding.UTF8.GetBytes(s ?? "")); }
		public static Ber Oid(string oid, int tag = 6, int cls = Universal)
		{
			var n = oid.Split('.').Select(long.Parse).ToArray();
			var b = new List<byte> { (byte)(n[0] * 40 + n[1]) };
			foreach (long x in n.Skip(2))
			{
				var part = new List<byte> { (byte)(x & 0x7F) };
				for (long y = x >> 7; y > 0; y >>= 7) part.Insert(0, (byte)(0x80 | (y & 0x7F)));
				b.AddRange(part);
			}
			return Prim(cls, tag, b.ToArray());
		}
		/// <summary>A bit string of the given bits set (the first octet counts the unused bits).</summary>
		public static Ber Bits(int tag, int count, params int[] set)
		{
			var b = new byte[1 + (count + 7) / 8];
			b[0] = (byte)((8 - count % 8) % 8);
			foreach (int i in set) b[1 + i / 8] |= (byte)(0x80 >> (i % 8));
			return Prim(Context, tag, b);
		}

		public long AsInt() { long v = (Value.Length > 0 && (Value[0] & 0x80) != 0) ? -1 : 0; foreach (byte x in Value) v = (v << 8) | x; return v; }
		public bool AsBool() { return Value.Length > 0 && Value[0] != 0; }
		public string AsString() { return Encoding.UTF8.GetString(Value); }
		public string AsOid()
		{
			if (Value.Length == 0) return "";
			var n = new List<long> { Value[0] / 40, Value[0] % 40 };
			long x = 0;
			foreach (byte b in Value.Skip(1)) { x = (x << 7) | (uint)(b & 0x7F); if ((b & 0x80) == 0) { n.Add(x); x = 0; } }
			return string.Join(".", n);
		}
		/// <summary>The first child of the context tag, or null.</summary>
		public Ber this[int tag] { get { return Children?.FirstOrDefault(c => c.Class == Context && c.Tag == tag); } }

		public byte[] Encode()
		{
			var body = Children == null ? Value : Children.SelectMany(c => c.Encode()).ToArray();
			var o = new List<byte>();
			int first = Class | (Children != null ? 0x20 : 0);
			if (Tag < 31) o.Add((byte)(first | Tag));
			else
			{
				o.Add((byte)(first | 0x1F));
				var t = new List<byte> { (byte)(Tag & 0x7F) };
				for (int y = Tag >> 7; y > 0; y >>= 7) t.Insert(0, (byte)(0x80 | (y & 0x7F)));
				o.AddRange(t);
			}
			if (body.Length < 128) o.Add((byte)body.Length);
			else
			{
				var l = new List<byte>();
				for (int y = body.Length; y > 0; y >>= 8) l.Insert(0, (byte)(y & 0xFF));
				o.Add((byte)(0x80 | l.Count));
				o.AddRange(l);
			}
			o.AddRange(body);
			return o.ToArray();
		}

		/// <summary>Reads one whole element from the stream; null at its end.</summary>
		public static Ber Read(Stream s)
		{
			var raw = new MemoryStream();
			int b = s.ReadByte();
			if (b < 0) return null;
			raw.WriteByte((byte)b);
			if ((b & 0x1F) == 0x1F) do { b = Next(s); raw.WriteByte((byte)b); } while ((b & 0x80) != 0);
			int len = Next(s);
			raw.WriteByte((byte)len);
			if ((len & 0x80) != 0)
			{
				int n = len & 0x7F;
				len = 0;
				for (int i = 0; i < n; i++) { int x = Next(s); raw.WriteByte((byte)x); len = (len << 8) | x; }
			}
			var body = new byte[len];
			for (int r = 0; r < len;) { int got = s.Read(body, r, len - r); if (got <= 0) throw new EndOfStreamException(); r += got; }
			raw.Write(body, 0, len);
			int pos = 0;
			return Parse(raw.ToArray(), ref pos);
		}

		static int Next(Stream s) { int b = s.ReadByte(); if (b < 0) throw new EndOfStreamException(); return b; }

		public static Ber Parse(byte[] buf, ref int pos)
		{
			int first = buf[pos++], tag = first & 0x1F;
			if (tag == 0x1F) { tag = 0; int b; do { b = buf[pos++]; tag = (tag << 7) | (b & 0x7F); } while ((b & 0x80) != 0); }
			int len = buf[pos++];
			if ((len & 0x80) != 0) { int n = len & 0x7F; len = 0; for (int i = 0; i < n; i++) len = (len << 8) | buf[pos++]; }
			var e = new Ber { Class = first & 0xC0, Tag = tag };
			int end = pos + len;
			if ((first & 0x20) != 0)
			{
				e.Children = new List<Ber>();
				while (pos < end) e.Children.Add(Parse(buf, ref pos));
			}
			else e.Value = buf.Skip(pos).Take(len).ToArray();
			pos = end;
			return e;
		}
	}
}
