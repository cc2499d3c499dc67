using System;
using System.Linq;
using AppKit;

namespace Examples
{
	// Plays the host's part for the macOS edition (026) under the AppKit stand-in: starts the app (its
	// main window and app menu) and works through the steps on the command line, in order:
	//   main | app | <controller class>   the window that the next steps act on (main window, app menu,
	//                                     or the newest open window of that controller, e.g. MarcToolsController)
	//   name                              presses that button or menu item of the window
	//   name+=value                       adds an item (as the absent nib held them) to that combo box and
	//                                     selects it, or a column of that identifier to that table
	//   name=value                        fills that field (a combo box takes "#n" for its n-th item, a
	//                                     check box or radio cell on/off, a pop-up button an item title)
	//   file:path[;path…]                 the answer of the next open/save panel
	//   yes | no                          the answer of the alerts that follow
	//   input:text                        the answer of the next input box
	// e.g. Examples.exe macmarcedit main MarcToolsButton MarcToolsController txtSource=in.mrc
	//        txtSave=out.mrk "cmbFunctionList=#0" cmdExecute
	public static class MacMarcEditExample
	{
		public static int Run(string[] args)
		{
			var asm = typeof(Mac_MarcEdit.AppDelegate).Assembly;
			asm.EntryPoint.Invoke(null, new object[] { new string[0] });
			var app = NSApplication.SharedApplication;
			var inputs = new System.Collections.Generic.Queue<string>();
			NSApplication.WhileModal = w =>
			{
				if (!(w.WindowController is Mac_MarcEdit.frmInputboxController ib) || inputs.Count == 0) return;
				NibLoader.Outlet<NSTextField>(ib, "txtInput").StringValue = inputs.Dequeue();
				NibLoader.Outlet<NSButton>(ib, "cmdOK").PerformClick(null);
			};
			object target = Mac_MarcEdit.clsGlobal.global_main_window_object;
			foreach (string step in args)
			{
				if (step == "main") target = Mac_MarcEdit.clsGlobal.global_main_window_object;
				else if (step == "app") target = app.Delegate;
				else if (step == "yes" || step == "no") NSAlert.NextResponse = step == "yes" ? 1000 : 1001;
				else if (step.StartsWith("file:")) NSSavePanel.NextAnswer = step.Substring(5).Split(';');
				else if (step.StartsWith("input:")) inputs.Enqueue(step.Substring(6));
				else if (asm.GetType("Mac_MarcEdit." + step) != null)
				{
					target = app.Windows.Select(w => w.WindowController).LastOrDefault(c => c != null && c.GetType().Name == step);
					if (target == null) { Console.WriteLine("no open window of " + step); return 1; }
				}
				else if (step.Contains("="))
				{
					string name = step.Substring(0, step.IndexOf('=')), value = step.Substring(name.Length + 1);
					bool add = name.EndsWith("+");
					object o = NibLoader.Outlet<object>(target, name.TrimEnd('+'));
					if (o is NSComboBox ca && add) { ca.Add(Foundation.NSObject.FromObject(value)); ca.SelectItem(ca.Count - 1); }
					else if (o is NSTableView tv && add) tv.AddColumn(new NSTableColumn(value));
					else if (o is NSComboBox cb && value.StartsWith("#")) cb.SelectItem(int.Parse(value.Substring(1)));
					else if (o is NSPopUpButton pb) pb.SelectItem(value);
					else if (o is NSButton b) b.State = value == "on" ? NSCellStateValue.On : NSCellStateValue.Off;
					else if (o is NSButtonCell c) c.State = value == "on" ? NSCellStateValue.On : NSCellStateValue.Off;
					else if (o is NSTextView tx) tx.Value = value;
					else if (o is NSControl f) f.StringValue = value;
					else { Console.WriteLine("no field " + name); return 1; }
				}
				else
				{
					object o = NibLoader.Outlet<object>(target, step);
					if (o is NSMenuItem m) m.AccessibilityPerformPress();
					else if (o is NSControl c) c.PerformClick(null);
					else if (o is NSActionCell ac) ac.PerformClick(null);
					else { Console.WriteLine("nothing to press: " + step); return 1; }
				}
			}
			foreach (string a in NSAlert.Shown) Console.WriteLine("alert: " + a);
			foreach (var w in app.Windows.Where(w => w.IsVisible))
			{
				Console.WriteLine("window: " + w.Title);
				if (w.WindowController is Mac_MarcEdit.frmResultsController r) Console.WriteLine(r.StringValue());
			}
			return 0;
		}
	}
}
