/*
 * Exposes to COM one Execute call taking two file names, plus getters for the invoice and HTML
 * file names.
 */
using System;
using System.Security.Cryptography;
using System.Windows.Forms;

using galveRa;

using zallaFenGUI;
using System.Runtime.InteropServices;
using Saxon.Api;

namespace dordeRio
{
	/// <summary>
	/// The fixed GUID and DispIds are what COM clients bind to, so changing them breaks existing
	/// callers.
	/// </summary>
	[Guid("1CCF66F9-7818-474A-A650-909BD8796AFB"),
	ComVisible(true),
	InterfaceType(ComInterfaceType.InterfaceIsDual)]
	public interface IX86toXR_Dialog
	{
		[DispId(1001)]
		bool Execute(string bsFileName, string bsFileName_Invoice);
		[DispId(1002)]
		string GetFileName_Invoice();
		[DispId(1003)]
		string GetFileName_Html();
	}
}
