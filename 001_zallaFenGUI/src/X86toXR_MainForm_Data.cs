/*
 * Object exposed to COM and handed to the browser as its script object. It holds the settings and
 * message text the pages show, and offers confirmation and error logging.
 */
using System;
using System.Windows.Forms;
using System.Runtime.InteropServices;

using galveRa;

using lorriNo;

namespace zallaFenGUI
{
	[System.Runtime.InteropServices.ComVisible(true)]
	public class X86toXR_MainForm_Data
	{
		public string applicationCode { get { return "X86toXR"; } }
		
		public X86toXR_Settings Settings { get; set; }
		
		public string Messages { get; set; }
		
		public string MessagesAsHtml { get { return NavHtmlTools.PlainTextToHtml(Messages); } }

		public X86toXR_MainForm_Data()
		{
			Settings = new X86toXR_Settings();
			Settings.Load(null, true, true, true, true);
			Messages = "Bitte wählen Sie eine GAEB-Datei aus.";
		}

		// Benutzer auffordern zu bestätigen.
		public bool Confirm(String bsQuestion)
		{
			return NavSystemTools.Confirm(bsQuestion);
		}

		// Fehlermeldungen sammeln.
		public void logError(String bsError)
		{
			// Adds a line break only when text already exists, so the first error has no leading
			// break.
			if (Messages.Length > 0) Messages += "\r\n";
			Messages += "Fehler: " + bsError;
		}
	}
}
