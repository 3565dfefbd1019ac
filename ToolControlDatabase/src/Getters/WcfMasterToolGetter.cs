using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.Getters
{
    /// <summary>
    /// Reads master tools (tool types) with their tag and user-defined fields.
    /// </summary>
    public class WcfMasterToolGetter : AbstractGetterWithUdf<WcfMasterTool>
    {
        public override string Table { get; } = "MasterTools";

        protected override string LocalAlias { get; } = "mt";

        protected override List<string> StandardColumnNames { get; } = new List<string>
        {
            "ID", "Deactivated", "PartNumber", "Description", "IssueBehavior", "ImageUpdated", "IssueUnit", "ReturnVerify", "IssueVerify",
            "DefaultTolerance", "RecordChildEvents", "StatusOnTemplateMismatch"
        };

        public WcfMasterToolGetter(DbConnection dbConnection, IUserDefinedFieldCacheProvider udfCache = null, string inheritedAlias = null, string leftJoinToParent = null)
            : base(dbConnection, UserDefinedFieldTargets.MasterTool, udfCache, inheritedAlias, leftJoinToParent)
        {
        }

        protected override List<IQueryBuilder> GetJoinedGetters()
        {
            return new List<IQueryBuilder>
            {
                new BasicQueryBuilder($"LEFT JOIN Tags AS {Alias}_tg ON {Alias}_tg.MasterToolID = {Alias}.ID", $"{Alias}_tg.Tag AS {Alias}_Tag")
            };
        }

        /// <summary>
        /// Adds the filters of the given values; a null value does not filter. The description is
        /// matched anywhere in the text.
        /// </summary>
        internal void AddFiltering(List<string> filters, List<DbParameter> parameters, List<string> joins, bool? deactivated = null, string partNumber = null,
            int? issueBehavior = null, int? returnVerify = null, int? issueVerify = null, string tag = null, string description_search = null)
        {
            if (deactivated.HasValue)
            {
                filters.Add($"{Alias}.Deactivated = @{Alias}_deactivated");
                parameters.Add(DalFactory.GetDbParameter($"@{Alias}_deactivated", SqlDbType.Bit, deactivated.Value));
            }
            if (partNumber != null)
            {
                filters.Add($"{Alias}.PartNumber = @{Alias}_partNumber");
                parameters.Add(DalFactory.GetDbParameter($"@{Alias}_partNumber", SqlDbType.NVarChar, partNumber));
            }
            if (issueBehavior.HasValue)
            {
                filters.Add($"{Alias}.IssueBehavior = @{Alias}_issueBehavior");
                parameters.Add(DalFactory.GetDbParameter($"@{Alias}_issueBehavior", SqlDbType.Int, issueBehavior.Value));
            }
            if (returnVerify.HasValue)
            {
                filters.Add($"{Alias}.ReturnVerify = @{Alias}_returnVerify");
                parameters.Add(DalFactory.GetDbParameter($"@{Alias}_returnVerify", SqlDbType.Int, returnVerify.Value));
            }
            if (issueVerify.HasValue)
            {
                filters.Add($"{Alias}.IssueVerify = @{Alias}_issueVerify");
                parameters.Add(DalFactory.GetDbParameter($"@{Alias}_issueVerify", SqlDbType.Int, issueVerify.Value));
            }
            if (tag != null)
            {
                filters.Add($"{Alias}_tg.Tag = @{Alias}_tag");
                parameters.Add(DalFactory.GetDbParameter($"@{Alias}_tag", SqlDbType.NVarChar, tag));
            }
            if (description_search != null)
            {
                filters.Add($"{Alias}.Description LIKE @{Alias}_description");
                parameters.Add(DalFactory.GetDbParameter($"@{Alias}_description", SqlDbType.NVarChar, "%" + description_search + "%"));
            }
        }

        /// <summary>
        /// Knows the flat keys "partnumber" and "description".
        /// </summary>
        internal override Action GetExtendedFilteringHandler(string parameterRoot, List<string> parameterResidualPath,
            string filterValue, List<string> filters, List<DbParameter> parameters, List<string> additionalJoins,
            List<Action> cleanupTasks)
        {
            if (parameterResidualPath.Count > 0)
                return null;

            switch (parameterRoot)
            {
                case "partnumber":
                    return () => AddFiltering(filters, parameters, additionalJoins, partNumber: filterValue);
                case "description":
                    return () => AddFiltering(filters, parameters, additionalJoins, description_search: filterValue);
                default:
                    return null;
            }
        }

        public List<WcfMasterTool> FilterByPartNumberAndIssueBehavior(string partNumber, IssueBehavior issueBehavior)
        {
            var filters = new List<string>();
            var parameters = new List<DbParameter>();
            AddFiltering(filters, parameters, null, partNumber: partNumber, issueBehavior: (int)issueBehavior);
            return Get(GetDbQuery(filters), parameters);
        }

        /// <summary>
        /// The master tool of the tool, or null.
        /// </summary>
        public WcfMasterTool GetByToolId(int toolId)
        {
            return Get(GetDbQuery($"{Alias}.ID = (SELECT MasterToolID FROM Tools WHERE ID = @toolId)"),
                new List<DbParameter> { DalFactory.GetDbParameter("@toolId", SqlDbType.Int, toolId) }).FirstOrDefault();
        }

        public override WcfMasterTool ExtractFromDataReader(DbDataReader dr)
        {
            var id = ReadNullableInt(dr, "ID");
            if (id == null)
                return null;

            return new WcfMasterTool
            {
                Id = id.Value,
                Deactivated = ReadBoolean(dr, "Deactivated"),
                PartNumber = ReadString(dr, "PartNumber"),
                Description = ReadString(dr, "Description"),
                IssueBehavior = (IssueBehavior)ReadInt(dr, "IssueBehavior"),
                ImageUpdated = ReadNullableDateTime(dr, "ImageUpdated"),
                IssueUnit = ReadNullableInt(dr, "IssueUnit"),
                ReturnVerify = ReadNullableInt(dr, "ReturnVerify"),
                IssueVerify = ReadNullableInt(dr, "IssueVerify"),
                DefaultTolerance = ReadNullableInt(dr, "DefaultTolerance"),
                RecordChildEvents = ReadBoolean(dr, "RecordChildEvents"),
                StatusOnTemplateMismatch = ReadBoolean(dr, "StatusOnTemplateMismatch"),
                Tag = ReadString(dr, "Tag"),
                UserDefinedFields = ReadUserDefinedFields(dr, UserDefinedFields)
            };
        }
    }
}
