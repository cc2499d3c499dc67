// WARNING
//
// This file has been generated automatically by Visual Studio for Mac.
// It will be regenerated every time you save the Objective-C source code file "frmOCLCClassifyController.cs".
//
// DO NOT MODIFY contents of this file. Changes to this file will be lost when it
// is regenerated! You should only ever modify the .cs file.

using Foundation;
using AppKit;


namespace Mac_MarcEdit
{
	[Register ("frmOCLCClassifyController")]
	partial class frmOCLCClassifyController
	{
		[Outlet]
		AppKit.NSButton ckAlwaysFast { get; set; }

		[Outlet]
		AppKit.NSButton ckAppendDate { get; set; }

		[Outlet]
		AppKit.NSButton ckCalcCutters { get; set; }

		[Outlet]
		AppKit.NSButton ckDateExceptions { get; set; }

		[Outlet]
		AppKit.NSButton ckFastWhenNoSubject { get; set; }

		[Outlet]
		AppKit.NSButton ckOmitforIntegResources { get; set; }

		[Outlet]
		AppKit.NSButton ckOmitforSerials { get; set; }

		[Outlet]
		AppKit.NSButton ckUseSubfieldZforMatching { get; set; }

		[Outlet]
		AppKit.NSButton cmdAboutOCLCService { get; set; }

		[Outlet]
		AppKit.NSButton cmdClassify { get; set; }

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSTextField lbStatus { get; set; }

		[Outlet]
		AppKit.NSMatrix matrixClassification { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdDewey { get; set; }

		[Outlet]
		AppKit.NSButtonCell rdLibraryofCongress { get; set; }

		[Outlet]
		AppKit.NSTextField txtCallNumberField { get; set; }

		[Outlet]
		AppKit.NSTextField txtCallNumberIndicators { get; set; }

		[Outlet]
		AppKit.NSTextField txtCallNumberSubfield { get; set; }

		[Outlet]
		AppKit.NSTextField txtCutterSubfield { get; set; }

		[Outlet]
		AppKit.NSTextField txtDateAppend { get; set; }

		[Outlet]
		AppKit.NSTextField txtFilterCallNumbers { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (ckAlwaysFast != null) {
				ckAlwaysFast.Dispose ();
				ckAlwaysFast = null;
			}

			if (ckAppendDate != null) {
				ckAppendDate.Dispose ();
				ckAppendDate = null;
			}

			if (ckCalcCutters != null) {
				ckCalcCutters.Dispose ();
				ckCalcCutters = null;
			}

			if (ckDateExceptions != null) {
				ckDateExceptions.Dispose ();
				ckDateExceptions = null;
			}

			if (ckFastWhenNoSubject != null) {
				ckFastWhenNoSubject.Dispose ();
				ckFastWhenNoSubject = null;
			}

			if (ckOmitforIntegResources != null) {
				ckOmitforIntegResources.Dispose ();
				ckOmitforIntegResources = null;
			}

			if (ckOmitforSerials != null) {
				ckOmitforSerials.Dispose ();
				ckOmitforSerials = null;
			}

			if (ckUseSubfieldZforMatching != null) {
				ckUseSubfieldZforMatching.Dispose ();
				ckUseSubfieldZforMatching = null;
			}

			if (cmdAboutOCLCService != null) {
				cmdAboutOCLCService.Dispose ();
				cmdAboutOCLCService = null;
			}

			if (cmdClassify != null) {
				cmdClassify.Dispose ();
				cmdClassify = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (lbStatus != null) {
				lbStatus.Dispose ();
				lbStatus = null;
			}

			if (matrixClassification != null) {
				matrixClassification.Dispose ();
				matrixClassification = null;
			}

			if (rdDewey != null) {
				rdDewey.Dispose ();
				rdDewey = null;
			}

			if (rdLibraryofCongress != null) {
				rdLibraryofCongress.Dispose ();
				rdLibraryofCongress = null;
			}

			if (txtCallNumberField != null) {
				txtCallNumberField.Dispose ();
				txtCallNumberField = null;
			}

			if (txtCallNumberIndicators != null) {
				txtCallNumberIndicators.Dispose ();
				txtCallNumberIndicators = null;
			}

			if (txtCallNumberSubfield != null) {
				txtCallNumberSubfield.Dispose ();
				txtCallNumberSubfield = null;
			}

			if (txtCutterSubfield != null) {
				txtCutterSubfield.Dispose ();
				txtCutterSubfield = null;
			}

			if (txtFilterCallNumbers != null) {
				txtFilterCallNumbers.Dispose ();
				txtFilterCallNumbers = null;
			}

			if (txtDateAppend != null) {
				txtDateAppend.Dispose ();
				txtDateAppend = null;
			}
		}
	}
}
