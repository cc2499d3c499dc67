/*
 * Two Cocoa delegates connect the MarcEditor window to its controller. The text view delegate
 * rewrites one typing pattern and flags manual edits on the controller. The window delegate reads
 * that flag, along with other controller state, when the window is asked to close. It then either
 * asks the user through a sheet or directly stops the timer, deletes the auto-backup and cleans
 * the session log.
 */
namespace Mac_MarcEdit {
    using System;
    using AppKit;
    using Foundation;
    using System.Data.Odbc;
    using ICSharpCode.SharpZipLib.Zip;
    using ObjCRuntime;
    using System.Xml.Serialization;
    using System.Linq.Expressions;

    public class TextViewDelegate : NSTextViewDelegate {
        frmMarcEditorController pEditor;
        public TextViewDelegate(frmMarcEditorController objm) {
            pEditor = objm;

        }
        public override bool ShouldChangeTextInRange(NSTextView textView, NSRange affectedCharRange, string replacementString) {
            // This applies only when ". " replaces exactly one character; that character becomes
            // two spaces instead.
            if (replacementString.Equals(". ") && affectedCharRange.Length == 1) {
                // Replace the text the way you want
                textView.ReplaceCharactersInRangewithString(affectedCharRange, "  ");
                // The caret moves past the two inserted spaces, so replacing a character at
                // location 10 leaves it at 12.
                textView.SelectedRange = new NSRange(affectedCharRange.Location + 2, 0);
                // Returning false stops AppKit from also inserting the original ". ".
                return false;
            }
            return true;
            }
        public override void TextDidChange(NSNotification notification) {
            // WindowShouldClose treats this flag as unsaved content.
            pEditor.manual_change = true;
        }
       
    }

    public class MarcEditorDelegate : NSWindowDelegate {
        frmMarcEditorController pEditor;
        public MarcEditorDelegate(frmMarcEditorController objM) {
            pEditor = objM;
        }
        public override bool WindowShouldClose(NSObject sender) {
            helpers h = new helpers();
            // Any of these conditions counts as unsaved: either change flag, a non-empty gModFile
            // or gTempSpecial, or any entry in Page_Table.
            if (pEditor.txt_change || pEditor.manual_change || pEditor.gModFile != "" || pEditor.gTempSpecial != "" || pEditor.Page_Table.Count > 0) {
                NSAlert message = new NSAlert() { AlertStyle = NSAlertStyle.Warning, MessageText = "There is unsaved content in the MarcEditor." };
                message.AddButton("Save");
                message.AddButton("Cancel");
                message.AddButton("Close");
                int result = (int)message.RunSheetModal(pEditor.Window);
                // NSAlert numbers its buttons from 1000 in the order they were added, so Save maps
                // to 0, Cancel to 1 and Close to 2.
                int mresult = result - 1000;
                switch (mresult) {
                    // Default to save files, when requested.
                    case 0:
                        pEditor.MnuFileSave_Activated(this, new EventArgs());
                        // Teardown follows the save call, so the backup and log are removed only
                        // after it returns.
                        pEditor.StopTimer();
                        pEditor.DeleteAutoBackup();
                        pEditor.CleanupSessionLog(); // Clean logs on normal close after save
                        return true;
                    // Cancel the delete back to the window
                    case 1:
                        return false;
                    // Close down MarcEditor
                    case 2:
                        pEditor.StopTimer();
                        pEditor.DeleteAutoBackup();
                        pEditor.CleanupSessionLog(); // Clean logs on normal close without save
                        return true;
                    // Any other response closes the window without the timer, backup or log
                    // cleanup.
                    default:
                        return true;
                }
            }
            // if no changes, set to true
            pEditor.StopTimer();
            pEditor.DeleteAutoBackup();
            pEditor.CleanupSessionLog(); // Clean logs on normal close
            return true;
        }
    }
}
