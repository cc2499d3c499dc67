/*
 * Loads a line-based table description into ordered field and key definitions, then turns them
 * into SQL Server scripts, C# wrapper source, a codebase definition and fixed-width record buffer
 * access. The constructor fills Fields, Keys and RecordLength. Every generator and accessor
 * afterwards reads them, so the description file decides column order, field offsets and generated
 * index numbers alike. The sql*, csCode and codebaseCode methods only build and return strings.
 * The accessor methods read and write values in a byte buffer of RecordLength bytes laid out by
 * each field's Offset and FieldLen, using the conversion helpers at the end to turn objects and
 * text into each field type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Globalization;

namespace zennoTro.TableDef
{
  /// <summary>
  /// Datenbanktabellendefinition
  /// </summary>
  public class TableDefinition
  {
#region proerties

    /// <summary>
    /// Alias Tabellenname Klarname ohne Prefix.
    /// </summary>
    public string Alias
      { get; set; }

    /// <summary>
    /// Länge eines Datenbancksatzes
    /// </summary>
    public int RecordLength
      { get; private set; }

    /// <summary>
    /// Gibt an ob Keyfile generiert werden soll,  nur Rückwärtskompatibilität  
    /// </summary>
    public bool UseKeyTab
      { get; set; }

    /// <summary>
    /// Felddefinitionen
    /// </summary>
    public TableDefinition_Field_Dict Fields
      { get; private set; }

    /// <summary>
    /// Indexdefinitionen
    /// </summary>
    public TableDefinition_Key_Dict Keys
      { get; private set; }
#endregion

    /// <summary>
    /// _Ctrl
    /// </summary>
    /// <param name="bsDescription"></param>
    /// <returns></returns>
    private TableDefinition_Field AddField(string bsDescription)
    {
      // Offset is taken from the running RecordLength before it grows, so fields lie end to end in
      // file order. Fields of length 10 and 8 get offsets 0 and 10 and leave RecordLength at 18.
      var m = new TableDefinition_Field(bsDescription);
      Fields.Add(m.FieldName, m);
      m.Offset = RecordLength;
      RecordLength += m.FieldLen;
      return m;
    }

    /// <summary>
    /// _Ctrl
    /// </summary>
    /// <param name="bsDescription"></param>
    /// <returns></returns>
    private TableDefinition_Key AddKey(string bsDescription, bool bSqlAllways, bool bIsUnique)
    {
      // The key constructor receives Fields as parsed so far, so only fields whose FIELD lines
      // appear above the key line are present at that point.
      var m = new TableDefinition_Key(bsDescription, bIsUnique, Fields);
      Keys.Add(m.KeyName, m);
      return m;
    }


    /// <summary>
    /// Reads the description as UTF-8, one setting per line in the form NAME=value, with NAME
    /// matched without regard to case. Lines without '=' are skipped, lines starting with ';' are
    /// comments, and unknown names are ignored.
    /// </summary>
    public TableDefinition(string bsFileName)
    {
      Fields = new TableDefinition_Field_Dict();
      Keys = new TableDefinition_Key_Dict();
      RecordLength = 0;
      // xFld and xKey remember the most recently added field and key. PROMPT attaches to the last
      // field, and SQLKEYDEF, SQLKEYHINT and SQLONLY attach to the last key. These lines are
      // ignored while no field or key has been added yet.
      var xFld = null as string;
      var xKey = null as string;

      // Windows line ends are turned into \n before splitting, so no value keeps a trailing
      // carriage return.
      string[] audtTdef = File.ReadAllText(bsFileName, Encoding.UTF8).Replace("\r\n", "\n").Split('\n');

      foreach (var blin in audtTdef)
      {
        string[] champs = blin.Split('=');
        // This check runs before the comment test and also guarantees that blin is non-empty when
        // blin[0] is read.
        if (champs.Length < 2)
          continue;

        if (blin[0] == ';')
          continue;

        // Only the text before the first '=' is the name. champs[1] holds just the text up to a
        // second '=', if there is one.
        switch (champs[0].ToUpperInvariant())
        {
          case "ALIAS":
            // Trailing whitespace is trimmed from the alias, but leading whitespace is kept.
            Alias = champs[1].TrimEnd();
            break;
          case "USEKEYTAB":
            // Only the exact value 1, ignoring trailing whitespace, turns UseKeyTab on. Any other
            // value turns it off.
            UseKeyTab = champs[1].TrimEnd() == "1";
            break;
          case "FIELD":
            // Substring(6) skips the five letters of FIELD and the '=', so the whole remainder,
            // including any further '=', reaches AddField. The KEY, PKEY, SKEY, SQLKEY and
            // SQLKEYHINT cases use the same offset of keyword length plus one.
            xFld = AddField(blin.Substring(6).TrimEnd()).FieldName;
            break;
          case "PROMPT":
            if (!string.IsNullOrEmpty(xFld))
              Fields[xFld].FieldPrompt = champs[1];
            break;
          case "KEY":
            // KEY and SKEY both create a non-unique key and PKEY a unique one. The remainder of
            // the line is passed untrimmed.
            xKey = AddKey(blin.Substring(4), false, false).KeyName;
            break;
          case "PKEY":
            xKey = AddKey(blin.Substring(5), false, true).KeyName;
            break;
          case "SKEY":
            xKey = AddKey(blin.Substring(5), false, false).KeyName;
            break;
          case "SQLKEY":
            xKey = AddKey(blin.Substring(7), true, false).KeyName;
            break;
          case "SQLKEYDEF":
            if (!string.IsNullOrEmpty(xKey))
            {
              // If SqlKeyFields reads back empty after the assignment, the key's SQL hint is
              // cleared as well.
              Keys[xKey].SqlKeyFields = champs[1];  // addiert bestehende Indexfelder
              if (string.IsNullOrEmpty(Keys[xKey].SqlKeyFields)) // blockiert wenn leer
                Keys[xKey].SqlKeyHint = "";
            }
            break;
          case "SQLKEYHINT":
            if (!string.IsNullOrEmpty(xKey))
              Keys[xKey].SqlKeyHint = blin.Substring(11);
            break;
          case "SQLONLY":
            if (!string.IsNullOrEmpty(xKey))
              Keys[xKey].SqlOnly = champs[1].TrimEnd() == "1";
            break;
        }

      }
    }

#region sql code generator


    /// <summary>
    /// Builds one SQL Server script for the table in which each step checks sysobjects or
    /// syscolumns first, so the script can be run again on an existing database. Batches are
    /// separated by GO, which is understood by SQL Server client tools rather than by the server
    /// itself.
    /// </summary>
    public string sqlCode4Table()
    {
      var rval = new StringBuilder();

      // The physical table is named ut_ plus Alias. It is created only if no user table or view of
      // that name exists, with RecId as a nonclustered primary key.
      rval.AppendFormat("IF 0 = (SELECT count(*) from [sysobjects] where ([xtype] = 'U' or [xtype] = 'V') and [name] = 'ut_{0}')\r\nBEGIN\r\n" +
                        "CREATE TABLE [dbo].[ut_{0}]\r\n" +
                        "(\r\n" +
                        "  [RecId]  integer NOT NULL\r\n", Alias);

      // Columns follow the enumeration order of Fields, each taking its SQL type and default from
      // the field definition.
      foreach (var m in Fields)
        rval.AppendLine(" ,[" + m.Value.FieldName + "] " + m.Value.sqlFieldType + " DEFAULT " + m.Value.sqlFieldDefault);

      rval.AppendFormat("  CONSTRAINT [Pk_{0}]  PRIMARY KEY NONCLUSTERED ( [RecId] )\r\n)\r\nEND\r\nGO\r\n", Alias);

      // delete keyfile stuff from table and key triggers...
      rval.AppendLine("\r\n-- drop obsolete triggers and the triggered table with keyvalues");
      // These statements drop two triggers and a ut_<Alias>_Keys table; each drop runs only if its
      // object is present.
      rval.AppendFormat(  "IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'TR'   and [name] = 'tr_{0}_KeyDel')\r\n" +
                          "  DROP TRIGGER [dbo].[tr_{0}_KeyDel]\r\nGO\r\n" +
                          "IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'TR'   and [name] = 'tr_{0}_KeyUpd')\r\n" +
                          "  DROP TRIGGER [dbo].[tr_{0}_KeyUpd]\r\nGO\r\n" +
                          "IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'U' and [name] = 'ut_{0}_Keys')\r\n" +
                          "  DROP TABLE [dbo].[ut_{0}_Keys]\r\nGO\r\n", Alias);

      // add newly defined fields
      rval.AppendLine("\r\n-- add new fields");
      // Adds each field that is missing from an existing table. The added column is NOT NULL with
      // a default, so SQL Server fills existing rows with that default.
      foreach (var m in Fields)
        rval.AppendFormat("IF 0 = (select count(*) from syscolumns sc inner join sysobjects so on sc.[id] = so.[id] and so.[name] = 'ut_{0}' and sc.[name] = '{1}')\r\n" +
                          "BEGIN\r\n" +
                          "  ALTER TABLE [dbo].[ut_{0}] ADD [{1}] {2}\r\n" +
                          "END\r\nGO\r\n", Alias, m.Value.FieldName, m.Value.sqlFieldType + " NOT NULL DEFAULT " + m.Value.sqlFieldDefault);

      // modify field length
      rval.AppendLine("\r\n-- check lengths of text fields");
      // Only C, c and u fields are treated as text columns here. The two statements widen a column
      // when FieldLen exceeds its current length. One handles columns whose xtype is 175 and
      // alters them to char; the other handles xtype 167 and alters them to varchar. A column is
      // never shrunk.
      foreach (var m in Fields)
        if (m.Value.FieldType == "C" || m.Value.FieldType == "c" || m.Value.FieldType == "u")
        {
          rval.AppendFormat("IF ({2} > (select sc.length from syscolumns sc inner join sysobjects so on sc.[id] = so.[id] and so.[name] = 'ut_{0}' and sc.[name] = '{1}'))\r\n  AND (175 = (select sc.xtype from syscolumns sc inner join sysobjects so on sc.[id] = so.[id] and so.[name] = 'ut_{0}' and sc.[name] = '{1}'))\r\nBEGIN\r\n" +
                            "   ALTER TABLE [dbo].[ut_{0}] ALTER COLUMN [{1}] char({2})\r\nEND\r\nGO\r\n", Alias, m.Value.FieldName, m.Value.FieldLen);

          rval.AppendFormat("IF ({2} > (select length from syscolumns sc inner join sysobjects so on sc.[id] = so.[id] and so.[name] = 'ut_{0}' and sc.[name] = '{1}'))\r\n  AND (167 = (select sc.xtype from syscolumns sc inner join sysobjects so on sc.[id] = so.[id] and so.[name] = 'ut_{0}' and sc.[name] = '{1}'))\r\nBEGIN\r\n" +
                            "   ALTER TABLE [dbo].[ut_{0}] ALTER COLUMN [{1}] varchar({2})\r\nEND\r\nGO\r\n", Alias, m.Value.FieldName, m.Value.FieldLen);

        }

      // create view
      rval.AppendLine("\r\n-- create dedicated view");
      // The view named plainly Alias is dropped and recreated on every run, so its column list
      // follows the current fields with RecId first.
      rval.AppendFormat("IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'V' and [name] = '{0}')\r\n  DROP VIEW [dbo].[{0}]\r\nGO\r\n", Alias);

      rval.AppendFormat("CREATE VIEW [dbo].[{0}] AS\r\n  SELECT [RecId]\r\n", Alias);

      foreach (var m in Fields)
        rval.AppendFormat(" ,[{0}]\r\n", m.Value.FieldName);

      rval.AppendFormat("  FROM [dbo].[ut_{0}]\r\nGO\r\n", Alias);

      return rval.ToString();
    }

    /// <summary>
    /// Generates the per-table function and stored procedures, each dropped first if it exists and
    /// then recreated. They read ut_&lt;Alias&gt;, and up_Sel2 reads the view from sqlCode4Table,
    /// so that script has to have run before these procedures are executed.
    /// </summary>
    public string sqlCode4Functions()
    {
      var rval = new StringBuilder();


      rval.AppendLine("\r\n-- create function to get the next RecId");
      // The next RecId is the highest RecId plus one, or 1 on an empty table because of isnull.
      // Reading with READUNCOMMITTED lets concurrent callers get the same value; the primary key
      // then rejects the second insert, and the retry loop in up_Append handles that rejection.
      rval.AppendFormat("IF OBJECT_ID (N'itcfunc_NextRecId_{0}', N'FN') IS NOT NULL\r\n  DROP FUNCTION dbo.itcfunc_NextRecId_{0}\r\nGO\r\n" +
                        "CREATE FUNCTION dbo.itcfunc_NextRecId_{0}() RETURNS integer\r\nAS\r\nBEGIN\r\n" +
                        "  RETURN isnull((SELECT MAX(RecId) FROM [dbo].[ut_{0}] WITH (READUNCOMMITTED)),0) + 1\r\n" +
                        "END\r\nGO\r\n", Alias);


      // generate select with all fields
      rval.AppendLine("\r\n-- select with classic client");
      rval.AppendFormat("IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'up_Sel_{0}')\r\n  DROP PROCEDURE [dbo].[up_Sel_{0}]\r\nGO\r\n", Alias);
      rval.AppendFormat("CREATE PROCEDURE [dbo].[up_Sel_{0}]  @mRI integer\r\nAS\r\n  SELECT\r\n", Alias);
      // xPrefix starts as a space and becomes a comma after the first field, so commas appear only
      // between columns. The same pattern recurs in the procedures below.
      var xPrefix = " ";
      foreach (var m in Fields)
      {
        rval.AppendFormat("   {1}[{0}]\r\n", m.Value.FieldName, xPrefix);
        xPrefix = ",";
      }
      rval.AppendFormat("  FROM [dbo].[ut_{0}] WHERE RecId = @mRI\r\nGO\r\n", Alias);

      rval.AppendLine("\r\n-- select with modern clients");
      rval.AppendFormat("IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'up_Sel2_{0}')\r\n  DROP PROCEDURE [dbo].[up_Sel2_{0}]\r\nGO\r\n", Alias);
      // The second-style procedures take RecId as varchar(20), convert it with
      // dbo.itcfunc_integer, and select from the view instead of listing columns.
      rval.AppendFormat("CREATE PROCEDURE [dbo].[up_Sel2_{0}]  @Param_RecId varchar(20)\r\nAS\r\n  DECLARE @mRI integer = dbo.itcfunc_integer(@Param_RecId)\r\n  SELECT * FROM [dbo].[{0}] WHERE RecId = @mRI\r\nGO\r\n", Alias);


      // generate insert with all fields
      rval.AppendLine("\r\n-- insert with classic client");
      rval.AppendFormat("IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'up_Append_{0}')\r\n  DROP PROCEDURE [dbo].[up_Append_{0}]\r\nGO\r\n", Alias);
      rval.AppendFormat("CREATE PROCEDURE [dbo].[up_Append_{0}]\r\n", Alias);
      xPrefix = " ";
      foreach (var m in Fields)
      {
        rval.AppendFormat("  {1}{0}\r\n", m.Value.sqlParamDef, xPrefix);
        xPrefix = ",";
      }
      rval.AppendFormat("AS\r\n");
      // up_Append tries the insert up to 10 times. A failed attempt rolls back, sets @NeueId to 0
      // and counts down; a success forces the counter to 0 so the loop ends. It waits 50 ms after
      // each failed attempt except the last, so ten failures add about 450 ms of waiting and
      // return RecId 0.
      rval.AppendFormat("  DECLARE @NeueId integer\r\n" +
                        "  DECLARE @m_CountDown integer = 10\r\n" +
                        "  WHILE @m_CountDown > 0 BEGIN\r\n" +
                        "    BEGIN TRANSACTION\r\n" +
                        "    BEGIN TRY\r\n" +
                        "      SET @NeueId = dbo.itcfunc_NextRecId_{0}()\r\n" +
                        "      INSERT INTO [dbo].[ut_{0}] (RecId\r\n", Alias);
      foreach (var m in Fields)
        rval.AppendFormat("        ,[{0}]\r\n", m.Value.FieldName);
      // The value list follows the same field order as the column list, each entry taken from
      // sqlParamValue.
      rval.AppendFormat("          ) VALUES (@NeueId\r\n");
      foreach (var m in Fields)
        rval.AppendFormat("        ,{0}\r\n", m.Value.sqlParamValue);
      rval.AppendFormat("          )\r\n" +
                        "      COMMIT TRANSACTION\r\n" +
                        "    END TRY\r\n" +
                        "    BEGIN CATCH\r\n" +
                        "      ROLLBACK TRANSACTION\r\n" +
                        "      SET @NeueId = 0\r\n" +
                        "    END CATCH\r\n\r\n" +
                        "    IF @NeueId <> 0\r\n" +
                        "      SET @m_CountDown = 0\r\n" +
                        "    ELSE\r\n" +
                        "      SET @m_CountDown = @m_CountDown - 1\r\n\r\n" +
                        "    IF @m_CountDown > 0\r\n" +
                        "      WAITFOR DELAY '00:00:00.050'\r\n" +
                        "  END -- WHILE\r\n" +
                        "  SELECT @NeueId AS RecId\r\n" +
                        "GO\r\n");


      // generate insert without fields
      rval.AppendLine("\r\n-- insert with obsolete clients");
      rval.AppendFormat("IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'up_Add_{0}')\r\n  DROP PROCEDURE [dbo].[up_Add_{0}]\r\nGO\r\n", Alias);
      // up_Add inserts only RecId, so all other columns get their defaults. It tries once and
      // returns 0 if @@ERROR is set right after the insert.
      rval.AppendFormat("CREATE PROCEDURE [dbo].[up_Add_{0}]\r\nAS\r\n  DECLARE @NeueId integer = dbo.itcfunc_NextRecId_{0}()\r\n" +
                        "  INSERT INTO [dbo].[ut_{0}] (RecId) VALUES( @NeueId )\r\n" +
                        "  IF @@ERROR = 0\r\n" +
                        "    SELECT @NeueId AS RecId\r\n" +
                        "  ELSE\r\n" +
                        "    SELECT 0 AS RecId\r\n" +
                        "GO\r\n", Alias);

      // generate update all fields
      rval.AppendLine("\r\n-- update with classic client");
      rval.AppendFormat("IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'up_Upd_{0}')\r\n  DROP PROCEDURE [dbo].[up_Upd_{0}]\r\nGO\r\n", Alias);
      // @mRI comes first, so every field parameter line can start with a comma.
      rval.AppendFormat("CREATE PROCEDURE [dbo].[up_Upd_{0}] @mRI integer\r\n", Alias);
      foreach (var m in Fields)
        rval.AppendFormat("  ,{0}\r\n", m.Value.sqlParamDef);
      rval.AppendFormat("AS\r\n" +
                        "  UPDATE [dbo].[ut_{0}] SET\r\n", Alias);
      xPrefix = " ";
      foreach (var m in Fields)
      {
        rval.AppendFormat("   {2}[{0}] = {1}\r\n", m.Value.FieldName, m.Value.sqlParamValue, xPrefix);
        xPrefix = ",";
      }
      rval.AppendFormat("  WHERE RecId = @mRI\r\nGO\r\n");

      rval.AppendLine("\r\n-- update with modern clients");
      rval.AppendFormat("IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'up_Upd2_{0}')\r\n  DROP PROCEDURE [dbo].[up_Upd2_{0}]\r\nGO\r\n", Alias);
      // up_Upd2 uses the second set of parameter definitions and values. After updating, it runs
      // up_Sel2 so the caller gets the updated row back.
      rval.AppendFormat("CREATE PROCEDURE [dbo].[up_Upd2_{0}] @Param_RecId varchar(20)\r\n", Alias);
      foreach (var m in Fields)
        rval.AppendFormat("  ,{0}\r\n", m.Value.sqlParamDef2);
      rval.AppendFormat("AS\r\n" +
                        "  DECLARE @mRI integer = dbo.itcfunc_integer(@Param_RecId)\r\n" +
                        "  UPDATE [dbo].[ut_{0}] SET\r\n", Alias);
      xPrefix = " ";
      foreach (var m in Fields)
      {
        rval.AppendFormat("   {2}[{0}] = {1}\r\n", m.Value.FieldName, m.Value.sqlParamValue2, xPrefix);
        xPrefix = ",";
      }
      rval.AppendFormat("  WHERE RecId = @mRI\r\n\r\n" +
                        "  EXECUTE [dbo].[up_Sel2_{0}] @mRI\r\nGO\r\n", Alias);


      // generate delete all fields
      rval.AppendLine("\r\n-- delete");
      rval.AppendFormat("IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'up_Del_{0}')\r\n  DROP PROCEDURE [dbo].[up_Del_{0}]\r\nGO\r\n", Alias);
      // Deletes by RecId only; an unknown RecId simply affects no row.
      rval.AppendFormat("CREATE PROCEDURE [dbo].[up_Del_{0}] @mRI integer\r\nAS\r\n  DELETE FROM [dbo].[ut_{0}] WHERE RecId = @mRI\r\nGO\r\n", Alias);



      // generate _TrSel
      rval.AppendLine("\r\n-- text index");
      rval.AppendFormat("IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'up_TrSel_{0}')\r\n  DROP PROCEDURE [dbo].[up_TrSel_{0}]\r\nGO\r\n", Alias);
      // Builds a Data column by joining the trimmed text fields (C, c and u) with '+'. The
      // procedure returns one string per record with RecId above 0, in RecId order.
      rval.AppendFormat("CREATE PROCEDURE [dbo].[up_TrSel_{0}]\r\nAS\r\n  SELECT RecId,\r\n", Alias);
      xPrefix = " ";
      foreach (var m in Fields)
      {
        if (m.Value.FieldType == "C" || m.Value.FieldType == "c" || m.Value.FieldType == "u")
        {
          rval.AppendFormat("   {1}LTRIM(RTRIM([{0}]))\r\n", m.Value.FieldName, xPrefix);
          xPrefix = "+";
        }
      }
      rval.AppendFormat("  AS Data FROM [dbo].[ut_{0}] WHERE RecId > 0 ORDER BY RecId\r\nGO\r\n", Alias);

      // generate _Reorg
      rval.AppendLine("\r\n-- reindex");
      rval.AppendFormat("IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'up_Reorg_{0}')\r\n  DROP PROCEDURE [dbo].[up_Reorg_{0}]\r\nGO\r\n", Alias);
      // When @bRecId is 1, up_Reorg renumbers rows in RecId order to 1, 2, 3 and so on through an
      // updatable cursor. For example, RecIds 3, 7 and 9 become 1, 2 and 3, and a row already at
      // its position is left untouched. When @bDbcc is 1 it rebuilds the table's indexes with DBCC
      // DBREINDEX. The two flags work independently.
      rval.AppendFormat("CREATE PROCEDURE [dbo].[up_Reorg_{0}] @bDbcc integer,@bRecId integer\r\nAS\r\n" +
                        "  IF (@bRecId = 1)\r\n" +
                        "  BEGIN\r\n" +
                        "    DECLARE  C        CURSOR FOR SELECT RecId FROM [dbo].[ut_{0}] ORDER BY RecId\r\n" +
                        "    DECLARE  @CurrId  integer\r\n" +
                        "    DECLARE  @NextId  integer\r\n" +
                        "    --BEGIN TRANSACTION\r\n" +
                        "    OPEN C\r\n" +
                        "    SET @NextId = 1\r\n" +
                        "    FETCH NEXT FROM C INTO @CurrId\r\n" +
                        "    WHILE (@@FETCH_STATUS = 0)\r\n" +
                        "    BEGIN\r\n" +
                        "      IF @CurrId <> @NextId\r\n" +
                        "      UPDATE [dbo].[ut_{0}] SET RecId=@NextId WHERE CURRENT OF C\r\n" +
                        "      SET @NextId = @NextId + 1\r\n" +
                        "      FETCH NEXT FROM C INTO @CurrId\r\n" +
                        "    END\r\n" +
                        "    CLOSE C\r\n" +
                        "    --COMMIT TRANSACTION\r\n" +
                        "    DEALLOCATE C\r\n" +
                        "  END\r\n\r\n" +
                        "  IF (@bDbcc = 1)\r\n" +
                        "  BEGIN\r\n" +
                        "    DBCC DBREINDEX ( [ut_{0}] )\r\n" +
                        "  END\r\n" +
                        "GO\r\n", Alias);

      return rval.ToString();
    }

    public string sqlCode4Keys()
    {
      var rval = new StringBuilder();

      // Each key renders its own SQL, receiving this definition and true for its bLive argument.
      foreach (var m in Keys)
        rval.AppendLine(m.Value.sqlCode4Key(this, true /* bLive */));

      return rval.ToString();
    }

    public string sqlCode4KeyFunctions()
    {
      var rval = new StringBuilder();

      // Gives all key functions in key order, after whatever sqlCode4Keys produced if both are
      // used.
      foreach (var m in Keys)
        rval.AppendLine(m.Value.sqlCode4Functions(this));

      return rval.ToString();
    }

    public string sqlCodeCopyright()
    {
      var rval = new StringBuilder();
      // Returns a fixed header of SQL comment lines. csCode wraps the same text in a C# block
      // comment.
      rval.Append("-- This file is part of the Example Vendor software and is subject to copyright protection.\r\n" +
                  "-- (C) 2022..2026, All rights reserved by Example Vendor\r\n" +
                  "-- Visit also https://www.vendor.example.\r\n--\r\n");
      return rval.ToString();
    }
    /// <summary>
    /// Alles in einer Datei.
    /// </summary>
    /// <returns></returns>
    public string sqlCodeAll()
    {
      // Unlike calling sqlCode4Keys and then sqlCode4KeyFunctions, this emits each key's SQL
      // directly followed by that same key's functions.
      var rval = new StringBuilder();

      rval.AppendLine(sqlCodeCopyright());

      rval.AppendLine(sqlCode4Table());

      rval.AppendLine(sqlCode4Functions());

      // generate keys and key drivers
      foreach (var m in Keys)
      {
        rval.AppendLine(m.Value.sqlCode4Key(this, true /* bLive */));
        rval.AppendLine(m.Value.sqlCode4Functions(this));
      }
      return rval.ToString();
    }

    /// <summary>
    /// Tooling für die Erzeugung von CSV ausgaben - debug hilft
    /// </summary>
    /// <returns></returns>
    public string sqlCodeCsvSampleProc()
    {
      var rval = new StringBuilder();

      // The generated procedure takes only varchar parameters: @P_RecId of length 10, and one
      // optional @P_<field> per field sized to FieldLen and defaulting to null.
      rval.AppendFormat("IF 0 < (SELECT count(*) from [sysobjects] where [xtype] = 'P'   and [name] = 'itcproc_{0}')\r\n  DROP PROCEDURE [dbo].[itcproc_{0}]\r\nGO\r\n" +
                        "CREATE PROCEDURE [dbo].[itcproc_{0}]\r\n", Alias);

      rval.AppendLine("  @P_RecId varchar(10)");
      foreach (var p in Fields)
        rval.AppendFormat(" ,@P_{0} varchar({1}) = null\r\n", p.Value.FieldName, p.Value.FieldLen);

      rval.AppendLine("AS\r\n" +
                      "  DECLARE @PV_RecId integer = dbo.itcfunc_integer(@P_RecId)");
      foreach (var p in Fields)
      {
        string func = null;
        // come the union types
        switch (p.Value.FieldType) 
        {
          case "L":
            func = "dbo.itcfunc_integer";
            break;
          case "N":
            func = p.Value.FieldDec != 0 ? "dbo.itcfunc_float" : "dbo.itcfunc_integer";
            break;
          case "D":
            func = "dbo.itcfunc_datetime";
            break;
        }

        if (func != null)
          rval.AppendFormat("  DECLARE @PV_{0} {1} = {2}(@P_{0})\r\n", p.Value.FieldName, p.Value.sqlFieldType, func);
      }

      rval.AppendLine("\r\n  -- Feldvariablen");
      foreach (var p in Fields)
        rval.AppendFormat("  DECLARE @m_{0} {1}\r\n", p.Value.FieldName, p.Value.sqlFieldType);

      // The generated body copies each column of the row into an @m_ variable and writes the same
      // variables back, so the update leaves the row's values as they were.
      rval.AppendLine("\r\n  -- bisherige Werte in Feldvariablen speichern\r\n" +
                      "  SELECT");
      var xPrefix = " ";
      foreach (var p in Fields)
      {
        rval.AppendFormat("    {1}@m_{0} = {0}\r\n", p.Value.FieldName, xPrefix);
        xPrefix = ",";
      }
      rval.AppendFormat("   FROM ut_{0} WHERE RecId = @pv_RecId\r\n", Alias);

      rval.AppendLine("\r\n  -- neue Werte zurückschreiben\r\n" +
                      "  UPDATE ut_" + Alias + " SET");
      xPrefix = " ";
      foreach (var p in Fields)
      {
        rval.AppendFormat("    {1}{0} = @m_{0}\r\n", p.Value.FieldName, xPrefix);
        xPrefix = ",";
      }
      rval.AppendFormat("    WHERE RecId = @pv_RecId\r\n" +
                        "GO\r\n");

      return rval.ToString();
    }

#endregion

#region c# code generator

    /// <summary>
    /// Generates C# source for this table: a ClassicDatabase factory method, a COM-visible dual
    /// interface, a class that forwards calls to an IsaRecord, and a CSV helper class. Templates
    /// are filled with string.Replace rather than AppendFormat because they contain literal braces
    /// such as { get; set; }, which a format string would reject.
    /// </summary>
    public string csCode()
    {
      var rval = new StringBuilder();
      rval.AppendFormat("/*\r\n{0}*/\r\n\r\n", sqlCodeCopyright());

      rval.AppendLine("using craftsMgt;");
      rval.AppendLine("using craftsMgt.CsvObjects;");
      rval.AppendLine("using saRecordLib;");
      rval.AppendLine("using System.Runtime.InteropServices;");
      rval.AppendLine();
      rval.AppendLine("namespace craftsMgt.Database\r\n{");

      var csCodeDatabaseRecordFunction =
        "	public partial class ClassicDatabase\r\n" +
        "	{\r\n" +
        "		public C{0} {0}()\r\n" +
        "		{\r\n" +
        "			IsaRecord rec = CreateRecord(MapAlias(\"{0}\"));\r\n" +
        "			return rec != null ? new C{0}(rec) : null;\r\n" +
        "		}\r\n" +
        "	}\r\n\r\n";

      // The generated factory maps the alias, creates the record, and returns null when no record
      // comes back.
      rval.Append(csCodeDatabaseRecordFunction.Replace("{0}", Alias));

      var csCodeObjectsInterface =
          "	[ComVisible(true)]\r\n" +
          "	[GuidAttribute(\"{1}\")]\r\n" +
          "	[InterfaceTypeAttribute(ComInterfaceType.InterfaceIsDual)]\r\n" +
          "	public interface I{0} : IsaRecord\r\n" +
          "	{\r\n";

      // The interface GUID depends only on Alias, so regenerating the same table keeps the same
      // COM identity.
      rval.Append(csCodeObjectsInterface.Replace("{0}", Alias).Replace("{1}", GuidToIntercafe()));

      // Fields are numbered from 1 in enumeration order. For field n the DispIds are 1000+2n for
      // m_, 1001+2n for x_ and 2000+2n for o_: field 1 gets 1002, 1003 and 2002, and field 2 gets
      // 1004, 1005 and 2004. The three series stay apart for up to 500 fields, and 10001 and 10002
      // go to CreateNewInstance and Init.
      int nFieldCount = 1;
      foreach (var m in Fields)
      {
        var s = "\t\t/// <summary>\r\n\t\t/// {0} SQL: {1}\r\n\t\t/// </summary>\r\n";
        // The summary line shows the field's ToString text followed by its SQL type.
        s = s.Replace("{0}", m.Value.ToString());
        s = s.Replace("{1}", m.Value.sqlFieldType);
        rval.Append(s);

        s = "\t\t[DispId({2})] {0} m_{1} { get; set; }\r\n" +
            "\t\t[DispId({3})] {0} x_{1} { get; set; }\r\n" +
            "\t\t[DispId({4})] object o_{1} { set; }\r\n";
        s = s.Replace("{0}", m.Value.csFieldType);
        s = s.Replace("{1}", m.Value.FieldName);
        s = s.Replace("{2}", ((nFieldCount * 2) + 1000).ToString());
        s = s.Replace("{3}", ((nFieldCount * 2) + 1001).ToString());
        s = s.Replace("{4}", ((nFieldCount * 2) + 2000).ToString());
        rval.Append(s);

        nFieldCount++;
      }

      rval.AppendLine();

      rval.AppendLine(("\t\t[DispId(10001)] I{0} CreateNewInstance();").Replace("{0}", Alias));
      rval.AppendLine(("\t\t[DispId(10002)] void Init();"));

      rval.AppendLine("	}\r\n");

      var csCodePartialObject =
        "	public partial class C{0} : I{0}\r\n" +
        "	{\r\n" +
        "		protected IsaRecord m_rec;\r\n" +
        "		public C{0}(IsaRecord rec) { m_rec = rec; }\r\n\r\n";
      rval.Append(csCodePartialObject.Replace("{0}", Alias));

      // These protected helpers pass the 1-based field number straight to the wrapped record, and
      // the typed properties generated further down call them.
      rval.AppendLine("		protected object _GetI(int nFieldIndex) { return m_rec.GetI(nFieldIndex); }");
      rval.AppendLine("		protected object _xGetI(int nFieldIndex) { return m_rec.xGetI(nFieldIndex); }");
      rval.AppendLine("		protected void _SetI(int nFieldIndex, object pValue) { m_rec.SetI(nFieldIndex, ref pValue); }");
      rval.AppendLine("		protected void _xSetI(int nFieldIndex, object pValue) { m_rec.xSetI(nFieldIndex, ref pValue); }");
      rval.AppendLine();

      rval.AppendLine("		#region IsaRecord");
      rval.AppendLine("		public int FieldCount { get { return m_rec.FieldCount; } }");
      rval.AppendLine("		public int KeyCount { get { return m_rec.KeyCount; } }");
      rval.AppendLine("		public int CurrentKey { get { return m_rec.CurrentKey; } set { m_rec.CurrentKey = value; } }");
      rval.AppendLine("		public int Recno { get { return m_rec.Recno; } }");
      rval.AppendLine("		public int BufferAddr { get { return m_rec.BufferAddr; } }");
      rval.AppendLine("		public int DbHandle { get { return m_rec.DbHandle; } }");
      rval.AppendLine("		public int FieldIndex(string bsName) { return m_rec.FieldIndex(bsName); }");
      rval.AppendLine("		public string FieldName(int nIndex) { return m_rec.FieldName(nIndex); }");
      rval.AppendLine("		public int FieldType(int nIndex) { return m_rec.FieldType(nIndex); }");
      rval.AppendLine("		public int FieldLen(int nIndex) { return m_rec.FieldLen(nIndex); }");
      rval.AppendLine("		public int FieldDec(int nIndex) { return m_rec.FieldDec(nIndex); }");
      rval.AppendLine("		public object Get(string bsName)  { return m_rec.Get(bsName); }");
      rval.AppendLine("		public void Set(string bsName, ref object pValue) { m_rec.Set(bsName, ref pValue); }");
      rval.AppendLine("		public object xGet(string bsName) { return m_rec.xGet(bsName); }");
      rval.AppendLine("		public void xSet(string bsName, ref object pValue) { m_rec.xSet(bsName, ref pValue); }");
      rval.AppendLine("		public void GoTop() { m_rec.GoTop(); }");
      rval.AppendLine("		public void GoBottom() { m_rec.GoBottom(); }");
      rval.AppendLine("		public void GoNext() { m_rec.GoNext(); }");
      rval.AppendLine("		public void GoPrev() { m_rec.GoPrev(); }");
      rval.AppendLine("		public void Refresh() { m_rec.Refresh(); }");
      rval.AppendLine("		public void Update() { m_rec.Update(); }");
      rval.AppendLine("		public void Insert() { m_rec.Insert(); }");
      rval.AppendLine("		public void Delete() { m_rec.Delete(); }");
      rval.AppendLine("		public bool FindFirst(string bsSearch, int nLen) { return m_rec.FindFirst(bsSearch, nLen); }");
      rval.AppendLine("		public bool FindLast(string bsSearch, int nLen) { return m_rec.FindLast(bsSearch, nLen); }");
      rval.AppendLine("		public bool SeekTo(int lRecno) { return m_rec.SeekTo(lRecno); }");
      rval.AppendLine("		public bool FindAndSave(string bsSearch, int nLen) { return m_rec.FindAndSave(bsSearch, nLen); }");
      rval.AppendLine("		public object GetI(int nFieldIndex) { return m_rec.GetI(nFieldIndex); }");
      rval.AppendLine("		public void SetI(int nFieldIndex, ref object pValue) { m_rec.SetI(nFieldIndex, ref pValue); }");
      rval.AppendLine("		public object xGetI(int nFieldIndex) { return m_rec.xGetI(nFieldIndex); }");
      rval.AppendLine("		public void xSetI(int nFieldIndex, ref object pValue) { m_rec.xSetI(nFieldIndex, ref pValue); }");
      // The generated TableName setter does nothing, so only the wrapped record's name is ever
      // visible.
      rval.AppendLine("		public string TableName { get { return m_rec.TableName; } set { /*ignore*/ } }");
      rval.AppendLine("		public bool CopyBufferFrom(object pSourceRecord) { return m_rec.CopyBufferFrom(pSourceRecord); }");
      // CreateRecord returns a new wrapper through CreateNewInstance rather than a bare record, so
      // callers keep the typed interface.
      rval.AppendLine("		public IsaRecord CreateRecord() { return CreateNewInstance(); }");
      rval.AppendLine("		public string GenExportHeader(int lTrenner) { return m_rec.GenExportHeader(lTrenner); }");
      rval.AppendLine("		public string GenExportLine(int lTrenner, bool bHochkomma) { return m_rec.GenExportLine(lTrenner, bHochkomma); }");
      rval.AppendLine("		public bool ScanImportLine(string bsLine, string bsFields, int lTrenner, bool bHochkomma) { return m_rec.ScanImportLine(bsLine, bsFields, lTrenner, bHochkomma); }");
      rval.AppendLine("		public IsaRecord innerRecord { get { return m_rec; } }");
      rval.AppendLine("		public string GetKeyExpression(int nIndex) { return m_rec.GetKeyExpression(nIndex); }");
      rval.AppendLine("		#endregion\r\n");

      rval.AppendLine("		#region I{0} Datenfelder".Replace("{0}", Alias));
      // The counter restarts at 1, so each property uses the same field number as the DispIds
      // generated above.
      nFieldCount = 1;
      foreach (var m in Fields)
      {
        rval.AppendLine();
        var s =
          "		public {0} m_{1} { get { return ({0})_GetI({2}); } set { _SetI({2}, value); } }\r\n" +
          "		public object o_{1} { set { _SetI({2}, value); } }";

        s = s.Replace("{0}", m.Value.csFieldType);
        s = s.Replace("{1}", m.Value.FieldName);
        s = s.Replace("{2}", nFieldCount.ToString());
        rval.AppendLine(s);

        s = "		public {0} x_{1} { get { return ({0})_xGetI({2}); } set { _xSetI({2}, value); } }";
        s = s.Replace("{0}", m.Value.csFieldType);
        s = s.Replace("{1}", m.Value.FieldName);
        s = s.Replace("{2}", nFieldCount.ToString());
        rval.AppendLine(s);
        nFieldCount++;
      }
      rval.AppendLine("		#endregion\r\n");

      rval.AppendLine("		#region I{0} Funktionen".Replace("{0}", Alias));
      rval.AppendLine(("		public I{0} CreateNewInstance() { return new C{0}(m_rec.CreateRecord()); }"
        ).Replace("{0}", Alias));
      // The generated Init sets every field from 1 to FieldCount to an empty string through _SetI.
      rval.AppendLine(("		public void Init() { int nCount = FieldCount;  for (int i = 1; i <= nCount; i++) _SetI(i, \"\"); }"));
      rval.AppendLine("		#endregion\r\n");

      rval.Append("	}\r\n\r\n");

      // The CSV column list is RecId followed by each field name, separated by ';'. For example,
      // fields Name and City give RecId;Name;City. RecId is column 0, so the field properties
      // below are numbered from 1.
      string nCsvFields = "RecId";
      foreach (var m in Fields)
        nCsvFields += ";" + m.Value.FieldName;

      var csCodePartialCsvHelper =
        "	public partial class C{0}_Csv : SqlCsvResult\r\n" +
        "	{\r\n" +
        "		public C{0}_Csv() : base() { Attach(\"{1}\"); }\r\n" +
        "		public int RecId { get { return craftsMgtTools.StringToInt(getFieldValue(0)); } set { setFieldValue(0, value.ToString()); } }\r\n";
      rval.Append(csCodePartialCsvHelper.Replace("{0}", Alias).Replace("{1}", nCsvFields));

      nFieldCount = 1;
      foreach (var m in Fields)
      {
        // Each typed CSV property decodes the column text with csvDecodeProc and encodes it with
        // csvEncodeProc. csvEncodeExtraParamter is inserted right after value inside the encode
        // call's parentheses, and core_ exposes the raw text.
        var s =
          "		public {0} m_{1} { get { return {4}(getFieldValue({2})); } set { setFieldValue({2}, {5}(value{6})); } }\r\n" +
          "		public string core_{1} { get { return getFieldValue({2}); } set { setFieldValue({2}, value); } }\r\n";
        s = s.Replace("{0}", m.Value.csFieldType);
        s = s.Replace("{1}", m.Value.FieldName);
        s = s.Replace("{2}", nFieldCount.ToString());
        s = s.Replace("{4}", m.Value.csvDecodeProc);
        s = s.Replace("{5}", m.Value.csvEncodeProc);
        s = s.Replace("{6}", m.Value.csvEncodeExtraParamter);
        rval.AppendLine(s);
        nFieldCount++;
      }

      rval.Append("	}\r\n}\r\n");
      return rval.ToString();
    }

#endregion

#region vzlib codebase definition

    /// <summary>
    /// Writes an INI-style definition with [Properties], [Fields] and [Keys] sections.
    /// </summary>
    public string codebaseCode()
    {
      var rval = new StringBuilder();
      rval.AppendLine("[Properties]");
      rval.AppendLine("Alias=" + Alias);
      rval.AppendLine();

      rval.AppendLine("[Fields]");
      foreach (var m in Fields)
      {
        // A field used by any key gets foxFieldTypeIndexed instead of foxFieldType. The check
        // scans every key for each field.
        if (IsFieldIndexed(m.Value.FieldName))
          rval.AppendLine(m.Key + "=" + m.Value.foxFieldTypeIndexed);
        else
          rval.AppendLine(m.Key + "=" + m.Value.foxFieldType);
      }
      rval.AppendLine();
      
      rval.AppendLine("[Keys]");
      foreach (var m in Keys)
      {
        // The index expression is UPPER of the fields' foxIndexToken values joined by '+'. Tokens
        // A and B give UPPER(A+B), and a key without fields gives UPPER().
        string sqlKeyExtention = "UPPER(";
        foreach (var k in m.Value.KeyFields)
          sqlKeyExtention += k.foxIndexToken + "+";
        sqlKeyExtention = sqlKeyExtention.TrimEnd('+') + ")";

        // Every key excludes deleted records. A KeyFilter that is not blank is added with .AND.
        // after its markers are rewritten: \- becomes .NOT., \& becomes .AND., \| becomes .OR.,
        // and \+ is dropped. The filter \-Inactive \& Typ='A' ends as
        // (.NOT.DELETED()).AND.(.NOT.Inactive.AND.Typ='A').
        string sqlWhere = ".NOT.DELETED()";
        string keyFilterOrig = m.Value.KeyFilter;
        if (!string.IsNullOrEmpty(keyFilterOrig) && !string.IsNullOrEmpty(keyFilterOrig.TrimEnd()))
        {
          keyFilterOrig = keyFilterOrig.Replace("\\-", ".NOT.");
          keyFilterOrig = keyFilterOrig.Replace("\\+", "");
          keyFilterOrig = keyFilterOrig.Replace("\\&", ".AND.");
          keyFilterOrig = keyFilterOrig.Replace("\\|", ".OR.");
          sqlWhere = "(" + sqlWhere + ").AND.(" + keyFilterOrig + ")";
        }
        // Spaces are removed from the whole expression, including any inside quoted values.
        sqlWhere = sqlWhere.Replace(" ", "");
        rval.AppendLine(m.Key + "=" + sqlKeyExtention + ";" + sqlWhere + ";");
      }
      rval.AppendLine();

      return rval.ToString();
    }

#endregion

#region tooling

    /// <summary>
    /// Builds the GUID from a fixed prefix, the alias checksum left-padded to eight digits, and a
    /// trailing 0. This fills the 12-character last group as long as the checksum has at most eight
    /// digits.
    /// </summary>
    string GuidToIntercafe()
    {
      int nCheckSum = CalculateCheckSumm(Alias);
      return "7435426D-10C0-4B3A-9CA3-BF7" + nCheckSum.ToString().PadLeft(8, '0') + "0";
    }

    /// <summary>
    /// Starts at 174 and adds each character code times a weight of 1, 4, 7 and so on. For AB: 174
    /// + 65*1 + 66*4 = 503, which appears as 00000503 in the GUID. Case changes the result, and a
    /// sum past int.MaxValue wraps in the default unchecked context.
    /// </summary>
    int CalculateCheckSumm(string bsFrom)
    {
      int ret = 174;
      int nCount = 1;

      foreach (char c in bsFrom)
      {
        ret += c * nCount;
        nCount += 3;
      }
      return ret;
    }

    /// <summary>
    /// Compares names with exact, case-sensitive string equality across the fields of all keys,
    /// stopping at the first match.
    /// </summary>
    public bool IsFieldIndexed(string bsFieldName)
    {
      foreach (var m in Keys)
        foreach (var f in m.Value.KeyFields)
          if (f.FieldName == bsFieldName)
            return true;
      return false;
    }

#endregion

#region datafield accessor

    /// <summary>
    /// Code page 1252 is single-byte, so each character takes exactly one byte and FieldLen
    /// characters fill FieldLen bytes at Offset.
    /// </summary>
    Encoding GetEncoding()
      { return Encoding.GetEncoding(1252); }

    /// <summary>
    /// Einen Datenpuffer
    /// </summary>
    /// <returns></returns>
    public byte[] CreateDataBuffer()
      { return new byte[RecordLength]; }

    /// <summary>
    /// Ein Feldwert als object
    /// </summary>
    /// <param name="bsName"></param>
    /// <param name="buffer"></param>
    /// <returns></returns>
    public object GetFieldByName(string bsName , byte[] buffer)
    {
      // An unknown name returns null instead of throwing.
      if (!Fields.ContainsKey(bsName))
        return null;

      return GetFieldValue(Fields[bsName], buffer);
    }

    /// <summary>
    /// Ein Feldwert als object
    /// </summary>
    /// <param name="nIndex"></param>
    /// <param name="buffer"></param>
    /// <returns></returns>
    public object GetFieldByIndex(int nIndex , byte[] buffer)
    {
      if (nIndex < 0 || nIndex >= Fields.Count)
        return null;

      // Index 0 is the first field in the enumeration order of Fields, unlike the 1-based numbers
      // in the generated code. ElementAt walks the sequence on each call.
      return GetFieldValue(Fields.ElementAt(nIndex).Value, buffer);
    }

    private string GetFieldValueRaw(TableDefinition_Field fld, byte[] buffer)
    {
      // Decodes the field's bytes untrimmed. A buffer shorter than Offset plus FieldLen makes
      // GetString throw ArgumentOutOfRangeException.
      return GetEncoding().GetString(buffer, fld.Offset, fld.FieldLen);
    }

    /// <summary>
    /// Holt den Feldwert entsprechend des Feld Typs
    /// </summary>
    /// <param name="fld"></param>
    /// <param name="buffer"></param>
    /// <returns></returns>
    private object GetFieldValue(TableDefinition_Field fld, byte[] buffer)
    {
      var x = GetFieldValueRaw(fld, buffer);
      // Only the first character of FieldType chooses the conversion, and it is case-sensitive. c
      // and u fall to the default branch and come back with trailing spaces trimmed.
      switch (fld.FieldType[0])
      {
        case 'L':
          return StringToBool(x);
        case 'D':
          return StringToDate(x.TrimEnd());
        case 'N':
          // Whole numbers up to 8 characters wide come back as int, and anything wider or with
          // decimals comes back as double. For example, width 6 with no decimals gives int, while
          // width 10 or 2 decimals gives double. Text that does not parse, such as the * overflow
          // marker, yields 0.
          if (fld.FieldLen <= 8 && fld.FieldDec == 0)
            return StringToInt(x);
          else
            return StringToDouble(x);
        default:
          return x.TrimEnd();
      }
    }

    /// <summary>
    /// Feldwert setzen
    /// </summary>
    /// <param name="bsName"></param>
    /// <param name="buffer"></param>
    /// <param name="oValue"></param>
    /// <returns></returns>
    public bool SetFieldByName(string bsName, byte[] buffer, object oValue)
    {
      if (!Fields.ContainsKey(bsName))
        return false;

      // An unknown name returns false and leaves the buffer unchanged.
      return SetFieldValue(Fields[bsName], buffer, oValue);
    }

    /// <summary>
    /// Feldwert setzen
    /// </summary>
    /// <param name="nIndex"></param>
    /// <param name="buffer"></param>
    /// <param name="oValue"></param>
    /// <returns></returns>
    public bool SetFieldByIndex(int nIndex, byte[] buffer, object oValue)
    {
      // Uses the same 0-based enumeration order as GetFieldByIndex, and returns false when the
      // index is out of range.
      if (nIndex < 0 || nIndex >= Fields.Count)
        return false;

      return SetFieldValue(Fields.ElementAt(nIndex).Value, buffer, oValue);
    }

    /// <summary>
    /// Feldwert 
    /// </summary>
    /// <param name="fld"></param>
    /// <param name="buffer"></param>
    /// <param name="oValue"></param>
    /// <returns></returns>
    private bool SetFieldValue(TableDefinition_Field fld, byte[] buffer, object oValue)
    {
      // Each branch yields text that is then cut or space-padded to exactly FieldLen and written
      // at Offset, so neighbouring fields keep their bytes. The method returns true whenever it
      // completes.
      var x = "";

      switch (fld.FieldType[0])
      {
        case 'L': // logical
          // Logical values are stored as the single character 1 or 0 and padded with spaces.
          x = ObjectToBool(oValue) ? "1" : "0";
          break;
        case 'D': // date
          var xyz = ObjectToDate(oValue);
          // Dates on or before 1900-01-01 are stored blank, which matches the value StringToDate
          // returns for blank text. Later dates are written as yyyy-MM-dd.
          if (xyz <= new DateTime(1900,1,1))
            x = "";
          else
            x = xyz.Year.ToString().PadLeft(4,'0') + "-" +
                xyz.Month.ToString().PadLeft(2,'0') + "-" +
                xyz.Day.ToString().PadLeft(2,'0');
          break;
        case 'N': // number
          // The format has FieldDec '#' digits after the point. FieldDec 2 gives 0.##, so 3.14159
          // becomes 3.14 and, with FieldLen 8, is stored right-aligned as four spaces and 3.14.
          // Trailing zeros are dropped, and with no decimals the value is rounded to a whole
          // number. A result longer than FieldLen is replaced by * followed by spaces.
          var xlf = fld.FieldDec > 0 ? "0.".PadRight(fld.FieldDec+2, '#') : "0";
          x = ObjectToDouble(oValue).ToString(xlf, CultureInfo.InvariantCulture);
          x = x.Length <= fld.FieldLen ? x.PadLeft(fld.FieldLen) : "*".PadRight(fld.FieldLen);
          break;
        case 'u' :
          // u fields are stored upper-cased using invariant rules. All other types store
          // ObjectToString's text, cut to FieldLen if longer.
          x = ObjectToString(oValue).ToUpperInvariant();
          break;
        default:
          x = ObjectToString(oValue);
          break;
      }

      // Characters that code page 1252 cannot represent are written by the encoder's replacement
      // behaviour, still one byte each.
      x = x.Length > fld.FieldLen ? x.Substring(0, fld.FieldLen) : x.PadRight(fld.FieldLen);
      GetEncoding().GetBytes(x).CopyTo(buffer, fld.Offset);
      return true;
    }


#endregion

    /// <summary>
    /// Returns the key string, when the raw buffer where loaded from database table.
    /// </summary>
    /// <param name="KeyDef"></param>
    /// <param name="buffer"></param>
    /// <param name="qwRecId">-1, ohne RecId, sonst Zeile + Recid als gewünschtem String zurückgeben</param>
    /// <returns></returns>
    public string GetKeyValueAsString(TableDefinition_Key KeyDef, byte[] buffer, long qwRecId)
    {
      // Joins the raw, untrimmed field texts, so every key value has a fixed width and compares
      // position by position. Any qwRecId of 0 or more is appended right-aligned in 10 characters:
      // a 5-character field holding ABC with RecId 42 gives "ABC  " followed by "        42". A
      // value of -1 leaves the RecId out.
      string rv = "";
      foreach (var fld in KeyDef.KeyFields)
        rv += GetFieldValueRaw(fld, buffer);

      if (qwRecId >= 0)
        rv += qwRecId.ToString().PadLeft(10);
      return rv;
    }

#region conversions

    /// <summary>
    /// A null argument makes the ToString call throw NullReferenceException.
    /// </summary>
    public static string ObjectToString(object o)
      { return o.ToString(); }

    /// <summary>
    /// Numeric and Boolean values convert directly. Anything else goes through its text, so text
    /// that does not parse yields 0.
    /// </summary>
    public static double ObjectToDouble(object o)
    {
        if (o is System.Double)
            return (double)o;

        if (o is System.Decimal)
            return (double)(decimal)o;

        if (o is System.Int64)
            return (Int64)o;

        if (o is System.Int32)
            return (Int32)o;

        if (o is System.Boolean)
            return ((bool)o) ? 1 : 0;

        return StringToDouble(ObjectToString(o));
    }

    /// <summary>
    /// Doubles and decimals are cut toward zero, so 3.9 becomes 3 and -3.9 becomes -3. A decimal
    /// outside int range throws OverflowException, while an Int64 is narrowed without a check in
    /// the default context.
    /// </summary>
    public static int ObjectToInt(object o)
    {
        if (o is System.Double)
            return (int)(double)o;

        if (o is System.Decimal)
            return (int)(decimal)o;

        if (o is System.Int64)
            return (int)(Int64)o;

        if (o is System.Int32)
            return (int)(Int32)o;

        if (o is System.Boolean)
            return ((bool)o) ? 1 : 0;

        return StringToInt(ObjectToString(o));
    }

    /// <summary>
    /// Values that are not Boolean are true when their integer value is not 0. So "1" and 2.5 are
    /// true, while 0.5 and "abc" are false.
    /// </summary>
    public static bool ObjectToBool(object o)
      { return o is System.Boolean ? (bool)o : ObjectToInt(o) != 0; }

    public static DateTime ObjectToDate(object o)
      { return o is System.DateTime ? (DateTime)o : StringToDate(ObjectToString(o)); }

#endregion

#region helper

    /// <summary>
    /// Leading spaces, as in right-aligned numeric fields, are removed, and the invariant culture
    /// expects '.' as the decimal point. Any failure, including null input, returns 0.
    /// </summary>
    public static double StringToDouble(string bsParam)
    {
      try { return double.Parse(bsParam.TrimStart(), CultureInfo.InvariantCulture); }
      catch (Exception) { return 0; }
    }

    public static int StringToInt(string bsParam)
    {
      // The same rules apply for integers: "   42" gives 42, while "4.2" or a value beyond int
      // range gives 0.
      try { return int.Parse(bsParam.TrimStart(), CultureInfo.InvariantCulture); }
      catch (Exception) { return 0; }
    }

    public static bool StringToBool(string bsParam)
      { return StringToInt(bsParam) != 0; }

    /// <summary>
    /// Blank text returns 1900-01-01, the value SetFieldValue writes back as blank. Two layouts are
    /// recognised by separator position: yyyy-MM-dd with '-' at 4 and 7, and dd.MM.yyyy with '.' at
    /// 2 and 5. Anything else also returns 1900-01-01.
    /// </summary>
    public static DateTime StringToDate(string bs)
    {
      if (string.IsNullOrEmpty(bs.TrimEnd()))
        return new DateTime(1900, 1, 1);

      if (bs.Length >= 10 && bs[7] == '-' && bs[4] == '-')
      {
        // Parts that parse to an impossible date, such as month 13 or a part read as 0, reach the
        // DateTime constructor, which throws ArgumentOutOfRangeException.
        var d = StringToInt(bs.Substring(8, 2));
        var m = StringToInt(bs.Substring(5, 2));
        return new DateTime(StringToInt(bs.Substring(0, 4)), m, d);
      }

      if (bs.Length >= 10 && bs[2] == '.' && bs[5] == '.')
      {
        var d = StringToInt(bs.Substring(0, 2));
        var m = StringToInt(bs.Substring(3, 2));
        return new DateTime(StringToInt(bs.Substring(6, 4)), m, d);
      }

      return new DateTime(1900, 1, 1);
    }


#endregion

  }
}
