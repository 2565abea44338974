/*
 * Reads GDPR_AuditLog rows from the past year into a list of read-only entries, highest Id first,
 * through the connection cached by DB. A static property getter does all the loading, and each
 * DataRow becomes an AuditLogEntry through its constructor. Any failure returns null and leaves
 * the message in Global.LastError.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;


namespace GDPRTool
{
    public class AuditLogEntries : List<AuditLogEntry>
    {
        public static AuditLogEntries LoadAllAuditLogEntries
        {
            get
            {
                AuditLogEntries Entries = null;
                try
                {
                    using (SqlCommand Cmd = new SqlCommand())
                    {
                        using (SqlDataAdapter DataPump = new SqlDataAdapter(Cmd))
                        {
                            using (DataSet Data = new DataSet())
                            {
                                Cmd.Connection = DB.OpenDatabaseConnection();

                                Cmd.CommandType = CommandType.Text;
                                // Both sides are cast to date, so the time of day is ignored.
                                // Because the test is strictly greater-than, a row dated on the
                                // day exactly one year back is excluded.
                                Cmd.CommandText = "SELECT * FROM GDPR_AuditLog WHERE CAST(AuditDate AS date)>CAST(DATEADD(YEAR, -1, GETDATE()) AS date) ORDER BY Id DESC";

                                DataPump.Fill(Data, "Log");

                                Entries = new AuditLogEntries();
                                foreach (DataRow Row in Data.Tables["Log"].Rows)
                                    Entries.Add(new AuditLogEntry(Row));
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Global.LastError = "Error loading audit log:" + ex.Message;
                    Entries = null;
                }
                finally
                {
                    // Runs on success and failure alike and discards the cached connection, so the
                    // next DB call opens a new one.
                    DB.CloseDatabaseConnection();
                }
                return Entries;
            }
        }
    }

    public class AuditLogEntry
    {
        public AuditLogEntry(DataRow dr)
        {
            // Convert.ToInt32 and Convert.ToDateTime throw on DBNull, which makes the whole load
            // return null. A null AuditNotes becomes an empty string through DBNull.ToString.
            EntryId = Convert.ToInt32(dr["Id"]);
            AuditDate = Convert.ToDateTime(dr["AuditDate"]);
            AuditNotes = dr["AuditNotes"].ToString();
        }

        public int EntryId { get; private set; }
        public DateTime AuditDate { get; private set; }
        public string AuditNotes { get; private set; }
    }
}
