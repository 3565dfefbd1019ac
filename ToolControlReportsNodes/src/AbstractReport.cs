using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Runtime.Serialization;
using System.Xml;
using ToolControlReports.Nodes;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlReports
{
    /// <summary>
    /// A report of one kind, shaped by its tree of nodes: the selected columns it shows and the
    /// selected filters it applies. Each kind reads its rows from the database with the SQL
    /// expression it gives each column it knows; a column it doesn't know is left out.
    /// </summary>
    public abstract class AbstractReport
    {
        protected AbstractReport(WcfReportRequestData request, ReportTreeNode rootNode)
        {
            Name = TypeDescriptor.GetConverter(typeof(ReportTypes)).ConvertToString(request.ReportType);
            RootNode = rootNode;
        }

        public string Name { get; set; }

        public string Description { get; set; }

        public ReportTreeNode RootNode { get; }

        /// <summary>
        /// The SQL expression of each column the report knows; the filters get it too.
        /// </summary>
        protected abstract Dictionary<ReportHeadersEnum, string> ColumnStringsDictionary { get; }

        /// <summary>
        /// One row per record, with a value for each header of GetReportHeaders(true, false).
        /// </summary>
        internal abstract List<string[]> GetReportData(WcfReportRequestData request, DbConnection dbConnection);

        /// <summary>
        /// The columns of the tree in tree order (selectedOnly: those selected); the option and
        /// filter nodes, which are no column and have no value in the rows, follow at the end when
        /// asked for. errorMessage tells when no column is left.
        /// </summary>
        public List<ReportHeader> GetReportHeaders(bool selectedOnly, bool includeGroupByHeaders, out string errorMessage)
        {
            List<ReportTreeNode> nodes = RootNode.GetDescendants().Where(n => !selectedOnly || n.ColumnSelected).ToList();
            List<ReportHeader> headers = nodes.Where(n => ColumnStringsDictionary.ContainsKey(n.ColumnHeader))
                .Select(n => new ReportHeader(n.ColumnHeader, n.Width)).ToList();
            errorMessage = headers.Count == 0 ? GUIStrings.ReportNoHeadersError : null;
            if (includeGroupByHeaders)
            {
                headers.AddRange(nodes.Where(n => n.ColumnHeader.IsGroupByHeader()).Select(n => new ReportHeader(n.ColumnHeader, n.Width)));
            }
            return headers;
        }

        /// <summary>
        /// The SQL conditions of the selected filters of the tree, with their parameters; each
        /// filter names its parameters from its own base name.
        /// </summary>
        protected (List<string> filters, List<DbParameter> parameters) GetSqlFilters()
        {
            var filters = new List<string>();
            var parameters = new List<DbParameter>();
            int index = 0;
            foreach (ReportTreeNode node in RootNode.GetDescendants().Where(n => n.FilterSelected && n.UsableInReport && n.FilterInfo != null))
            {
                string baseName = "filter" + index++ + "_";
                ColumnStringsDictionary.TryGetValue(node.ColumnHeader, out string sqlColumnName);
                string filter = node.FilterInfo.GetSqlFilterString(sqlColumnName, baseName, ColumnStringsDictionary);
                if (filter != null)
                {
                    filters.Add(filter);
                    parameters.AddRange(node.FilterInfo.GetFilterParameters(baseName) ?? new List<DbParameter>());
                }
            }
            return (filters, parameters);
        }

        /// <summary>
        /// The tree as the XML a custom report saves.
        /// </summary>
        public string DataContractSerializeReportNodes()
        {
            using (var writer = new StringWriter())
            {
                using (XmlWriter xmlWriter = XmlWriter.Create(writer))
                {
                    new DataContractSerializer(typeof(ReportTreeNode)).WriteObject(xmlWriter, RootNode);
                }
                return writer.ToString();
            }
        }

        /// <summary>
        /// The tree of a saved custom report. The reader allows no DTD and resolves nothing
        /// outside the text.
        /// </summary>
        public static ReportTreeNode DataContractDeserializeReportNodes(string data)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null };
            using (XmlReader reader = XmlReader.Create(new StringReader(data), settings))
            {
                return (ReportTreeNode)new DataContractSerializer(typeof(ReportTreeNode)).ReadObject(reader);
            }
        }
    }
}
