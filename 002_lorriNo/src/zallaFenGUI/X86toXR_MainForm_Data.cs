/*
 * Holds the state a COM-visible main form reads: a fixed application code, settings loaded at
 * construction, and a message text that starts as a prompt and collects errors, also offered as
 * HTML.
 */
using System;

using galveRa;

using lorriNo;
using System.Runtime.InteropServices;

namespace zallaFenGUI
{
	[ComVisible(true)]
	public class X86toXR_MainForm_Data
	{
		public string applicationCode
		{
			get { return "X86toXR"; }
		}

		public X86toXR_Settings Settings { get; set; }

		public String Messages { get; set; }
		public String MessagesAsHtml
		{
			get
			{
				return NavHtmlTools.PlainTextToHtml(Messages);
			}
		}

		public X86toXR_MainForm_Data()
		{
			Settings = new X86toXR_Settings();
			Settings.Load(null, true, true, true, true);
			Messages = "Bitte wählen Sie eine GAEB-Datei aus.";
		}

		public bool Confirm(String bsQuestion)
		{
			return NavSystemTools.Confirm(bsQuestion);
		}

		/// <summary>
		/// Each error goes on its own CRLF-separated line, prefixed with "Fehler: ".
		/// </summary>
		public void logError(String bsError)
		{
			if (Messages.Length > 0)
				Messages += "\r\n";
			Messages = Messages + "Fehler: " + bsError;
		}
	}
}
