using System.Collections.Generic;

namespace GDPRTool
{
    /// <summary>
    /// The properties of one entity, and the field names of the special properties that are
    /// erased by deleting rows in other tables rather than by resetting a column.
    /// </summary>
    public class EntityProperties : List<EntityProperty>
    {
        public static readonly string BiometricTemplates = "BiometricTemplates";
        public static readonly string VisitorPhotoHistory = "VisitorPhotoHistory";
        public static readonly string VisitHistory = "VisitHistory";
        public static readonly string BioStoreImportLog = "BioStoreImportLog";
        // The TalsaTix import log is the BioStore import log (AUDIT_BS_UserDetails) under the
        // name it is shown by, so both names erase through the IsBioStoreImportLog branch.
        public static readonly string TalsaTixImportLog = BioStoreImportLog;
    }
}
