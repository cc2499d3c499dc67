namespace Mac_MarcEdit {
    using Foundation;
    
    
    /// <summary>
    /// frmMarcEditorController
    /// </summary>
    public partial class frmMarcEditorController : AppKit.NSWindowController, Interfaces.IHost {
        
        [Outlet]
        private AppKit.NSButton cmdFirst { get; set; }

        [Outlet]
        private AppKit.NSButton cmdLast { get; set; }

        [Outlet]
        private AppKit.NSButton cmdNext { get; set; }

        [Outlet]
        private AppKit.NSButton cmdPrevious { get; set; }

        [Outlet]
        private AppKit.NSButton cmdShowAutoSave { get; set; }

        [Outlet]
        private AppKit.NSMenuItem frmSerbianMenuItem { get; set; }

        [Outlet]
        private AppKit.NSMenuItem fromBelorussianMenu { get; set; }

        [Outlet]
        private AppKit.NSMenuItem fromBulgarianMenu { get; set; }

        [Outlet]
        private AppKit.NSMenuItem fromGreekTransliterate { get; set; }

        [Outlet]
        private AppKit.NSMenuItem fromRussianMenu { get; set; }

        [Outlet]
        private AppKit.NSMenuItem fromUkrainianMenu { get; set; }

        [Outlet]
        private AppKit.NSTextField lbStatus { get; set; }

        [Outlet]
        private AppKit.NSTextField lbTotalPages { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEdit006Book { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEdit006CartoR { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEdit006CR { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEdit006Edit { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEdit006ER { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEdit006MM { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEdit006Score { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEdit006SR { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEdit006VM { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditChangeCaseCapitalizeInitial { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditChangeCaseInitial { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditChangeCaseTitle { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditChangeCasetoLower { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditChangeCasetoUpper { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditConvertClipboard2Marc8 { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditConvertClipboard2UTF8 { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditDeleteRecordByBadUTF8 { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditDeleteRecordByRange { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditEditShortcutsFindDuplicateTags { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditEditShortCutsMathToDecimalDegrees { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditFieldEditsFindRecords { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditFieldEditsLimitFieldNumber { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditFind { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditJump2Page { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditJump2Record { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditReplace { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditShortcutCleanISBD { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditShortCutISBN13 { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditShortCutMnemonicErrors { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditShortCutsClearSmartCharacters { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditShortCutsDuplicateFieldData { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditShortcutsFieldInsertGenericLDR { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditShortcutsMarkRecords { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditShortCutsReplaceHTMLEntities { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditSpecialUndo { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuEditVirtualKeyboard { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuFileClose { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuFileCompile { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuFileCompileToMARC8 { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuFileCompileToUTF8 { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuFileExit { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuFileExportOpenRefine { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuFileExtractSelected { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuFileImportOpenRefine { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuFileNew { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuFileOpen { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuFilePackage4Debugging { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuFileReturn2Main { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuFileSave { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuFileSaveAs { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuILSMenu { get; set; }

        [Outlet]
        private AppKit.NSPopUpButtonCell mnuILSParent { get; set; }

        [Outlet]
        private AppKit.NSPopUpButton mnuILSParentButton { get; set; }

        [Outlet]
        private AppKit.NSMenuItem mnuILSSearch { get; set; }
    }
}
