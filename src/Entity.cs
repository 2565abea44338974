using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;

namespace GDPRTool
{
    /// <summary>
    /// One data subject (a person table): how many days its records are kept once archived, and
    /// the properties that are then erased.
    /// </summary>
    public class Entity
    {
        /// <summary>
        /// Keyed by table name; a table missing from any dictionary used here throws
        /// KeyNotFoundException.
        /// </summary>
        public static Dictionary<string, string> EntityDisplayNames = null;
        public static Dictionary<string, string> EntityKeyField = null;
        public static Dictionary<string, bool> EntityUnderMISControl = null;
        public static Dictionary<string, EntityProperties> EntityProperties = null;
        public static Dictionary<string, EntityProperties> SpecialProperties = null;

        public string TableName { get; private set; }
        public string DisplayName { get; private set; }
        public EntityProperties Properties { get; private set; }
        public int ErasurePolicy { get; set; }

        public Entity(string nTableName)
        {
            TableName = nTableName;
            DisplayName = EntityDisplayNames[TableName];
            Properties = new EntityProperties();
            // Ordinary properties come first, then special ones, and Save and EnforcePolicy handle
            // them in this order.
            Properties.AddRange(EntityProperties[TableName]);
            Properties.AddRange(SpecialProperties[TableName]);
            ErasurePolicy = LoadErasurePolicy();
        }

        /// <summary>
        /// Reads the retention in days; with no policy table yet, or no row for this table, it is 0.
        /// </summary>
        private int LoadErasurePolicy()
        {
            int Policy = 0;
            try
            {
                // With no policy table the result is 0 and LastError is left untouched.
                if (DB.TableExists(DB.EntityPolicyTable))
                {
                    SqlConnection conn = DB.OpenDatabaseConnection();
                    using (SqlCommand cmd = new SqlCommand())
                    {
                        cmd.Connection = conn;
                        cmd.CommandType = CommandType.Text;
                        // A row with a NULL TableName is matched as an empty name, the same as a
                        // null TableName here.
                        cmd.CommandText = "SELECT COALESCE(ErasurePolicy, 0) FROM " + DB.EntityPolicyTable + " WHERE COALESCE(TableName, '')=@TableName";
                        cmd.Parameters.Add("@TableName", SqlDbType.NVarChar).Value = TableName ?? "";
                        if (conn.State != ConnectionState.Open)
                        {
                            conn.Open();
                        }
                        object val = cmd.ExecuteScalar();
                        // COALESCE already turns a NULL policy into 0, so null here means there is
                        // no row for this table. The result is still 0.
                        if (val != null && val != DBNull.Value)
                        {
                            Policy = Convert.ToInt32(val);
                        }
                        else
                        {
                            Global.LastError = "Error loading " + DisplayName + " erasure policy";
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LastError = "Exception loading " + DisplayName + " erasure policy:" + ex.Message;
            }
            return Policy;
        }

        /// <summary>
        /// Inserts or updates the retention row, then saves each property; false with LastError set
        /// at the first failure.
        /// </summary>
        public bool Save()
        {
            try
            {
                SqlConnection conn = DB.OpenDatabaseConnection();
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = conn;
                    cmd.CommandType = CommandType.Text;
                    // One batch creates the row on the first save and updates it on later saves.
                    cmd.CommandText = "IF NOT EXISTS (SELECT 1 FROM " + DB.EntityPolicyTable + " WHERE COALESCE(TableName, '')=@TableName) INSERT INTO " + DB.EntityPolicyTable + " (TableName, ErasurePolicy) VALUES (@TableName, @ErasurePolicy)"
                                    + " ELSE UPDATE " + DB.EntityPolicyTable + " SET ErasurePolicy = @ErasurePolicy WHERE COALESCE(TableName, '')=@TableName";
                    cmd.Parameters.Add("@TableName", SqlDbType.NVarChar).Value = TableName ?? "";
                    cmd.Parameters.Add("@ErasurePolicy", SqlDbType.Int).Value = ErasurePolicy;
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Global.LastError = "Exception saving " + DisplayName + " details:" + ex.Message;
                return false;
            }
            // Properties are saved only after the policy row. The first failing property stops the
            // loop, and those saved before it stay saved.
            foreach (EntityProperty Property in Properties)
            {
                if (!Property.Save()) return false;
            }
            return true;
        }

        /// <summary>
        /// Records newly archived records in the audit table, then erases each property of those
        /// archived at least ErasurePolicy days ago.
        /// </summary>
        public EnforceResult EnforcePolicy()
        {
            EnforceResult Result = new EnforceResult();
            try
            {
                List<int> ArchivedEntities = new List<int>();
                int RecordCount = 0;
                string KeyField = EntityKeyField[TableName];
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = DB.OpenDatabaseConnection();
                    cmd.CommandType = CommandType.Text;
                    cmd.Parameters.Add("@TableName", SqlDbType.NVarChar).Value = TableName ?? "";
                    cmd.Parameters.Add("@ErasurePolicy", SqlDbType.Int).Value = ErasurePolicy;
                    // A record is archived once it is no longer active; the date it was first seen
                    // so starts its retention.
                    cmd.CommandText = "INSERT INTO " + DB.AuditTable + " (TableName, EntityId, ArchiveDate) SELECT @TableName, " + KeyField + ", GetDate() FROM " + TableName
                                    + " WHERE COALESCE(IsActive, 'N')<>'Y' AND " + KeyField + " NOT IN (SELECT EntityId FROM " + DB.AuditTable + " WHERE COALESCE(TableName, '')=@TableName)";
                    // The insert runs before the select, so with ErasurePolicy 0 the records
                    // archived in this run are erased in the same run (DATEDIFF 0 >= 0).
                    cmd.ExecuteNonQuery();

                    // DATEDIFF in days counts midnights crossed. With ErasurePolicy 30, a record
                    // archived at 23:59 is due 29 days and 2 minutes later. Every audit row past
                    // the policy is returned, including rows erased in earlier runs.
                    cmd.CommandText = "SELECT EntityId FROM " + DB.AuditTable + " WHERE COALESCE(TableName, '')=@TableName AND DATEDIFF(d, ArchiveDate, GetDate()) >= @ErasurePolicy";
                    using (SqlDataReader reader = cmd.ExecuteReader())
                    {
                        while (reader.Read()) ArchivedEntities.Add(Convert.ToInt32(reader[0]));
                    }

                    cmd.CommandText = "SELECT COUNT(*) FROM " + TableName;
                    RecordCount = Convert.ToInt32(cmd.ExecuteScalar());
                }
                // This is the integer form of count/RecordCount > ErasurePercentageWarning%. For
                // example, 30 due of 200 with a warning level of 10 gives 3000 > 2000, so it
                // warns. With no records, any due one warns. Erasure goes ahead either way.
                if (ArchivedEntities.Count * 100 > RecordCount * Entities.ErasurePercentageWarning)
                {
                    Result.Warnings++;
                    DB.LogAuditAction("Warning: " + ArchivedEntities.Count + " of " + RecordCount + " " + DisplayName + " records are due for erasure, more than " + Entities.ErasurePercentageWarning + "%");
                }
                foreach (EntityProperty Property in Properties)
                {
                    // Each property returns its own error count, so one failing property does not
                    // stop the others.
                    Result.Errors += Property.EnforcePolicy(ErasurePolicy, ArchivedEntities);
                }
            }
            catch (Exception ex)
            {
                Global.LastError = "Exception enforcing " + DisplayName + " erasure policy:" + ex.Message;
                Result.Errors++;
                DB.CloseDatabaseConnection();
            }
            return Result;
        }

        /// <summary>
        /// The records whose last or first name starts with Name, for a subject access request;
        /// null with LastError set if the search fails.
        /// </summary>
        public Instances Search(string Name)
        {
            Instances Found = null;
            try
            {
                using (SqlCommand cmd = new SqlCommand())
                using (SqlDataAdapter adap = new SqlDataAdapter(cmd))
                using (DataSet ds = new DataSet())
                {
                    cmd.Connection = DB.OpenDatabaseConnection();
                    cmd.CommandType = CommandType.Text;
                    cmd.CommandText = "SELECT " + EntityKeyField[TableName] + " AS EntityId, RTRIM(COALESCE(LastName, '')) + ', ' + RTRIM(COALESCE(FirstName, '')) AS DisplayName FROM " + TableName
                                    + " WHERE LastName LIKE @Name OR FirstName LIKE @Name ORDER BY LastName, FirstName";
                    // Appending % makes this a prefix match. An empty Name matches every record
                    // whose last or first name is not NULL, and a % or _ typed in Name acts as a
                    // wildcard.
                    cmd.Parameters.Add("@Name", SqlDbType.NVarChar, 50).Value = (Name ?? "") + "%";
                    adap.Fill(ds, "Found");
                    Found = new Instances();
                    foreach (DataRow dr in ds.Tables["Found"].Rows)
                    {
                        Found.Add(new Instance(dr, this));
                    }
                }
            }
            catch (Exception ex)
            {
                Global.LastError = "Exception searching " + DisplayName + " records:" + ex.Message;
                DB.CloseDatabaseConnection();
            }
            // Null means the search failed, while no match gives an empty Instances.
            return Found;
        }
    }
}
