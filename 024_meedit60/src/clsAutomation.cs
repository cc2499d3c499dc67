/*
 * Runs a user PowerShell script in-process with the source path available as $SourceFile, collects
 * its output as text, and can set variables on a PowerShell instance.
 */
using System;
using System.IO;
using System.Management.Automation;

namespace meedit60
{
    class  clsAutomation
    {

        private System.Text.Encoding pEncoding;

        internal meedit60 parent_object;

        public System.Text.Encoding FileEncoding
        {
            get
            {
                return pEncoding;
            }

            set
            {
                pEncoding = value;
            }
        }

        internal void RunPowerShellScript(string sSource, string sDest, string scriptText, out string sResults)
        {
            sResults = "";
            PowerShell psharp = PowerShell.Create();
            PSDataCollection<PSObject> pscollection = new PSDataCollection<PSObject>();
            // Single quotes in the path are doubled, as a single-quoted PowerShell string
            // requires, so a path containing an apostrophe still parses.
            scriptText = "[string]$SourceFile = '" + (sSource ?? "").Replace("'", "''") + "'" + System.Environment.NewLine + scriptText;
            psharp = psharp.AddScript(scriptText);
            IAsyncResult asyncResult = psharp.BeginInvoke<PSObject, PSObject>(null, pscollection);

            // Polls once per second until the script completes, calling EventPump with a waiting
            // message each time.
            while (!asyncResult.IsCompleted)
            {
                parent_object.EventPump("Waiting for script to complete");
                System.Threading.Thread.Sleep(1000);
            }
            var results = new System.Text.StringBuilder();
            foreach (PSObject pso in pscollection)
            {
                // Each output object's ToString becomes one line of sResults, and the same text is
                // logged.
                results.AppendLine(pso.ToString());
            }
            helpers.LogString("", "", "", results.ToString());
            sResults = results.ToString();
            psharp.Dispose();
        }

        /// <summary>
        /// Adds Set-Variable with the given name and value to the instance and invokes it at once;
        /// a null instance is returned unchanged.
        /// </summary>
        internal PowerShell SetVariable(ref PowerShell powershell, string variable, object value)
        {
            if (powershell != null)
            {
                powershell.AddCommand("Set-Variable").
                    AddParameter("Name", variable).
                    AddParameter("Value", value).
                    Invoke();
            }


            return powershell;
        }
    }
}
