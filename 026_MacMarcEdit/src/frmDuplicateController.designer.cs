using Foundation;
using AppKit;

namespace Mac_MarcEdit
{
	[Register ("frmDuplicateController")]
	partial class frmDuplicateController
	{
		[Outlet]
		NSButton ckFuzzyMatch { get; set; }

		[Outlet]
		NSButton ckSaveDedups { get; set; }

		[Outlet]
		NSComboBox cmbConfidenceLevel { get; set; }

		[Outlet]
		NSComboBox cmbControlField { get; set; }

		[Outlet]
		NSComboBox cmbDedupField { get; set; }

		[Outlet]
		NSComboBox cmbSourceFile { get; set; }

		[Outlet]
		NSButton cmdCancel { get; set; }

		[Outlet]
		NSButton cmdClose { get; set; }

		[Outlet]
		NSButton cmdNext { get; set; }

		[Outlet]
		NSButton cmdOpenFiles { get; set; }

		[Outlet]
		NSButton cmdProcess { get; set; }

		[Outlet]
		NSButton cmdSaveDedup { get; set; }

		[Outlet]
		NSButton cmdSaveFile { get; set; }

		[Outlet]
		NSMatrix matrixDedupGroup { get; set; }

		[Outlet]
		NSBox Panel1 { get; set; }

		[Outlet]
		NSBox Panel2 { get; set; }

		[Outlet]
		NSButtonCell rdPrintUnique { get; set; }

		[Outlet]
		NSButtonCell rdRemoveDup { get; set; }

		[Outlet]
		NSTextField txtControlField { get; set; }

		[Outlet]
		NSTextField txtDedupField { get; set; }

		[Outlet]
		NSTextField txtSaveDedups { get; set; }

		[Outlet]
		NSTextField txtSaveFile { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (ckFuzzyMatch != null) {
				ckFuzzyMatch.Dispose ();
				ckFuzzyMatch = null;
			}

			if (ckSaveDedups != null) {
				ckSaveDedups.Dispose ();
				ckSaveDedups = null;
			}

			if (cmbControlField != null) {
				cmbControlField.Dispose ();
				cmbControlField = null;
			}

			if (cmbDedupField != null) {
				cmbDedupField.Dispose ();
				cmbDedupField = null;
			}

			if (cmbSourceFile != null) {
				cmbSourceFile.Dispose ();
				cmbSourceFile = null;
			}

			if (cmdCancel != null) {
				cmdCancel.Dispose ();
				cmdCancel = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdNext != null) {
				cmdNext.Dispose ();
				cmdNext = null;
			}

			if (cmdOpenFiles != null) {
				cmdOpenFiles.Dispose ();
				cmdOpenFiles = null;
			}

			if (cmdProcess != null) {
				cmdProcess.Dispose ();
				cmdProcess = null;
			}

			if (cmdSaveDedup != null) {
				cmdSaveDedup.Dispose ();
				cmdSaveDedup = null;
			}

			if (cmdSaveFile != null) {
				cmdSaveFile.Dispose ();
				cmdSaveFile = null;
			}

			if (matrixDedupGroup != null) {
				matrixDedupGroup.Dispose ();
				matrixDedupGroup = null;
			}

			if (Panel1 != null) {
				Panel1.Dispose ();
				Panel1 = null;
			}

			if (Panel2 != null) {
				Panel2.Dispose ();
				Panel2 = null;
			}

			if (rdPrintUnique != null) {
				rdPrintUnique.Dispose ();
				rdPrintUnique = null;
			}

			if (rdRemoveDup != null) {
				rdRemoveDup.Dispose ();
				rdRemoveDup = null;
			}

			if (txtControlField != null) {
				txtControlField.Dispose ();
				txtControlField = null;
			}

			if (txtDedupField != null) {
				txtDedupField.Dispose ();
				txtDedupField = null;
			}

			if (txtSaveDedups != null) {
				txtSaveDedups.Dispose ();
				txtSaveDedups = null;
			}

			if (txtSaveFile != null) {
				txtSaveFile.Dispose ();
				txtSaveFile = null;
			}

			if (cmbConfidenceLevel != null) {
				cmbConfidenceLevel.Dispose ();
				cmbConfidenceLevel = null;
			}
		}
	}
}
