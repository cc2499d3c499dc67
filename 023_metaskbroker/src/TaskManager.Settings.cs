using System.IO;
using System.Text;

namespace me_taskbroker
{
	/// <summary>The editing settings a caller (the macOS editor) hands the task run; they go to its record editor.</summary>
	public partial class TaskManager
	{
		/// <summary>Records the run takes between status reports.</summary>
		public static int RECORDS_TO_BUFFER = 1;
		public Encoding FileEncoding { get; set; }
		public bool? EnforceNormalization { get; set; }
		public NormalizationForm? UseNormalization { get; set; }
		public bool? MARC21Rules { get; set; }
		public bool? g880SpecialRules { get; set; }
		public StreamWriter LogFileHandle { get; set; }
		/// <summary>The rules file of the linked-data step; empty for the built-in rules.</summary>
		public string LinkedDataRulesFilePath { get; set; } = "";

		private meedit60.meedit60 Configure(meedit60.meedit60 med)
		{
			if (FileEncoding != null) med.FileEncoding = FileEncoding;
			if (EnforceNormalization.HasValue) med.EnforceNormalization = EnforceNormalization.Value;
			if (UseNormalization.HasValue) med.UseNormalization = UseNormalization.Value;
			if (MARC21Rules.HasValue) med.MARC21Rules = MARC21Rules.Value;
			if (g880SpecialRules.HasValue) med.g880SpecialRules = g880SpecialRules.Value;
			if (LogFileHandle != null) med.LogFileHandle = LogFileHandle;
			return med;
		}
	}
}
