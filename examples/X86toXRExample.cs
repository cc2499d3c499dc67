using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using dordeRio;

namespace Examples
{
	// Does what the COM caller (a VBScript) of X86toXR does: Execute(gaebFile, invoiceFile) opens the
	// window, which imports the GAEB file; the user makes the XRechnung there. Then the caller reads
	// GetFileName_Invoice / GetFileName_Html.
	// x86toxr <gaebFile> <invoiceFile> [--auto]   (--auto plays the user: "XRechnung erstellen", then Save)
	public static class X86toXRExample
	{
		public static int Run(string[] args)
		{
			if (args.Length < 2)
			{
				Console.WriteLine("usage: x86toxr <gaebFile> <invoiceFile> [--auto]");
				return 1;
			}
			string invoice = Path.GetFullPath(args[1]);
			Timer user = null;
			if (args.Length > 2 && args[2] == "--auto")
				user = PlayUser(invoice);

			IX86toXR_Dialog dialog = new X86toXR_Dialog();
			bool done = dialog.Execute(Path.GetFullPath(args[0]), invoice);
			if (user != null)
				user.Dispose();

			Console.WriteLine("Execute: " + done);
			Console.WriteLine("GetFileName_Invoice: " + dialog.GetFileName_Invoice());
			Console.WriteLine("GetFileName_Html: " + dialog.GetFileName_Html());
			return done ? 0 : 2;
		}

		// Clicks the export button once the start file is imported and confirms the save dialog
		// with the proposed invoice file; closes the window if the export does not close it.
		static Timer PlayUser(string invoice)
		{
			Timer timer = new Timer { Interval = 200 };
			bool clicked = false;
			timer.Tick += delegate
			{
				foreach (Form f in Application.OpenForms.Cast<Form>().ToArray())
				{
					if (f.GetType().FullName == "zallaFenGUI.X86toXR_MainForm")
					{
						Control export = f.Controls.Find("btnExport", true).FirstOrDefault();
						if (!clicked && export != null && export.Enabled)
						{
							clicked = true;
							f.BeginInvoke(new Action(() => { ((Button)export).PerformClick(); if (f.Visible && f.DialogResult != DialogResult.OK) f.Close(); }));
						}
					}
					else if (f.Modal && f.Visible)
					{
						ComboBox name = Controls(f).OfType<ComboBox>().FirstOrDefault(c => c.GetType() == typeof(ComboBox) && c.DropDownStyle != ComboBoxStyle.DropDownList);
						if (name != null)
							name.Text = invoice;
						Button ok = Controls(f).OfType<Button>().FirstOrDefault(b => new[] { "Save", "OK", "Yes" }.Contains(b.Text.Replace("&", "")));
						// clicked from the message loop: the click may open the next dialog
						if (ok != null)
							f.BeginInvoke(new Action(ok.PerformClick));
					}
				}
			};
			timer.Start();
			return timer;
		}

		static System.Collections.Generic.IEnumerable<Control> Controls(Control c)
		{
			foreach (Control x in c.Controls)
			{
				yield return x;
				foreach (Control y in Controls(x))
					yield return y;
			}
		}
	}
}
