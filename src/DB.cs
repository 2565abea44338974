/*
 * Handles the tool's database plumbing through one cached SqlConnection that every caller shares.
 * OpenDatabaseConnection creates that connection lazily and CloseDatabaseConnection discards it,
 * so callers that may receive a closed connection reopen it before executing.
 * InitPersistentStorage passes table and column definitions to SetupTable, which consults
 * TableExists and ColumnExists; both cache each answer in static dictionaries for the life of the
 * process. The class also writes audit-log rows and event-log entries, and moves Global.SQLServer
 * and Global.Database to and from a one-row XML file. EnforceResult adds up error and warning
 * counts.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO;
using System.Security.Cryptography.X509Certificates;
using System.Data;
using System.Security.Principal;
using System.Diagnostics;

using System.Data.SqlClient;

namespace GDPRTool
{
    public static class DB
    {
        /// <summary>
        /// Names of the tables created by InitPersistentStorage. AuditLogTable is also concatenated
        /// into the INSERT that LogAuditAction builds.
        /// </summary>
        public static readonly string EntityPolicyTable = "GDPR_EntityPolicy";
        public static readonly string PropertyPolicyTable = "GDPR_PropertyPolicy";
        public static readonly string AuditTable = "GDPR_Audit";
        public static readonly string AuditLogTable = "GDPR_AuditLog";

        // Cache database connection between calls - which are frequent
        private static SqlConnection _DBConnection = null;

        /// <summary>
        /// Built on the first LogAuditAction call and reused afterwards; only its Connection and
        /// parameter value change from call to call.
        /// </summary>
        static SqlCommand _LogAuditActionCmd = null;

        /// <summary>
        /// Config.xml lives under the machine-wide application data folder, in Live Register\GDPR
        /// Tool, so every user of the machine reads the same file.
        /// </summary>
        static string ConfigPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Live Register", "GDPR Tool");
        static string ConfigFile = "Config.xml";

        /// <summary>
        /// Per-process caches of existence checks, keyed by the exact, case-sensitive table name or
        /// by the (table, column) pair. Negative answers are cached too, and a cached false changes
        /// only when SetupTable creates the table or column.
        /// </summary>
        static Dictionary<string, bool> _TableExists = new Dictionary<string, bool>();
        static Dictionary<KeyValuePair<string, string>, bool> _ColumnExists = new Dictionary<KeyValuePair<string, string>, bool>();

        /// <summary>
        /// Gets the current user's name
        /// </summary>
        public static string CurrentUsername => WindowsIdentity.GetCurrent().Name;

        /// <summary>
        /// Gets or sets the current user's name
        /// </summary>
        public static string CurrentName { get; set; }

        #region Server connection and initialisation

        /// <summary>
        /// Returns the cached connection, creating and opening one only when none is cached. A
        /// cached connection that has since closed is returned as is, which is why the schema
        /// methods check State and call Open themselves.
        /// </summary>
        public static SqlConnection OpenDatabaseConnection()
        {
            if (_DBConnection == null)
            {
                _DBConnection = new SqlConnection(Global.ConnectionString);
                _DBConnection.Open();
            }
            return _DBConnection;
        }

        /// <summary>
        /// Errors while closing are swallowed and the field is cleared in every case, so the next
        /// OpenDatabaseConnection builds a new connection.
        /// </summary>
        public static void CloseDatabaseConnection()
        {
            try
            {
                if (_DBConnection != null)
                {
                    if (_DBConnection.State == ConnectionState.Open)
                        _DBConnection.Close();
                    _DBConnection = null;
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                _DBConnection = null;
            }
        }

        /// <summary>
        /// Create tables in the database to store the retention policy and also our 
        /// own private audit log
        /// </summary>
        public static bool InitPersistentStorage()
        {
            // Any exception stops the loop. Tables earlier in the list may therefore already be
            // created or extended when false is returned.
            bool Success = true;
            try
            {

                // Each entry pairs a table name with an ordered list of (column name, SQL type
                // text). SetupTable adds the Id key column itself, so Id is not listed here.
                List<KeyValuePair<string, List<KeyValuePair<string, string>>>> Tables2Setup = new List<KeyValuePair<string, List<KeyValuePair<string, string>>>>();

                // Policy stored on a per entity (person type) basis
                List<KeyValuePair<string, string>> EntityPolicyColumns = new List<KeyValuePair<string, string>>();
                EntityPolicyColumns.Add(new KeyValuePair<string, string>("TableName", "[nvarchar](50)"));
                EntityPolicyColumns.Add(new KeyValuePair<string, string>("ErasurePolicy", "[int]"));
                Tables2Setup.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(EntityPolicyTable, EntityPolicyColumns));

                // Policy stored on a per column (data field) basis
                List<KeyValuePair<string, string>> FieldPolicyColumns = new List<KeyValuePair<string, string>>();
                FieldPolicyColumns.Add(new KeyValuePair<string, string>("TableName", "[nvarchar](50)"));
                FieldPolicyColumns.Add(new KeyValuePair<string, string>("FieldName", "[nvarchar](50)"));
                FieldPolicyColumns.Add(new KeyValuePair<string, string>("ShouldErase", "[bit]"));
                Tables2Setup.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(PropertyPolicyTable, FieldPolicyColumns));

                // Track all the records we have erased for audit purposes
                List<KeyValuePair<string, string>> AuditColumns = new List<KeyValuePair<string, string>>();
                AuditColumns.Add(new KeyValuePair<string, string>("TableName", "[nvarchar](50)"));
                AuditColumns.Add(new KeyValuePair<string, string>("EntityId", "[int]"));
                AuditColumns.Add(new KeyValuePair<string, string>("ArchiveDate", "[datetime]"));
                Tables2Setup.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(AuditTable, AuditColumns));


                // Free text log of the actions taken, for audit purposes
                List<KeyValuePair<string, string>> AuditLogColumns = new List<KeyValuePair<string, string>>();
                AuditLogColumns.Add(new KeyValuePair<string, string>("AuditDate", "[datetime]"));
                AuditLogColumns.Add(new KeyValuePair<string, string>("AuditNotes", "[nvarchar](1000)"));
                Tables2Setup.Add(new KeyValuePair<string, List<KeyValuePair<string, string>>>(AuditLogTable, AuditLogColumns));

                // Tables are processed in list order. SetupTable adds only what is missing, so a
                // rerun against a database that already has every table and column issues no DDL.
                foreach (KeyValuePair<string, List<KeyValuePair<string, string>>> TableInfo in Tables2Setup)
                    SetupTable(TableInfo.Key, TableInfo.Value);
            }
            catch (Exception e)
            {
                Global.LastError = "Exception initialising persistant storage:" + e.Message;
                Success = false;
            }
            return Success;
        }

        /// <summary>
        /// Create a table in the database if it doesn't exist, and add any extra columns (only)
        /// Never remove existing columns as they may be needed to support a previous version
        /// </summary>
        /// <param name="TableName">The name of the table to create, if it doesn't exist</param>
        /// <param name="ColumnDefinitions">A list of column names and types mapping a string of EDM data types
        ///  to a column name, we need these for adding extra columns to the table - a KeyValuePair for each column</param>
        private static void SetupTable(string TableName, List<KeyValuePair<string, string>> ColumnDefinitions)
        {
            // Do we need to add this table to the database?

            if (!TableExists(TableName))
            {
                // well yes, we need to create the table first!
                SqlConnection DBConnection = OpenDatabaseConnection();
                // The new table holds only the identity primary key. Every other column, even on a
                // first run, is added by the loop below.
                using (SqlCommand Cmd = new SqlCommand())
                {
                    Cmd.Connection = DBConnection;
                    Cmd.CommandType = CommandType.Text;

                    // Doubling ] keeps the name inside its bracket-quoted identifier; for example,
                    // a]b becomes [a]]b]. The constraint name is built from the same text, so
                    // GDPR_Audit gets PK_GDPR_Audit.
                    string SafeTableName = TableName.Replace("]", "]]");
                    Cmd.CommandText = "CREATE TABLE [dbo].[" + SafeTableName
                        + "]([Id] [int] IDENTITY(1,1) NOT NULL CONSTRAINT [PK_" + SafeTableName + "] PRIMARY KEY)";
                    if (DBConnection.State != ConnectionState.Open)
                        DBConnection.Open();
                    Cmd.ExecuteNonQuery();
                    // Records the new table so later TableExists calls skip the INFORMATION_SCHEMA
                    // query. This overwrites the false that was cached by the check just made.
                    if (!_TableExists.ContainsKey(TableName))
                        _TableExists.Add(TableName, true);
                    else
                        _TableExists[TableName] = true;
                }
            }

            // Now check each of the defined columns in turn exist (adding any that don't)

            foreach (KeyValuePair<string, string> ColumnDef in ColumnDefinitions)
            {
                if (!ColumnExists(TableName, ColumnDef.Key))
                {
                    // well yes, we need to create the column first!
                    SqlConnection DBConnection = OpenDatabaseConnection();
                    using (SqlCommand Cmd = new SqlCommand())
                    {
                        Cmd.Connection = DBConnection;
                        Cmd.CommandType = CommandType.Text;

                        // Columns are always added as NULL, so they can be added to tables that
                        // already hold rows. The type text from the definition is appended
                        // unchanged.
                        Cmd.CommandText = "ALTER TABLE [dbo].[" + TableName.Replace("]", "]]") + "] ADD [" + ColumnDef.Key.Replace("]", "]]") + "] " + ColumnDef.Value + " NULL";
                        if (DBConnection.State != ConnectionState.Open)
                            DBConnection.Open();
                        Cmd.ExecuteNonQuery();
                        KeyValuePair<string, string> ColTableDef = new KeyValuePair<string, string>(TableName, ColumnDef.Key);
                        if (!_ColumnExists.ContainsKey(ColTableDef))
                            _ColumnExists.Add(ColTableDef, true);
                        else
                            _ColumnExists[ColTableDef] = true;
                    }
                }
            }
        }

        /// <summary>
        /// Answers from the cache when it can. Otherwise it counts INFORMATION_SCHEMA.TABLES rows
        /// with that name in any schema and caches the result. Only a count of exactly 1 gives
        /// true, so both 0 and 2 (the same name in two schemas) give false.
        /// </summary>
        public static bool TableExists(string TableName)
        {
            bool FoundTable = false;

            if (_TableExists.ContainsKey(TableName))
                FoundTable = _TableExists[TableName];
            else
            {
                SqlConnection DBConnection = OpenDatabaseConnection();

                using (SqlCommand Cmd = new SqlCommand())
                {
                    Cmd.Connection = DBConnection;
                    Cmd.CommandType = CommandType.Text;

                    Cmd.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.TABLES WHERE TABLE_NAME = @TableName";
                    Cmd.Parameters.AddWithValue("@TableName", (object)TableName ?? DBNull.Value);
                    if (DBConnection.State != ConnectionState.Open)
                        DBConnection.Open();

                    Object TableCount = Cmd.ExecuteScalar();
                    // COUNT(*) always returns a row, so a null scalar means an unexpected reply;
                    // it is thrown rather than cached.
                    if (TableCount != null)
                    {
                        FoundTable = (Convert.ToInt32(TableCount).Equals(1));
                        if (!_TableExists.ContainsKey(TableName))
                            _TableExists.Add(TableName, FoundTable);
                        else
                            _TableExists[TableName] = FoundTable;
                    }
                    else
                        throw new InvalidOperationException("Unexpected response checking table existence");
                }
            }
            return FoundTable;
        }

        /// <summary>
        /// Uses the same cache-then-query pattern as TableExists, keyed by the (table, column)
        /// pair. The query filters on TABLE_NAME and COLUMN_NAME without a schema, and only a count
        /// of 1 gives true.
        /// </summary>
        public static bool ColumnExists(string TableName, string ColumnName)
        {
            bool FoundColumn = false;

            KeyValuePair<string, string> ColTableDef = new KeyValuePair<string, string>(TableName, ColumnName);

            if (_ColumnExists.ContainsKey(ColTableDef))
                FoundColumn = _ColumnExists[ColTableDef];
            else
            {
                SqlConnection DBConnection = OpenDatabaseConnection();
                using (SqlCommand Cmd = new SqlCommand())
                {
                    Cmd.Connection = DBConnection;
                    Cmd.CommandType = CommandType.Text;

                    Cmd.CommandText = "SELECT COUNT(*) FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = @TableName AND COLUMN_NAME = @ColumnName";
                    Cmd.Parameters.AddWithValue("@TableName", (object)TableName ?? DBNull.Value);
                    Cmd.Parameters.AddWithValue("@ColumnName", (object)ColumnName ?? DBNull.Value);
                    if (DBConnection.State != ConnectionState.Open)
                        DBConnection.Open();

                    Object ColumnCount = Cmd.ExecuteScalar();
                    if (ColumnCount != null)
                    {
                        FoundColumn = (Convert.ToInt32(ColumnCount).Equals(1));
                        if (!_ColumnExists.ContainsKey(ColTableDef))
                            _ColumnExists.Add(ColTableDef, FoundColumn);
                        else
                            _ColumnExists[ColTableDef] = FoundColumn;
                    }
                    else
                        throw new InvalidOperationException("Unexpected response checking column existence");
                }
            }
            return FoundColumn;
        }
        #endregion

        /// <summary>
        /// Persist this to our database for future review 
        /// </summary>
        public static void LogAuditAction(string Msg)
        {
            // The INSERT text and the NVarChar parameter are prepared only on the first call. The
            // parameter's size of 1000 matches the AuditNotes column width.
            if (_LogAuditActionCmd == null)
            {
                _LogAuditActionCmd = new SqlCommand();
                _LogAuditActionCmd.CommandType = CommandType.Text;
                // GetDate() stamps the row with the database server's clock, not the client's.
                _LogAuditActionCmd.CommandText = "INSERT INTO " + AuditLogTable + " (AuditDate, AuditNotes) VALUES (GetDate(), @AuditNotes)";
                _LogAuditActionCmd.Parameters.Add("@AuditNotes", SqlDbType.NVarChar, 1000);
            }

            try
            {
                // Reassigned on every call because the cached connection may have been replaced
                // since the command was built.
                _LogAuditActionCmd.Connection = OpenDatabaseConnection();
                _LogAuditActionCmd.Parameters["@AuditNotes"].Value = Msg;
                _LogAuditActionCmd.ExecuteNonQuery();
            }
            catch (Exception)
            {
                // Failures are not reported to the caller. Dropping the connection means the next
                // call starts with a newly opened one instead of the cached one.
                CloseDatabaseConnection();
            }
        }

        /// <summary>
        /// Writes to the Windows event log under a fixed source name; any exception is ignored.
        /// </summary>
        public static void LogEventLog(string Msg, EventLogEntryType MsgType, int EventID)
        {
            try
            {
                EventLog.WriteEntry("Live Register GDPR Tool", Msg, MsgType, EventID);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Writes Global.SQLServer and Global.Database as the single row of a Config table, with
        /// the schema embedded so LoadConfig can read it back with ReadSchema. The folder is
        /// created if absent and an existing file is overwritten. On failure it returns false and
        /// sets Global.LastError.
        /// </summary>
        public static bool SaveConfig()
        {
            bool Success = true;
            try
            {
                DataSet ToolOptions = new DataSet();

                ToolOptions.Tables.Add(new DataTable("Config"));
                ToolOptions.Tables["Config"].Columns.Add("SQLServer", typeof(string));
                ToolOptions.Tables["Config"].Columns.Add("Database", typeof(string));

                DataRow Row = ToolOptions.Tables["Config"].NewRow();
                Row["SQLServer"] = Global.SQLServer;
                Row["Database"] = Global.Database;

                ToolOptions.Tables["Config"].Rows.Add(Row);

                Directory.CreateDirectory(ConfigPath);
                using (StreamWriter WriteStream = new StreamWriter(Path.Combine(ConfigPath, ConfigFile)))
                {
                    ToolOptions.WriteXml(WriteStream, XmlWriteMode.WriteSchema);
                }
            }
            catch (Exception e)
            {
                Success = false;
                Global.LastError = "Error saving configuration:" + e.Message;
            }
            return Success;
        }

        /// <summary>
        /// Both settings are reset to empty strings first. A missing file or a failed read
        /// therefore leaves them empty, unless SQLServer was read before the failure. Errors never
        /// propagate; the full exception text goes to Global.LastError.
        /// </summary>
        public static void LoadConfig()
        {
            try
            {
                // Don't do anything different if it fails really
                string DefaultSetting = "";
                Global.Database = DefaultSetting;
                Global.SQLServer = DefaultSetting;

                string ConfigFullPath = Path.Combine(ConfigPath, ConfigFile);
                if (File.Exists(ConfigFullPath))
                {
                    DataSet ToolOptions = new DataSet();
                    ToolOptions.ReadXml(ConfigFullPath, XmlReadMode.ReadSchema);
                    // Only the first row is read. A file whose Config table is empty throws here,
                    // and the exception is caught below.
                    Global.SQLServer = ToolOptions.Tables["Config"].Rows[0]["SQLServer"].ToString();
                    Global.Database = ToolOptions.Tables["Config"].Rows[0]["Database"].ToString();
                }
            }
            catch (Exception e)
            {
                Global.LastError = e.ToString();
            }
        }
    }

    /// <summary>
    /// Tally of errors and warnings. Update folds in a sub-result; for example, 2 errors plus a
    /// sub-result with 1 error gives 3.
    /// </summary>
    public class EnforceResult
    {

        public int Errors { get; set; }
        public int Warnings { get; set; }

        public EnforceResult()
        {
            Errors = Warnings = 0;
        }

        public void Update(EnforceResult SubResult)
        {
            Errors += SubResult.Errors;
            Warnings += SubResult.Warnings;
        }
    }

}
