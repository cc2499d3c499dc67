/*
 * Main window for turning a loaded GAEB file into an XRechnung XML file, an X89B file or a
 * position list. A file is loaded through ImportGaebFile, either from the import dialog or once
 * after the form is shown when FileNameToKonvert was set beforehand. A successful load turns on
 * the three output buttons, and each of them rebuilds an X86toXR_X89B from the reader's parsed
 * root using the current settings. Messages and settings are shown as HTML pages in the browser
 * control, and m_Data is set as that control's scripting object.
 */
using System;
using System.Text;
using System.Reflection;
using System.Windows.Forms;

using galveRa;
using lorriNo;


namespace zallaFenGUI
{
	public partial class X86toXR_MainForm : Form
	{
		/// <summary>
		/// Exists only between Shown and its first tick; the tick handler sets it back to null.
		/// </summary>
		private Timer m_StartTimer;

		/// <summary>
		/// When set before the form is shown, this file is imported automatically. ImportGaebFile
		/// also sets it to the last file it tried to load.
		/// </summary>
		public string FileNameToKonvert { get; set; }

		/// <summary>
		/// Set only after an export in which every requested file was written; it is offered as the
		/// starting name for the next export.
		/// </summary>
		public string LastFileNameXrng { get; set; }

		public string LastFileNameHtml { get; set; }




		/// <summary>
		/// Holds the settings and the message text; it is also the browser's scripting object.
		/// </summary>
		private X86toXR_MainForm_Data m_Data = new X86toXR_MainForm_Data();

		/// <summary>
		/// Keeps the last loaded GAEB data, which every output button reads.
		/// </summary>
		private X86toXR_X86Reader m_Reader = new X86toXR_X86Reader();

		//==========================================================================================
		public X86toXR_MainForm()
		{
			InitializeComponent();

			// ImportGaebFile later replaces this title with the file name.
			this.Text = this.Text + " " + typeof(X86toXR_MainForm).Assembly.GetName().Version.ToString();

			m_Data.Settings.Load(null, true, true, true, true);

			// Pages loaded into html01 can use m_Data's public members from script.
			html01.ObjectForScripting = m_Data;

			// Stays Cancel unless an export succeeds, so callers can tell whether a file was
			// produced.
			this.DialogResult = DialogResult.Cancel;
		}


		//==========================================================================================
		private void X86toXR_MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// With AutoSave on, settings are written on every close, even if the user never
			// confirmed saving them.
			if (m_Data.Settings.AutoSave)
			{
				m_Data.Settings.Save(null);
			}
		}

		//==========================================================================================
		private void X86toXR_MainForm_Shown(object sender, EventArgs e)
		{
			// show messages:
			DisplayMessages(null);

			// The import runs from a 500 ms timer, so it starts only after Shown has returned.
			if (!string.IsNullOrEmpty(this.FileNameToKonvert))
			{
				// Start-Datei importieren:
				m_StartTimer = new Timer();
				m_StartTimer.Tick += new EventHandler(m_StartTimer_Tick);
				m_StartTimer.Interval = 500;
				m_StartTimer.Start();
			}
		}

		//==========================================================================================
		private void m_StartTimer_Tick(object sender, EventArgs e)
		{
			// The timer is stopped and dropped before importing, so the import runs only once.
			m_StartTimer.Stop();
			m_StartTimer = null;

			ImportGaebFile(this.FileNameToKonvert);
		}

		//==========================================================================================
		private void btnSettings_Click(object sender, EventArgs e)
		{
			DisplaySettings();
		}

		//==========================================================================================
		private void btnMessages_Click(object sender, EventArgs e)
		{
			DisplayMessages(null);
		}

		//==========================================================================================
		private void btnImport_Click(object sender, EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();

			if (m_Data.Settings.SourceX89Prefers)
			{
				ofd.Filter = "GAEB-Rechnungen|*.x89|GAEB-Aufträge|*.x86;*.p86;*.d86|alle Dateien|*.*";
			}
			else
			{
				ofd.Filter = "GAEB-Aufträge|*.x86;*.p86;*.d86|GAEB-Rechnungen|*.x89|alle Dateien|*.*";
			}

			ofd.CheckFileExists = true;
			ofd.DereferenceLinks = true;
			ofd.Multiselect = false;
			ofd.Title = "Ursprungsdaten auswählen...";

			if (ofd.ShowDialog() == DialogResult.OK)
			{
				ImportGaebFile(ofd.FileName);
			}
		}

		//==========================================================================================
		private void btnExport_Click(object sender, EventArgs e)
		{
			string bsFileName = NavSystemTools.AskSaveFileName(this.LastFileNameXrng, "xml");
			// Example: "inv.xml" gives "inv.xml.html". If no HTML is wanted, the name is null.
			string bsHTMLFileName = (m_Data.Settings.CreateHtmlVersion ? bsFileName + ".html" : null);

			StringBuilder sb = new StringBuilder("");

			bool done = false;
			// done_html starts true when no HTML is requested, so success then depends only on the
			// XML save.
			bool done_html = (bsHTMLFileName == null);

			// An empty name means the user cancelled the save dialog.
			if (bsFileName != "")
			{
				X86toXR_X89B x = new X86toXR_X89B(m_Reader.Gaeb2000Root, m_Data.Settings);
				if (!x.Success)
				{
					DisplayMessages(x.Messages);
					return;
				}

				X86toXR_XRechnung xr = new X86toXR_XRechnung(m_Data.Settings);
				NavXmlDocument xd = xr.Konvert(x);

				done = xd.Save(bsFileName);

				// The HTML view is built from the saved XML file, so it is skipped if that save
				// failed. In that case done_html stays false and both error lines are reported.
				if (done && (bsHTMLFileName != null))
				{
					X86toXR_Html html = new X86toXR_Html();
					done_html = html.Transform(bsFileName, bsHTMLFileName, m_Data.Settings.ShowHtmlResultWithShell);
					sb.AppendLine(html.Messages);
				}

				if (!done)
				{
					sb.AppendFormat("Fehler beim erstellen von:\r\n{0}\r\n", bsFileName);
				}

				if (!done_html)
				{
					sb.AppendFormat("Fehler beim erstellen von:\r\n{0}\r\n", bsHTMLFileName);
				}

				if (done)
				{
					if (done_html)
					{
						// Reached only when every requested file was written.
						this.DialogResult = DialogResult.OK;

						this.LastFileNameXrng = bsFileName;
						this.LastFileNameHtml = bsHTMLFileName;

						sb.AppendFormat("Eine XRechnung wurde gespeichert unter:\r\n{0}\r\n", bsFileName);

						if (bsHTMLFileName != null)
						{
							sb.AppendFormat("Die HTML-Ansicht wurde gespeichert unter:\r\n{0}\r\n", bsHTMLFileName);
						}
					}
				}

				this.DisplayMessages(sb.ToString());
			}
		}

		//==========================================================================================
		private void btnX89B_Click(object sender, EventArgs e)
		{
			string bsFileName = NavSystemTools.AskSaveFileName("", "x89b");

			if (bsFileName != "")
			{
				X86toXR_X89B x = new X86toXR_X89B(m_Reader.Gaeb2000Root, m_Data.Settings);
				if (!x.Success)
				{
					DisplayMessages(x.Messages);
					return;
				}

				// Unlike export, the success message here is just the file name.
				if (!x.xmlDocument.Save(bsFileName))
				{
					DisplayMessages("Die Datei " + bsFileName + " konnte nicht angelegt werden.");
				}
				else
				{
					DisplayMessages(bsFileName);
				}
			}
		}

		//==========================================================================================
		private void btnPosList_Click(object sender, EventArgs e)
		{
			string bsFileName = NavSystemTools.AskSaveFileName("", "xml");

			if (bsFileName != "")
			{
				X86toXR_X89B x = new X86toXR_X89B(m_Reader.Gaeb2000Root, m_Data.Settings);
				if (!x.Success)
				{
					DisplayMessages(x.Messages);
					return;
				}

				if (!x.xmlPositionList.Save(bsFileName))
				{
					DisplayMessages("Die Datei " + bsFileName + " konnte nicht angelegt werden.");
				}
				else
				{
					DisplayMessages(bsFileName);
				}
			}
		}

		//==========================================================================================
		private void btnSaveSettings_Click(object sender, EventArgs e)
		{
			if (NavSystemTools.Confirm("Einstellungen speichern?"))
			{
				if (!m_Data.Settings.Save(null))
				{
					NavSystemTools.Message("Die Einstellungen konnten nicht gespeichert werden.");
				}
			}
		}




		//==========================================================================================
		private void DisplayMessages(string bsText = null)
		{
			// A null text keeps the previous message, so the page is reloaded with the old
			// content.
			if (bsText != null)
			{
				m_Data.Messages = bsText;
			}

			html01.DocumentText = NavHtmlTools.GetHtmlComponentText("Messages.html");

			// Saving settings is offered only while the settings page is shown.
			btnSaveSettings.Enabled = false;
		}

		//==========================================================================================
		private void DisplaySettings()
		{
			html01.DocumentText = NavHtmlTools.GetHtmlComponentText("Settings.html");

			btnSaveSettings.Enabled = true;
		}

		//==========================================================================================
		private void ImportGaebFile(string bsFileName)
		{
			this.Text = bsFileName;

			this.FileNameToKonvert = bsFileName;

			// If loading fails, the output buttons are turned off, so no output is built from
			// stale data.
			if (!m_Reader.loadFile(bsFileName, m_Data.Settings))
			{
				DisplayMessages(m_Reader.Messages);

				btnExport.Enabled = false;
				btnX89B.Enabled = false;
				btnPosList.Enabled = false;

				return;
			}

			// The settings are updated from the loaded file. A non-empty result is extra message
			// text.
			string bsMessage = m_Data.Settings.UpdateFromGaeb(m_Reader);

			DisplayMessages(m_Reader.Messages + bsMessage);

			// When the update reports nothing, the settings page replaces the message page.
			// Otherwise the messages stay visible, and the outputs are enabled in both cases.
			if (string.IsNullOrEmpty(bsMessage))
			{
				DisplaySettings();
			}

			btnExport.Enabled = true;
			btnX89B.Enabled = true;
			btnPosList.Enabled = true;
		}

	}
}
