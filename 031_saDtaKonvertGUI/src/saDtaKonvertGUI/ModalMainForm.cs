/*
 * Lets the user load a data-exchange file and convert it to a GAEB-2000 file. Import picks a file,
 * loads it with saLVLoader, and shows the source format, the MD5 checksum and the reader's
 * messages. Export asks the loaded reader for a GAEB handler and saves it under a chosen name. The
 * two steps share m_LVLoader and m_srcFileName, and export is enabled only after an import has
 * succeeded.
 */
using System;
using System.IO;
using System.Windows.Forms;
using StaTools;
using saDtaConvert2;

namespace saDtaKonvertGUI
{
	public partial class ModalMainForm : Form
	{
		/// <summary>
		/// Replaced only when a load succeeds. A failed import keeps the earlier loader but
		/// disables export.
		/// </summary>
		private saLVLoader m_LVLoader;
		private String m_srcFileName;

		public ModalMainForm()
		{
			m_LVLoader = null;
			m_srcFileName = "";

			InitializeComponent();
			// Stays disabled until OnOpenFile succeeds, because OnExportFile uses m_LVLoader
			// without checking it for null.
			this.button_Export.Enabled = false;
			this.checkBox_HinweisOZ.Checked = false;

			this.textBox_Messages.Text = "Importieren Sie eine Datenaustauschdatei...\r\n"
				+ "\r\n"
				+ "\r\n"
				+ "LV Konvertierungstool\r\n"
				+ "(C) 2014, Max Mustermann, Beispiel GmbH\r\n    "
				+ StaVersionInfo.GetVersionString() + "\r\n";

		}

		private void button_Import_Click(object sender, EventArgs e)
		{
			this.OnOpenFile();
		}

		private void button_Export_Click(object sender, EventArgs e)
		{
			this.OnExportFile();
		}


		private void OnOpenFile()
		{
			saLVFileSelectDlg dlg = new saLVFileSelectDlg();
			String fileName = dlg.GetOpenFileName();
			// If the dialog yields an empty name, the method returns and leaves the form
			// unchanged.
			if (fileName.Equals("")) return;

			saLVLoader loader = new saLVLoader();
			Boolean success = loader.LoadFile(fileName);
			if (success)
			{
				m_srcFileName = fileName;
				m_LVLoader = loader;

				this.Text = m_srcFileName;
				this.textBox_Messages.Text = m_srcFileName + "\r\n"
					+ "\r\n"
					+ "Ursprungsformat ist " + m_LVLoader.GetLVReader().GetOrgType().ToString() + "\r\n"
					+ "Prüfsumme ist " + StaFileHelper.File2MD5(m_srcFileName) + "\r\n"
					+ "\r\n"
					+ m_LVLoader.GetLVReader().GetMessages();

				this.button_Export.Text = "GAEB-2000 " + this.m_LVLoader.GetLVReader().GetTitle();
				this.button_Export.Enabled = true;
			}
			else
			{
				textBox_Messages.Text = fileName + "\r\n"
					+ "\r\n"
					+ loader.GetMessages();
				this.button_Export.Text = "Fehler beim Import";
				this.button_Export.Enabled = false;
			}
		}

		private void OnExportFile()
		{
			IsaGaebSettings settings = new saGaebTransferSettings();
			settings.SetTransferImages2Gaeb2k(this.checkBox_Images.Checked);
			settings.SetEnableOenormRemarksWithOZ(this.checkBox_HinweisOZ.Checked);

			IsaLVReader lvReader = this.m_LVLoader.GetLVReader();
			IsaGaeb2kHandler handler = lvReader.KonvertToGaeb2k();

			// Test mode still runs the conversion but only shows the reader's messages, so no file
			// is written.
			if (this.checkBox_NurTest.Checked)
			{
				this.textBox_Messages.Text = lvReader.GetMessages();
			}
			else if (handler != null)
			{
				SaveFileDialog dlg = new SaveFileDialog();
				String ext = Path.GetExtension(this.m_srcFileName);
				int dp = lvReader.GetRecommendedDP();

				// The suggested name swaps the source extension for ".p" plus the recommended
				// number. For example, bau.onlv with 83 becomes bau.p83.
				String extension = ".p" + dp.ToString();
				dlg.Filter = "GAEB-Dateien|*" + extension;
				dlg.CheckFileExists = false;
				dlg.DereferenceLinks = true;
				dlg.Title = "GAEB-LV speichern";
				dlg.FileName = this.m_srcFileName.Substring(0, this.m_srcFileName.Length - ext.Length) + extension;
				DialogResult dr = dlg.ShowDialog();
				if (dr == DialogResult.OK)
				{
					// Messages are shown before saving, so they stay visible whether or not the
					// write succeeds.
					this.textBox_Messages.Text = dlg.FileName + "\r\n"
						+ "\r\n" + lvReader.GetMessages();

					if (handler.SaveToFile(dlg.FileName))
					{
						MessageBox.Show("Die GAEB Datei wurde erstellt.");
					}
					else
					{
						MessageBox.Show("Fehler beim Schreiben der GAEB Datei.");
					}
				}
			}
			else
			{
				this.textBox_Messages.Text = "Konvertierung nicht möglich.\r\n\r\n" + lvReader.GetMessages();
			}
		}
	}
}
