using System;
using System.Collections;
using System.IO;
using System.Text;
using System.Threading.Tasks;
using AppKit;
using Foundation;
using me_taskbroker;

namespace Mac_MarcEdit
{
	public partial class frmDebuggerController : NSWindowController
	{
		#region Private Properties
		internal bool gDialogResult;
		internal string gFile = "";
		internal ArrayList taskargs;
		TaskManager objT;
		#endregion
		public frmDebuggerController (IntPtr handle) : base (handle)
		{
		}
	
		[Export ("initWithCoder:")]
		public frmDebuggerController (NSCoder coder) : base (coder)
		{
			
		}
		
		public frmDebuggerController () : base ("frmDebugger")
		{
		}

		public override void AwakeFromNib ()
		{
			helpers objH = new helpers ();

			base.AwakeFromNib ();
			objH.SizeLabels (this.Window, null);
		}

		/// <summary>
		/// The test file has to load into the preview before any task runs, because each step reads
		/// its input from the preview.
		/// </summary>
		internal async void frmDebugger_LoadAsync (object sender, EventArgs e)
		{
			await LoadDebbugging_FileAsync ();
			RunDebuggingTaskAsync (this.taskargs);
		}

		// Shared view controller
		public new frmDebugger Window {
			get { return (frmDebugger)base.Window; }
		}

		/// <summary>
		/// With no file given, the user is prompted for one. With a file given, it is the output of
		/// the previous step, and the results log is kept.
		/// </summary>
		async Task LoadDebbugging_FileAsync (string sfile = null)
		{
			helpers objH = new helpers ();
			string testfile = "";

			if (sfile == null)
			{
				// Interface and configuration
				testfile = objH.OpenDialog (this, "Open Test File For Debugging", Environment.GetFolderPath (Environment.SpecialFolder.Desktop), new string[] { "*.mrk" }, true);

				if (testfile.Trim ().Length == 0)
				{
					objH.MessageBox (this, "Test file must be selected to run the debugger.  Stopping.");
					return;
				}

				// Processing
				this.txtResults.Value = "";

			}
			else
				testfile = sfile;


			gFile = testfile;
			this.txtPreview.Value = "Loading File....";
			await LoadDebuggerAsync (testfile);
		}

		async Task RunDebuggingTaskAsync (ArrayList targs)
		{
			helpers objH = new helpers ();
            
			objT = new TaskManager ();
			objT.CompletedRecord += ObjT_CompletedRecord;
			objT.StartedRecord += ObjT_StartedRecord;


			string tempFile = objH.GenerateTempFile ();
			string sArgs = "";
			string sOutput = "";
			int nCount = 0;
		
			// nStepCount stops the loop after the last task without asking whether to continue.
			int nStepCount = targs.Count;
			foreach (string t in targs)
			{
				nStepCount--;

				// write the current contents of the preview to a file
				File.WriteAllText (tempFile, this.txtPreview.Value, System.Text.Encoding.GetEncoding (1252));

				// This task will run for each task that has been set
				// The output will be a diff. However, since the last if
				// is the only valid diff...dump the intermittent diffs
				string[] sTask = ParseTask (t).Split ("\t".ToCharArray ());
				ArrayList tasklist = new ArrayList ();
				tasklist.Add (sTask);

				bool boolResult = objT.RunTaskBroker (tempFile, tasklist, ref sArgs, ref sOutput, ref nCount);
				this.txtResults.Value += nCount.ToString () + " changes made.\n";
				this.txtResults.Value += sOutput.TrimEnd () + "\n\n";

				// if there are changes, refresh the task window
				if (boolResult == true && nCount > 0)
				{
					// this will simulate *cut*
					// disables -> perform task -> reenables the task editor and
					// loads the preview window with the new changes
					await LoadDebbugging_FileAsync (sArgs);
				}

				if (nStepCount <= 0)
					break;

				// The prompt runs off the UI thread and its answer is stored in gDialogResult,
				// which is read once the await completes.
				await Task.Run (() =>
				{
					gDialogResult = objH.MessageBox (this.Owner, "Would you like to continue to the next step?", "Continue To Next Step?", true, true);

				});

				if (!gDialogResult)
					break;

			}
		}

		/// <summary>
		/// Fills in input-box, current-file and file-name placeholders, then sets any support files
		/// the task type needs on objT. An empty return means the task is skipped.
		/// </summary>
		string ParseTask (string t)
		{
			helpers objH = new helpers ();

			string task = t;
			// CHECK FOR INPUT BOXES
			while (System.Text.RegularExpressions.Regex.IsMatch (task, @"\{inputbox_[^}]*"))
			{
				string x = System.Text.RegularExpressions.Regex.Match (task, @"\{inputbox_[^}]*\}").ToString ();
				string prompt = "";
				prompt = objH.InputBox (this.Window, "Enter data for " + x.Replace ("{inputbox_", "").Replace ("}", ""), "", "");
				if (!string.IsNullOrEmpty (prompt))
					task = task.Replace (x, prompt);
				else
					task = "";
			}

			// Check for other special options
			while (task.IndexOf ("{current_file}") > -1)
				task = task.Replace ("{current_file}", gFile);

			while (task.IndexOf ("{current_filename}") > -1)
			{
				try
				{
					if (gFile != null)
						if (gFile.Trim ().Length > 0)
							task = task.Replace ("{current_filename}", Path.GetFileName (gFile));
				}
				catch
				{
				}
				finally
				{
					// Any placeholder left after the try, such as when gFile is empty, is removed,
					// so the loop always ends.
					task = task.Replace ("{current_filename}", "");
				}
			}

			string[] Tasks = task.Split ("\t".ToCharArray ());

			#region Determines how tasks are processed

			// This is different from the Windows version. As the Mac version is primarily run from the macro processing.
			// It doesn't following the same processing model...so the task window talks to the task runner.
			// This is simpler
			switch (Tasks [0].ToLower ().Trim ())
			{
				case "task_list":
					objH.MessageBox (this, "Embedded Task Lists Cannot be Debugged...Skipping");
					return "";
				case "rdahelper":
					objT.AbbrevFieldFile = objH.ConfigPath () + "rda_fields.txt";
					objT.AbbrevFile = objH.ConfigPath () + "rda_abbrev.txt";
					break;
				case "cleansmartcharacters":
					objT.SmartCharactersFile = objH.ConfigPath () + Tasks [1];
					break;
				default:
					break;
			}

			#endregion

			return String.Join ("\t", Tasks);
		}

		async Task<bool> ShowMessage ()
		{
			helpers objH = new helpers ();
			if (objH.MessageBox (this, "Would you like to continue to the next step?", "Continue Step Through?", true, true))
				return true;
			else
				return false;
		}

		void ObjT_StartedRecord (object sender, EventArgs e)
		{
		}

		void ObjT_CompletedRecord (object sender, EventArgs e)
		{
		}

		async Task LoadDebuggerAsync (string testfile)
		{
			StreamReader SR = new StreamReader (testfile, Encoding.GetEncoding (1252), false);

			txtPreview.Value = await SR.ReadToEndAsync ();
			SR.Close ();
		}

		void rEdit_Log_TextChanged (object sender, EventArgs e)
		{
		}
	}
}
