// WARNING
//
// This file has been generated automatically by Visual Studio from the outlets and
// actions declared in your storyboard file.
// Manual changes to this file will not be maintained.
//
using Foundation;
using System.CodeDom.Compiler;
using AppKit;

namespace Mac_MarcEdit
{
	partial class frmSPARQLController
	{
		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField lbLocalStatus { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSBox boxSamples { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton ckUseLocalFile { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSComboBox cmbExamples { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSComboBox cmbOutput { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSComboBox cmbSparqlReferences { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton cmdOpenLocalFile { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton cmdSave { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSButton cmdSearch { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField lbSummary { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextField txtEndpoint { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextView txtQuery { get; set; }

		[Outlet] [GeneratedCode ("iOS Designer", "1.0")]
		AppKit.NSTextView txtResults { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (lbLocalStatus != null) {
				lbLocalStatus.Dispose ();
				lbLocalStatus = null;
			}

			if (boxSamples != null) {
				boxSamples.Dispose ();
				boxSamples = null;
			}

			if (ckUseLocalFile != null) {
				ckUseLocalFile.Dispose ();
				ckUseLocalFile = null;
			}

			if (cmbExamples != null) {
				cmbExamples.Dispose ();
				cmbExamples = null;
			}

			if (cmbOutput != null) {
				cmbOutput.Dispose ();
				cmbOutput = null;
			}

			if (cmbSparqlReferences != null) {
				cmbSparqlReferences.Dispose ();
				cmbSparqlReferences = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (cmdOpenLocalFile != null) {
				cmdOpenLocalFile.Dispose ();
				cmdOpenLocalFile = null;
			}

			if (cmdSave != null) {
				cmdSave.Dispose ();
				cmdSave = null;
			}

			if (cmdSearch != null) {
				cmdSearch.Dispose ();
				cmdSearch = null;
			}

			if (lbSummary != null) {
				lbSummary.Dispose ();
				lbSummary = null;
			}

			if (txtEndpoint != null) {
				txtEndpoint.Dispose ();
				txtEndpoint = null;
			}

			if (txtQuery != null) {
				txtQuery.Dispose ();
				txtQuery = null;
			}

			if (txtResults != null) {
				txtResults.Dispose ();
				txtResults = null;
			}
		}
	}
}
