using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Globalization;
using System.Linq;
using ToolControlSystem.Enums;

using TypeConverter = System.ComponentModel.TypeConverter;
using TypeDescriptor = System.ComponentModel.TypeDescriptor;

namespace ToolControlDatabase.TableFillers
{
    /// <summary>
    /// Rebuilds EventLogActions with one row per LogActions value and one text column per supported
    /// language.
    /// </summary>
    public static class EventLogActionsTableFiller
    {
        /// <summary>
        /// Clears the table first so the bulk insert does not duplicate or keep stale actions.
        /// </summary>
        public static void FillInEventLogActions(DbConnection dbConnection)
        {
            // delete any existing EventLogActions
            using (DbCommand deleteCmd = DalFactory.GetDbCommand("DELETE FROM EventLogActions", dbConnection))
            {
                deleteCmd.ExecuteNonQuery();
            }

            // The data from the LogAction enum's Description attribute is localized, so we're
            // simply going to loop through all of these descriptions and add them to the EventLogActions table
            TypeConverter converter = TypeDescriptor.GetConverter(typeof(LogActions));

            List<string> cultureList = System.Enum.GetValues(typeof(Languages)).Cast<Languages>().Select(lang => lang.ToCultureString()).ToList();

            // Fill our data column information and set to expected type
            using (DataTable dataTable = new DataTable())
            {
                var cultures = new List<CultureInfo>();
                dataTable.Columns.Add("ActionID", typeof(int));

                foreach (string culture in cultureList)
                {
                    // Column names are upper-cased culture strings; row values below are filled in
                    // the same order as cultures.
                    dataTable.Columns.Add(culture.ToUpper(), typeof(string));
                    cultures.Add(new CultureInfo(culture));
                }

                // One ID column plus one per culture; with three languages, four columns.
                int colCount = cultures.Count + 1;

                foreach (LogActions action in System.Enum.GetValues(typeof(LogActions)).Cast<LogActions>())
                {
                    object[] row = new object[colCount];
                    row[0] = (int)action;

                    for (int i = 0; i < cultures.Count; i++)
                    {
                        // The converter returns the description localized for the given culture.
                        string value = converter.ConvertToString(null, cultures[i], action); // null: context should not matter here
                        row[i + 1] = value;
                    }
                    dataTable.Rows.Add(row);
                }

                DalFactory.BulkInsert(dbConnection, "EventLogActions", dataTable);
            }
        }
    }
}
