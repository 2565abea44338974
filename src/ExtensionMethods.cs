/*
 * Extension methods that test a table or field name against known entity and property names, and
 * map an entity table name to a one-letter person type. The equality tests ignore case under the
 * current culture. IsFPrint is a case-sensitive substring check instead. Calling any of these
 * methods on a null string throws.
 */
using System;
using System.Linq;

namespace GDPRTool
{
    static class ExtensionMethods
    {
        public static bool IsBiometricTemplates(this string s) { return s.Equals(EntityProperties.BiometricTemplates, StringComparison.CurrentCultureIgnoreCase); }
        public static bool IsBioStoreImportLog(this string s) { return s.Equals(EntityProperties.BioStoreImportLog, StringComparison.CurrentCultureIgnoreCase); }
        public static bool IsVisitorPhotoHistory(this string s) { return s.Equals(EntityProperties.VisitorPhotoHistory, StringComparison.CurrentCultureIgnoreCase); }
        public static bool IsVisitHistory(this string s) { return s.Equals(EntityProperties.VisitHistory, StringComparison.CurrentCultureIgnoreCase); }
        public static bool IsStudents(this string s) { return s.Equals(Entities.StudentsTable, StringComparison.CurrentCultureIgnoreCase); }
        public static bool IsStaff(this string s) { return s.Equals(Entities.StaffTable, StringComparison.CurrentCultureIgnoreCase); }
        public static bool IsVisitors(this string s) { return s.Equals(Entities.VisitorsTable, StringComparison.CurrentCultureIgnoreCase); }
        public static bool IsPhoto(this string s) { return s.Equals("Photo", StringComparison.CurrentCultureIgnoreCase); }
        public static bool IsPhotoBase64(this string s) { return s.Equals("PhotoBase64", StringComparison.CurrentCultureIgnoreCase); }
        /// <summary>
        /// Matches anywhere in the name and is case-sensitive, so a name containing fprint in lower
        /// case does not match.
        /// </summary>
        public static bool IsFPrint(this string s) { return s.Contains("FPrint"); }
        /// <summary>
        /// Checks students, then staff, then visitors. The staff table name returns T, and any name
        /// matching none of the three returns X.
        /// </summary>
        public static string GetPersonType(this string s)
        {
            if (IsStudents(s)) return "S";
            if (IsStaff(s)) return "T";
            if (IsVisitors(s)) return "V";
            return "X";
        }
        
    }
}
