/*
 * Holds the erasure policy for one column or special attribute of a personal-data table and
 * applies it. ShouldErase reads the stored policy from the property policy table on first use, and
 * Save writes it back as an insert-or-update keyed on table and field name. EnforcePolicy uses
 * CanErase and ShouldErase to decide whether to overwrite a column for archived records or to
 * delete related rows for each given id. GetInstanceProperty reads one record's current value into
 * an InstanceProperty for display. Properties built with a SqlParameter are handled as plain
 * columns, and those built without one are special attributes recognised by field name; the DB,
 * Global and Entity helpers supply connections, error text, display names and key fields.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;

namespace GDPRTool
{
    /// <summary>
    /// Each instance describes one field of one table. TableName and FieldName together also form
    /// the key of its row in the policy table, and a null in either is treated as an empty string
    /// both when reading and when saving.
    /// </summary>
    public class EntityProperty
    {
        /// <summary>
        /// Cached policy. Null means it has not been loaded yet, or the last load threw, so the
        /// ShouldErase getter queries the database on the next read. Setting ShouldErase fills the
        /// cache without any query.
        /// </summary>
        private bool? _ShouldErase = null;
        /// <summary>
        /// Fallback used when no policy table or row exists. The first two constructors set it to
        /// CanErase, so a property that cannot be erased defaults to not erasing; the third
        /// constructor takes it explicitly.
        /// </summary>
        private bool _DefaultShouldErase = true;
        /// <summary>
        /// Orders special attributes (null ParameterType) before ordinary columns, then by
        /// DisplayName within each group. For example, a column named Address and a special
        /// attribute named Visit History sort as Visit History, Address, because a null
        /// ParameterType on one side returns -1 or 1 before any names are compared.
        /// </summary>
        public static Comparison<EntityProperty> SortByDisplayName = new Comparison<EntityProperty>(delegate (EntityProperty p1, EntityProperty p2)
        {
            return (p1.ParameterType == null && p2.ParameterType == null ? p1.DisplayName.CompareTo(p2.DisplayName) : (p1.ParameterType == null && p2.ParameterType != null ? -1 : (p1.ParameterType != null && p2.ParameterType == null ? 1 : p1.DisplayName.CompareTo(p2.DisplayName))));
        });

        public string DisplayName { get; private set; }
        public string DataType { get; set; }
        private SqlParameter ParameterType { get; set; }
        public bool CanErase { get; private set; }
        public string FieldName { get; private set; }
        /// <summary>
        /// Value written over the column on erasure. Only the constructor with oEraseValue sets it,
        /// and EnforcePolicy counts an error for an erasable column where it is still null.
        /// </summary>
        private object EraseValue { get; set; }
        /// <summary>
        /// Used directly as the SQL table name, and as the key into Entity.EntityDisplayNames and
        /// Entity.EntityKeyField.
        /// </summary>
        private string TableName { get; set; }

        public bool ShouldErase
        {
            get
            {
                // The lookup runs once per instance, unless it throws or a value was already
                // assigned through the setter.
                if (!_ShouldErase.HasValue)
                {
                    try
                    {
                        // With no policy table present, the default is cached without querying, so
                        // later reads do not check for the table again.
                        if (DB.TableExists(DB.PropertyPolicyTable))
                        {
                            SqlConnection conn = DB.OpenDatabaseConnection();
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = conn;
                                cmd.CommandType = CommandType.Text;
                                // The parameters send empty strings in place of nulls, and
                                // COALESCE on the stored columns lets them match rows saved with
                                // null or empty names. COALESCE(ShouldErase, 0) turns a stored
                                // null flag into false.
                                cmd.CommandText = "SELECT COALESCE(ShouldErase, 0) FROM " + DB.PropertyPolicyTable + " WHERE COALESCe(TableName, '')=@TableName AND COALESCE(FieldName, '')=@FieldName";
                                cmd.Parameters.Add("@TableName", SqlDbType.NVarChar).Value = TableName ?? "";
                                cmd.Parameters.Add("@FieldName", SqlDbType.NVarChar).Value = FieldName ?? "";
                                if (conn.State != ConnectionState.Open)
                                {
                                    conn.Open();
                                }
                                object val = cmd.ExecuteScalar();
                                // ExecuteScalar returns null when no row matches, which leads to
                                // the else branch. There the missing policy is reported through
                                // LastError and the default is cached, so the lookup is not
                                // repeated.
                                if (val != null && val != DBNull.Value)
                                {
                                    _ShouldErase = Convert.ToBoolean(val);
                                }
                                else
                                {
                                    Global.LastError = "Error loading " + Entity.EntityDisplayNames[TableName] + " " + DisplayName + " erasure policy";
                                    _ShouldErase = _DefaultShouldErase;
                                }
                            }
                        }
                        else
                        {
                            _ShouldErase = _DefaultShouldErase;
                        }
                    }
                    catch (Exception ex)
                    {
                        Global.LastError = "Exception loading " + Entity.EntityDisplayNames[TableName] + " " + DisplayName + " erasure policy:" + ex.Message;
                        _ShouldErase = null;
                    }
                }
                // If the lookup threw, _ShouldErase was reset to null just above, so the default
                // is returned for now and the next read tries the lookup again.
                return _ShouldErase ?? _DefaultShouldErase;
            }
            set
            {
                _ShouldErase = value;
            }
        }

        /// <summary>
        /// Column constructor with no erase value. If such a property is erasable and set to erase,
        /// EnforcePolicy reports an error for it.
        /// </summary>
        public EntityProperty(string nTableName, SqlParameter nParameterType, string nFieldName, string nDisplayName, bool bCanErase)
        {
            TableName = nTableName;
            ParameterType = nParameterType;
            FieldName = nFieldName;
            DisplayName = nDisplayName;
            CanErase = bCanErase;
            _ShouldErase = null;
            EraseValue = null;
            _DefaultShouldErase = CanErase;
        }

        /// <summary>
        /// Column constructor that also takes the value to write on erasure. The parameter's
        /// SqlDbType decides how the erase UPDATE compares the old and new values.
        /// </summary>
        public EntityProperty(string nTableName, SqlParameter nParameterType, string nFieldName, string nDisplayName, bool bCanErase, object oEraseValue)
        {
            TableName = nTableName;
            ParameterType = nParameterType;
            FieldName = nFieldName;
            DisplayName = nDisplayName;
            CanErase = bCanErase;
            _ShouldErase = null;
            EraseValue = oEraseValue;
            _DefaultShouldErase = CanErase;
        }

        /// <summary>
        /// Special-attribute constructor. With no SqlParameter, EnforcePolicy and
        /// GetInstanceProperty choose their behaviour from FieldName, and the default policy is
        /// given separately from CanErase.
        /// </summary>
        public EntityProperty(string nTableName, string nFieldName, string nDisplayName, bool bCanErase, bool bDefaultShouldErase)
        {
            TableName = nTableName;
            ParameterType = null;
            FieldName = nFieldName;
            DisplayName = nDisplayName;
            CanErase = bCanErase;
            _ShouldErase = null;
            EraseValue = null;
            _DefaultShouldErase = bDefaultShouldErase;
        }

        /// <summary>
        /// Inserts or updates the policy row for this table and field. Reading ShouldErase here may
        /// first run the lookup if nothing was set or loaded, so an untouched property saves what
        /// was stored or its default. Returns false and sets LastError on any exception.
        /// </summary>
        public bool Save()
        {
            bool bResult = true;
            try
            {
                SqlConnection conn = DB.OpenDatabaseConnection();
                using (SqlCommand cmd = new SqlCommand())
                {
                    cmd.Connection = conn;
                    cmd.CommandType = CommandType.Text;
                    // The flag is written as a literal 1 or 0 rather than as a parameter. The IF
                    // NOT EXISTS test uses the same COALESCE matching as the getter, so the row
                    // that is saved is the one read back later.
                    cmd.CommandText = "IF NOT EXISTS (SELECT 1 FROM " + DB.PropertyPolicyTable + " WHERE COALESCE(TableName, '')=@TableName AND COALESCE(FieldName, '')=@FieldName) INSERT INTO " + DB.PropertyPolicyTable + " (TableName, FieldName, ShouldErase) VALUES (@TableName, @FieldName, " + (ShouldErase ? "1" : "0") + ")"
                                    + " ELSE UPDATE " + DB.PropertyPolicyTable + " SET ShouldErase = " + (ShouldErase ? "1" : "0") + " WHERE COALESCE(TableName, '')=@TableName AND COALESCE(FieldName, '')=@FieldName";
                    cmd.Parameters.Add("@TableName", SqlDbType.NVarChar).Value = TableName ?? "";
                    cmd.Parameters.Add("@FieldName", SqlDbType.NVarChar).Value = FieldName ?? "";
                    if (conn.State != ConnectionState.Open)
                    {
                        conn.Open();
                    }
                    cmd.ExecuteNonQuery();
                }
            }
            catch (Exception ex)
            {
                Global.LastError = "Exception saving " + Entity.EntityDisplayNames[TableName] + " " + DisplayName + " details:" + ex.Message;
                bResult = false;
            }
            return bResult;
        }

        /// <summary>
        /// Returns the number of errors, which is 0 or 1 because each failure path increments once
        /// and stops. Returns 0 without acting unless the property is both erasable and set to
        /// erase. Plain columns are overwritten for records listed in GDPR_Audit for this table
        /// whose ArchiveDate is at least ErasurePolicy days old. Special attributes act on each id
        /// in ArchivedEntities.
        /// </summary>
        public int EnforcePolicy(int ErasurePolicy, List<int> ArchivedEntities)
        {
            int iErrors = 0;
            try
            {
                if ((CanErase) && (ShouldErase))
                {
                    if (ParameterType != null)
                    {
                        if (EraseValue != null)
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = DB.OpenDatabaseConnection();
                                cmd.CommandType = CommandType.Text;
                                // Binary columns are matched only on whether they are null. A
                                // non-null value is replaced only when the erase value is null,
                                // and a null value only when the erase value is not null.
                                if (ParameterType.SqlDbType == SqlDbType.Image || ParameterType.SqlDbType == SqlDbType.Binary)
                                {
                                    cmd.CommandText = "UPDATE " + TableName + " SET " + FieldName + "=@EraseValue FROM (SELECT EntityId FROM GDPR_Audit WHERE COALESCE(TableName, '') = @TableName AND DATEDIFF(d, ArchiveDate, GetDate()) >= @ErasurePolicy) Archives WHERE " + Entity.EntityKeyField[TableName] + " = EntityId" +
                                        " AND ((" + FieldName + " IS NULL AND @EraseValue IS NOT NULL) OR (" + FieldName + " IS NOT NULL AND @EraseValue IS NULL))";
                                }
                                else
                                {
                                    // Other types also update rows whose value differs from the
                                    // erase value, so rows that already hold it are skipped. With
                                    // ErasurePolicy 30, a record archived 31 days ago has DATEDIFF
                                    // 31, which is at least 30, so it is updated; one archived 29
                                    // days ago is not.
                                    cmd.CommandText = "UPDATE " + TableName + " SET " + FieldName + "=@EraseValue FROM (SELECT EntityId FROM GDPR_Audit WHERE COALESCE(TableName, '') = @TableName AND DATEDIFF(d, ArchiveDate, GetDate()) >= @ErasurePolicy) Archives WHERE " + Entity.EntityKeyField[TableName] + " = EntityId" +
                                        " AND ((" + FieldName + " IS NULL AND @EraseValue IS NOT NULL) OR (" + FieldName + " IS NOT NULL AND @EraseValue IS NULL) OR (" + FieldName + " IS NOT NULL AND @EraseValue IS NOT NULL AND " + FieldName + " <> @EraseValue))";
                                }
                                // A copy of the SqlParameter given to the constructor is added, so
                                // the property can be enforced again; its name must be @EraseValue
                                // for the SQL above to bind.
                                cmd.Parameters.Add((SqlParameter)((ICloneable)ParameterType).Clone()).Value = EraseValue;
                                cmd.Parameters.Add("@ErasurePolicy", SqlDbType.Int).Value = ErasurePolicy;
                                cmd.Parameters.Add("@TableName", SqlDbType.NVarChar).Value = TableName ?? "";
                                cmd.ExecuteNonQuery();
                                // The success entry is logged after the UPDATE however many rows
                                // it changed, including none.
                                DB.LogAuditAction("Erased " + Entity.EntityDisplayNames[TableName] + " " + DisplayName + " successfully");
                            }
                        }
                        else
                        {
                            Global.LastError = "Error erasing " + Entity.EntityDisplayNames[TableName] + " " + DisplayName + ":No erasure value has been set";
                            iErrors++;
                        }
                    }
                    else if (FieldName.IsBiometricTemplates())
                    {
                        // Only students, staff and visitors have templates. For any other table
                        // nothing is deleted, no error is counted and nothing is logged.
                        if ((TableName.IsStudents()) || (TableName.IsStaff()) || (TableName.IsVisitors()))
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.CommandType = CommandType.StoredProcedure;
                                cmd.CommandText = "WA_DeletePersonTemplates";
                                // The parameters are created once, and only @PersonId changes on
                                // each pass. The procedure runs once per archived id, so an empty
                                // list runs it zero times but still logs success.
                                cmd.Parameters.Add("@PersonId", SqlDbType.Int);
                                cmd.Parameters.Add("@PersonType", SqlDbType.Char, 1).Value = TableName.GetPersonType();
                                foreach (int iId in ArchivedEntities)
                                {
                                    cmd.Parameters["@PersonId"].Value = iId;
                                    // The connection is fetched from DB on each pass and opened
                                    // only if it is not already open.
                                    cmd.Connection = DB.OpenDatabaseConnection();
                                    if (cmd.Connection.State != ConnectionState.Open)
                                    {
                                        cmd.Connection.Open();
                                    }
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            DB.LogAuditAction("Erased " + Entity.EntityDisplayNames[TableName] + " " + DisplayName + " successfully");
                        }
                    }
                    else if (FieldName.IsBioStoreImportLog())
                    {
                        if ((TableName.IsStudents()) || (TableName.IsStaff()) || (TableName.IsVisitors()))
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.CommandType = CommandType.Text;
                                // Deletes the import log rows of each archived person, matched on
                                // both person type and id.
                                cmd.CommandText = "DELETE FROM AUDIT_BS_UserDetails WHERE PersonType=@PersonType AND PersonId=@PersonId";
                                cmd.Parameters.Add("@PersonId", SqlDbType.Int);
                                cmd.Parameters.Add("@PersonType", SqlDbType.Char, 1).Value = TableName.GetPersonType();
                                foreach (int iId in ArchivedEntities)
                                {
                                    cmd.Parameters["@PersonId"].Value = iId;
                                    cmd.Connection = DB.OpenDatabaseConnection();
                                    if (cmd.Connection.State != ConnectionState.Open)
                                    {
                                        cmd.Connection.Open();
                                    }
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            DB.LogAuditAction("Erased " + Entity.EntityDisplayNames[TableName] + " " + DisplayName + " successfully");
                        }
                    }
                    else if (FieldName.IsVisitorPhotoHistory())
                    {
                        // Visitor photo history applies only to the visitors table; for other
                        // tables it is skipped without an error.
                        if (TableName.IsVisitors())
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.CommandType = CommandType.Text;
                                cmd.CommandText = "DELETE FROM VM_PhotoHistory WHERE VisitorId=@VisitorId";
                                cmd.Parameters.Add("@VisitorId", SqlDbType.Int);
                                foreach (int iId in ArchivedEntities)
                                {
                                    cmd.Parameters["@VisitorId"].Value = iId;
                                    cmd.Connection = DB.OpenDatabaseConnection();
                                    if (cmd.Connection.State != ConnectionState.Open)
                                    {
                                        cmd.Connection.Open();
                                    }
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            DB.LogAuditAction("Erased " + Entity.EntityDisplayNames[TableName] + " " + DisplayName + " successfully");
                        }
                    }
                    else if (FieldName.IsVisitHistory())
                    {
                        if (TableName.IsVisitors())
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.CommandType = CommandType.Text;
                                // Deletes every visit row for each archived visitor id.
                                cmd.CommandText = "DELETE FROM VM_Visit WHERE VisitorId=@VisitorId";
                                cmd.Parameters.Add("@VisitorId", SqlDbType.Int);
                                foreach (int iId in ArchivedEntities)
                                {
                                    cmd.Parameters["@VisitorId"].Value = iId;
                                    cmd.Connection = DB.OpenDatabaseConnection();
                                    if (cmd.Connection.State != ConnectionState.Open)
                                    {
                                        cmd.Connection.Open();
                                    }
                                    cmd.ExecuteNonQuery();
                                }
                            }
                            DB.LogAuditAction("Erased " + Entity.EntityDisplayNames[TableName] + " " + DisplayName + " successfully");
                        }
                    }
                    else
                    {
                        // A special attribute whose FieldName matches none of the handled names
                        // counts as one error.
                        Global.LastError = "Error erasing " + Entity.EntityDisplayNames[TableName] + " " + DisplayName + ":Special Attribute implementation is missing";
                        iErrors++;
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception counts as one error, and the connection is closed through DB
                // before the count is returned.
                Global.LastError = "Exception erasing " + Entity.EntityDisplayNames[TableName] + " " + DisplayName + " :" + ex.Message;
                iErrors++;
                DB.CloseDatabaseConnection();
            }
            return iErrors;
        }

        /// <summary>
        /// Builds the displayed value of this property for one record. Returns
        /// InstanceProperty.IgnoreProperty for fingerprint columns and unrecognised special
        /// attributes, and null after an exception. Otherwise it returns a new InstanceProperty for
        /// this property; a special attribute on a table it does not apply to comes back with no
        /// data set.
        /// </summary>
        public InstanceProperty GetInstanceProperty(int EntityId)
        {
            InstanceProperty instanceProperty = new InstanceProperty(this);
            try
            {
                if (ParameterType != null)
                {
                    if (FieldName.IsFPrint())
                    {
                        // Fingerprint columns are not shown.
                        instanceProperty = InstanceProperty.IgnoreProperty;
                    }
                    else
                    {
                        if ((FieldName.IsPhoto()) || (FieldName.IsPhotoBase64()))
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = DB.OpenDatabaseConnection();
                                cmd.CommandType = CommandType.Text;
                                // EntityId is an int, so its text is digits only. The table, field
                                // and key-field names come from this property and from
                                // Entity.EntityKeyField.
                                cmd.CommandText = "SELECT " + FieldName + " FROM " + TableName + " WHERE " + Entity.EntityKeyField[TableName] + "=" + EntityId.ToString();
                                if (cmd.Connection.State != ConnectionState.Open)
                                {
                                    cmd.Connection.Open();
                                }
                                object oData = cmd.ExecuteScalar();
                                // Base64 photos are stored as ASCII text in a byte column. The
                                // bytes are turned into a string and decoded, so the caller gets
                                // raw image bytes in both photo cases, while DBNull is passed on
                                // unchanged.
                                if ((FieldName.IsPhotoBase64()) && (oData != DBNull.Value))
                                {
                                    oData = Convert.FromBase64String(Encoding.ASCII.GetString((byte[])oData));
                                }
                                instanceProperty.SetData(oData);
                            }
                        }
                        else
                        {
                            using (SqlCommand cmd = new SqlCommand())
                            {
                                cmd.Connection = DB.OpenDatabaseConnection();
                                cmd.CommandType = CommandType.Text;
                                if (ParameterType.SqlDbType == SqlDbType.Image || ParameterType.SqlDbType == SqlDbType.Binary)
                                {
                                    // Other binary columns are shown as their size rather than
                                    // their contents, so a 2048-byte value becomes "2048 byte(s)"
                                    // and a null stays null.
                                    cmd.CommandText = "SELECT CASE WHEN " + FieldName + " IS NULL THEN NULL ELSE CAST(DATALENGTH(" + FieldName + ") AS nvarchar(100)) + ' byte(s)' END FROM " + TableName + " WHERE " + Entity.EntityKeyField[TableName] + "=" + EntityId.ToString();
                                }
                                else
                                {
                                    cmd.CommandText = "SELECT " + FieldName + " FROM " + TableName + " WHERE " + Entity.EntityKeyField[TableName] + "=" + EntityId.ToString();
                                }
                                if (cmd.Connection.State != ConnectionState.Open)
                                {
                                    cmd.Connection.Open();
                                }
                                object oData = cmd.ExecuteScalar();
                                instanceProperty.SetData(oData);
                            }
                        }
                    }
                }
                else if (FieldName.IsBiometricTemplates())
                {
                    if ((TableName.IsStudents()) || (TableName.IsStaff()) || (TableName.IsVisitors()))
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = DB.OpenDatabaseConnection();
                            cmd.CommandType = CommandType.Text;
                            cmd.Parameters.Add("@PersonId", SqlDbType.Int).Value = EntityId;
                            if (TableName.IsStudents())
                            {
                                // Sums the sizes of every template source for the student. UNION
                                // ALL keeps every row, so two sources with the same byte count are
                                // both counted.
                                cmd.CommandText = "SELECT COALESCE(SUM(COALESCE(ByteCount, 0)), 0) FROM (SELECT CASE WHEN FPrintSG IS NULL THEN 0 ELSE DATALENGTH(FPrintSG) END " +
                                    "+ CASE WHEN FPrintNT IS NULL THEN 0 ELSE DATALENGTH(FPrintNT) END " +
                                    "+ CASE WHEN FPrintWW1 IS NULL THEN 0 ELSE DATALENGTH(FPrintWW1) END " +
                                    "+ CASE WHEN FPrintWW2 IS NULL THEN 0 ELSE DATALENGTH(FPrintWW2) END " +
                                    "+ CASE WHEN FPrintWW3 IS NULL THEN 0 ELSE DATALENGTH(FPrintWW3) END " +
                                    "+ CASE WHEN FPrintWW IS NULL THEN 0 ELSE DATALENGTH(FPrintWW) END AS ByteCount " +
                                    "FROM Students WHERE StudentId=@PersonId" +
                                    " UNION ALL SELECT CASE WHEN FPrintVF IS NULL THEN 0 ELSE DATALENGTH(FPrintVF) END + CASE WHEN FPrintFC IS NULL THEN 0 ELSE DATALENGTH(FPrintFC) END AS ByteCount FROM StudentTemplates WHERE StudentId=@PersonId" +
                                    " UNION ALL SELECT SUM(CASE WHEN Template IS NULL THEN 0 ELSE DATALENGTH(Template) END) AS ByteCount FROM BiometricTemplates WHERE PersonId=@PersonId AND PersonType=@PersonType) StudentBiometrics";
                                // The person type binds @PersonType in the BiometricTemplates part
                                // of each query: S for students, T for staff and V for visitors.
                                cmd.Parameters.Add("@PersonType", SqlDbType.Char, 1).Value = "S";
                            }
                            else if (TableName.IsStaff())
                            {
                                // For staff, only the two fingerprint columns on LR_Staff are
                                // summed, together with the template table and BiometricTemplates.
                                // SUM skips null Template values, and the outer COALESCE turns an
                                // empty result into 0.
                                cmd.CommandText = "SELECT COALESCE(SUM(COALESCE(ByteCount, 0)), 0) FROM (SELECT CASE WHEN FPrintSG IS NULL THEN 0 ELSE DATALENGTH(FPrintSG) END " +
                                    "+ CASE WHEN FPrintNT IS NULL THEN 0 ELSE DATALENGTH(FPrintNT) END AS ByteCount " +
                                    "FROM LR_Staff WHERE StaffId=@PersonId UNION ALL SELECT CASE WHEN FPrintVF IS NULL THEN 0 ELSE DATALENGTH(FPrintVF) END + CASE WHEN FPrintFC IS NULL THEN 0 ELSE DATALENGTH(FPrintFC) END AS ByteCount FROM StaffTemplates WHERE StaffId=@PersonId" +
                                    " UNION ALL SELECT SUM(DATALENGTH(Template)) AS ByteCount FROM BiometricTemplates WHERE PersonId=@PersonId AND PersonType=@PersonType) StaffBiometrics";
                                cmd.Parameters.Add("@PersonType", SqlDbType.Char, 1).Value = "T";
                            }
                            else if (TableName.IsVisitors())
                            {
                                // Visitors have templates only in BiometricTemplates, and COALESCE
                                // returns 0 when there are none.
                                cmd.CommandText = "SELECT COALESCE(SUM(DATALENGTH(Template)), 0) AS ByteCount FROM BiometricTemplates WHERE PersonId=@PersonId AND PersonType=@PersonType";
                                cmd.Parameters.Add("@PersonType", SqlDbType.Char, 1).Value = "V";
                            }
                            if (cmd.Connection.State != ConnectionState.Open)
                            {
                                cmd.Connection.Open();
                            }
                            object oData = cmd.ExecuteScalar();
                            int iByteCount = 0;
                            // The total is shown as text, so 512 plus 1024 bytes gives "1536
                            // byte(s)". A total of 0 becomes null, so the record shows no template
                            // data.
                            if (oData != null && oData != DBNull.Value)
                            {
                                iByteCount = int.Parse(oData.ToString());
                                if (iByteCount == 0)
                                    oData = null;
                                else
                                    oData = iByteCount.ToString() + " byte(s)";
                            }
                            instanceProperty.SetData(oData);
                        }
                    }
                }
                else if ((FieldName.IsVisitorPhotoHistory()) || (FieldName.IsVisitHistory()))
                {
                    if (TableName.IsVisitors())
                    {
                        using (SqlCommand cmd = new SqlCommand())
                        {
                            cmd.Connection = DB.OpenDatabaseConnection();
                            cmd.CommandType = CommandType.Text;
                            if (FieldName.IsVisitorPhotoHistory())
                            {
                                // Each history row is added separately in the query's order,
                                // newest first.
                                cmd.CommandText = "SELECT TakenAt, Photo FROM VM_PhotoHistory WHERE " + Entity.EntityKeyField[TableName] + "=" + EntityId.ToString() + " ORDER BY TakenAt DESC";
                            }
                            else if (FieldName.IsVisitHistory())
                            {
                                cmd.CommandText = "SELECT CAST(DateOfVisit AS date) AS DateOfVisit, SignedInAt, SignedOutAt, LastName, FirstName, Organisation, Reason, VehicleReg, DBSNo, Telephone, CustomField1, CustomField2 FROM VM_Visit WHERE " + Entity.EntityKeyField[TableName] + "=" + EntityId.ToString() + " ORDER BY DateOfVisit DESC, SignedInAt DESC";
                            }
                            // Fill opens a closed connection itself and closes it again
                            // afterwards, so no explicit Open is needed here.
                            SqlDataAdapter adap = new SqlDataAdapter(cmd);
                            DataSet ds = new DataSet();
                            adap.Fill(ds, "History");
                            foreach (DataRow dr in ds.Tables["History"].Rows)
                            {
                                instanceProperty.AddData(dr);
                            }
                        }
                    }
                }
                else
                {
                    // Special attributes with no display branch are ignored rather than shown.
                    instanceProperty = InstanceProperty.IgnoreProperty;
                }
            }
            catch (Exception ex)
            {
                Global.LastError = "Exception loading instance property value + " + Entity.EntityDisplayNames[TableName] + " " + DisplayName + " :" + ex.Message;
                // The caller gets null on failure, which is distinct from IgnoreProperty, and the
                // connection is closed through DB.
                instanceProperty = null;
                DB.CloseDatabaseConnection();
            }
            return instanceProperty;
        }
    }
}
