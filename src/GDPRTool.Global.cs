/*
 * Holds the tool's process-wide state and its start-up routines. The message-box helpers always
 * caption with AppTitle, and the connection string is built from SQLServer and Database using
 * Windows authentication. SetupEntities first counts BS_Server rows in SystemVariables to set the
 * TalsaTix flag, then rebuilds the static maps on Entity and Entities that describe the student,
 * staff and visitor tables: display name, key column, MIS flag, one entry per column and the
 * grouped special removals. TestConnection looks up the current login as an active staff row with
 * SecurityLevel 1, storing the name or an error and an audit entry. EnforcePolicy drops the cached
 * Entities so a fresh one is built, and SavePolicy saves whichever instance is cached.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Windows.Forms;

namespace GDPRTool
{
    /// <summary>
    /// Every member is static and unsynchronised, so values set here are seen by every caller in
    /// the process.
    /// </summary>
    public static class Global
    {
        /// <summary>
        /// Shortest form, with an OK button and the Information icon. All three overloads end in
        /// the three-argument version, so the caption is always AppTitle.
        /// </summary>
        public static DialogResult ShowMessage(string Msg)
        {
            return ShowMessage(Msg, MessageBoxButtons.OK, MessageBoxIcon.Information);
        }

        /// <summary>
        /// Keeps the single OK button but lets the caller pick the icon, for example
        /// MessageBoxIcon.Error for a failure.
        /// </summary>
        public static DialogResult ShowMessage(string Msg, MessageBoxIcon Icon)
        {
            return ShowMessage(Msg, MessageBoxButtons.OK, Icon);
        }

        /// <summary>
        /// Returns the button the user pressed, which can differ from OK only when Btns offers a
        /// choice such as YesNo. AppTitle is read at the moment of the call, so the caption is
        /// blank until AppTitle is assigned.
        /// </summary>
        public static DialogResult ShowMessage(string Msg, MessageBoxButtons Btns, MessageBoxIcon Icon)
        {
            return MessageBox.Show(Msg, AppTitle, Btns, Icon);
        }

        /// <summary>
        /// Server part of the connection string, stored as given with no validation.
        /// </summary>
        public static string SQLServer
        {
            get; set;
        }

        public static string Database
        {
            get; set;
        }

        /// <summary>
        /// Rebuilt on every read, so a change to SQLServer or Database takes effect on the next
        /// connection. With SQLServer "srv01" and Database "lr" it yields "Data Source = srv01;
        /// Initial Catalog = lr; Integrated Security = True". A null part concatenates as empty
        /// text. Integrated Security makes SQL Server authenticate the Windows identity of the
        /// running process rather than a SQL login.
        /// </summary>
        public static string ConnectionString
        {
            get
            {
                return "Data Source = " + SQLServer + "; Initial Catalog = " + Database + "; Integrated Security = True";
            }
        }

        /// <summary>
        /// Created on first read and recreated whenever the cached instance reports a Count of 0,
        /// so an empty collection is rebuilt on the next read rather than kept. A non-empty
        /// instance is reused until EnforcePolicy clears the field.
        /// </summary>
        public static Entities Entities
        {
            get
            {
                if (_Entities == null || _Entities.Count == 0)
                {
                    _Entities = new Entities(); 
                }
                return _Entities;
            }
        }

        /// <summary>
        /// Backing field for Entities. It is null until the first read and is reset to null by
        /// EnforcePolicy.
        /// </summary>
        static Entities _Entities = null;

        /// <summary>
        /// Set by TestConnection only on its failure paths and not cleared when it succeeds, so
        /// read it only after a false result.
        /// </summary>
        public static string LastError { get; set; }

        /// <summary>
        /// Caption for every ShowMessage box, empty by default.
        /// </summary>
        public static string AppTitle = "";

        /// <summary>
        /// SetupEntities sets this to true when exactly one non-null BS_Server value exists, and to
        /// false on any other count or on any failure of that query.
        /// </summary>
        public static bool TalsaTixConfigured = false;

        /// <summary>
        /// Whether someone can see the window. Under Mono UserInteractive is always false, so a
        /// display (DISPLAY set) counts as interactive too.
        /// </summary>
        public static bool Interactive => Environment.UserInteractive || !string.IsNullOrEmpty(Environment.GetEnvironmentVariable("DISPLAY"));

        /// <summary>
        /// Clearing the cached field forces the Entities getter on the next line to construct a new
        /// instance, so the policy runs against a fresh collection rather than one built earlier.
        /// Returns true only when Entities.EnforcePolicy returns 0; any other return value gives
        /// false.
        /// </summary>
        public static bool EnforcePolicy()
        {
            _Entities = null;

            return Entities.EnforcePolicy() == 0;
        }

        /// <summary>
        /// Saves the instance cached by the last read of Entities, such as the one EnforcePolicy
        /// just built. It reads the field directly and does not create a collection, so it relies
        /// on Entities having been read at least once.
        /// </summary>
        public static bool SavePolicy()
        {
            return _Entities.Save();
        }

        /// <summary>
        /// This must run before the entity maps are read. Every dictionary and the table list are
        /// replaced here, so calling it again discards earlier entries and does not trip
        /// duplicate-key errors on Add. The TalsaTix flag has to be set first because the
        /// special-property lists below copy its value when they are built.
        /// </summary>
        public static void SetupEntities()
        {
            // Check for TalsaTix first.
            try
            {
                // The command is disposed at the end of this block. The connection comes from DB
                // and may already be open, hence the state check below.
                using (SqlCommand Sql = new SqlCommand())
                {
                    Sql.Connection = DB.OpenDatabaseConnection();
                    Sql.CommandType = CommandType.Text;
                    // TalsaTix is treated as configured only when exactly one non-null BS_Server row
                    // exists. A count of 0 or 2 leaves it off.
                    Sql.CommandText = "SELECT COUNT(*) FROM SystemVariables WHERE Parameter = 'BS_Server' AND sValue IS NOT NULL";

                    // Opening only when the connection is not yet open avoids the
                    // InvalidOperationException that SqlConnection.Open throws on an already open
                    // connection.
                    if (Sql.Connection.State != ConnectionState.Open)
                    {
                        Sql.Connection.Open();
                    }

                    // COUNT(*) always yields one row, so the null and DBNull checks only guard
                    // unusual results. A count of 1 sets the flag; 0 or 3 clears it.
                    var BS = Sql.ExecuteScalar();
                    if (BS != null && BS != DBNull.Value)
                    {
                        TalsaTixConfigured = Convert.ToInt32(BS).Equals(1);
                    }
                    else
                    {
                        TalsaTixConfigured = false;
                    }
                }
            }
            catch (Exception)
            {
                // Any failure here, such as no reachable server or a missing SystemVariables
                // table, turns TalsaTix off instead of stopping setup, so the entity maps below
                // are still built.
                TalsaTixConfigured = false;
            }



            // Each of the three sections below adds exactly one key per map, using the table name
            // held in ET. All five dictionaries therefore end up keyed by the same three table
            // names, and TableNames lists them in the order students, staff, visitors.
            Entities.TableNames = new List<string>();
            Entity.EntityDisplayNames = new Dictionary<string, string>();
            Entity.EntityKeyField = new Dictionary<string, string>();
            Entity.EntityUnderMISControl = new Dictionary<string, bool>();
            Entity.EntityProperties = new Dictionary<string, EntityProperties>();
            Entity.SpecialProperties = new Dictionary<string, EntityProperties>();

            // ET and P are scratch variables reused by each section. A new EntityProperties is
            // created before every Add, so no two map entries share a list.
            string ET = "";
            EntityProperties P = null;

            // STUDENTS //
            ET = Entities.StudentsTable; Entities.TableNames.Add(ET);
            // Display name for the student table. Keying it by ET ties it to the other entries for
            // the same table.
            Entity.EntityDisplayNames.Add(ET, "Student");
            // StudentId is registered as the key column. It is also the first entry in the
            // property list below, where it is passed false.
            Entity.EntityKeyField.Add(ET, "StudentId");
            // Students and staff are marked true here; visitors are marked false.
            Entity.EntityUnderMISControl.Add(ET, true);
            // Each column entry gets its own new SqlParameter named @EraseValue, with a SQL type
            // and, for Char, NVarChar and Binary, a size (for example Char 40 for LastName). Every
            // entry passed true also passes a sixth value: DBNull.Value, an empty string or "N".
            // Some false entries, such as MISPhotoUpdated, pass one too, and the rest pass only
            // five arguments.
            P = new EntityProperties
            {
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "StudentId", "Internal Student Identifier", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "Adno", "Admission Number (Numeric)", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 40), "LastName", "Last Name", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 40), "Firstname", "First Name", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "FormId", "FormId", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 2), "RegGroup", "1st Generation Matching Group", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "RegGroupUpdateable", "RegGroupUpdateable", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 6), "PinCode", "Legacy PIN Code", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "IsActive", "Active Flag", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Binary, 400), "FPrintSG", "SecuGen Template", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "Connx", "Connexions Flag", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "RegQuality", "Template Quality", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "RegSecurity", "Matching Security", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "VerifySecurity", "Verification Security", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 40), "MISId", "MIS Identifier", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 16), "FormName", "Registration Group Name", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "Year", "NC Year", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "EnrolledDigit", "Enrolled Digit", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.DateTime), "DOB", "Date of Birth", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "Gender", "Gender", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "EMA", "EMA Flag", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "FreeLunch", "Free School Meal Eligibility", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "IsBoarder", "Boarder Flag", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 5), "Ethnicity", "Ethnicity", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "Imported", "Imported Flag", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 6), "IPin", "Individual PIN", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Image), "PhotoBase64", "Photograph (Base64 Encoded)", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Image), "Photo", "Photograph", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Binary, 1000), "FPrintNT", "VeriFinger v4.2 Template", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 25), "MISId2", "Admission Number (String)", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 25), "CustomId", "Custom Identifier", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 10), "LunchType", "Lunch Type", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "PreAdmission", "Pre-Admission Flag", true, "N"),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "IPinRegistration", "Access Method", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.DateTime), "LastEnrolment", "Date of Last Enrolment", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "MISPhotoUpdated", "Photo Change Flag", false, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "LunchEntitlement", "Lunch Entitlement Status", true, "N"),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "LessonActive", "LessonActive", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "Flag1", "Attendance Primary Flag", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "Flag2", "Attendance Secondary Flag", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "CashlessActive", "CashlessActive", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Image), "FPrintWW1", "FPrintWW1", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Image), "FPrintWW2", "FPrintWW2", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Image), "FPrintWW3", "FPrintWW3", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.DateTime), "StartedOn", "StartedOn", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.DateTime), "LeftOn", "LeftOn", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Binary, 4000), "FPrintWW", "FPrintWW", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "FPrintWWLen", "FPrintWWLen", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 25), "ExamNumber", "Examination Number", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "UpdatedOffline", "UpdatedOffline", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 20), "CardSerialNb", "Card Number (Primary)", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "SecServerId", "SecServerId", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "FPrintNTSize", "FPrintNTSize", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 20), "UPN", "UPN", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "ImportSource", "ImportSource", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 25), "Username", "AD Username", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 36), "ExternalID", "MIS External Identifier", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "MISSystemId", "MISSystemId", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 40), "OnlinePaymentId", "Online Payment Identifier", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 100), "ContactEmailAddress", "First Day Contact Email Address", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "PhotoImportSource", "PhotoImportSource", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "BioConsent", "Biometric Consent", true, "N"),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "FreeBreakfast", "Free Breakfast Eligibility", true, "N"),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 20), "CardSerialNb2", "Card Number (Secondary)", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "EnrolmentStatus", "Enrolment Status", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "FSMEver6", "FSM Ever 6 Indicator", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "PupilPremium", "Pupil Premium Indicator", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "LRPhotoVersion", "Live Register Photo Version", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "MISPhotoVersion", "MIS Photo Version", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "OriginalPhotoSize", "Original Photo Size", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "MaxPhotoSize", "Maximum Photo Size", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "HomeSiteId", "Home Site Identifier", true, DBNull.Value),
            };
            // The column list is stored under the table name. The special list built next goes
            // into a separate map, so column entries and grouped removals never share a list.
            Entity.EntityProperties.Add(ET, P);
            // Special properties are grouped removals that go beyond a single column. The TalsaTix
            // import log entry is enabled only when TalsaTix was detected above.
            P = new EntityProperties
            {
                new EntityProperty(ET, EntityProperties.BiometricTemplates, "All Biometric Templates", true, true),
                new EntityProperty(ET, EntityProperties.TalsaTixImportLog, "TalsaTix Import Log", TalsaTixConfigured, true),
            };
            // Both special entries pass true as their last argument. Only the TalsaTix entry has a
            // variable fourth argument.
            Entity.SpecialProperties.Add(ET, P);



            // STAFF //
            ET = Entities.StaffTable; Entities.TableNames.Add(ET);
            // Same pattern as the student section, keyed by Entities.StaffTable with StaffId as
            // the key column.
            Entity.EntityDisplayNames.Add(ET, "Staff");
            Entity.EntityKeyField.Add(ET, "StaffId");
            Entity.EntityUnderMISControl.Add(ET, true);
            // Among the column entries, MISStaffId is the only one given null in place of an
            // @EraseValue parameter, and it is passed false. The permission columns with "Revoke
            // ..." display names (SecurityLevel, AllowLunches, StaffRegistration,
            // AllowTaskScheduler) are all passed false; AllowTaskScheduler is the only one of them
            // with a sixth value, "N".
            P = new EntityProperties
            {
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "StaffId", "Internal Staff Identifier", false),
                new EntityProperty(ET, null, "MISStaffId", "MIS Identifier", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 40), "LastName", "Last Name", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 40), "FirstName", "First Name", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 15), "Title", "Title", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "StaffType", "Staff Type", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "IsActive", "IsActive", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 25), "Username", "AD Username", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Binary, 400), "FPrintSG", "FPrintSG", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "EnrolledDigit", "EnrolledDigit", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "RegQuality", "RegQuality", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "RegSecurity", "RegSecurity", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "VerifySecurity", "VerifySecurity", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "SecurityLevel", "Revoke Student Management Permission", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 2), "MatchingGroup", "1st Generation Matching Group", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "MatchingGroupUpdateable", "MatchingGroupUpdateable", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "Imported", "Imported", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 6), "IPin", "Individual PIN", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 15), "Initials", "Initials", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Image), "PhotoBase64", "Photograph (Base64 Encoded)", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Image), "Photo", "Photograph", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Binary, 1000), "FPrintNT", "FPrintNT", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.DateTime), "LastEnrolment", "Date of Last Enrolment", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "IPinRegistration", "Access Method", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "MISPhotoUpdated", "MISPhotoUpdated", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "AllowLunches", "Revoke Lunch Management Permission", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "CashlessActive", "CashlessActive", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "TeachingStaff", "Teaching/Support Staff Flag", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "StaffRegistration", "Revoke Staff Management Permission", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 6), "PinCode", "Legacy PIN Code", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 20), "MISStaffId2", "Secondary MIS Identifier", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 20), "CardSerialNb", "Card Number (Primary)", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "SecServerId", "SecServerId", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "FPrintNTSize", "FPrintNTSize", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 100), "EmailAddress", "Email Address", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "ImportSource", "ImportSource", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "AllowTaskScheduler", "Revoke Task Scheduler Permission", false, "N"),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "DefaultGroup", "Default Group", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 36), "ExternalID", "MIS External Identifier", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "MISSystemId", "MISSystemId", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "PhotoImportSource", "PhotoImportSource", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "LunchEntitlement", "Remove Lunch Entitlement", false, "N"),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "FutureStaff", "Future Staff Flag", true, "N"),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 20), "CardSerialNb2", "Card Number (Secondary)", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 10), "StaffCode", "Staff Code", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 40), "OnlinePaymentId", "Online Payment Identifier", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "LRPhotoVersion", "Live Register Photo Version", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "MISPhotoVersion", "MIS Photo Version", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "OriginalPhotoSize", "Original Photo Size", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "MaxPhotoSize", "Maximum Photo Size", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "HomeSiteId", "Home Site Identifier", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 50), "UserCode", "User Code", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "PartTime", "Part Time Teaching Flag", true, DBNull.Value),

            };
            // Stored under the staff table name, so lookups by table find this list.
            Entity.EntityProperties.Add(ET, P);
            // Staff get the same two special removals as students, with the TalsaTix entry again
            // following the detected flag.
            P = new EntityProperties
            {
                new EntityProperty(ET, EntityProperties.BiometricTemplates, "All Biometric Templates", true, true),
                new EntityProperty(ET, EntityProperties.TalsaTixImportLog, "TalsaTix Import Log", TalsaTixConfigured, true),
            };
            Entity.SpecialProperties.Add(ET, P);

            // VISITORS //
            ET = Entities.VisitorsTable; Entities.TableNames.Add(ET);
            // Same pattern again, keyed by Entities.VisitorsTable with VisitorId as the key
            // column.
            Entity.EntityDisplayNames.Add(ET, "Visitor");
            Entity.EntityKeyField.Add(ET, "VisitorId");
            // Visitors are the only table marked false.
            Entity.EntityUnderMISControl.Add(ET, false);
            // This is the only list with a numeric replacement value: VisitorType passes 0 rather
            // than DBNull.Value or text. LastEnrolment is passed false yet still carries
            // DBNull.Value as a sixth argument.
            P = new EntityProperties
            {
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "VisitorId", "Internal Visitor Identifier", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 40), "LastName", "Last Name", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 40), "FirstName", "First Name", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 15), "Title", "Title", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "IsActive", "IsActive", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 6), "IPin", "Individual PIN", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "IPinEnabled", "Access Method", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.DateTime), "ValidFrom", "Valid from Date", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.DateTime), "ValidTo", "Valid to Date", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "VisitorType", "Visitor Type", true, 0),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "Gender", "Gender", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Char, 1), "CRBChecked", "DBS Checked Flag", true, "N"),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "RegQuality", "RegQuality", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "RegSecurity", "RegSecurity", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "VerifySecurity", "VerifySecurity", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Int), "EnrolledDigit", "EnrolledDigit", false),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.DateTime), "LastEnrolment", "Date of Last Enrolment", false, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 20), "CardSerialNb", "Card Number (Primary)", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Image), "PhotoBase64", "Photograph (Base64 Encoded)", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.Image), "Photo", "Photograph", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 50), "Organisation", "Organisation", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.DateTime), "CRBDate", "Date of DBS check", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 25), "CRBRef", "DBS Reference Number", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 25), "Telephone", "Telephone Number", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 15), "VehicleReg", "Vehicle Registration", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.DateTime), "LastBadgePrinted", "Date Last Badge Printed", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.DateTime), "NextVisitStart", "Start Date of Next Visit", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.DateTime), "NextVisitEnd", "End Date of Next Visit", true, DBNull.Value),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 20), "CardSerialNb2", "Card Number (Secondary)", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 50), "DBSCheckedBy", "DBS Checked By", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 50), "CustomField1", "Custom Field 1", true, ""),
                new EntityProperty(ET, new SqlParameter("@EraseValue", SqlDbType.NVarChar, 50), "CustomField2", "Custom Field 2", true, ""),
            };
            Entity.EntityProperties.Add(ET, P);
            // Visitors get four special removals: the two shared ones plus photo history and visit
            // history. All pass true as their fourth argument except the TalsaTix entry, which
            // follows the flag.
            P = new EntityProperties
            {
                new EntityProperty(ET, EntityProperties.BiometricTemplates, "All Biometric Templates", true, true),
                new EntityProperty(ET, EntityProperties.TalsaTixImportLog, "TalsaTix Import Log", TalsaTixConfigured, true),
                new EntityProperty(ET, EntityProperties.VisitorPhotoHistory, "Photo History", true, true),
                new EntityProperty(ET, EntityProperties.VisitHistory, "Visit History", true, true),
            };
            Entity.SpecialProperties.Add(ET, P);
        }

        // Tests that the identity currently running the tool is able
        // to connect to the configured database, and that the identity has
        // sufficient privileges to perform the data privacy tasks.
        public static bool TestConnection()
        {
            // Starts false and is set true only on the success branch, so an unmatched login, a
            // failed query or any exception all return false.
            bool Result = false;

            try
            {
                // The connection is obtained outside the using block. The finally below calls
                // DB.CloseDatabaseConnection on every path, including exceptions.
                SqlConnection Conn = DB.OpenDatabaseConnection();
                using (SqlCommand Sql = new SqlCommand())
                {
                    Sql.Connection = Conn;
                    Sql.CommandType = CommandType.Text;
                    Sql.CommandText = "SELECT "
                                      + "RTRIM(COALESCE(FirstName, '?')) + ' ' + RTRIM(COALESCE(LastName, '?')) "
                                      + "FROM LR_Staff "
                                      + "WHERE "
                                      + "LEN(COALESCE(Username, ''))>0 "
                                      + "AND (UPPER(Username)=UPPER(@Username) OR (CHARINDEX('\\', @Username)>0 AND UPPER(Username)=UPPER(RIGHT(@Username, LEN(@Username)-CHARINDEX('\\', @Username))))) "
                                      + "AND SecurityLevel=1 AND COALESCE(IsActive, 'N')='Y'";
                    // The login name from DB.CurrentUsername is passed as an NVarChar parameter of
                    // size 50 rather than being spliced into the SQL text.
                    Sql.Parameters.Add("@Username", SqlDbType.NVarChar, 50).Value = DB.CurrentUsername;

                    if (Conn.State != ConnectionState.Open)
                    {
                        Conn.Open();
                    }

                    // ExecuteScalar gives the first column of the first row, or null when no row
                    // matches. If several staff rows match, only the first name returned is used.
                    var U = Sql.ExecuteScalar();
                    if (U != null && U != DBNull.Value)
                    {
                        // The matched name is kept in DB.CurrentName; nothing is stored there on a
                        // refusal or an error.
                        DB.CurrentName = U.ToString(); 
                        Result = true;
                    }
                    else
                    {
                        // Message for the caller to read after the false return.
                        LastError = "You do not have sufficient permission to run this tool";
                        // The audit entry is written only if DB.InitPersistentStorage reports
                        // success. The refusal is returned either way.
                        if (DB.InitPersistentStorage())
                        {
                            DB.LogAuditAction("Unauthorised attempt to run tool by [" + DB.CurrentUsername + "]");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // Connection and query failures become a LastError message with this prefix, and
                // Result stays false.
                LastError = "SQL Connection Error:" + e.Message;
            }
            finally
            {
                // Runs on every path: success, refusal or exception.
                DB.CloseDatabaseConnection();
            }

            return Result;
        }
    }
}
