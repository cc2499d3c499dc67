using System;
using System.Globalization;
using System.IO;
using System.Windows.Forms;
using alvoBex.Intern;

namespace galveRa
{
	/// <summary>
	/// Static helpers of the X86toXR program. Conversions shared with alvoBex (007) go to its
	/// alvoBex.Intern.Tools.
	/// </summary>
	public static class NavSystemTools
	{
		/// <summary>The empty date; DateFromString gives it for "" and for text that is no date.</summary>
		public static readonly DateTime noDate = new DateTime(1900, 1, 1);

		public static DateTime today { get { return DateTime.Today; } }

		#region strings and conversions
		public static string StrMax(string bs, int nMax)
		{
			if (bs == null)
				return "";
			return bs.Length > nMax ? bs.Substring(0, nMax) : bs;
		}

		/// <summary>Like StrMax, without leading and trailing blanks.</summary>
		public static string StrMaxNotBlank(string bs, int nMax)
		{
			return StrMax((bs ?? "").Trim(), nMax).Trim();
		}

		public static string BoolToString(bool b)
		{
			return b ? "Yes" : "No";
		}

		/// <summary>"Yes", "Ja", "True", "J", "Y" and numbers other than 0 are true; empty text gives bDefault.</summary>
		public static bool StringToBool(string bs, bool bDefault)
		{
			bs = (bs ?? "").Trim().ToLowerInvariant();
			switch (bs)
			{
				case "": return bDefault;
				case "yes": case "ja": case "true": case "j": case "y": return true;
				case "no": case "nein": case "false": case "n": return false;
			}
			return StringToDouble(bs, false) != 0;
		}

		/// <summary>Lenient: "1.234,5" and "1234.5" both work, anything else gives 0; bThrow parses strictly (invariant) instead.</summary>
		public static double StringToDouble(string bs, bool bThrow)
		{
			return bThrow ? double.Parse(bs, CultureInfo.InvariantCulture) : Tools.StringToDouble(bs);
		}

		public static int StringToInt(string bs, bool bThrow)
		{
			return (int)StringToDouble(bs, bThrow);
		}

		public static string DoubleToString(double d, int nLen, int nDec, bool bThousands)
		{
			return Tools.DoubleToString(d, nLen, nDec, bThousands);
		}

		public static string DoubleToCoreString(double d, string bsDecimalSep)
		{
			return Tools.DoubleToCoreString(d, bsDecimalSep);
		}

		public static double round(double d, int nDec)
		{
			return Math.Round(d, nDec, MidpointRounding.AwayFromZero);
		}
		#endregion

		#region dates
		/// <summary>dd.MM.yyyy, or yyyy-MM-dd with bOdbc.</summary>
		public static string DateToString(DateTime d, bool bOdbc)
		{
			return Tools.DateToString(d, bOdbc);
		}

		public static DateTime DateFromString(string bs)
		{
			return Tools.DateFromString(bs ?? "");
		}

		public static string TimeToString(DateTime d, bool bSeconds, bool bMilliseconds)
		{
			return d.ToString("HH:mm" + (bSeconds ? ":ss" : "") + (bMilliseconds ? ".fff" : ""), CultureInfo.InvariantCulture);
		}
		#endregion

		#region user interface
		public static bool Confirm(string bsQuestion)
		{
			return MessageBox.Show(bsQuestion, Application.ProductName, MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;
		}

		public static void Message(string bsMessage)
		{
			MessageBox.Show(bsMessage, Application.ProductName);
		}

		/// <summary>Asks for a file name to save to, proposing bsFileName; "" when cancelled.</summary>
		public static string AskSaveFileName(string bsFileName, string bsExtension)
		{
			using (SaveFileDialog dlg = new SaveFileDialog())
			{
				dlg.Filter = bsExtension + "-Dateien (*." + bsExtension + ")|*." + bsExtension + "|alle Dateien (*.*)|*.*";
				dlg.DefaultExt = bsExtension;
				dlg.OverwritePrompt = true;
				dlg.Title = "Datei speichern...";
				// Without a folder in the proposal the dialog starts in the working folder.
				string bsFolder = string.IsNullOrEmpty(bsFileName) ? "" : Path.GetDirectoryName(bsFileName);
				dlg.InitialDirectory = string.IsNullOrEmpty(bsFolder) ? Environment.CurrentDirectory : bsFolder;
				if (!string.IsNullOrEmpty(bsFileName))
					dlg.FileName = Path.GetFileName(bsFileName);
				return dlg.ShowDialog() == DialogResult.OK ? dlg.FileName : "";
			}
		}
		#endregion

		#region files and folders
		/// <summary>Folder of this assembly, without a trailing separator.</summary>
		public static string GetModuleFolder()
		{
			return Path.GetDirectoryName(typeof(NavSystemTools).Assembly.Location);
		}

		/// <summary>The program's folder below the user's application data; created when missing.</summary>
		public static string GetTelvoViaUserFolder(string bsApplication)
		{
			string bsFolder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "telvovia", bsApplication);
			Directory.CreateDirectory(bsFolder);
			return bsFolder;
		}

		public static string GetTempFileName(string bsExtension)
		{
			return Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + bsExtension);
		}

		public static void DropFile(string bsFileName)
		{
			try
			{
				File.Delete(bsFileName);
			}
			catch (Exception)
			{
			}
		}
		#endregion

		public static string GetMessageFromException(Exception e)
		{
			return Tools.GetMessageFromException(e);
		}

		public static NavTokenDictinary ListTokens(string bsSource)
		{
			return NavTokenDictinary.ListTokens(bsSource);
		}
	}
}
