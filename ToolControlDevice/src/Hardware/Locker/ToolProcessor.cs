/*
 * Compares the tags seen in one RFID read with the stored tag states to sort tools into ones to
 * issue, ones to return and unknown tags. ProcessTools deduplicates and sorts the read tags, then
 * walks both sorted lists in step like a merge. The stored list must already be sorted by Tag in
 * the order string.Compare uses, or matching tags are missed and reported twice. GetUpdateList
 * turns the result into update records, building issue records from the event info and loading
 * existing issued records from the database for returns.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using ToolControlDatabase;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Locker
{
    public static class ToolProcessor
    {
        public static ToolProcessorResults ProcessTools(RfidReadSet readerResults, List<ToolTagStateData> previousStateListSortedByTag)
        {
            // Sorting then grouping keeps one copy of each tag in sorted order; reads A, C, A give
            // [A, C].
            List<string> thisStateList = readerResults.ReadTagInfoList.OrderBy(ti => ti.EpcTag).GroupBy(ti => ti.EpcTag).Select(g => g.First().EpcTag).ToList();
            ToolProcessorResults results = new ToolProcessorResults();

            int iteratorThis = 0;
            int iteratorPrev = 0;
            while (iteratorPrev < previousStateListSortedByTag.Count && iteratorThis < thisStateList.Count)
            {
                ToolTagStateData prevTool = previousStateListSortedByTag[iteratorPrev];
                string thisTag = thisStateList[iteratorThis];

                // Example: stored [A issued, B not issued, D not issued] and read [A, C, D]. A
                // matches and is issued, so it is returned; B sorts before C, so it is missing and
                // gets issued; C sorts before D, so C is unknown; D matches and is not issued, so
                // nothing is done.
                int res = string.Compare(prevTool.Tag, thisTag);

                if (res == 0)
                {
                    // A tool seen in the read but marked issued has been put back.
                    if(prevTool.Issued)
                        results.ToolsToReturn.Add(prevTool);

                    ++iteratorPrev;
                    ++iteratorThis;
                }
                else if (res < 0)
                {
                    // A stored tag sorting lower was not in this read, so a tool not yet issued
                    // has been taken out.
                    if(!prevTool.Issued)
                        results.ToolsToIssue.Add(prevTool);

                    ++iteratorPrev;
                }
                else
                {
                    // A read tag that sorts lower has no stored entry.
                    results.UnknownTags.Add(thisTag);
                    ++iteratorThis;
                }
            }

            // Stored tags left over were not read at all and follow the same missing-tool rule.
            while (iteratorPrev < previousStateListSortedByTag.Count)
            {
                ToolTagStateData prevTool = previousStateListSortedByTag[iteratorPrev++];
                
                if (!prevTool.Issued)
                    results.ToolsToIssue.Add(prevTool);
            }

            // Read tags left over have no stored entry.
            while (iteratorThis < thisStateList.Count)
                results.UnknownTags.Add(thisStateList[iteratorThis++]);

            return results;
        }

        /// <summary>
        /// Lists start empty and are never null, so callers can iterate them directly.
        /// </summary>
        public class ToolProcessorResults
        {
            public List<ToolTagStateData> ToolsToIssue;
            public List<ToolTagStateData> ToolsToReturn;
            public List<string> UnknownTags;

            public ToolProcessorResults()
            {
                ToolsToIssue = new List<ToolTagStateData>();
                ToolsToReturn = new List<ToolTagStateData>();
                UnknownTags = new List<string>();
            }

            public List<WcfToolChangeUpdate> GetUpdateList(EventLogInfo info, System.Data.Common.DbConnectionStringBuilder dbConnectionString)
            {
                // One timestamp is shared by every issue record built in this call.
                var timestamp = System.DateTime.UtcNow;
                var udpates = new List<WcfToolChangeUpdate>();

                foreach (ToolTagStateData tool in ToolsToIssue)
                    udpates.Add(new WcfToolChangeUpdate(tool.ID, null,
                        new WcfIssuedToolUpdate(new WcfIssuedTool
                        {
                            ToolId = tool.ID,
                            LoggingToolId = tool.ID,
                            EmployeeId = info.CurrentEmployeeId ?? -1, 
                            LocationId = info.WorkLocation?.Id, 
                            WorkOrder = info.WorkOrder, 
                            GenericId = info.LocationGeneric?.Id, 
                            IssuedTime = timestamp, 
                            IssueBehavior = IssueBehavior.Durable,
                            Quantity = decimal.One
                        }, info.CurrentEmployeeId ?? -1, decimal.One, decimal.Zero)));

                // The database is opened only to look up records for returned tools; issue records
                // need none.
                using (var connection = DalFactory.GetDbConnection(dbConnectionString))
                {
                    connection.Open();

                    var issuedToolDb = new IssuedToolDb(connection);

                    foreach (ToolTagStateData tool in ToolsToReturn)
                    {
                        // Each returned tool's existing issued record is loaded by the tool's ID
                        // and passed into its update.
                        WcfIssuedTool issuedTool = issuedToolDb.GetById(tool.ID);

                        udpates.Add(new WcfToolChangeUpdate(tool.ID, null,
                            new WcfIssuedToolUpdate(issuedTool, info.CurrentEmployeeId ?? -1, decimal.Zero, decimal.One)));
                    }
                }

                return udpates;
            }

            /// <summary>
            /// Prints three headed sections separated by blank lines, one entry per line; empty
            /// lists still print their heading.
            /// </summary>
            public string LogInfo()
            {
                var sb = new StringBuilder();
                sb.AppendLine("ToolsToIssue");
                foreach (ToolTagStateData t in ToolsToIssue)
                    sb.AppendLine(t.LogInfo());

                sb.AppendLine();
                sb.AppendLine("ToolsToReturn");
                foreach (ToolTagStateData t in ToolsToReturn)
                    sb.AppendLine(t.LogInfo());

                sb.AppendLine();
                sb.AppendLine("UnknownTags");
                foreach (string tag in UnknownTags)
                    sb.AppendLine(tag);

                return sb.ToString();
            }
        }
    }
}
