/*
 * Exposes a modal conversion form to COM callers. The constructor creates one form that every call
 * reuses. Execute passes the input and invoice file names to that form and shows it. The getters
 * then read the form's resulting file names back, so they reflect the last Execute.
 */
using System;
using System.Runtime.InteropServices;
using Microsoft.Win32;
using zallaFenGUI;
using saDtaConvert2;
using galveRa;


namespace dordeRio
{
    /// <summary>
    /// Über diese Klasse arbeitet Vbscript über die COM-Schnittstelle
    /// </summary>
    [Guid("814A033F-501D-479E-AEAE-94896647D53A")]
    [ClassInterface(ClassInterfaceType.None)]
    [ComVisible(true)]
    public class X86toXR_Dialog : IX86toXR_Dialog
    {
        X86toXR_MainForm form;

        public X86toXR_Dialog()
        {
            form = new X86toXR_MainForm();
        }

        public Boolean Execute(String bsFileName, String bsFileName_Invoice)
        {

            form.FileNameToKonvert = bsFileName;
            form.LastFileNameXrng = bsFileName_Invoice;

            form.ShowDialog();

            // True only when the form closed with OK; cancelling or closing the window returns
            // false.
            return form.DialogResult == System.Windows.Forms.DialogResult.OK;
        }

        public String GetFileName_Invoice()
        {
            // Null becomes an empty string, so COM callers always receive a string.
            if (form.LastFileNameXrng != null)
            {
                return form.LastFileNameXrng;
            }
            else
            {
                return "";
            }
        }

        public String GetFileName_Html()
        {
            if (form.LastFileNameHtml != null)
            {
                return form.LastFileNameHtml;
            }
            else
            {
                return "";
            }
        }

    }


}
