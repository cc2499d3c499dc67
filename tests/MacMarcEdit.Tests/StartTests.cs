using System;
using System.IO;
using System.Linq;
using System.Reflection;
using AppKit;
using Mac_MarcEdit;
using Xunit;

namespace MacMarcEdit.Tests
{
	/// <summary>Both starts of the macOS edition, as its Main runs them (the windows under the AppKit stand-in).</summary>
	public class StartTests
	{
		static readonly MethodInfo Main = typeof(AppDelegate).Assembly.EntryPoint;
		static string Data(string name) => Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "data", name);
		static string Temp(string ext) => Path.Combine(Path.GetTempPath(), "macme_" + Guid.NewGuid().ToString("N") + ext);
		static string[] Fields(string mrk) => File.ReadAllLines(mrk).Where(l => l.StartsWith("=") && !l.StartsWith("=LDR")).ToArray();

		[Fact]
		public void ConsoleStart_MakesMarcFromMnemonicAndBreaksItBack()
		{
			string mrc = Temp(".mrc"), back = Temp(".mrk");
			Main.Invoke(null, new object[] { new[] { "-s", Data("records.mrk"), "-d", mrc, "-make" } });
			byte[] b = File.ReadAllBytes(mrc);
			Assert.Equal(2, b.Count(x => x == 0x1D));
			Assert.Equal(int.Parse(System.Text.Encoding.ASCII.GetString(b, 0, 5)), Array.IndexOf(b, (byte)0x1D) + 1);

			Main.Invoke(null, new object[] { new[] { "-s", mrc, "-d", back, "-break" } });
			Assert.Equal(Fields(Data("records.mrk")), Fields(back));
		}

		[Fact]
		public void WindowStart_OpensMainWindow_AndMarcToolsBreaksAFile()
		{
			Main.Invoke(null, new object[] { new string[0] });
			var main = clsGlobal.global_main_window_object;
			Assert.NotNull(main);
			Assert.True(main.Window.IsVisible);

			NibLoader.Outlet<NSButton>(main, "MarcToolsButton").PerformClick(null);
			var tools = NSApplication.SharedApplication.Windows.Select(w => w.WindowController).OfType<MarcToolsController>().Last();
			string mrc = Temp(".mrc"), mrk = Temp(".mrk");
			Main.Invoke(null, new object[] { new[] { "-s", Data("records.mrk"), "-d", mrc, "-make" } });
			NibLoader.Outlet<NSTextField>(tools, "txtSource").StringValue = mrc;
			NibLoader.Outlet<NSTextField>(tools, "txtSave").StringValue = mrk;
			NibLoader.Outlet<NSComboBox>(tools, "cmbFunctionList").SelectItem(0);
			NibLoader.Outlet<NSComboBox>(tools, "cmb_file_encoding").StringValue = "MARC8";
			NibLoader.Outlet<NSButton>(tools, "cmdExecute").PerformClick(null);

			Assert.Equal(Fields(Data("records.mrk")), Fields(mrk));
		}
	}
}
