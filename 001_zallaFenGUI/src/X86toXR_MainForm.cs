/*
 * Main window of a tool that reads a GAEB file and writes an XRechnung XML file (with an optional
 * HTML view), an X89B file or a position list. Import loads the file into the shared reader and
 * enables the three export buttons. Each export then builds a new X86toXR_X89B from the reader's
 * root and the shared settings. All text and the settings page are shown in the embedded browser,
 * whose script object is m_Data. Settings load at startup and are saved on close when AutoSave is
 * set.
 */
using System;
using System.Drawing;
using System.Text;
using System.Windows.Forms;

using galveRa;

using lorriNo;

namespace zallaFenGUI
{
	public class X86toXR_MainForm : Form
	{
		private X86toXR_MainForm_Data m_Data = new X86toXR_MainForm_Data();
		private X86toXR_X86Reader m_Reader   = new X86toXR_X86Reader();

		#region windows stuff

		private System.ComponentModel.IContainer components;
		private System.Windows.Forms.WebBrowser html01;
		private System.Windows.Forms.Button btnImport;
		private System.Windows.Forms.Button btnExport;
		private System.Windows.Forms.Button btnSettings;
		private System.Windows.Forms.Button btnX89B;
		private System.Windows.Forms.Button btnPosList;
		private System.Windows.Forms.Button btnMessages;
		private System.Windows.Forms.Button btnSaveSettings;
		private System.Windows.Forms.Button btnSaveMessages;
		#endregion

		// ctor
		public X86toXR_MainForm()
		{
			InitializeComponent();

			// append assembly version to form title
			this.Text = this.Text + " " + typeof(X86toXR_MainForm).Assembly.GetName().Version.ToString();

			m_Data.Settings.Load(null, true, true, true, true);

			// Lets script in the displayed pages reach m_Data's public members. It is set before
			// the first DisplayMessages call.
			html01.ObjectForScripting = m_Data;
			DisplayMessages();
		}

		void X86toXR_MainForm_FormClosing(object sender, FormClosingEventArgs e)
		{
			// Save settings, if configured
			if (m_Data.Settings.AutoSave)
				m_Data.Settings.Save(null);
		}

		#region Methods as onclick code for Buttons

		void btnSettings_Click(object sender, EventArgs e)
		{
			DisplaySettings();
		}

		void btnMessages_Click(object sender, EventArgs e)
		{
			DisplayMessages();
		}

		void btnImport_Click(object sender, EventArgs e)
		{
			OpenFileDialog ofd = new OpenFileDialog();
			// Only the order changes: the first filter group is the one the dialog selects at
			// first.
			if (m_Data.Settings.SourceX89Prefers)
				ofd.Filter = "GAEB-Rechnungen|*.x89|GAEB-Aufträge|*.x86;*.p86;*.d86|alle Dateien|*.*";
			else
				ofd.Filter = "GAEB-Aufträge|*.x86;*.p86;*.d86|GAEB-Rechnungen|*.x89|alle Dateien|*.*";
			ofd.CheckFileExists  = true;
			ofd.DereferenceLinks = true;
			ofd.Multiselect      = false;
			ofd.Title = "Ursprungsdaten auswählen...";
			
			if (ofd.ShowDialog() != DialogResult.OK) return;
			
			this.Text = ofd.FileName;
			
			// Daten einlesen
			if (!m_Reader.loadFile(ofd.FileName, m_Data.Settings))
			{
				// A failed load disables every export button, so no export can run on a reader
				// that did not load.
				DisplayMessages(m_Reader.Messages);
				btnExport.Enabled = false;
				btnX89B.Enabled = false;
				btnPosList.Enabled = false;
				return;
			}
			
			// The text returned here is added to the reader's messages. When it is empty, the
			// settings page is shown next and replaces the message view.
			string bsAdded = m_Data.Settings.UpdateFromGaeb(m_Reader);
			DisplayMessages(m_Reader.Messages + bsAdded);
			
			if (string.IsNullOrEmpty(bsAdded))
				DisplaySettings();

			btnExport.Enabled = true;
			btnX89B.Enabled   = true;
			btnPosList.Enabled= true;
		}

		void btnExport_Click(object sender, EventArgs e)
		{
			// Ausgabe-Dateinamen ermitteln.
			string bsXmlFile = NavSystemTools.AskSaveFileName("", "xml");
			// The HTML path is the chosen XML path with ".html" added, e.g. "a.xml" gives
			// "a.xml.html". It is null when HTML output is off.
			string bsHtmlFile = m_Data.Settings.CreateHtmlVersion ? bsXmlFile + ".html" : null;
			
			StringBuilder sb = new StringBuilder("");
			bool bXML  = false;
			// bHTML starts true when no HTML is wanted, so the HTML error only shows when HTML was
			// requested and not produced. If the XML save fails with HTML on, both error lines are
			// written.
			bool bHTML = bsHtmlFile == null;
			
			// An empty file name skips the whole export.
			if (bsXmlFile != "")
			{
				X86toXR_X89B x89b = new X86toXR_X89B(m_Reader.Gaeb2000Root, m_Data.Settings);
				// Check for Exceptions
				if (!x89b.Success)
				{
					DisplayMessages(x89b.Messages);
					return;
				}
				// XRechnung konvertieren und in Datei speichern.
				X86toXR_XRechnung xrCreator = new X86toXR_XRechnung(m_Data.Settings);
				NavXmlDocument xr = xrCreator.Konvert(x89b);
				bXML = xr.Save(bsXmlFile);
				
				if (bXML && bsHtmlFile != null)
				{
					X86toXR_Html xr2Html = new X86toXR_Html();
					bHTML = xr2Html.Transform(bsXmlFile, bsHtmlFile, m_Data.Settings.ShowHtmlResultWithShell);
					sb.AppendLine(xr2Html.Messages);
				}
				
				if (!bXML)
					sb.AppendFormat("Fehler beim erstellen von:\r\n{0}\r\n", bsXmlFile);
				if (!bHTML)
					sb.AppendFormat("Fehler beim erstellen von:\r\n{0}\r\n", bsHtmlFile);
				if (bXML)
				{
					// The success text appears only when the XML was saved and the HTML, if
					// requested, was also created.
					if (bHTML)
					{
						sb.AppendFormat("Eine XRechnung wurde gespeichert unter:\r\n{0}\r\n", bsXmlFile);
						if (bsHtmlFile != null)
							sb.AppendFormat("Die HTML-Ansicht wurde gespeichert unter:\r\n{0}\r\n", bsHtmlFile);

					}
				}
				DisplayMessages(sb.ToString());
			}
		}

		void btnX89B_Click(object sender, EventArgs e)
		{
			// Ausgabe-Dateinamen ermitteln.
			string bsX89BFile = NavSystemTools.AskSaveFileName("", "x89b");
			if (bsX89BFile != "")
			{
				X86toXR_X89B x89b = new X86toXR_X89B(m_Reader.Gaeb2000Root, m_Data.Settings);
				// Check for Exceptions
				if (!x89b.Success)
				{
					DisplayMessages(x89b.Messages);
					return;
				}
				if (!x89b.xmlDocument.Save(bsX89BFile))
					DisplayMessages("Die Datei " + bsX89BFile + " konnte nicht angelegt werden.");
				else
					DisplayMessages(bsX89BFile);
			}			
		}

		void btnPosList_Click(object sender, EventArgs e)
		{
			// Ausgabe-Dateinamen ermitteln.
			string bsXmlFile = NavSystemTools.AskSaveFileName("", "xml");
			if (bsXmlFile != "")
			{
				X86toXR_X89B x89b = new X86toXR_X89B(m_Reader.Gaeb2000Root, m_Data.Settings);
				// Check for Exceptions
				if (!x89b.Success)
				{
					DisplayMessages(x89b.Messages);
					return;
				}
				// Same build as the X89B export, but it saves the position list document instead
				// of xmlDocument.
				if (!x89b.xmlPositionList.Save(bsXmlFile))
					DisplayMessages("Die Datei " + bsXmlFile + " konnte nicht angelegt werden.");
				else
					DisplayMessages(bsXmlFile);
			}			
		}

		void btnSaveSettings_Click(object sender, EventArgs e)
		{
			if (NavSystemTools.Confirm("Einstellungen speichern?"))
			{
				if (!m_Data.Settings.Save(null))
				{
					NavSystemTools.Message("Die Einstellungen konnten nicht gespeichert werden.");
				}
			}
		}
		#endregion

		#region Utilities
		/// <summary>
		/// With null, the last Messages text stays, so the Meldungen button shows it again. Every
		/// message view disables saving settings, because that button only applies to the settings
		/// page.
		/// </summary>
		private void DisplayMessages(string bsText = null)
		{
			if (bsText != null)
				m_Data.Messages = bsText;

			this.html01.DocumentText = NavHtmlTools.GetHtmlComponentText("Messages.html");
			
			this.btnSaveSettings.Enabled = false;
		}

		private void DisplaySettings()
		{
			this.html01.DocumentText = NavHtmlTools.GetHtmlComponentText("Settings.html");
			
			this.btnSaveSettings.Enabled = true;
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			if (disposing)
			{
				if (components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose(disposing);
		}
		private void InitializeComponent() {
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(X86toXR_MainForm));
			this.html01 = new System.Windows.Forms.WebBrowser();
			this.btnImport = new System.Windows.Forms.Button();
			this.btnExport = new System.Windows.Forms.Button();
			this.btnSettings = new System.Windows.Forms.Button();
			this.btnX89B = new System.Windows.Forms.Button();
			this.btnPosList = new System.Windows.Forms.Button();
			this.btnMessages = new System.Windows.Forms.Button();
			this.btnSaveSettings = new System.Windows.Forms.Button();
			this.btnSaveMessages = new System.Windows.Forms.Button();
			this.SuspendLayout();
			// 
			// html01
			// 
			this.html01.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
			| System.Windows.Forms.AnchorStyles.Left) 
			| System.Windows.Forms.AnchorStyles.Right)));
			this.html01.Location = new System.Drawing.Point(9, 10);
			this.html01.Margin = new System.Windows.Forms.Padding(2);
			this.html01.MinimumSize = new System.Drawing.Size(15, 16);
			this.html01.Name = "html01";
			this.html01.Size = new System.Drawing.Size(351, 257);
			this.html01.TabIndex = 10;
			// 
			// btnImport
			// 
			this.btnImport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnImport.Location = new System.Drawing.Point(186, 284);
			this.btnImport.Margin = new System.Windows.Forms.Padding(2);
			this.btnImport.Name = "btnImport";
			this.btnImport.Size = new System.Drawing.Size(85, 20);
			this.btnImport.TabIndex = 60;
			this.btnImport.Text = "GAEB Import";
			this.btnImport.UseVisualStyleBackColor = true;
			this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
			// 
			// btnExport
			// 
			this.btnExport.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnExport.Enabled = false;
			this.btnExport.Location = new System.Drawing.Point(275, 284);
			this.btnExport.Margin = new System.Windows.Forms.Padding(2);
			this.btnExport.Name = "btnExport";
			this.btnExport.Size = new System.Drawing.Size(85, 20);
			this.btnExport.TabIndex = 80;
			this.btnExport.Text = "XRechnung";
			this.btnExport.UseVisualStyleBackColor = true;
			this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
			// 
			// btnSettings
			// 
			this.btnSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSettings.Location = new System.Drawing.Point(8, 282);
			this.btnSettings.Margin = new System.Windows.Forms.Padding(2);
			this.btnSettings.Name = "btnSettings";
			this.btnSettings.Size = new System.Drawing.Size(85, 20);
			this.btnSettings.TabIndex = 20;
			this.btnSettings.Text = "Einstellungen";
			this.btnSettings.UseVisualStyleBackColor = true;
			this.btnSettings.Click += new System.EventHandler(this.btnSettings_Click);
			// 
			// btnX89B
			// 
			this.btnX89B.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnX89B.Enabled = false;
			this.btnX89B.Location = new System.Drawing.Point(186, 308);
			this.btnX89B.Margin = new System.Windows.Forms.Padding(2);
			this.btnX89B.Name = "btnX89B";
			this.btnX89B.Size = new System.Drawing.Size(85, 20);
			this.btnX89B.TabIndex = 70;
			this.btnX89B.Text = "X89B";
			this.btnX89B.UseVisualStyleBackColor = true;
			this.btnX89B.Click += new System.EventHandler(this.btnX89B_Click);
			// 
			// btnPosList
			// 
			this.btnPosList.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnPosList.Enabled = false;
			this.btnPosList.Location = new System.Drawing.Point(275, 309);
			this.btnPosList.Margin = new System.Windows.Forms.Padding(2);
			this.btnPosList.Name = "btnPosList";
			this.btnPosList.Size = new System.Drawing.Size(85, 20);
			this.btnPosList.TabIndex = 90;
			this.btnPosList.Text = "Pos.-Liste";
			this.btnPosList.UseVisualStyleBackColor = true;
			this.btnPosList.Click += new System.EventHandler(this.btnPosList_Click);
			// 
			// btnMessages
			// 
			this.btnMessages.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnMessages.Location = new System.Drawing.Point(97, 283);
			this.btnMessages.Margin = new System.Windows.Forms.Padding(2);
			this.btnMessages.Name = "btnMessages";
			this.btnMessages.Size = new System.Drawing.Size(85, 20);
			this.btnMessages.TabIndex = 40;
			this.btnMessages.Text = "Meldungen";
			this.btnMessages.UseVisualStyleBackColor = true;
			this.btnMessages.Click += new System.EventHandler(this.btnMessages_Click);
			// 
			// btnSaveSettings
			// 
			this.btnSaveSettings.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSaveSettings.Location = new System.Drawing.Point(8, 308);
			this.btnSaveSettings.Margin = new System.Windows.Forms.Padding(2);
			this.btnSaveSettings.Name = "btnSaveSettings";
			this.btnSaveSettings.Size = new System.Drawing.Size(85, 20);
			this.btnSaveSettings.TabIndex = 30;
			this.btnSaveSettings.Text = "E. speichern";
			this.btnSaveSettings.UseVisualStyleBackColor = true;
			this.btnSaveSettings.Click += new System.EventHandler(this.btnSaveSettings_Click);
			// 
			// btnSaveMessages
			// 
			this.btnSaveMessages.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.btnSaveMessages.Enabled = false;
			this.btnSaveMessages.Location = new System.Drawing.Point(97, 308);
			this.btnSaveMessages.Margin = new System.Windows.Forms.Padding(2);
			this.btnSaveMessages.Name = "btnSaveMessages";
			this.btnSaveMessages.Size = new System.Drawing.Size(85, 20);
			this.btnSaveMessages.TabIndex = 50;
			this.btnSaveMessages.Text = "M. speichern";
			this.btnSaveMessages.UseVisualStyleBackColor = true;
			// 
			// X86toXR_MainForm
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(370, 344);
			this.Controls.Add(this.btnSaveMessages);
			this.Controls.Add(this.btnSaveSettings);
			this.Controls.Add(this.btnMessages);
			this.Controls.Add(this.btnPosList);
			this.Controls.Add(this.btnX89B);
			this.Controls.Add(this.btnSettings);
			this.Controls.Add(this.btnExport);
			this.Controls.Add(this.btnImport);
			this.Controls.Add(this.html01);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(2);
			this.MinimumSize = new System.Drawing.Size(386, 383);
			this.Name = "X86toXR_MainForm";
			this.Text = "XRechnung aus GAEB erstellen";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.X86toXR_MainForm_FormClosing);
			this.ResumeLayout(false);
		}
		#endregion
		#endregion
	}

}
