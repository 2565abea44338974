using System;
using System.Collections;
using System.Data.SqlClient;
using System.Reflection;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GDPRTool.Tests
{
    /// <summary>
    /// The database that the tests run against: the SQL Server stand-in that stubs/start runs, whose
    /// address it leaves in STANDIN_SQLSERVER and STANDIN_DATABASE.
    /// </summary>
    static class StandIn
    {
        /// <summary>
        /// Empties the host tables and drops the tool's own, then forgets what the tool cached of
        /// them, so that each test starts from a new install.
        /// </summary>
        public static void Reset()
        {
            Global.SQLServer = Environment.GetEnvironmentVariable("STANDIN_SQLSERVER") ?? "localhost,14330";
            Global.Database = Environment.GetEnvironmentVariable("STANDIN_DATABASE") ?? "LiveRegister";
            DB.CloseDatabaseConnection();
            Exec("DELETE FROM Students; DELETE FROM LR_Staff; DELETE FROM ACCESS_Visitor; DELETE FROM SystemVariables;"
                + " DELETE FROM StudentTemplates; DELETE FROM StaffTemplates; DELETE FROM BiometricTemplates;"
                + " DELETE FROM VM_PhotoHistory; DELETE FROM VM_Visit; DELETE FROM AUDIT_BS_UserDetails;"
                + " DROP TABLE IF EXISTS GDPR_EntityPolicy; DROP TABLE IF EXISTS GDPR_PropertyPolicy;"
                + " DROP TABLE IF EXISTS GDPR_Audit; DROP TABLE IF EXISTS GDPR_AuditLog");
            typeof(DB).GetField("ConfigPath", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, System.IO.Path.Combine(System.IO.Path.GetTempPath(), "GDPRTool.Tests"));
            foreach (string Cache in new[] { "_TableExists", "_ColumnExists" })
                ((IDictionary)typeof(DB).GetField(Cache, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Clear();
            ForgetEntities();
            Global.LastError = null;
            DB.CurrentName = null;
        }

        /// <summary>Makes the next read of Global.Entities load them from the database again.</summary>
        public static void ForgetEntities()
        {
            typeof(Global).GetField("_Entities", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, null);
        }

        /// <summary>Adds the operator: an active staff member with SecurityLevel 1 and the login's name.</summary>
        public static void AddOperator()
        {
            Exec("INSERT INTO LR_Staff (StaffId, FirstName, LastName, Username, SecurityLevel, IsActive) VALUES (1, 'Ada', 'Admin', @p0, 1, 'Y')", DB.CurrentUsername);
        }

        /// <summary>Records a record as archived the given number of days ago.</summary>
        public static void Archive(string TableName, int EntityId, int DaysAgo)
        {
            Exec("INSERT INTO GDPR_Audit (TableName, EntityId, ArchiveDate) VALUES (@p0, @p1, @p2)", TableName, EntityId, DateTime.Now.AddDays(-DaysAgo));
        }

        public static int Exec(string Sql, params object[] Values)
        {
            using (SqlConnection Conn = new SqlConnection(Global.ConnectionString))
            using (SqlCommand Cmd = Command(Conn, Sql, Values))
            {
                return Cmd.ExecuteNonQuery();
            }
        }

        public static object Scalar(string Sql, params object[] Values)
        {
            using (SqlConnection Conn = new SqlConnection(Global.ConnectionString))
            using (SqlCommand Cmd = Command(Conn, Sql, Values))
            {
                return Cmd.ExecuteScalar();
            }
        }

        static SqlCommand Command(SqlConnection Conn, string Sql, object[] Values)
        {
            Conn.Open();
            SqlCommand Cmd = new SqlCommand(Sql, Conn);
            for (int i = 0; i < Values.Length; i++) Cmd.Parameters.AddWithValue("@p" + i, Values[i] ?? DBNull.Value);
            return Cmd;
        }
    }
}
