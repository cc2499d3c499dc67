/*
 * Lists field summary strings in a table and counts fields, indicators and subfield codes in the
 * MARC editor's current text. Before the window loads, a caller must set FieldCount (the row
 * strings) and MarcEditor_Window, because AwakeFromNib fills the table from FieldCount and both
 * handlers read the editor through SaveFile. Double-clicking a row saves the editor text to a
 * temporary file, counts indicators and subfield codes for that row's tag, and shows the totals in
 * a message box. The report button reads the editor text the same way, counts every tag with its
 * subfield codes, and writes a tab-separated text file whose "In Records" column is parsed back
 * out of the table rows.
 */
using System;
using Foundation;
using AppKit;
using System.Collections.Generic;
using System.Collections;
using System.IO;

namespace Mac_MarcEdit
{
	[Register ("frmFieldCountController")]
	public class frmFieldCountController : NSWindowController
	{
		#region Private Variables
		/// <summary>
		/// Backs the table view; each row holds text only in column 0, and both handlers read that
		/// text back.
		/// </summary>
		private TableController tableController;
		/// <summary>
		/// Row strings; the handlers expect a tag between "Field" and the first colon, and "Found
		/// in " followed by a number and a space.
		/// </summary>
		private ArrayList pCount;
		/// <summary>
		/// Editor whose SaveFile output supplies the text that both handlers count.
		/// </summary>
		private frmMarcEditorController pCaller;
		#endregion

		///<summary>
		///Contains the array of unique field types found in the active data file.
		///</summary>
		public ArrayList FieldCount{
			get{return pCount;}
			set{pCount = value;}
		}

		///<summary>
		///A pointer to MarcEditor's front-end Window
		///</summary>
		public frmMarcEditorController MarcEditor_Window{
			get{
				return pCaller;
			}
			set{
				pCaller = value;
			}
		}

		#region Constructors
		// Called when created from unmanaged code
		public frmFieldCountController (nint handle) : base (handle)
		{
		}
		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmFieldCountController (NSCoder coder) : base (coder)
		{
		}
		#endregion

		//strongly typed window accessor
		public new frmFieldCount Window {
			get {
				return (frmFieldCount)base.Window;
			}
		}

		public frmFieldCountController () : base ("frmFieldCount")
		{
		}

		public override void AwakeFromNib ()
		{
			base.AwakeFromNib ();

			Window.BackgroundColor = NSColor.White;

			//Setup Event Handlers
			cmdClose.Activated += new EventHandler(CmdClose_Activated);
			cmdGenerateReport.Activated += new EventHandler(CmdGenerateReport_Activated);
			tableView.Activated += new EventHandler(TableView_Activated);

			// Rows are rebuilt in FieldCount order; the report handler pairs rows with sorted tags
			// by position, so the list must already be in sorted tag order.
			tableController = new TableController(tableView);
			tableController.ClearItems();
			if (FieldCount.Count > 0){
				foreach(string item in FieldCount){
					tableController.Add(new TObject(item, "", "", "", "", "", "", "", "", ""));
				}
			}

			var help = new helpers();
			help.SizeLabels(Window,null);
		}

		/// <summary>
		/// Counts only the lines whose tag matches the selected row; each array is indexed by the
		/// numeric tag, so its 1000 slots cover tags 000 to 999.
		/// </summary>
		private void TableView_Activated(object sender, EventArgs e)
		{
			var help = new helpers();
			if (tableView.SelectedRowCount <= 0){
				return;
			}
			try
			{
				IDictionaryEnumerator myEnumerator;
				string strField = tableController.GetItem((int)tableView.SelectedRow, (int)TObjectColumns.Column0);
				strField = strField.Replace("Field", "").Trim();
				// For example, "Field 245: Found in 12 records" becomes "245" after "Field" is
				// removed and the text is cut at the colon.
				strField = strField.Substring(0, strField.IndexOf(":")).TrimEnd(':');
				int[] FieldCount = new int[1000];
				int i=0;
				string[] SubField;
				Hashtable[] SubCount = new Hashtable[1000];
				Hashtable[] Ind1 = new Hashtable[1000];
				Hashtable[] Ind2 = new Hashtable[1000];
				for (i=0;i<SubCount.Length;i++){
					SubCount[i] = new Hashtable();
					Ind1[i] = new Hashtable();
					Ind2[i] = new Hashtable();
				}
				string TempFile = "";
				string buf ="";
				TempFile = help.GenerateTempFile();
				pCaller.SaveFile(TempFile, false, false);
				StreamReader sr = new StreamReader(TempFile, System.Text.Encoding.UTF8);
				while (sr.Peek() > -1)
				{
					buf = sr.ReadLine();
					if (buf.Trim().Length != 0){
						// Mnemonic lines look like "=245  10$aTitle": characters 1 to 3 hold the
						// tag and characters 6 to 7 hold the two indicators.
						if (buf.Substring(1,3)==strField){
							// Only lines containing "$" have their indicators counted; other
							// matching lines add only to the field total.
							if (buf.IndexOf("$")>-1){
								string strInd = buf.Substring(6,2);
								if (Ind1[Convert.ToInt32(strField)].ContainsKey(strInd[0].ToString())){
									Ind1[Convert.ToInt32(strField)][strInd[0].ToString()] = Convert.ToInt32(Ind1[Convert.ToInt32(buf.Substring(1,3))][strInd[0].ToString()].ToString())+1;
								}
								else{
									Ind1[Convert.ToInt32(strField)].Add(strInd[0].ToString(), 1);
								}
								if (Ind2[Convert.ToInt32(strField)].ContainsKey(strInd[1].ToString())){
									Ind2[Convert.ToInt32(strField)][strInd[1].ToString()] = Convert.ToInt32(Ind2[Convert.ToInt32(buf.Substring(1,3))][strInd[1].ToString()].ToString())+1;
								}
								else{
									Ind2[Convert.ToInt32(strField)].Add(strInd[1].ToString(), 1);
								}
							}
							// Text before the first "$" is skipped; each later piece starts with
							// its subfield code, so "$aTitle$cName" adds one to "a" and one to
							// "c".
							SubField = buf.Split('$');
							for(i=1;i<SubField.Length;i++){
								if (SubCount[Convert.ToInt32(strField)].ContainsKey(SubField[i].Substring(0,1))){
									SubCount[Convert.ToInt32(strField)][SubField[i].Substring(0,1)] = Convert.ToInt32(SubCount[Convert.ToInt32(buf.Substring(1,3))][SubField[i].Substring(0,1)].ToString())+1;
								}
								else{
									SubCount[Convert.ToInt32(strField)].Add(SubField[i].Substring(0,1),1);
								}
							}
							// Counts lines rather than records, so a field repeated within one
							// record is counted each time it appears.
							FieldCount[Convert.ToInt32(buf.Substring(1,3))]++;
						}
					}
				}
				sr.Close();
				File.Delete(TempFile);
				//Print Results for That Field
				myEnumerator = Ind1[Convert.ToInt32(strField)].GetEnumerator();
				buf = "Field " + strField + ": " + FieldCount[Convert.ToInt32(strField)] + Environment.NewLine;
				while (myEnumerator.MoveNext())
				{
					buf += "\tInd1 --  " + myEnumerator.Key + ": " + myEnumerator.Value + Environment.NewLine;
				}
				myEnumerator = Ind2[Convert.ToInt32(strField)].GetEnumerator();
				while (myEnumerator.MoveNext())
				{
					buf += "\tInd2 --  " + myEnumerator.Key + ": " + myEnumerator.Value + Environment.NewLine;
				}
				myEnumerator = SubCount[Convert.ToInt32(strField)].GetEnumerator();
				while (myEnumerator.MoveNext())
				{
					buf += "\t$" + myEnumerator.Key + ": " + myEnumerator.Value + Environment.NewLine;
				}
				help.MessageBox(this,buf,"Count Results", false, false);
			}
			catch(System.Exception ex)
			{
				// Any exception, including one from a tag that does not parse as a number, is
				// shown with its full text.
				help.MessageBox(this,ex.ToString(),"Processing Error", false, false);
			}
		}


		/// <summary>
		/// Builds one report row per tag plus one line per subfield code, then saves it to a file
		/// the user picks.
		/// </summary>
		void CmdGenerateReport_Activated (object sender, EventArgs e)
		{
			var help = new helpers();
			string strPath = "";
			string strSaveFile = "";
			string strFields = "Field";
			string strSubfield = "Subfield";
			string strTotal = "Total";
			string strInRecCount = "In Records";

			// Reads the stored "save" setting into strPath, which becomes the dialog's starting
			// folder.
			cxmlini.GetSettings(help.XMLPath(), "settings", "save",help.UserDataPath(), ref strPath);
			strSaveFile = help.SaveDialog(this.Window, "Save File", strPath, new string[]{"txt"});
			// An empty path means no file was chosen, and nothing is created.
			if (strSaveFile.Length == 0){
				return;
			}
			// Writes UTF-8 without a byte-order mark.
			var enc = new System.Text.UTF8Encoding(false);
			// The output file is created or truncated before any counting begins.
			FileStream fs = new FileStream(strSaveFile, System.IO.FileMode.Create, System.IO.FileAccess.Write);
			IDictionaryEnumerator myEnum;
			var FieldSummary = new Hashtable();
			int j = 0;
			string temp = "";
			string[] TestArray;
			var Fields__SF = new Hashtable();
			string TempFile = "";
			string buf ="";
			TempFile = help.GenerateTempFile();
			MarcEditor_Window.SaveFile(TempFile, false, false);
			StreamReader sr = new StreamReader(TempFile,System.Text.Encoding.UTF8);
			while (sr.Peek() > -1)
			{
				buf = sr.ReadLine();
				//Leader check
				if (buf.Trim().Length != 0){
					// The leader line is renamed to tag "000", so it is counted and sorted with
					// the numeric tags.
					if (buf.Substring(0,4).ToLower()=="=ldr"){
						buf = "=000" + buf.Substring(4);
					}
					// Fields__SF maps each tag to a table of subfield code counts, and
					// FieldSummary maps each tag to its line count.
					temp = buf.Substring(1,3);
					TestArray = buf.Split('$');

					if (Fields__SF.ContainsKey(temp)==false){
						Fields__SF.Add(temp, new Hashtable());
					}
					for (j=1;j<TestArray.Length;j++){
						Hashtable ht = (Hashtable)Fields__SF[temp];
						if (ht.ContainsKey(TestArray[j].Substring(0,1))){
							ht[TestArray[j].Substring(0,1)] = Convert.ToInt32(ht[TestArray[j].Substring(0,1)].ToString()) + 1;
							Fields__SF[temp] = ht;
						}
						else{
							ht.Add(TestArray[j].Substring(0,1), 1);
							Fields__SF[temp] = ht;
						}
					}
					if (FieldSummary.ContainsKey(buf.Substring(1,3))){
						FieldSummary[buf.Substring(1,3)] = Convert.ToInt32(FieldSummary[buf.Substring(1,3)].ToString()) + 1;
					}
					else{
						FieldSummary.Add(buf.Substring(1,3), 1);
					}
				}
			}
			sr.Close();
			File.Delete(TempFile);

			string[] FieldChars = new string[FieldSummary.Keys.Count];
			FieldSummary.Keys.CopyTo(FieldChars, 0);
			// The sorted tags set the report order and the order in which table rows are read.
			Array.Sort<string>(FieldChars);
 			
			//Create the report
			//Init the Report
			int index = 0;
			temp = strFields + "\t" + strSubfield + "\t" + strInRecCount + "\t" + strTotal + Environment.NewLine;
			// The single if statement is the loop body; since every FieldSummary value starts at
			// 1, each tag produces a row.
			foreach( string item in FieldChars )
			
				//begin item
				if (Convert.ToInt32(FieldSummary[item].ToString())>0){
					//write out information
					//Init Enumerator
					myEnum = ((Hashtable)Fields__SF[item]).GetEnumerator();
					//basic information
					string strRepeat = tableController.GetItem(index, (int)TObjectColumns.Column0);
					// Takes the number after "Found in ": for "... Found in 12 records", strRepeat
					// becomes "12".
					strRepeat = strRepeat.Substring(strRepeat.IndexOf("Found in ") + ("Found in ").Length);
					strRepeat = strRepeat.Trim();
					strRepeat = strRepeat.Substring(0, strRepeat.IndexOf(" ")).Trim();
					// The row index advances with each tag, so row n must describe the nth sorted
					// tag.
					index++;

					// Produces lines such as "245\t\t12\t15"; tags shorter than three characters
					// are padded with zeros on the right.
					temp += item.PadRight(3,'0') + "\t\t" + strRepeat + "\t" + FieldSummary[item].ToString()+Environment.NewLine;
					//More specific information
					while (myEnum.MoveNext())
					{
						temp += "\t$" + myEnum.Key + "\t\t" + myEnum.Value + Environment.NewLine;
					}
				}

			// The whole report is built in memory and written in one call; closing the writer also
			// closes fs.
			StreamWriter streamWriter = new StreamWriter(fs, enc);
			streamWriter.Write(temp);
			streamWriter.Close();

			help.MessageBox(this,"Your report has been generated","Report Generate Completed", false, false);
			Close();
		}

		void CmdClose_Activated (object sender, EventArgs e)
		{
			Close();
		}

		[Outlet]
		AppKit.NSButton cmdClose { get; set; }

		[Outlet]
		AppKit.NSButton cmdGenerateReport { get; set; }

		[Outlet]
		AppKit.NSTableView tableView { get; set; }

		/// <summary>
		/// Disposes each outlet that is still set and clears it, so a second call does nothing.
		/// </summary>
		void ReleaseDesignerOutlets ()
		{
			if (cmdGenerateReport != null) {
				cmdGenerateReport.Dispose ();
				cmdGenerateReport = null;
			}

			if (cmdClose != null) {
				cmdClose.Dispose ();
				cmdClose = null;
			}

			if (tableView != null) {
				tableView.Dispose ();
				tableView = null;
			}
		}
	}
}
