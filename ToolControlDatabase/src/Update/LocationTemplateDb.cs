using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlDatabase.ChangeLogging;
using ToolControlDatabase.Getters;
using ToolControlOperations.EventLog.DbChange;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;
using static ToolControlDatabase.Update.DbRowHelper;

namespace ToolControlDatabase.Update
{
    /// <summary>
    /// Data access for LocationTemplates and LocationTemplates_Generics: a template lists the
    /// generics (sub-locations) a work location built from it offers, each with or without a work
    /// order.
    /// </summary>
    public class LocationTemplateDb : IDbUpdaterBulk<WcfTemplate>, IDbUpdaterBulk<WcfTemplate_Generic>
    {
        private readonly DbConnection mDbConnection;
        private readonly bool mUseDbIdentity;
        private readonly LogInfo mLogInfo;

        public LocationTemplateDb(DbConnection dbConnection, bool useDbIdentity = false)
        {
            mDbConnection = dbConnection;
            mUseDbIdentity = useDbIdentity;
        }

        /// <summary>
        /// The service database, where link changes are logged.
        /// </summary>
        public LocationTemplateDb(LogInfo logInfo) : this(logInfo.DbConnection, true)
        {
            mLogInfo = logInfo;
        }

        public void Add(WcfTemplateUpdate template)
        {
            template.Id = Insert(mDbConnection, "LocationTemplates", mUseDbIdentity, "ID", template.Id,
                V("Name", SqlDbType.NVarChar, template.Name ?? string.Empty));
        }

        /// <summary>
        /// Writes templates (from the service) with their own ids.
        /// </summary>
        public void Add(List<WcfTemplate> templates)
        {
            foreach (WcfTemplate template in templates)
            {
                Insert(mDbConnection, "LocationTemplates", false, "ID", template.Id, V("Name", SqlDbType.NVarChar, template.DisplayName ?? string.Empty));
            }
        }

        /// <summary>
        /// Writes template-generic links (from the service).
        /// </summary>
        public void Add(List<WcfTemplate_Generic> links)
        {
            foreach (WcfTemplate_Generic link in links)
            {
                InsertRow(mDbConnection, "LocationTemplates_Generics",
                    V("LocationTemplatesId", SqlDbType.Int, link.TemplateId),
                    V("LocationGenericsId", SqlDbType.Int, link.GenericId),
                    V("WorkOrderEnabled", SqlDbType.Bit, link.WorkOrderEnabled));
            }
        }

        /// <summary>
        /// Only the name is stored on the template row; the name of an existing template is fixed
        /// (the updater refuses a rename), so this rewrites it unchanged.
        /// </summary>
        public void Update(WcfTemplateUpdate template)
        {
            DbRowHelper.Update(mDbConnection, "LocationTemplates", V("ID", SqlDbType.Int, template.Id),
                V("Name", SqlDbType.NVarChar, template.Name ?? string.Empty));
        }

        public void Delete(WcfTemplateUpdate template)
        {
            DbRowHelper.Delete(mDbConnection, "LocationTemplates_Generics", V("LocationTemplatesId", SqlDbType.Int, template.Id));
            DbRowHelper.Delete(mDbConnection, "LocationTemplates", V("ID", SqlDbType.Int, template.Id));
        }

        /// <summary>
        /// The template with its generics, or null.
        /// </summary>
        public WcfTemplateUpdate GetById(int id)
        {
            string name = Scalar(mDbConnection, "SELECT Name FROM LocationTemplates WHERE ID = @id", V("@id", SqlDbType.Int, id)) as string;
            if (name == null)
                return null;
            return new WcfTemplateUpdate
            {
                Id = id,
                Name = name,
                Generics = GetJunctions(id).ToArray()
            };
        }

        /// <summary>
        /// The id of the template with the name, or -1.
        /// </summary>
        public int GetIdByName(string name)
        {
            object id = Scalar(mDbConnection, "SELECT ID FROM LocationTemplates WHERE Name = @name", V("@name", SqlDbType.NVarChar, name ?? string.Empty));
            return id == null ? -1 : System.Convert.ToInt32(id);
        }

        /// <summary>
        /// Frees the name when another template holds it (databases that take rows from the
        /// service).
        /// </summary>
        public void ClearUniqueFieldsNotAssignedToId(int id, string name)
        {
            UniqueFieldHelper.RenameOthers(mDbConnection, "LocationTemplates", "Name", name, id);
        }

        /// <summary>
        /// The template's id and name for display; null when it does not exist.
        /// </summary>
        public WcfTemplate GetTemplateNameDisplay(int id)
        {
            string name = Scalar(mDbConnection, "SELECT Name FROM LocationTemplates WHERE ID = @id", V("@id", SqlDbType.Int, id)) as string;
            return name == null ? null : new WcfTemplate(id, name);
        }

        public List<WcfTemplate> GetListOfAll()
        {
            return ReadRows(mDbConnection, "SELECT ID, Name FROM LocationTemplates ORDER BY Name",
                r => new WcfTemplate(System.Convert.ToInt32(r["ID"]), DbRowHelper.String(r, "Name")));
        }

        /// <summary>
        /// The template's generics.
        /// </summary>
        public List<WcfTemplateGenericJunction> GetJunctions(int templateId)
        {
            return ReadRows(mDbConnection, "SELECT LocationGenericsId, WorkOrderEnabled FROM LocationTemplates_Generics WHERE LocationTemplatesId = @id",
                r => new WcfTemplateGenericJunction(System.Convert.ToInt32(r["LocationGenericsId"]), DbRowHelper.Bool(r, "WorkOrderEnabled")),
                V("@id", SqlDbType.Int, templateId));
        }

        /// <summary>
        /// Makes the template's generics exactly the given ones (with their work order flags).
        /// Built with a LogInfo, each change is logged and returned.
        /// </summary>
        public List<WcfEventLog> UpdateLocationGenericsForTemplate(int templateId, WcfTemplateGenericJunction[] generics)
        {
            var current = GetJunctions(templateId).ToDictionary(j => j.GenericId);
            var wanted = (generics ?? new WcfTemplateGenericJunction[0]).GroupBy(j => j.GenericId).ToDictionary(g => g.Key, g => g.Last());
            var logs = new List<WcfEventLog>();

            foreach (var removed in current.Values.Where(j => !wanted.ContainsKey(j.GenericId)))
            {
                DbRowHelper.Delete(mDbConnection, "LocationTemplates_Generics",
                    V("LocationTemplatesId", SqlDbType.Int, templateId), V("LocationGenericsId", SqlDbType.Int, removed.GenericId));
                if (mLogInfo != null)
                    logs.Add(LocationTemplate_GenericLogBuilder.Deleted(mLogInfo.LogTime, mLogInfo.EmployeeId, templateId, TemplateName(templateId), GenericName(removed.GenericId)));
            }
            foreach (var junction in wanted.Values)
            {
                if (!current.TryGetValue(junction.GenericId, out WcfTemplateGenericJunction existing))
                {
                    InsertRow(mDbConnection, "LocationTemplates_Generics",
                        V("LocationTemplatesId", SqlDbType.Int, templateId),
                        V("LocationGenericsId", SqlDbType.Int, junction.GenericId),
                        V("WorkOrderEnabled", SqlDbType.Bit, junction.WorkOrderEnabled));
                    if (mLogInfo != null)
                        logs.Add(LocationTemplate_GenericLogBuilder.Added(mLogInfo.LogTime, mLogInfo.EmployeeId, templateId, TemplateName(templateId), GenericName(junction.GenericId)));
                }
                else if (existing.WorkOrderEnabled != junction.WorkOrderEnabled)
                {
                    Execute(mDbConnection, "UPDATE LocationTemplates_Generics SET WorkOrderEnabled = @workOrder WHERE LocationTemplatesId = @templateId AND LocationGenericsId = @genericId",
                        V("@workOrder", SqlDbType.Bit, junction.WorkOrderEnabled),
                        V("@templateId", SqlDbType.Int, templateId),
                        V("@genericId", SqlDbType.Int, junction.GenericId));
                    if (mLogInfo != null)
                    {
                        logs.Add(junction.WorkOrderEnabled
                            ? LocationTemplate_GenericLogBuilder.WorkOrderEnabled(mLogInfo.LogTime, mLogInfo.EmployeeId, templateId, TemplateName(templateId), GenericName(junction.GenericId))
                            : LocationTemplate_GenericLogBuilder.WorkOrderDisabled(mLogInfo.LogTime, mLogInfo.EmployeeId, templateId, TemplateName(templateId), GenericName(junction.GenericId)));
                    }
                }
            }
            WriteLogs(logs);
            return logs;
        }

        /// <summary>
        /// Makes the templates offering the generic exactly the given ones; in this direction the
        /// GenericId of each junction names a template. Built with a LogInfo, each change is
        /// logged and returned.
        /// </summary>
        public List<WcfEventLog> UpdateLocationTemplatesForGeneric(int genericId, WcfTemplateGenericJunction[] templates)
        {
            var logs = new List<WcfEventLog>();
            var wanted = (templates ?? new WcfTemplateGenericJunction[0]).GroupBy(j => j.GenericId).ToDictionary(g => g.Key, g => g.Last());
            List<int> current = ReadInts(mDbConnection, "SELECT LocationTemplatesId FROM LocationTemplates_Generics WHERE LocationGenericsId = @id", V("@id", SqlDbType.Int, genericId));

            foreach (int templateId in current.Where(t => !wanted.ContainsKey(t)))
            {
                DbRowHelper.Delete(mDbConnection, "LocationTemplates_Generics",
                    V("LocationTemplatesId", SqlDbType.Int, templateId), V("LocationGenericsId", SqlDbType.Int, genericId));
                if (mLogInfo != null)
                    logs.Add(LocationTemplate_GenericLogBuilder.Deleted(mLogInfo.LogTime, mLogInfo.EmployeeId, templateId, TemplateName(templateId), GenericName(genericId)));
            }
            foreach (var junction in wanted.Values.Where(j => !current.Contains(j.GenericId)))
            {
                InsertRow(mDbConnection, "LocationTemplates_Generics",
                    V("LocationTemplatesId", SqlDbType.Int, junction.GenericId),
                    V("LocationGenericsId", SqlDbType.Int, genericId),
                    V("WorkOrderEnabled", SqlDbType.Bit, junction.WorkOrderEnabled));
                if (mLogInfo != null)
                    logs.Add(LocationTemplate_GenericLogBuilder.Added(mLogInfo.LogTime, mLogInfo.EmployeeId, junction.GenericId, TemplateName(junction.GenericId), GenericName(genericId)));
            }
            WriteLogs(logs);
            return logs;
        }

        private void WriteLogs(List<WcfEventLog> logs)
        {
            if (logs.Count > 0)
                new EventLogDb(mDbConnection, mUseDbIdentity).AddEventLogs(logs);
        }

        private string TemplateName(int templateId) => GetTemplateNameDisplay(templateId)?.DisplayName ?? string.Empty;

        private string GenericName(int genericId) => new WcfLocationGenericGetter(mDbConnection).GetByPrimaryKey(genericId)?.Name ?? string.Empty;
    }
}
