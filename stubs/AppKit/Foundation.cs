// Stand-in for Xamarin.Mac's Foundation and ObjCRuntime namespaces (and System.nfloat): plain managed
// objects in place of the Objective-C runtime, with only the types and members 026_MacMarcEdit uses.
// Not the real framework; nothing here talks to macOS.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace System
{
	/// <summary>Stand-in for Xamarin's native float: a double.</summary>
	public struct nfloat : IComparable<nfloat>
	{
		readonly double v;
		public nfloat(double value) { v = value; }
		public static readonly nfloat MaxValue = new nfloat(double.MaxValue);
		public static readonly nfloat MinValue = new nfloat(double.MinValue);
		public static implicit operator nfloat(int x) => new nfloat(x);
		public static implicit operator nfloat(long x) => new nfloat(x);
		public static implicit operator nfloat(float x) => new nfloat(x);
		public static explicit operator nfloat(double x) => new nfloat(x);
		public static implicit operator double(nfloat x) => x.v;
		public static explicit operator float(nfloat x) => (float)x.v;
		public static explicit operator int(nfloat x) => (int)x.v;
		public static nfloat operator +(nfloat a, nfloat b) => new nfloat(a.v + b.v);
		public static nfloat operator -(nfloat a, nfloat b) => new nfloat(a.v - b.v);
		public static nfloat operator *(nfloat a, nfloat b) => new nfloat(a.v * b.v);
		public static nfloat operator /(nfloat a, nfloat b) => new nfloat(a.v / b.v);
		public static bool operator <(nfloat a, nfloat b) => a.v < b.v;
		public static bool operator >(nfloat a, nfloat b) => a.v > b.v;
		public static bool operator <=(nfloat a, nfloat b) => a.v <= b.v;
		public static bool operator >=(nfloat a, nfloat b) => a.v >= b.v;
		public static bool operator ==(nfloat a, nfloat b) => a.v == b.v;
		public static bool operator !=(nfloat a, nfloat b) => a.v != b.v;
		public int CompareTo(nfloat o) => v.CompareTo(o.v);
		public override bool Equals(object o) => o is nfloat f && f.v == v;
		public override int GetHashCode() => v.GetHashCode();
		public override string ToString() => v.ToString();
	}
}

namespace ObjCRuntime
{
	public static class Runtime
	{
		/// <summary>The folder the program was started from.</summary>
		public static string OriginalWorkingDirectory => Environment.CurrentDirectory;
	}
	public class Selector
	{
		public string Name { get; }
		public Selector(string name) { Name = name; }
	}
	public enum ArgumentSemantic { None = -1, Assign = 0, Copy = 1, Retain = 2, Weak = 3, Strong = 2 }
}

namespace Foundation
{
	[AttributeUsage(AttributeTargets.Class)]
	public class RegisterAttribute : Attribute
	{
		public string Name { get; }
		public bool IsWrapper { get; set; }
		public RegisterAttribute() { }
		public RegisterAttribute(string name) { Name = name; }
		public RegisterAttribute(string name, bool isWrapper) { Name = name; IsWrapper = isWrapper; }
	}
	[AttributeUsage(AttributeTargets.All)]
	public class ExportAttribute : Attribute
	{
		public string Selector { get; }
		public ObjCRuntime.ArgumentSemantic ArgumentSemantic { get; set; }
		public ExportAttribute() { }
		public ExportAttribute(string selector) { Selector = selector; }
		public ExportAttribute(string selector, ObjCRuntime.ArgumentSemantic semantic) { Selector = selector; ArgumentSemantic = semantic; }
	}
	[AttributeUsage(AttributeTargets.Property | AttributeTargets.Field)]
	public class OutletAttribute : Attribute
	{
		public string Name { get; }
		public OutletAttribute() { }
		public OutletAttribute(string name) { Name = name; }
	}
	[AttributeUsage(AttributeTargets.Method)]
	public class ActionAttribute : Attribute
	{
		public string Name { get; }
		public ActionAttribute() { }
		public ActionAttribute(string name) { Name = name; }
	}

	public class NSObject : IDisposable
	{
		static long next = 1;
		public IntPtr Handle { get; private set; }
		public NSObject() { Handle = new IntPtr(System.Threading.Interlocked.Increment(ref next)); }
		public NSObject(IntPtr handle) : this() { }
		public NSObject(NSCoder coder) : this() { }
		/// <summary>The managed value this object wraps (FromObject).</summary>
		public object Value { get; protected set; }
		public static NSObject FromObject(object o)
		{
			if (o == null) return null;
			if (o is NSObject n) return n;
			if (o is string s) return new NSString(s);
			return new NSObject { Value = o };
		}
		public virtual void AwakeFromNib() { }
		/// <summary>There is one thread of control here: the action runs at once.</summary>
		public void InvokeOnMainThread(Action a) => a();
		public void BeginInvokeOnMainThread(Action a) => a();
		public void Dispose() { Dispose(true); }
		protected virtual void Dispose(bool disposing) { }
		public override string ToString() => Value != null ? Value.ToString() : base.ToString();
	}

	public class NSCoder : NSObject { }
	public class NSNotification : NSObject
	{
		public NSObject Object { get; set; }
	}

	public class NSString : NSObject
	{
		readonly string s;
		public NSString(string value) { s = value ?? ""; Value = s; }
		public static implicit operator string(NSString n) => n?.s;
		public static explicit operator NSString(string s) => s == null ? null : new NSString(s);
		public nint Length => s.Length;
		/// <summary>The range of the whole lines that hold the given range, with their line ends.</summary>
		public NSRange LineRangeForRange(NSRange range)
		{
			int start = (int)Math.Min(range.Location, s.Length);
			int end = (int)Math.Min(range.Location + range.Length, s.Length);
			while (start > 0 && s[start - 1] != '\n' && s[start - 1] != '\r') start--;
			if (range.Length > 0 && end > start && (s[end - 1] == '\n' || s[end - 1] == '\r')) { }
			else
			{
				while (end < s.Length && s[end] != '\n' && s[end] != '\r') end++;
				if (end < s.Length) { end++; if (s[end - 1] == '\r' && end < s.Length && s[end] == '\n') end++; }
			}
			return new NSRange(start, end - start);
		}
		public override string ToString() => s;
	}

	public struct NSRange
	{
		public nint Location;
		public nint Length;
		public NSRange(nint location, nint length) { Location = location; Length = length; }
		public override string ToString() => "{" + Location + ", " + Length + "}";
	}

	public class NSValue : NSObject
	{
		public NSValue(NSRange r) { RangeValue = r; Value = r; }
		public NSRange RangeValue { get; }
		public static NSValue FromRange(NSRange r) => new NSValue(r);
	}

	public class NSNumber : NSObject
	{
		public NSNumber(double d) { Value = d; }
	}

	public class NSArray : NSObject
	{
		protected readonly List<NSObject> items;
		public NSArray(IEnumerable<NSObject> list) { items = list.ToList(); }
		public static NSArray FromObjects(params NSObject[] list) => new NSArray(list);
		public nuint Count => (nuint)items.Count;
		public T GetItem<T>(nuint index) where T : NSObject => (T)items[(int)index];
	}

	public class NSIndexSet : NSObject
	{
		readonly SortedSet<nuint> set = new SortedSet<nuint>();
		public NSIndexSet() { }
		public NSIndexSet(IEnumerable<nuint> values) { foreach (var v in values) set.Add(v); }
		public nuint Count => (nuint)set.Count;
		public nuint[] ToArray() => set.ToArray();
	}

	public class NSDictionary : NSObject
	{
		readonly Dictionary<string, NSObject> d = new Dictionary<string, NSObject>();
		public NSObject this[string key]
		{
			get { NSObject v; return d.TryGetValue(key, out v) ? v : null; }
			set { d[key] = value; }
		}
		public NSObject this[NSString key] { get => this[(string)key]; set => this[(string)key] = value; }
		public bool ContainsKey(NSObject key) => d.ContainsKey(key.ToString());
		public NSObject ObjectForKey(NSObject key) => this[key.ToString()];
	}

	public class NSBundle : NSObject
	{
		/// <summary>The program's bundle: the keys of Info.plist beside the program, else the entry assembly's version.</summary>
		public static NSBundle MainBundle { get; } = new NSBundle();
		public NSDictionary InfoDictionary { get; } = new NSDictionary();
		NSBundle()
		{
			var a = System.Reflection.Assembly.GetEntryAssembly() ?? typeof(NSBundle).Assembly;
			var v = a.GetName().Version;
			InfoDictionary["CFBundleVersion"] = new NSString(v.Build.ToString());
			InfoDictionary["CFBundleShortVersionString"] = new NSString(v.Major + "." + v.Minor);
			string plist = System.IO.Path.Combine(BundlePath, "Info.plist");
			if (!System.IO.File.Exists(plist)) return;
			var keys = System.Xml.Linq.XDocument.Load(plist).Descendants("key");
			foreach (var k in keys)
				if (k.ElementsAfterSelf().FirstOrDefault()?.Name == "string") InfoDictionary[k.Value] = new NSString(k.ElementsAfterSelf().First().Value);
		}
		public string BundlePath => AppDomain.CurrentDomain.BaseDirectory;
		public string ResourcePath => AppDomain.CurrentDomain.BaseDirectory;
	}

	public class NSUserDefaults : NSObject
	{
		public static NSUserDefaults StandardUserDefaults { get; } = new NSUserDefaults();
		readonly Dictionary<string, string> values = new Dictionary<string, string>();
		public string StringForKey(string key) { string v; return values.TryGetValue(key, out v) ? v : null; }
		public void SetString(string value, string key) { values[key] = value; }
	}

	public class NSRunLoop : NSObject
	{
		public static NSRunLoop Current { get; } = new NSRunLoop();
		public static NSRunLoop Main => Current;
		public void WakeUp() { }
	}
}
