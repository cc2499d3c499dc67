/*
 * Handles the wizard window's events and gives steps some helpers. The three buttons forward their
 * clicks to the step in Settings.CurrentStep, and UpdateControls copies that step's title,
 * messages and button states back onto the form. Execute starts a program and can wait for it
 * while still pumping window messages through MsgYield. GetProgFromCommandLine and
 * GetArgsFromCommandLine split a command line into the program and its arguments.
 */
using System;
using System.Windows.Forms;
using System.Diagnostics;
using System.Threading;

namespace privoNix
{
    public partial class MainForm : Form
    {
        private void MainForm_Shown(object sender, EventArgs e)
        {
        }

        private void buttonChange_Click(object sender, EventArgs e)
        {
            if (Settings.CurrentStep != null)
            {
                Settings.CurrentStep.handleButtonChange();
            }
        }

        private void buttonPrev_Click(object sender, EventArgs e)
        {
            if (Settings.CurrentStep != null)
            {
                Settings.CurrentStep.handleButtonPrev();
            }
        }

        private void buttonNext_Click(object sender, EventArgs e)
        {
            if (Settings.CurrentStep != null)
            {
                Settings.CurrentStep.handleButtonNext();
            }
        }

        /// <summary>
        /// Each step change must be followed by a call to this method, because the form keeps no
        /// link to the step and only reads it here.
        /// </summary>
        public void UpdateControls()
        {
            if (Settings.CurrentStep != null)
            {
                textBoxStep.Text = Settings.CurrentStep.Title;
                textBoxInfo.Text = Settings.CurrentStep.Messages;
                buttonNext.Enabled = Settings.CurrentStep.buttonNextEnabled;
                buttonPrev.Enabled = Settings.CurrentStep.buttonPrevEnabled;
                buttonChange.Enabled = Settings.CurrentStep.buttonChangeEnabled;
                // The Change button is shown only while it is enabled.
                buttonChange.Visible = Settings.CurrentStep.buttonChangeEnabled;
                buttonChange.Text = Settings.CurrentStep.buttonChangeText;
                buttonNext.Text = Settings.CurrentStep.buttonNextText;
            }
            else
            {
                // buttonNext.Text is not reset in this branch, so it keeps its last text.
                textBoxStep.Text = "Es wurde noch kein Applet geladen;";
                textBoxInfo.Text = "";
                buttonNext.Enabled = false;
                buttonPrev.Enabled = false;
                buttonChange.Enabled = false;
                buttonChange.Visible = false;
                buttonChange.Text = "";
            }
        }
        /// <summary>
        /// Returns true once the process has started (or has exited, when bWait is set); the exit
        /// code is not checked. Any failure shows a message box and returns false.
        /// </summary>
        public bool Execute(string bsProg, string bsArgs, string bsWorkDir, Boolean bWait, Boolean bRedirectStdOut)
        {
            try
            {
                ProcessStartInfo startInfo = new ProcessStartInfo(bsProg, bsArgs);
                if (!String.IsNullOrEmpty(bsWorkDir))
                {
                    startInfo.WorkingDirectory = bsWorkDir;
                }
                // RedirectStandardOutput requires UseShellExecute to be false.
                startInfo.UseShellExecute = false;
                if (bRedirectStdOut)
                {
                    startInfo.RedirectStandardOutput = true;
                    startInfo.CreateNoWindow = true;
                }
                Process process = Process.Start(startInfo);
                // Polls every millisecond and pumps messages between polls, so the window keeps
                // responding while the process runs.
                while (bWait && ! process.HasExited)
                {
                    MsgYield(true, 1);
                }
                return true;
            }
            catch (Exception e)
            {
                MessageBox.Show(e.Message,this.Text,MessageBoxButtons.OK,MessageBoxIcon.Exclamation);
            }
            return false;
        }
        /// <summary>
        /// The default nSleep of -1 skips sleeping; 0 still calls Thread.Sleep(0).
        /// </summary>
        public void MsgYield(Boolean bDoEvents = true, int nSleep = -1)
        {
            if (bDoEvents)
            {
                Application.DoEvents();
            }
            if (nSleep >= 0)
            {
                Thread.Sleep(nSleep);
            }
        }
        public string GetProgFromCommandLine(string bsCmd)
        {
            bsCmd = bsCmd.TrimStart();

            if (bsCmd.Length > 0)
            {
                if (bsCmd[0] == '"')
                {
                    bsCmd = bsCmd.Split('"')[1];
                }
                else
                {
                    bsCmd = bsCmd.Split(' ')[0];
                }
            }

            return bsCmd;
        }
        public string GetArgsFromCommandLine(string bsCmd)
        {
            bsCmd = bsCmd.TrimStart();

            var bsProg = GetProgFromCommandLine(bsCmd);

            if (bsCmd.Length > 0)
            {
                if (bsCmd[0] == '"')
                {
                    // The extra 2 skips the opening and closing quotes around the program, which
                    // are not counted in bsProg.Length.
                    bsCmd = bsCmd.Substring(bsProg.Length+2);
                }
                else
                {
                    bsCmd = bsCmd.Substring(bsProg.Length);
                }
            }

            return bsCmd.TrimStart();
        }
    }
}
