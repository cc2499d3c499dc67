/*
 * Turns a MARC file into a SQLite database, opens an existing database to list its tables, runs
 * typed SQL into a results grid and exports query results. Building goes CmdProcessMARC_Activated
 * → CreateDatabase → DoSQLite, which writes one MARC_DB row per record and one row per subfield
 * into T0xx–T9xx, chosen by the tag's first digit. The new path is then copied into the load
 * field, but it is only opened when the user presses load, which sets the shared gconn. Query and
 * export handlers each open gconn, rerun the SQL in txtSQLExecute and close it again. DoSQLite
 * fills error_log_file_path, which CmdProcessMARC_Activated then shows or deletes.
 */
using System;
using System.Data;
using System.IO;
using System.Text;
using Foundation;
using Mac_MarcEdit;
using Mono.Data.Sqlite;
using AppKit;

namespace Mac_MarcEdit
{
	public partial class frmSQLExplorerController : NSWindowController
	{
		/// <summary>
		/// Connection to the database named in the load field. CmdLoadDatabase_Activated sets it
		/// and puts it back to null when loading fails. Query and export code opens it and closes
		/// it around each use, so it rests closed between clicks. Handlers test it for null before
		/// calling the worker methods.
		/// </summary>
		SqliteConnection gconn;

		/// <summary>
		/// Feeds tableDatabaseStructure with one row per table: its name, the word "table" and its
		/// CREATE statement.
		/// </summary>
		TableController tableDetails;
		/// <summary>
		/// Feeds tableSQLResults; DoSQLiteQuery swaps in a new controller after it adds the result
		/// columns.
		/// </summary>
		TableController tablequeryResults;

		/// <summary>
		/// Connection string for the database being built. CreateDatabase sets it and DoSQLite
		/// opens its own connection with it, apart from gconn.
		/// </summary>
		private string global_connection_string = "";
		/// <summary>
		/// Temporary file that DoSQLite writes conversion problems to, one line per problem.
		/// CmdProcessMARC_Activated reads its length afterwards.
		/// </summary>
		private string error_log_file_path = "";

		#region Constructors

		// Called when created from unmanaged code
		public frmSQLExplorerController (nint handle) : base (handle)
		{
			
		}

		// Called when created directly from a XIB file
		[Export ("initWithCoder:")]
		public frmSQLExplorerController (NSCoder coder) : base (coder)
		{
	
		}

		// Call to load from the XIB/NIB file
		public frmSQLExplorerController () : base ("frmSQLExplorer")
		{
		}

		#endregion

		//strongly typed window accessor
		public new frmSQLExplorer Window
		{
			get {
				// Casts the base window to the form's own window type so callers get its members
				// without a cast.
				return (frmSQLExplorer) base.Window;
			}
		}

		public override void AwakeFromNib ()
		{
			// Outlets are connected by this point, so the buttons and tables used below are set.
			base.AwakeFromNib ();

			//Assign Events
			this.cmdOpenPreProcessMARC.Activated += CmdOpenPreProcessMARC_Activated;
			this.cmdSavePreProcessMARC.Activated += CmdSavePreProcessMARC_Activated;
			this.cmdLoadDatabaseSource.Activated += CmdLoadDatabaseSource_Activated;

			this.cmdCancel.Activated += CmdCancel_Activated;
			// Cancel and close buttons share one handler that closes the window.
			this.cmdFormClose.Activated += CmdCancel_Activated;

			this.cmdProcessMARC.Activated += CmdProcessMARC_Activated;
			this.cmdLoadDatabase.Activated += CmdLoadDatabase_Activated;
			this.cmdExecuteQuery.Activated += CmdExecuteQuery_Activated;
			this.cmdExportData.Activated += CmdExportData_Activated;

			//Initialize tables and datagrids
			tableDetails = new TableController(tableDatabaseStructure);
			// This controller is replaced on each query run by DoSQLiteQuery.
			tablequeryResults = new TableController(tableSQLResults);

			//Accessibility experiment
			helpers xform = new helpers();
			xform.SizeLabels(Window, null);
		}

		/// <summary>
		/// Asks for a destination file, starting in the folder stored under the "open" setting, and
		/// picks the format from its name. A name ending in ".mrc" prompts for the column that
		/// holds MARC data and goes to ProcessSQLiteMARC. Any other non-blank name goes to
		/// ProcessSQLiteTab. Both rerun the SQL currently in txtSQLExecute instead of copying rows
		/// from the grid.
		/// </summary>
		private void CmdExportData_Activated(object sender, EventArgs e)
		{
			helpers m = new helpers();
			string strTemp = "";

			// strTemp receives the stored folder, or the shared documents folder when the setting
			// is absent.
			cxmlini.GetSettings(m.XMLPath(), "settings", "open", System.Environment.GetFolderPath(Environment.SpecialFolder.CommonDocuments), ref strTemp);

			String strFilename = m.OpenDialog(this, 
									"Open File", 
									strTemp, 
			                          new string[] {"mrk", "mrc", "*.*"}, true);

			// The dialog runs before this check, so with no database loaded the user picks a file
			// first and then sees the message.
			if (gconn != null)
			{
				if (strFilename.Trim().Length > 0)
				{
					// The comparison is case-sensitive, so for example "out.MRC" takes the
					// tab-delimited path.
					if (strFilename.EndsWith(".mrc"))
					{
						string strColumnName = m.InputBox(this.Window, "Export Column","Please Enter the Column name with MARC data", "");

						// A blank or all-space column name ends the export with no message.
						if (strColumnName.Trim().Length == 0)
							return;

						ProcessSQLiteMARC(strFilename, strColumnName);
					}
					else
						ProcessSQLiteTab(strFilename);
				}
			}
			else
			{
				m.MessageBox(this, "Connection to database cannot be established.  Reload the database.", "", false, false);
				return;
			}

		}

		/// <summary>
		/// Reruns the query and writes one column of each row into a temporary mnemonic file.
		/// ReadMnemonic then turns that file into MARC at dest. Each value is sorted three ways.
		/// Mnemonic text is written as is. MARCXML is converted through the stylesheet at
		/// clsGlobal.MARCXMLPath and then broken to mnemonic. Anything else is passed straight to
		/// MarcBreak.
		/// </summary>
		private void ProcessSQLiteMARC(string dest, string sColumnName)
		{
			helpers _h = new helpers();
			gconn.Open();

			string tempfile = _h.GenerateTempFile();
			// Passing false gives UTF-8 without a byte-order mark, so the temp file starts
			// directly with record text.
			UTF8Encoding utf8 = new UTF8Encoding(false);
			StreamWriter tempparse = new System.IO.StreamWriter(tempfile, false, utf8);

			SqliteCommand command = gconn.CreateCommand();
			command.CommandText = this.txtSQLExecute.Value; 
			// Stays 0 when no column name matches, so the first column is exported. A typed "MARC"
			// against columns id, title, marc matches case-insensitively and gives index 2.
			int columnindex = 0;

			try
			{
				SqliteDataReader reader = command.ExecuteReader();
				int cols = 0;
				// For an empty result cols stays 0, the name search is skipped and the read loop
				// writes nothing.
				if (reader.HasRows)
					cols = reader.FieldCount;

				for (int i = 0; i < cols; i++) {
					if (reader.GetName(i).ToLower() == sColumnName.ToLower())
					{
						columnindex = i;
						break;
					}
				}

				mengine60.mengine60 recordParse = new mengine60.mengine60();
				int reccount = 0;
				string strRecord = "";

				while(reader.Read())
				{
					strRecord = reader.GetValue(columnindex).ToString();
					if (_h.IsMnemonicStream(strRecord))
						tempparse.WriteLine(strRecord);
					else if (_h.IsMARCXML(strRecord))
					{
						string xsl_file_path = "";
						xsl_file_path = clsGlobal.MARCXMLPath;
						strRecord = recordParse.ReadMARCXMLStreamtoMARC(strRecord, 
						                                              xsl_file_path,
						                                              false,
						                                              out reccount, 1);

						// A MARCXML value that converts to an empty string adds nothing to the
						// temp file.
						if (strRecord.Length > 0)
						{
							int count = 0;
							strRecord = recordParse.MarcBreak(strRecord, 1, out count);
							tempparse.WriteLine(strRecord);
						}
					}
					else
					{
						int count = 0;
						strRecord = recordParse.MarcBreak(strRecord, 1, out count);
						tempparse.WriteLine(strRecord);
					}
				}

				tempparse.Close();

				reader.Close();

				// A positive count from ReadMnemonic is taken as success; reccount is reused as
				// its out value.
				if (recordParse.ReadMnemonic(ref tempfile, ref dest, out reccount) > 0)
					this.txtQueryResults.StringValue = "Records have been exported.";
				else
					this.txtQueryResults.StringValue = "Error occurred on export.";

				// A failed delete of the temp file is ignored, so it does not replace the success
				// message with an error.
				try
				{
					File.Delete(tempfile);
				}
				catch
				{ }


			}
			catch (Mono.Data.Sqlite.SqliteException exp)
			{
				// Query errors are shown in the results label instead of a dialog, and the method
				// returns.
				this.txtQueryResults.StringValue = exp.Message;
				gconn.Close();
				//disply error
				return ;
			}
			catch (System.Exception exp)
			{
				// Any other failure is shown the same way, then control falls through to the final
				// Close.
				this.txtQueryResults.StringValue = exp.Message;
				gconn.Close();
				//display error
			}

			gconn.Close();
		}


		/// <summary>
		/// Writes the query result as tab-delimited text in code page 1252. The first line holds
		/// the column names and each later line holds one row. Carriage returns and line feeds
		/// inside values become spaces so a row stays on one line. A row (1, "Title\r\nSub") is
		/// written as "1", a tab, then "Title  Sub".
		/// </summary>
		private void ProcessSQLiteTab(string dest)
		{
			gconn.Open();
			StreamWriter txtoutput = new StreamWriter(dest, false, System.Text.Encoding.GetEncoding(1252));

			SqliteCommand command = gconn.CreateCommand();
			command.CommandText = this.txtSQLExecute.Value; 

			try
			{
				SqliteDataReader reader = command.ExecuteReader();
				int cols = 0;
				if (reader.HasRows)
					cols = reader.FieldCount;

				string strrow = "";
				for (int i = 0; i < cols; i++) {
					strrow += reader.GetName(i) + "\t";
				}
				// Drops the trailing tab: "id\ttitle\t" becomes "id\ttitle".
				strrow = strrow.Substring(0, strrow.Length - "\t".Length);
				txtoutput.WriteLine(strrow);

				strrow = "";
				while(reader.Read())
				{
					for (int i = 0; i < cols; i++ )
					{
						// Each value is turned to text with ToString; the line breaks are replaced
						// before the tab is appended.
						strrow += reader.GetValue(i).ToString().Replace("\r", " ").Replace("\n", " ") + "\t";
					}
					strrow = strrow.Substring(0, strrow.Length - "\t".Length);
					txtoutput.WriteLine(strrow);

					strrow = "";
				}

				txtoutput.Close();

				this.txtQueryResults.StringValue = "Records have been exported.";

			}
			catch (Mono.Data.Sqlite.SqliteException exp)
			{
				this.txtQueryResults.StringValue = exp.Message;
				gconn.Close();
				//disply error
				return ;
			}
			catch (System.Exception exp)
			{
				this.txtQueryResults.StringValue = exp.Message;
				gconn.Close();
				//display error
			}

			gconn.Close();
		}

		/// <summary>
		/// Runs the query only when a database has been loaded; otherwise asks the user to reload.
		/// </summary>
		private void CmdExecuteQuery_Activated(object sender, EventArgs e)
		{
			if (gconn != null)
				DoSQLiteQuery();
			else
			{
				helpers _m = new helpers();
				_m.MessageBox(this, "Database connection not present.  Please reload the database.", "", false, false);
			}
		}

		/// <summary>
		/// Runs the SQL from txtSQLExecute and fills tableSQLResults. Each result column gets a
		/// table column with identifier column1, column2 and so on, headed by its result name. Row
		/// values go into a TObject with ten slots, so data past the tenth column has a header but
		/// no case in the switch. Export is disabled at the start and re-enabled at the end when at
		/// least one row came back.
		/// </summary>
		private void DoSQLiteQuery()
		{
			helpers _h = new helpers();
			this.cmdExportData.Enabled = false;
			tablequeryResults.ClearAllData(this.tableSQLResults);

			string strSQL = this.txtSQLExecute.Value;

			gconn.Open();
			DateTime dStart = DateTime.Now;
			SqliteCommand quickcommand = gconn.CreateCommand();
			quickcommand.CommandText = strSQL;
			int iRecordCount = 0;
			// Default display limit of 500 rows. A numeric txtLimit replaces it, and -1 turns the
			// limit off, as the checks below show.
			int iLimit = 500;

			// Empty or non-numeric text keeps the default of 500.
			if (!string.IsNullOrEmpty(this.txtLimit.StringValue) && _h.IsNumeric(this.txtLimit.StringValue, ""))
			{
				iLimit = Convert.ToInt32(this.txtLimit.StringValue);
			}


			try
			{
				SqliteDataReader drQuickTest = quickcommand.ExecuteReader();

				int cols = 0;
				// An empty result adds no columns and reads no rows.
				if (drQuickTest.HasRows)
					cols = drQuickTest.FieldCount;


				for (int i = 0; i < cols; i++) {
					NSTableColumn tableColumn = new NSTableColumn("column" + (i + 1).ToString());
					tableColumn.HeaderCell = new NSCell(drQuickTest.GetName(i));
					tableSQLResults.AddColumn(tableColumn);
					tableSQLResults.ReloadData();

				}

				// Rows are added through a fresh controller bound to the table after its columns
				// are in place.
				tablequeryResults = new TableController(tableSQLResults);

				while (drQuickTest.Read()) 
				{
					// Counts every row read, including those past the limit, so the status reports
					// the full total.
					iRecordCount++;

					// A row is added while the grid's current row count is no more than iLimit;
					// reading continues either way to finish the count.
					if (iLimit == -1 || tablequeryResults.GetRowCount(tableSQLResults) <= iLimit)
					{
						// Ten empty strings, so slots past the result's column count stay blank.
						TObject containedItem = new TObject("", "", "", "", "", "", "", "", "", "");

						for (int i = 0; i < cols; i++) {
							switch (i)
							{
							case 0:
								containedItem.column1 = drQuickTest.GetValue(i).ToString();
								break;
							case 1:
								containedItem.column2 = drQuickTest.GetValue(i).ToString();
								break;
							case 2:
								containedItem.column3 = drQuickTest.GetValue(i).ToString();
								break;
							case 3:
								containedItem.column4 = drQuickTest.GetValue(i).ToString();
								break;
							case 4:
								containedItem.column5 = drQuickTest.GetValue(i).ToString();
								break;
							case 5:
								containedItem.column6 = drQuickTest.GetValue(i).ToString();
								break;
							case 6:
								containedItem.column7 = drQuickTest.GetValue(i).ToString();
								break;
							case 7:
								containedItem.column8 = drQuickTest.GetValue(i).ToString();
								break;
							case 8:
								containedItem.column9 = drQuickTest.GetValue(i).ToString();
								break;

							case 9:
								containedItem.column10 = drQuickTest.GetValue(i).ToString();
								break;
							}
						}
						tablequeryResults.Add(containedItem);
					}
				}

				// With 1200 rows and a limit of 500 this reads "1200 record found.  500 records
				// displayed.  Execute time: … seconds."
				this.txtQueryResults.StringValue = iRecordCount + " record found.";

				if (iLimit != -1 && iRecordCount > iLimit)
				{
					this.txtQueryResults.StringValue += "  " + iLimit.ToString() + " records displayed.";
				}

				DateTime dEnd = DateTime.Now;
				TimeSpan tsDelta = dEnd.Subtract(dStart);
				this.txtQueryResults.StringValue += "  Execute time: " + (tsDelta.TotalSeconds).ToString() + " seconds.";

				drQuickTest.Close();


				// Export is offered only after a query that returned rows.
				if (iRecordCount > 0)
					this.cmdExportData.Enabled = true;
			}
			catch (Mono.Data.Sqlite.SqliteException exp)
			{
				this.txtQueryResults.StringValue = exp.Message;
				gconn.Close();
				//disply error
				return;
			}
			catch (System.Exception exp)
			{
				this.txtQueryResults.StringValue = exp.Message;
				gconn.Close();
				//display error
			}

			gconn.Close();
		}

		/// <summary>
		/// Builds a "uri=file:" connection string from the load field, replaces gconn and lists the
		/// database's tables. Any exception sets gconn to null, so later query or export clicks
		/// report the missing connection. The full exception text is shown in a message box.
		/// </summary>
		private void CmdLoadDatabase_Activated(object sender, EventArgs e)
		{
			helpers xForm = new helpers();
			
			try
			{
				// Clears the previous list so loading a second database does not append to the
				// first.
				this.tableDetails.ClearItems();

				//Load the database.
				string connectionString = "uri=file:" + this.txtLoadDatabaseSource.StringValue;
				gconn = new SqliteConnection(connectionString);

				LoadDetails(this.tableDetails);
			}
			catch (Exception exp)
			{
				gconn = null;
				xForm.MessageBox(this, exp.ToString(), "", false, false);
			}
		}

		/// <summary>
		/// Reads the name and CREATE statement of each table from sqlite_master and adds one row
		/// per table to the given controller. Opening the reader with
		/// CommandBehavior.CloseConnection closes gconn when the reader closes. That leaves it
		/// closed, which the query and export methods expect before they call Open.
		/// </summary>
		private void LoadDetails(TableController l)
		{
			//First step will be to populate the table names and execute queries.
			string strSQL = "select name, sql from sqlite_master where type='table';";

			string strTableName = "";
			string strDefinition = "";

			gconn.Open();
			SqliteCommand debugcommand = gconn.CreateCommand();
			debugcommand.CommandText = strSQL;
			SqliteDataReader drdebug = debugcommand.ExecuteReader(CommandBehavior.CloseConnection);
			while (drdebug.Read() ) 
			{
				strTableName = drdebug.GetString(0);
				strDefinition = drdebug.GetString(1);

				l.Add(new TObject(strTableName, "table", strDefinition, "", "", "", "", "", "", ""));
			}
			drdebug.Close();
		}

		/// <summary>
		/// Builds the database through CreateDatabase and returns at once if validation fails.
		/// Afterwards it checks the error log: a log with content opens in a results window loaded
		/// from the file, and an empty one is deleted.
		/// </summary>
		private void CmdProcessMARC_Activated(object sender, EventArgs e)
		{
			helpers m = new helpers();

			if (!CreateDatabase())
				return;

			FileInfo fi = new FileInfo(this.error_log_file_path);
			// A length above zero means DoSQLite wrote at least one problem line.
			if (fi.Length > 0)
			{
				frmResultsController r = new frmResultsController();
				r.Window.Center();
				r.ShowWindow(this);
				r.LoadResultsScreen(this.error_log_file_path, frmResultsController.LOAD_TYPE.file_type);
			}
			else
			{
				try
				{
					File.Delete(this.error_log_file_path);
				}
				catch
				{ }
			}
		}

		/// <summary>
		/// Closes any current gconn, ignoring errors. It then checks that a source and a database
		/// name were entered and that the source passes IsMARC; each failure shows a message and
		/// returns false. It times DoSQLite and reports the seconds in lbStatus. Finally it copies
		/// the new database path into the load field, so it can be opened with the load button.
		/// </summary>
		private bool CreateDatabase()
		{
			helpers _m = new helpers();

			if (gconn != null)
			{
				try
				{
					gconn.Close();
				}
				catch
				{}	
			}

			if (this.txtPreProcessSource.StringValue.Length <= 0)
			{
				_m.MessageBox(this, "MARC Source File Cannot be blank.", "", false, false);
				return false;
			}

			if (this.txtPreProcessSave.StringValue.Trim().Length <= 0)
			{
				_m.MessageBox(this, "Database name cannot be left blank.", "", false, false);
				return false;
			}

			if (!_m.IsMARC(this.txtPreProcessSource.StringValue))
			{
				_m.MessageBox(this, "MARC Source file does not appear to be in MARC.", "", false, false);
				return false;
			}

			//create a SQLite 
			string connString = "";

			connString = "uri=file:" + this.txtPreProcessSave.StringValue;
			global_connection_string = connString;

			DateTime dStart = DateTime.Now;
			//Startup tasks
			this.lbStatus.StringValue = "Creating Database...";
			// Lets the status label repaint before the long-running build begins.
			_m.DoEvents();

			DoSQLite();

			DateTime dEnd = DateTime.Now;
			TimeSpan tsDelta = dEnd.Subtract(dStart);

			this.lbStatus.StringValue = "Finished Processing data in " + (tsDelta.TotalSeconds).ToString() + " seconds.";
			this.txtLoadDatabaseSource.StringValue = this.txtPreProcessSave.StringValue;

			return true;
		}

		private void DoSQLite()
		{
			SqliteConnection trans = new SqliteConnection(this.global_connection_string);
			trans.Open();

			//Execute commands to alter how SQLite writes
			SqliteCommand problemsSol = trans.CreateCommand();
			// With synchronous off, SQLite does not wait for writes to reach disk, and a larger
			// page size and cache reduce I/O during the bulk load.
			problemsSol.CommandText = "PRAGMA synchronous = OFF";
			problemsSol.ExecuteNonQuery();

			problemsSol.CommandText = "PRAGMA page_size = 4096";
			problemsSol.ExecuteNonQuery();

			problemsSol.CommandText = "PRAGMA cache_size = 10000";
			problemsSol.ExecuteNonQuery();

			// SQLite fixes a database's text encoding when content is first created, so this runs
			// before any CREATE TABLE.
			problemsSol.CommandText = "PRAGMA encoding=\"UTF-8\"";
			problemsSol.ExecuteNonQuery();

			SqliteTransaction transaction;
			// One transaction wraps every CREATE and INSERT below, so rows are committed together
			// at the end rather than one by one.
			transaction = trans.BeginTransaction();

			SqliteCommand command = trans.CreateCommand();
			SqliteCommand T0Inserter = trans.CreateCommand();
			// Every field table gets its own reusable insert whose seven parameters are set by
			// position. Their order cid, fid, field, ind1, ind2, subfield, field_data must match
			// createFieldCommand.
			T0Inserter.CommandText = "INSERT INTO T0xx ( cid, fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			T0Inserter.Prepare();

			// Placeholder values create the parameter slots that createFieldCommand overwrites
			// before each insert.
			T0Inserter.Parameters.AddWithValue("@cid", 0);
			T0Inserter.Parameters.AddWithValue("@fid", 0);
			T0Inserter.Parameters.AddWithValue("@field", "");
			T0Inserter.Parameters.AddWithValue("@ind1", "");
			T0Inserter.Parameters.AddWithValue("@ind2", "");
			T0Inserter.Parameters.AddWithValue("@subfield", "");
			T0Inserter.Parameters.AddWithValue("@field_data", "");

			SqliteCommand T1Inserter = trans.CreateCommand();
			T1Inserter.CommandText = "INSERT INTO T1xx ( cid, fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			T1Inserter.Prepare();

			T1Inserter.Parameters.AddWithValue("@cid", 0);
			T1Inserter.Parameters.AddWithValue("@fid", 0);
			T1Inserter.Parameters.AddWithValue("@field", "");
			T1Inserter.Parameters.AddWithValue("@ind1", "");
			T1Inserter.Parameters.AddWithValue("@ind2", "");
			T1Inserter.Parameters.AddWithValue("@subfield", "");
			T1Inserter.Parameters.AddWithValue("@field_data", "");

			SqliteCommand T2Inserter = trans.CreateCommand();
			T2Inserter.CommandText = "INSERT INTO T2xx ( cid, fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			T2Inserter.Prepare();

			T2Inserter.Parameters.AddWithValue("@cid", 0);
			T2Inserter.Parameters.AddWithValue("@fid", 0);
			T2Inserter.Parameters.AddWithValue("@field", "");
			T2Inserter.Parameters.AddWithValue("@ind1", "");
			T2Inserter.Parameters.AddWithValue("@ind2", "");
			T2Inserter.Parameters.AddWithValue("@subfield", "");
			T2Inserter.Parameters.AddWithValue("@field_data", "");

			SqliteCommand T3Inserter = trans.CreateCommand();
			T3Inserter.CommandText = "INSERT INTO T3xx ( cid, fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			T3Inserter.Prepare();

			T3Inserter.Parameters.AddWithValue("@cid", 0);
			T3Inserter.Parameters.AddWithValue("@fid", 0);
			T3Inserter.Parameters.AddWithValue("@field", "");
			T3Inserter.Parameters.AddWithValue("@ind1", "");
			T3Inserter.Parameters.AddWithValue("@ind2", "");
			T3Inserter.Parameters.AddWithValue("@subfield", "");
			T3Inserter.Parameters.AddWithValue("@field_data", "");

			SqliteCommand T4Inserter = trans.CreateCommand();
			T4Inserter.CommandText = "INSERT INTO T4xx ( cid, fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			T4Inserter.Prepare();

			T4Inserter.Parameters.AddWithValue("@cid", 0);
			T4Inserter.Parameters.AddWithValue("@fid", 0);
			T4Inserter.Parameters.AddWithValue("@field", "");
			T4Inserter.Parameters.AddWithValue("@ind1", "");
			T4Inserter.Parameters.AddWithValue("@ind2", "");
			T4Inserter.Parameters.AddWithValue("@subfield", "");
			T4Inserter.Parameters.AddWithValue("@field_data", "");

			SqliteCommand T5Inserter = trans.CreateCommand();
			T5Inserter.CommandText = "INSERT INTO T5xx ( cid,fid,  field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			T5Inserter.Prepare();

			T5Inserter.Parameters.AddWithValue("@cid", 0);
			T5Inserter.Parameters.AddWithValue("@fid", 0);
			T5Inserter.Parameters.AddWithValue("@field", "");
			T5Inserter.Parameters.AddWithValue("@ind1", "");
			T5Inserter.Parameters.AddWithValue("@ind2", "");
			T5Inserter.Parameters.AddWithValue("@subfield", "");
			T5Inserter.Parameters.AddWithValue("@field_data", "");

			SqliteCommand T6Inserter = trans.CreateCommand();
			T6Inserter.CommandText = "INSERT INTO T6xx ( cid, fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			T6Inserter.Prepare();

			T6Inserter.Parameters.AddWithValue("@cid", 0);
			T6Inserter.Parameters.AddWithValue("@fid", 0);
			T6Inserter.Parameters.AddWithValue("@field", "");
			T6Inserter.Parameters.AddWithValue("@ind1", "");
			T6Inserter.Parameters.AddWithValue("@ind2", "");
			T6Inserter.Parameters.AddWithValue("@subfield", "");
			T6Inserter.Parameters.AddWithValue("@field_data", "");

			SqliteCommand T7Inserter = trans.CreateCommand();
			T7Inserter.CommandText = "INSERT INTO T7xx ( cid,fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			T7Inserter.Prepare();

			T7Inserter.Parameters.AddWithValue("@cid", 0);
			T7Inserter.Parameters.AddWithValue("@fid", 0);
			T7Inserter.Parameters.AddWithValue("@field", "");
			T7Inserter.Parameters.AddWithValue("@ind1", "");
			T7Inserter.Parameters.AddWithValue("@ind2", "");
			T7Inserter.Parameters.AddWithValue("@subfield", "");
			T7Inserter.Parameters.AddWithValue("@field_data", "");

			SqliteCommand T8Inserter = trans.CreateCommand();
			T8Inserter.CommandText = "INSERT INTO T8xx ( cid,fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			T8Inserter.Prepare();

			T8Inserter.Parameters.AddWithValue("@cid", 0);
			T8Inserter.Parameters.AddWithValue("@fid", 0);
			T8Inserter.Parameters.AddWithValue("@field", "");
			T8Inserter.Parameters.AddWithValue("@ind1", "");
			T8Inserter.Parameters.AddWithValue("@ind2", "");
			T8Inserter.Parameters.AddWithValue("@subfield", "");
			T8Inserter.Parameters.AddWithValue("@field_data", "");

			SqliteCommand T9Inserter = trans.CreateCommand();
			T9Inserter.CommandText = "INSERT INTO T9xx ( cid,fid, field, ind1, ind2, subfield, field_data ) VALUES (@cid, @fid, @field,@ind1, @ind2, @subfield, @field_data )";
			T9Inserter.Prepare();

			T9Inserter.Parameters.AddWithValue("@cid", 0);
			T9Inserter.Parameters.AddWithValue("@fid", 0);
			T9Inserter.Parameters.AddWithValue("@field", "");
			T9Inserter.Parameters.AddWithValue("@ind1", "");
			T9Inserter.Parameters.AddWithValue("@ind2", "");
			T9Inserter.Parameters.AddWithValue("@subfield", "");
			T9Inserter.Parameters.AddWithValue("@field_data", "");


			SqliteCommand MARC_DBInserter = trans.CreateCommand();
			// Three positional parameters, id, title and marc, filled by createControlCommand.
			MARC_DBInserter.CommandText = "INSERT INTO MARC_DB (id, title, marc) VALUES (@id, @title, @marc)";
			MARC_DBInserter.Prepare();

			MARC_DBInserter.Parameters.AddWithValue("@id", 0);
			MARC_DBInserter.Parameters.AddWithValue("@title", "");
			MARC_DBInserter.Parameters.AddWithValue("@marc", "");



			// The ten field tables share one layout; cid ties a row to its MARC_DB id and fid
			// gives the field's position within the record.
			command.CommandText = "CREATE TABLE MARC_DB ( id INTEGER PRIMARY KEY, title TEXT, marc TEXT)";
			command.ExecuteNonQuery();

			command.CommandText = "CREATE TABLE T0xx ( cid INTEGER, fid INTEGER, field TEXT, ind1 TEXT, ind2 TEXT, subfield TEXT, field_data TEXT)";
			command.ExecuteNonQuery();

			command.CommandText = "CREATE TABLE T1xx ( cid INTEGER, fid INTEGER, field TEXT, ind1 TEXT, ind2 TEXT, subfield TEXT, field_data TEXT)";
			command.ExecuteNonQuery();

			command.CommandText = "CREATE TABLE T2xx ( cid INTEGER, fid INTEGER, field TEXT, ind1 TEXT, ind2 TEXT, subfield TEXT, field_data TEXT)";
			command.ExecuteNonQuery();

			command.CommandText = "CREATE TABLE T3xx ( cid INTEGER, fid INTEGER, field TEXT, ind1 TEXT, ind2 TEXT, subfield TEXT, field_data TEXT)";
			command.ExecuteNonQuery();

			command.CommandText = "CREATE TABLE T4xx ( cid INTEGER, fid INTEGER, field TEXT, ind1 TEXT, ind2 TEXT, subfield TEXT, field_data TEXT)";
			command.ExecuteNonQuery();

			command.CommandText = "CREATE TABLE T5xx ( cid INTEGER, fid INTEGER, field TEXT, ind1 TEXT, ind2 TEXT, subfield TEXT, field_data TEXT)";
			command.ExecuteNonQuery();

			command.CommandText = "CREATE TABLE T6xx ( cid INTEGER, fid INTEGER, field TEXT, ind1 TEXT, ind2 TEXT, subfield TEXT, field_data TEXT)";
			command.ExecuteNonQuery();

			command.CommandText = "CREATE TABLE T7xx ( cid INTEGER, fid INTEGER, field TEXT, ind1 TEXT, ind2 TEXT, subfield TEXT, field_data TEXT)";
			command.ExecuteNonQuery();

			command.CommandText = "CREATE TABLE T8xx ( cid INTEGER, fid INTEGER, field TEXT, ind1 TEXT, ind2 TEXT, subfield TEXT, field_data TEXT)";
			command.ExecuteNonQuery();

			command.CommandText = "CREATE TABLE T9xx ( cid INTEGER, fid INTEGER, field TEXT, ind1 TEXT, ind2 TEXT, subfield TEXT, field_data TEXT)";
			command.ExecuteNonQuery();

			//Finished create tables here, now load the records into the database

			string srcsingleDoc = this.txtPreProcessSource.StringValue;

			helpers m = new helpers();
			string tempParse = m.GenerateTempFile();

			mengine60.mengine60 mLoader = new mengine60.mengine60();
			int iRecordCount = 0;
			int iDeletedCount = 0;
			int iCount = 0;
			int iFieldCount = 0;

			string strRecord = "";
			string[] strRecordData;
			string strRecordTemp = "";
			string strTitle = "";

			string strField = "";
			string strIndicator1 = "";
			string strIndicator2 = "";

			string strSubfield = "";
			string strFieldData = "";
			string strTableName = "";

			// Reassigned for each field line to the inserter of that line's table.
			SqliteCommand InsertCommand = T0Inserter;

			string strTitleTag = "";

			// Only the first three characters of the setting are used to match lines: the default
			// "245$a" matches lines starting with "=245".
			cxmlini.GetSettings(m.XMLPath(), "settings", "title_tag", "245$a", ref strTitleTag);


			lbStatus.StringValue = "Beginning initial MARC Processing...breaking records";
			m.DoEvents();

			// ReadMarc writes the mnemonic form of the source to tempParse and returns the record
			// count; deleted records are counted separately.
			iRecordCount = mLoader.ReadMarc(ref srcsingleDoc, ref tempParse, out iDeletedCount);

			lbStatus.StringValue = iRecordCount.ToString() + " records have been prepped...loading into the database.";
			m.DoEvents();
			//open error file here.

			error_log_file_path = m.GenerateTempFile();

			if (iRecordCount > 0)
			{
					
				//Do work on the generated temp file
				UTF8Encoding utf8 = new UTF8Encoding(false);
				StreamReader r = new StreamReader(tempParse, utf8, false);
				StreamWriter errorLog = new StreamWriter(this.error_log_file_path, false);
				string RecordID = "";

				// Peek returns -1 at the end of the stream, which ends the loop.
				while (r.Peek() > -1) 
				{
					strRecord = r.ReadLine();

					if (strRecord.Trim().Length > 0) 
					{
						// Lines use the form "=TAG" plus two characters, with data from index 6.
						// "=LDR  00714cam" stores "00714cam" as the leader row with fid 0.
						if (strRecord.ToLower().StartsWith("=ldr")) 
						{
							iFieldCount = 0;
							// Reset for each record; the 001 value is appended later and ends each
							// error-log line so a problem can be traced to its record.
							RecordID = "001 field (if present): ";
							iCount++;

							command = createFieldCommand(T0Inserter, "T0xx", iCount, iFieldCount, 
							                             "ldr", "", "", "",
							                             strRecord.Substring(6));

							command.ExecuteNonQuery();

							// Collects the record's mnemonic lines, each followed by "\n", for the
							// MARC_DB row written at the blank line.
							strRecordTemp += strRecord + "\n";
							continue;
						}

						// Fields after the leader are numbered from 1 within each record.
						iFieldCount++;

						if (strRecord.StartsWith("=001"))
						{
							try
							{
								RecordID += strRecord.Substring(6);
							}
							catch
							{ }
						}

						// The title is everything after the first "$" and its code letter. "=245
						// 10$aHamlet$cShakespeare" gives "Hamlet$cShakespeare". A line with no
						// usable "$" keeps the whole line as the title and is logged.
						if (strRecord.StartsWith("=" + strTitleTag.Substring(0,3)))
						{
							if (strRecord.IndexOf("$") > -1 && strRecord.IndexOf("$") + 2 < strRecord.Length)
								strTitle = strRecord.Substring(strRecord.IndexOf("$") + 2);
							else
							{
								strTitle = strRecord;
								errorLog.WriteLine("Title identified by title tag in unexpected data format | Index #: " 
								                   + iCount.ToString() + " | " + RecordID);
							}
						}


						string _field = string.Empty;
						// The tag is characters 1–3, taken only from lines longer than 4
						// characters.
						if (strRecord.Length > 4)
							_field = strRecord.Substring(1, 3);

						strIndicator1 = "";
						strIndicator2 = "";

						// Numeric tags below 10, 001 to 009, get no indicators. Other tags take
						// characters 6 and 7: "=245  10…" gives "1" and "0". A line of 8
						// characters or fewer keeps blank indicators and is logged.
						if (m.IsNumeric(_field, "") && Convert.ToInt32(_field) < 10)
						{
							strIndicator1 = "";
							strIndicator2 = "";
						}
						else
						{
							if (strRecord.Length > 8)
							{
								strIndicator1 = strRecord.Substring(6,1);
								strIndicator2 = strRecord.Substring(7,1);
							}
							else
							{
								errorLog.WriteLine("Field not long enough for indicators | Index #: " 
								                   + iCount.ToString() + " | "
								                   + RecordID);
							}
						}

						// Picks the table from the tag's first character; any character other than
						// 0–8, a letter for instance, goes to T9xx.
						switch(_field.Substring(0,1)) 
						{
						case "0":
							strTableName = "T0xx";
							InsertCommand = T0Inserter;
							break;

						case "1":
							strTableName = "T1xx";
							InsertCommand = T1Inserter;
							break;

						case "2":
							strTableName = "T2xx";
							InsertCommand = T2Inserter;
							break;

						case "3":
							strTableName = "T3xx";
							InsertCommand = T3Inserter;
							break;

						case "4":
							strTableName = "T4xx";
							InsertCommand = T4Inserter;
							break;

						case "5":
							strTableName = "T5xx";
							InsertCommand = T5Inserter;
							break;

						case "6":
							strTableName = "T6xx";
							InsertCommand = T6Inserter;
							break;

						case "7":
							strTableName = "T7xx";
							InsertCommand = T7Inserter;
							break;

						case "8":
							strTableName = "T8xx";
							InsertCommand = T8Inserter;
							break;

						default:
							strTableName = "T9xx";
							InsertCommand = T9Inserter;
							break;
						}

						// Splitting on "$" leaves the tag and indicators in element 0, which is
						// skipped. Each later element is a code letter followed by its data: "=245
						// 10$aHamlet$cShakespeare" yields rows ("a", "Hamlet") and ("c",
						// "Shakespeare").
						strRecordData = strRecord.Split("$".ToCharArray());

						if (strRecord.IndexOf("$") > -1)
						{
							for (int i = 1; i < strRecordData.Length; i++) 
							{
								// Two adjacent "$" produce an empty element, for example "$a$$b"
								// splits into "a", "" and "b". The empty one becomes "$$", which
								// stores code "$" with data "$" and is logged.
								if (strRecordData[i].Length < 1) {
									errorLog.WriteLine("Invalid Subfield data (" + strRecord + "). Stored as '$$' in table | Index #: "
									                   + iCount.ToString() + " | "
									                   + RecordID);
									//resetting to achieve continuity with previous versions of the SQL database
									strRecordData[i] = "$$";
								}

								command = createFieldCommand(InsertCommand, strTableName, iCount,iFieldCount, _field, strIndicator1, strIndicator2, 
								                             strRecordData[i].Substring(0,1),strRecordData[i].Substring(1));

								command.ExecuteNonQuery();
							}
						}
						else
						{
							// A line with no "$" is stored with an empty subfield code and its
							// data from index 6. A line shorter than 7 characters becomes "=EEE
							// Data Error", which stores "Data Error" in the table already chosen
							// from the original tag, and is logged.
							if (strRecord.Length < 7)
							{
								errorLog.WriteLine("Field information is incomplete (" + strRecord + ") Entered as Data Error in table | Index #: " 
								                   + iCount.ToString() + " | "
								                   + RecordID);

								strRecord = "=EEE  Data Error";
							}

							command = createFieldCommand(InsertCommand, strTableName, iCount,iFieldCount, 
							                             _field, strIndicator1, strIndicator2, 
							                             "", strRecord.Substring(6));
							command.ExecuteNonQuery();
						}

						strRecordTemp += strRecord + "\n";
					}
					else 
					{
						// A blank line ends the record. Nothing is written when nothing was
						// gathered, so consecutive blank lines add no empty rows.
						if (strRecordTemp.Trim().Length > 0) 
						{
							command = createControlCommand(MARC_DBInserter, "MARC_DB", iCount, strTitle, strRecordTemp);
							command.ExecuteNonQuery();

							// The status is refreshed for every record below 1000, every tenth
							// record below 10000 and every hundredth above 10000. This limits
							// label updates on large files.
							if (iCount < 1000)
							{
								lbStatus.StringValue = "Processing " + iCount.ToString() + " of " + iRecordCount.ToString() + " records.";
							}
							else if (iCount < 10000)
							{
								if (iCount % 10 == 0)
								{
									//refresh status
									lbStatus.StringValue = "Processing " + iCount.ToString() + " thru " + (iCount + 10).ToString() + "records  of " + iRecordCount.ToString() + " records.";
								}
							}
							else if (iCount > 10000)
							{
								if (iCount % 100 == 0)
								{
									lbStatus.StringValue = "Processing " + iCount.ToString() + " thru " + (iCount + 100).ToString() + "records  of " + iRecordCount.ToString() + " records.";
								}
							}

							m.DoEvents();
						}

						// Clears the gathered text so the next record starts empty.
						strRecordTemp = "";
					}
				}
				r.Close();
				errorLog.Close();
			}

			// Nothing written above is committed until here; then the build connection is closed
			// and disposed.
			transaction.Commit();
			trans.Close();
			trans.Dispose();

		}

		/// <summary>
		/// Puts index, title and MARC text into the three positional parameters of the MARC_DB
		/// inserter and returns the same command ready to execute; table is passed along but these
		/// lines do not read it.
		/// </summary>
		private SqliteCommand createControlCommand(SqliteCommand command, string table, int index, string title, string MARC)
		{
			command.Parameters[0].Value = index;
			command.Parameters[1].Value = title;
			command.Parameters[2].Value = MARC;
			return command;
		}

		/// <summary>
		/// Fills the first four positional parameters of the given command with index, field,
		/// subfield and data and returns it.
		/// </summary>
		private SqliteCommand createFieldCommand(SqliteCommand command, string table, int index, string field, string subfield, string field_data)
		{
			command.Parameters[0].Value = index;
			command.Parameters[1].Value = field;
			command.Parameters[2].Value = subfield;
			command.Parameters[3].Value = field_data;

			return command;
		}

		/// <summary>
		/// Fills all seven positional parameters in the order the T0xx–T9xx inserts declare them,
		/// then returns the same command. Because the command object is reused, each call
		/// overwrites the previous values.
		/// </summary>
		private SqliteCommand createFieldCommand(SqliteCommand command, string table, int index, int findex, string field, string ind1, string ind2, string subfield, string field_data)
		{
			command.Parameters[0].Value = index;
			command.Parameters[1].Value = findex;
			command.Parameters[2].Value = field;
			command.Parameters[3].Value = ind1;
			command.Parameters[4].Value = ind2;
			command.Parameters[5].Value = subfield;
			command.Parameters[6].Value = field_data;

			return command;
		}

		private void CmdCancel_Activated(object sender, EventArgs e)
		{
			// Closes the window; used by both the cancel and close buttons.
			Close();
		}

		/// <summary>
		/// Puts the chosen database path into the load field; the database is only opened when
		/// cmdLoadDatabase is pressed.
		/// </summary>
		private void CmdLoadDatabaseSource_Activated(object sender, EventArgs e)
		{
			helpers m = new helpers();
			string strTemp = "";
			cxmlini.GetSettings(m.XMLPath(), "settings", "open", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref strTemp);

			string strFilename = m.OpenDialog(this, 
									"Open File", 
									strTemp, 
        	                             new string[] {"db", "*.*"}, true);

			this.txtLoadDatabaseSource.StringValue = strFilename;
		}

		/// <summary>
		/// Asks for the path of the database to create, starting in the folder stored under the
		/// "save" setting.
		/// </summary>
		private void CmdSavePreProcessMARC_Activated(object sender, EventArgs e)
		{
			helpers m = new helpers();
			string strTemp = "";
			cxmlini.GetSettings(m.XMLPath(), "settings", "save", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref strTemp);
			String strFilename = m.SaveDialog(this.Window, 
			                                  "Save File", 
			                                  strTemp, 
			                                  new string[] {"db", "*.*"});
			this.txtPreProcessSave.StringValue = strFilename;
		}

		/// <summary>
		/// Asks for the MARC source file, starting in the folder stored under the "open" setting;
		/// CreateDatabase checks the chosen file with IsMARC.
		/// </summary>
		private void CmdOpenPreProcessMARC_Activated(object sender, EventArgs e)
		{
			helpers m = new helpers();
			string strTemp = "";
			cxmlini.GetSettings(m.XMLPath(), "settings", "open", System.Environment.GetFolderPath(System.Environment.SpecialFolder.CommonDocuments), ref strTemp);

			String strFilename = m.OpenDialog(this, 
			                                  "Open File", 
			                                  strTemp, 
			                                  new string[] {"mrk", "mrc", "*.*"}, true);

			this.txtPreProcessSource.StringValue = strFilename;
		}
	}
}
