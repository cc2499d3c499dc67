using Foundation;
using System.CodeDom.Compiler;

namespace Mac_MarcEdit
{
	[Register ("frmMarcEditorBatchEditsController")]
	partial class frmMarcEditorBatchEditsController
	{
		[Outlet]
		AppKit.NSBox boxAdd { get; set; }

		[Outlet]
		AppKit.NSBox boxCopy { get; set; }

		[Outlet]
		AppKit.NSBox boxDelete { get; set; }

		[Outlet]
		AppKit.NSBox boxEditField { get; set; }

		[Outlet]
		AppKit.NSBox boxEditSubfields { get; set; }

		[Outlet]
		AppKit.NSBox boxOptions { get; set; }

		[Outlet]
		AppKit.NSButton ck_A_addifnotduplicate { get; set; }

		[Outlet]
		AppKit.NSButton ck_DeleteField_delete_invalid_chars { get; set; }

		[Outlet]
		AppKit.NSButton ck_SubfieldEdit_Delete_invalid_chars { get; set; }

		[Outlet]
		AppKit.NSButton ckAddDeleteAddIfNotPresent { get; set; }

		[Outlet]
		AppKit.NSButton ckAddDeleteInsertBefore { get; set; }

		[Outlet]
		AppKit.NSButton ckAddDeleteInsertLast { get; set; }

		[Outlet]
		AppKit.NSButton ckAddDeleteMatchCase { get; set; }

		[Outlet]
		AppKit.NSButton ckAddDeleteRemoveDuplicateData { get; set; }

		[Outlet]
		AppKit.NSButton ckAddDeleteRemoveIfDataDoesNotMatch { get; set; }

		[Outlet]
		AppKit.NSButton ckAddDeleteUseRegularExpressions { get; set; }

		[Outlet]
		AppKit.NSButton ckAddFieldIfPresent { get; set; }

		[Outlet]
		AppKit.NSButton ckbatchdelete { get; set; }

		[Outlet]
		AppKit.NSButton ckCopyDeleteSource { get; set; }

		[Outlet]
		AppKit.NSButton ckCopyMoveField { get; set; }

		[Outlet]
		AppKit.NSButton ckCopyUseRegularExpressions { get; set; }

		[Outlet]
		AppKit.NSButton ckDeleteByFieldPosition { get; set; }

		[Outlet]
		AppKit.NSButton ckDeleteDuplicateSubfields { get; set; }

		[Outlet]
		AppKit.NSButton ckEditFieldMatchCase { get; set; }

		[Outlet]
		AppKit.NSButton ckEditFieldUseRegularExpression { get; set; }

		[Outlet]
		AppKit.NSButton ckEditSubfieldMoveSubfieldData { get; set; }

		[Outlet]
		AppKit.NSButton ckEditSubfieldsAddSubfieldIfNotPresent { get; set; }

		[Outlet]
		AppKit.NSButton ckEditSubfieldsDeleteSubfield { get; set; }

		[Outlet]
		AppKit.NSButton ckEditSubfieldsMatchCase { get; set; }

		[Outlet]
		AppKit.NSButton ckEditSubfieldsNewSubfieldOnly { get; set; }

		[Outlet]
		AppKit.NSButton ckEditSubfieldsUseRegularExpressions { get; set; }

		[Outlet]
		AppKit.NSButton ckSwapFieldsAdd2ECNew { get; set; }

		[Outlet]
		AppKit.NSButton ckSwapFieldsAdd2ExistingField { get; set; }

		[Outlet]
		AppKit.NSButton ckSwapFieldsCopySource { get; set; }

		[Outlet]
		AppKit.NSButton ckSwapFieldsModTreatAsRegEx { get; set; }

		[Outlet]
		AppKit.NSButton ckSwapFieldsPOnePerSwap { get; set; }

		[Outlet]
		AppKit.NSButton ckSwapFieldsSortModField { get; set; }

		[Outlet]
		AppKit.NSButton ckSwapMatchAll { get; set; }

		[Outlet]
		AppKit.NSButton cmdAddDelete_AddField { get; set; }

		[Outlet]
		AppKit.NSButton cmdAddDelete_Close { get; set; }

		[Outlet]
		AppKit.NSButton cmdAddDelete_DeleteField { get; set; }

		[Outlet]
		AppKit.NSTextField cmdAddDeleteField { get; set; }

		[Outlet]
		AppKit.NSButton cmdCopyAddTask { get; set; }

		[Outlet]
		AppKit.NSButton cmdCopyClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdCopyCopyFieldTask { get; set; }

		[Outlet]
		AppKit.NSButton cmdCopyDeleteTask { get; set; }

		[Outlet]
		AppKit.NSButton cmdCopyEditFieldTask { get; set; }

		[Outlet]
		AppKit.NSButton cmdCopyIndicatorsTask { get; set; }

		[Outlet]
		AppKit.NSButton cmdCopyProcess { get; set; }

		[Outlet]
		AppKit.NSButton cmdCopyRemoveTextTask { get; set; }

		[Outlet]
		AppKit.NSButton cmdCopyReplaceTextTask { get; set; }

		[Outlet]
		AppKit.NSButton cmdCopySwapTask { get; set; }

		[Outlet]
		AppKit.NSButton cmdEditFieldClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdEditFieldProcess { get; set; }

		[Outlet]
		AppKit.NSButton cmdEditIndicatorsClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdEditIndicatorsProcess { get; set; }

		[Outlet]
		AppKit.NSButton cmdEditSubfieldsClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdEditSubfieldsRemoveText { get; set; }

		[Outlet]
		AppKit.NSButton cmdEditSubfieldsReplaceText { get; set; }

		[Outlet]
		AppKit.NSButton cmdOpenbatch { get; set; }

		[Outlet]
		AppKit.NSButton cmdSwapFieldsClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdSwapFieldsProcess { get; set; }

		[Outlet]
		AppKit.NSTextField lbAddDeleteFindWhat { get; set; }

		[Outlet]
		AppKit.NSTextField lbCopyFieldFieldData { get; set; }

		[Outlet]
		AppKit.NSTextField lbCopyPreservePosition { get; set; }

		[Outlet]
		AppKit.NSTextField lbEditFieldPosition { get; set; }

		[Outlet]
		AppKit.NSTextField lbEditSubfieldSubfield { get; set; }

		[Outlet]
		AppKit.NSTabView tbEditTools { get; set; }

		[Outlet]
		AppKit.NSTextField txtAddDeleteFieldData { get; set; }

		[Outlet]
		AppKit.NSTextField txtAddDeleteIfPresent { get; set; }

		[Outlet]
		AppKit.NSTextField txtCopyDestination { get; set; }

		[Outlet]
		AppKit.NSTextField txtCopyFieldData { get; set; }

		[Outlet]
		AppKit.NSTextField txtCopyFindInField { get; set; }

		[Outlet]
		AppKit.NSTextField txtCopyPreservePositionLocation { get; set; }

		[Outlet]
		AppKit.NSTextField txtCopySource { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditFieldField { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditFieldFind { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditFieldPosition { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditFieldReplace { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditIndicatorsField { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditIndicatorsFieldData { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditIndicatorsIndicator { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditIndicatorsReplaceIndicators { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditSubfieldField { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditSubfieldFieldData { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditSubfieldReplaceWith { get; set; }

		[Outlet]
		AppKit.NSTextField txtEditSubfieldSubfield { get; set; }

		[Outlet]
		AppKit.NSTextField txtSwapFieldOrigFind { get; set; }

		[Outlet]
		AppKit.NSTextField txtSwapFieldsModField { get; set; }

		[Outlet]
		AppKit.NSTextField txtSwapFieldsModFind { get; set; }

		[Outlet]
		AppKit.NSTextField txtSwapFieldsModIndicators { get; set; }

		[Outlet]
		AppKit.NSTextField txtSwapFieldsModSubfields { get; set; }

		[Outlet]
		AppKit.NSTextField txtSwapFieldsOrigField { get; set; }

		[Outlet]
		AppKit.NSTextField txtSwapFieldsOrigIndicators { get; set; }

		[Outlet]
		AppKit.NSTextField txtSwapFieldsOrigSubfields { get; set; }
		
		void ReleaseDesignerOutlets ()
		{
			if (ck_SubfieldEdit_Delete_invalid_chars != null) {
				ck_SubfieldEdit_Delete_invalid_chars.Dispose ();
				ck_SubfieldEdit_Delete_invalid_chars = null;
			}

			if (ck_DeleteField_delete_invalid_chars != null) {
				ck_DeleteField_delete_invalid_chars.Dispose ();
				ck_DeleteField_delete_invalid_chars = null;
			}

			if (boxAdd != null) {
				boxAdd.Dispose ();
				boxAdd = null;
			}

			if (boxCopy != null) {
				boxCopy.Dispose ();
				boxCopy = null;
			}

			if (boxDelete != null) {
				boxDelete.Dispose ();
				boxDelete = null;
			}

			if (boxEditField != null) {
				boxEditField.Dispose ();
				boxEditField = null;
			}

			if (boxEditSubfields != null) {
				boxEditSubfields.Dispose ();
				boxEditSubfields = null;
			}

			if (boxOptions != null) {
				boxOptions.Dispose ();
				boxOptions = null;
			}

			if (ck_A_addifnotduplicate != null) {
				ck_A_addifnotduplicate.Dispose ();
				ck_A_addifnotduplicate = null;
			}

			if (ckAddDeleteAddIfNotPresent != null) {
				ckAddDeleteAddIfNotPresent.Dispose ();
				ckAddDeleteAddIfNotPresent = null;
			}

			if (ckAddDeleteInsertBefore != null) {
				ckAddDeleteInsertBefore.Dispose ();
				ckAddDeleteInsertBefore = null;
			}

			if (ckAddDeleteInsertLast != null) {
				ckAddDeleteInsertLast.Dispose ();
				ckAddDeleteInsertLast = null;
			}

			if (ckAddDeleteMatchCase != null) {
				ckAddDeleteMatchCase.Dispose ();
				ckAddDeleteMatchCase = null;
			}

			if (ckAddDeleteRemoveDuplicateData != null) {
				ckAddDeleteRemoveDuplicateData.Dispose ();
				ckAddDeleteRemoveDuplicateData = null;
			}

			if (ckAddDeleteRemoveIfDataDoesNotMatch != null) {
				ckAddDeleteRemoveIfDataDoesNotMatch.Dispose ();
				ckAddDeleteRemoveIfDataDoesNotMatch = null;
			}

			if (ckAddDeleteUseRegularExpressions != null) {
				ckAddDeleteUseRegularExpressions.Dispose ();
				ckAddDeleteUseRegularExpressions = null;
			}

			if (ckAddFieldIfPresent != null) {
				ckAddFieldIfPresent.Dispose ();
				ckAddFieldIfPresent = null;
			}

			if (ckbatchdelete != null) {
				ckbatchdelete.Dispose ();
				ckbatchdelete = null;
			}

			if (ckCopyDeleteSource != null) {
				ckCopyDeleteSource.Dispose ();
				ckCopyDeleteSource = null;
			}

			if (ckCopyMoveField != null) {
				ckCopyMoveField.Dispose ();
				ckCopyMoveField = null;
			}

			if (ckCopyUseRegularExpressions != null) {
				ckCopyUseRegularExpressions.Dispose ();
				ckCopyUseRegularExpressions = null;
			}

			if (ckDeleteByFieldPosition != null) {
				ckDeleteByFieldPosition.Dispose ();
				ckDeleteByFieldPosition = null;
			}

			if (ckDeleteDuplicateSubfields != null) {
				ckDeleteDuplicateSubfields.Dispose ();
				ckDeleteDuplicateSubfields = null;
			}

			if (ckEditFieldMatchCase != null) {
				ckEditFieldMatchCase.Dispose ();
				ckEditFieldMatchCase = null;
			}

			if (ckEditFieldUseRegularExpression != null) {
				ckEditFieldUseRegularExpression.Dispose ();
				ckEditFieldUseRegularExpression = null;
			}

			if (ckEditSubfieldMoveSubfieldData != null) {
				ckEditSubfieldMoveSubfieldData.Dispose ();
				ckEditSubfieldMoveSubfieldData = null;
			}

			if (ckEditSubfieldsAddSubfieldIfNotPresent != null) {
				ckEditSubfieldsAddSubfieldIfNotPresent.Dispose ();
				ckEditSubfieldsAddSubfieldIfNotPresent = null;
			}

			if (ckEditSubfieldsDeleteSubfield != null) {
				ckEditSubfieldsDeleteSubfield.Dispose ();
				ckEditSubfieldsDeleteSubfield = null;
			}

			if (ckEditSubfieldsMatchCase != null) {
				ckEditSubfieldsMatchCase.Dispose ();
				ckEditSubfieldsMatchCase = null;
			}

			if (ckEditSubfieldsNewSubfieldOnly != null) {
				ckEditSubfieldsNewSubfieldOnly.Dispose ();
				ckEditSubfieldsNewSubfieldOnly = null;
			}

			if (ckEditSubfieldsUseRegularExpressions != null) {
				ckEditSubfieldsUseRegularExpressions.Dispose ();
				ckEditSubfieldsUseRegularExpressions = null;
			}

			if (ckSwapFieldsAdd2ECNew != null) {
				ckSwapFieldsAdd2ECNew.Dispose ();
				ckSwapFieldsAdd2ECNew = null;
			}

			if (ckSwapFieldsAdd2ExistingField != null) {
				ckSwapFieldsAdd2ExistingField.Dispose ();
				ckSwapFieldsAdd2ExistingField = null;
			}

			if (ckSwapFieldsCopySource != null) {
				ckSwapFieldsCopySource.Dispose ();
				ckSwapFieldsCopySource = null;
			}

			if (ckSwapFieldsModTreatAsRegEx != null) {
				ckSwapFieldsModTreatAsRegEx.Dispose ();
				ckSwapFieldsModTreatAsRegEx = null;
			}

			if (ckSwapFieldsPOnePerSwap != null) {
				ckSwapFieldsPOnePerSwap.Dispose ();
				ckSwapFieldsPOnePerSwap = null;
			}

			if (ckSwapFieldsSortModField != null) {
				ckSwapFieldsSortModField.Dispose ();
				ckSwapFieldsSortModField = null;
			}

			if (ckSwapMatchAll != null) {
				ckSwapMatchAll.Dispose ();
				ckSwapMatchAll = null;
			}

			if (cmdAddDelete_AddField != null) {
				cmdAddDelete_AddField.Dispose ();
				cmdAddDelete_AddField = null;
			}

			if (cmdAddDelete_Close != null) {
				cmdAddDelete_Close.Dispose ();
				cmdAddDelete_Close = null;
			}

			if (cmdAddDelete_DeleteField != null) {
				cmdAddDelete_DeleteField.Dispose ();
				cmdAddDelete_DeleteField = null;
			}

			if (cmdAddDeleteField != null) {
				cmdAddDeleteField.Dispose ();
				cmdAddDeleteField = null;
			}

			if (cmdCopyAddTask != null) {
				cmdCopyAddTask.Dispose ();
				cmdCopyAddTask = null;
			}

			if (cmdCopyClose != null) {
				cmdCopyClose.Dispose ();
				cmdCopyClose = null;
			}

			if (cmdCopyCopyFieldTask != null) {
				cmdCopyCopyFieldTask.Dispose ();
				cmdCopyCopyFieldTask = null;
			}

			if (cmdCopyDeleteTask != null) {
				cmdCopyDeleteTask.Dispose ();
				cmdCopyDeleteTask = null;
			}

			if (cmdCopyEditFieldTask != null) {
				cmdCopyEditFieldTask.Dispose ();
				cmdCopyEditFieldTask = null;
			}

			if (cmdCopyIndicatorsTask != null) {
				cmdCopyIndicatorsTask.Dispose ();
				cmdCopyIndicatorsTask = null;
			}

			if (cmdCopyProcess != null) {
				cmdCopyProcess.Dispose ();
				cmdCopyProcess = null;
			}

			if (cmdCopyRemoveTextTask != null) {
				cmdCopyRemoveTextTask.Dispose ();
				cmdCopyRemoveTextTask = null;
			}

			if (cmdCopyReplaceTextTask != null) {
				cmdCopyReplaceTextTask.Dispose ();
				cmdCopyReplaceTextTask = null;
			}

			if (cmdCopySwapTask != null) {
				cmdCopySwapTask.Dispose ();
				cmdCopySwapTask = null;
			}

			if (cmdEditFieldClose != null) {
				cmdEditFieldClose.Dispose ();
				cmdEditFieldClose = null;
			}

			if (cmdEditFieldProcess != null) {
				cmdEditFieldProcess.Dispose ();
				cmdEditFieldProcess = null;
			}

			if (cmdEditIndicatorsClose != null) {
				cmdEditIndicatorsClose.Dispose ();
				cmdEditIndicatorsClose = null;
			}

			if (cmdEditIndicatorsProcess != null) {
				cmdEditIndicatorsProcess.Dispose ();
				cmdEditIndicatorsProcess = null;
			}

			if (cmdEditSubfieldsClose != null) {
				cmdEditSubfieldsClose.Dispose ();
				cmdEditSubfieldsClose = null;
			}

			if (cmdEditSubfieldsRemoveText != null) {
				cmdEditSubfieldsRemoveText.Dispose ();
				cmdEditSubfieldsRemoveText = null;
			}

			if (cmdEditSubfieldsReplaceText != null) {
				cmdEditSubfieldsReplaceText.Dispose ();
				cmdEditSubfieldsReplaceText = null;
			}

			if (cmdOpenbatch != null) {
				cmdOpenbatch.Dispose ();
				cmdOpenbatch = null;
			}

			if (cmdSwapFieldsClose != null) {
				cmdSwapFieldsClose.Dispose ();
				cmdSwapFieldsClose = null;
			}

			if (cmdSwapFieldsProcess != null) {
				cmdSwapFieldsProcess.Dispose ();
				cmdSwapFieldsProcess = null;
			}

			if (lbAddDeleteFindWhat != null) {
				lbAddDeleteFindWhat.Dispose ();
				lbAddDeleteFindWhat = null;
			}

			if (lbCopyFieldFieldData != null) {
				lbCopyFieldFieldData.Dispose ();
				lbCopyFieldFieldData = null;
			}

			if (lbCopyPreservePosition != null) {
				lbCopyPreservePosition.Dispose ();
				lbCopyPreservePosition = null;
			}

			if (lbEditFieldPosition != null) {
				lbEditFieldPosition.Dispose ();
				lbEditFieldPosition = null;
			}

			if (lbEditSubfieldSubfield != null) {
				lbEditSubfieldSubfield.Dispose ();
				lbEditSubfieldSubfield = null;
			}

			if (tbEditTools != null) {
				tbEditTools.Dispose ();
				tbEditTools = null;
			}

			if (txtAddDeleteFieldData != null) {
				txtAddDeleteFieldData.Dispose ();
				txtAddDeleteFieldData = null;
			}

			if (txtAddDeleteIfPresent != null) {
				txtAddDeleteIfPresent.Dispose ();
				txtAddDeleteIfPresent = null;
			}

			if (txtCopyDestination != null) {
				txtCopyDestination.Dispose ();
				txtCopyDestination = null;
			}

			if (txtCopyFieldData != null) {
				txtCopyFieldData.Dispose ();
				txtCopyFieldData = null;
			}

			if (txtCopyFindInField != null) {
				txtCopyFindInField.Dispose ();
				txtCopyFindInField = null;
			}

			if (txtCopyPreservePositionLocation != null) {
				txtCopyPreservePositionLocation.Dispose ();
				txtCopyPreservePositionLocation = null;
			}

			if (txtCopySource != null) {
				txtCopySource.Dispose ();
				txtCopySource = null;
			}

			if (txtEditFieldField != null) {
				txtEditFieldField.Dispose ();
				txtEditFieldField = null;
			}

			if (txtEditFieldFind != null) {
				txtEditFieldFind.Dispose ();
				txtEditFieldFind = null;
			}

			if (txtEditFieldPosition != null) {
				txtEditFieldPosition.Dispose ();
				txtEditFieldPosition = null;
			}

			if (txtEditFieldReplace != null) {
				txtEditFieldReplace.Dispose ();
				txtEditFieldReplace = null;
			}

			if (txtEditIndicatorsField != null) {
				txtEditIndicatorsField.Dispose ();
				txtEditIndicatorsField = null;
			}

			if (txtEditIndicatorsFieldData != null) {
				txtEditIndicatorsFieldData.Dispose ();
				txtEditIndicatorsFieldData = null;
			}

			if (txtEditIndicatorsIndicator != null) {
				txtEditIndicatorsIndicator.Dispose ();
				txtEditIndicatorsIndicator = null;
			}

			if (txtEditIndicatorsReplaceIndicators != null) {
				txtEditIndicatorsReplaceIndicators.Dispose ();
				txtEditIndicatorsReplaceIndicators = null;
			}

			if (txtEditSubfieldField != null) {
				txtEditSubfieldField.Dispose ();
				txtEditSubfieldField = null;
			}

			if (txtEditSubfieldFieldData != null) {
				txtEditSubfieldFieldData.Dispose ();
				txtEditSubfieldFieldData = null;
			}

			if (txtEditSubfieldReplaceWith != null) {
				txtEditSubfieldReplaceWith.Dispose ();
				txtEditSubfieldReplaceWith = null;
			}

			if (txtEditSubfieldSubfield != null) {
				txtEditSubfieldSubfield.Dispose ();
				txtEditSubfieldSubfield = null;
			}

			if (txtSwapFieldOrigFind != null) {
				txtSwapFieldOrigFind.Dispose ();
				txtSwapFieldOrigFind = null;
			}

			if (txtSwapFieldsModField != null) {
				txtSwapFieldsModField.Dispose ();
				txtSwapFieldsModField = null;
			}

			if (txtSwapFieldsModFind != null) {
				txtSwapFieldsModFind.Dispose ();
				txtSwapFieldsModFind = null;
			}

			if (txtSwapFieldsModIndicators != null) {
				txtSwapFieldsModIndicators.Dispose ();
				txtSwapFieldsModIndicators = null;
			}

			if (txtSwapFieldsModSubfields != null) {
				txtSwapFieldsModSubfields.Dispose ();
				txtSwapFieldsModSubfields = null;
			}

			if (txtSwapFieldsOrigField != null) {
				txtSwapFieldsOrigField.Dispose ();
				txtSwapFieldsOrigField = null;
			}

			if (txtSwapFieldsOrigIndicators != null) {
				txtSwapFieldsOrigIndicators.Dispose ();
				txtSwapFieldsOrigIndicators = null;
			}

			if (txtSwapFieldsOrigSubfields != null) {
				txtSwapFieldsOrigSubfields.Dispose ();
				txtSwapFieldsOrigSubfields = null;
			}
		}
	}
}
