/*
 * Holds one Entity per table name and runs save and policy-enforcement passes across them. The
 * constructor calls Global.SetupEntities before reading the static TableNames. Save and
 * EnforcePolicy each close the database connection and re-initialise persistent storage before
 * touching any entity. Save stops at the first entity that fails, while EnforcePolicy visits every
 * entity and sums their errors and warnings into one outcome. That outcome is written to the audit
 * log, the event log and Global.LastError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;

namespace GDPRTool
{
    public class Entities : List<Entity>
    {

        /// <summary>
        /// Stays null until assigned; the constructor iterates it right after Global.SetupEntities,
        /// so it must be non-null by then.
        /// </summary>
        public static List<string> TableNames = null;

        public static readonly string StudentsTable = "Students";

        public static readonly string StaffTable = "LR_Staff";

        public static readonly string VisitorsTable = "ACCESS_Visitor";

        public static readonly int ErasurePercentageWarning = 30;

        public Entities()
        {
            Global.SetupEntities();
            foreach (string Table in Entities.TableNames)
            {
                this.Add(new Entity(Table));
            }
        }

        /// <summary>
        /// Linear search comparing names case-insensitively under the current culture; returns the
        /// first match, or null when no entity has that table name.
        /// </summary>
        public Entity GetEntity(string TableName)
        {
            Entity TableEntity = null;
            foreach (Entity Entity in this)
            {
                if(Entity.TableName.Equals(TableName, StringComparison.CurrentCultureIgnoreCase))
                {
                    TableEntity = Entity;
                    break;
                }
            }
            return TableEntity;
        }

        public bool Save()
        {
            DB.CloseDatabaseConnection();
            bool Result = DB.InitPersistentStorage();
            // If storage cannot be initialised, no entity is saved and false is returned.
            if(Result)
            {
                foreach (Entity Entity in this)
                {
                    Result = Entity.Save();
                    if (!Result) break;
                }
            }
            return Result;
        }

        public int EnforcePolicy()
        {
            DB.CloseDatabaseConnection();
            DB.LogAuditAction(Global.AppTitle + " - Enforcing Policy...");
            // Only the wording of the audit entry differs between interactive and unattended runs.
            if (Global.Interactive) DB.LogAuditAction("Policy is being enforced by " + DB.CurrentName + " [" + DB.CurrentUsername + "]");
            else DB.LogAuditAction("Policy is being enforced unattended by " + DB.CurrentName + " [" + DB.CurrentUsername + "]");

            EnforceResult FinalEnforceResult = new EnforceResult();
            EnforceResult EnforceResult = null;
            // A failed storage initialisation enforces no entity and counts as one error.
            if(DB.InitPersistentStorage())
            {
                foreach (Entity Entity in this)
                {
                    EnforceResult = Entity.EnforcePolicy();
                    // Global.LastError is logged only when this entity reported errors and the
                    // message is non-empty.
                    if (EnforceResult.Errors > 0) if(Global.LastError != null && Global.LastError.Length > 0) DB.LogAuditAction(Global.LastError);
                    FinalEnforceResult.Update(EnforceResult);
                }
            }
            else FinalEnforceResult.Errors++;
            // The totals choose message, severity and event id: 1000 clean, 1001 warnings only,
            // 1002 errors only, 1003 both; e.g. 2 warnings and 0 errors give "Completed With 2
            // Warning(s)" as a Warning with id 1001.
            if (FinalEnforceResult.Errors == 0 && FinalEnforceResult.Warnings == 0)
            {
                Global.LastError = "Completed Successfully";
                DB.LogAuditAction(Global.AppTitle + " - " + Global.LastError);
                DB.LogEventLog(Global.LastError, EventLogEntryType.Information, 1000);
            }
            else if (FinalEnforceResult.Errors == 0)
            {
                Global.LastError = "Completed With " + FinalEnforceResult.Warnings + " Warning(s)";
                DB.LogAuditAction(Global.AppTitle + " - Completed With " + FinalEnforceResult.Warnings + " Warning(s)");
                DB.LogEventLog(Global.LastError, EventLogEntryType.Warning, 1001);
            }
            else if(FinalEnforceResult.Warnings == 0)
            {
                Global.LastError = "Completed With " + FinalEnforceResult.Errors + " Error(s)";
                DB.LogAuditAction(Global.AppTitle + " - Completed With " + FinalEnforceResult.Errors + " Error(s)");
                DB.LogEventLog(Global.LastError, EventLogEntryType.Error, 1002);
            }
            else
            {
                Global.LastError = "Completed With " + FinalEnforceResult.Warnings + " Warning(s) and " + FinalEnforceResult.Errors + " Error(s)";
                DB.LogAuditAction(Global.AppTitle + " - Completed With " + FinalEnforceResult.Warnings + " Warning(s) and " + FinalEnforceResult.Errors + " Error(s)");
                DB.LogEventLog(Global.LastError, EventLogEntryType.Error, 1003);
            }
            // Zero means success; e.g. 1 error and 3 warnings return 4.
            return FinalEnforceResult.Errors + FinalEnforceResult.Warnings;
        }
    }
}
