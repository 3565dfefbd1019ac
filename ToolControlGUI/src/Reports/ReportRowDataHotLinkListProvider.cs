/*
 * Builds hot-link navigation and action menus from rows of a report's DataTable. The positions of
 * the tool id, status id, personal tool id, home location and drawer columns are found once by
 * header name. They are read from the single row, or from the first row of the list, and each
 * stays -1 when its column is absent. The single-row constructor serves
 * GetPrimaryNavigationOption, and the list constructor serves GetHotLinkOptions. The extractors
 * return a cell as int, or -1 for a missing column or a DBNull cell.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using ToolControlSystem;
using ToolControlSystem.DisplayClasses;
using ToolControlSystem.Enums;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedEnums;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Reports
{
    public class ReportRowDataHotLinkListProvider : IHotLinkListProviderPlusNavigation
    {
        /// <summary>
        /// Only one of these two is set, depending on the constructor. GetPrimaryNavigationOption
        /// reads mDataRow, and GetHotLinkOptions reads mDataRows.
        /// </summary>
        private readonly DataRowView mDataRow;
        private readonly List<DataRowView> mDataRows;

        /// <summary>
        /// -1 means the table has no column with that header, so the matching extractor always
        /// returns -1.
        /// </summary>
        private int mToolIdColIndex = -1;
        private int mStatusIdColIndex = -1;
        private int mPersonalToolIdIndex = -1;
        private int mToolHomeLocationColIndex = -1;
        private int mDrawerColIndex = -1;



        public ReportRowDataHotLinkListProvider(DataRowView dataRow)
        {
            mDataRow = dataRow;
            GetCarryColumnIndeces(mDataRow);
        }
        public ReportRowDataHotLinkListProvider(List<DataRowView> dataRows)
        {
            mDataRows = dataRows;
            // For an empty list, FirstOrDefault gives null, every index stays -1, and only the
            // loop over no rows remains.
            GetCarryColumnIndeces(dataRows.FirstOrDefault());
        }

        /// <summary>
        /// Every row in one table shares the same columns, so indices taken from one row apply to
        /// all of them. If two columns share a header, the later one wins. The drawer header is
        /// matched case-sensitively, while the other headers ignore case.
        /// </summary>
        private void GetCarryColumnIndeces(DataRowView dataRow)
        {
            if(dataRow != null)
            {
            
                foreach (DataColumn col in dataRow.Row.Table.Columns)
                {
                    if(col.ColumnName.Equals(EnumStrings.ReportHeadersEnum_ToolID, StringComparison.OrdinalIgnoreCase)) {

                        mToolIdColIndex = col.Ordinal;
                    }
                    else if(col.ColumnName.Equals(EnumStrings.ReportHeadersEnum_ToolStatusId, StringComparison.OrdinalIgnoreCase)) {

                        mStatusIdColIndex = col.Ordinal;
                    } else   if(col.ColumnName.Equals(EnumStrings.ReportHeadersEnum_PersonalToolsID, StringComparison.OrdinalIgnoreCase)) {
                        mPersonalToolIdIndex = col.Ordinal;
                    } else   if(col.ColumnName.Equals(EnumStrings.ReportHeadersEnum_ToolHomeLocationID, StringComparison.OrdinalIgnoreCase)) {
                        mToolHomeLocationColIndex = col.Ordinal;
                    } else   if(col.ColumnName.Equals(EnumStrings.ReportHeadersEnum_Drawer)) {
                        mDrawerColIndex = col.Ordinal;
                    }
                }
            }
        }

        /// <summary>
        /// A tool id takes precedence over a personal tool id. For example, a row with tool id 12
        /// and home location 3 gives a Tool jump to 12 with location 3. A row with a DBNull tool id
        /// and personal tool id 7 gives a PersonalTool jump to 7. With neither, or when built from
        /// a list, the result is null.
        /// </summary>
        public HotLinkOption GetPrimaryNavigationOption()
        {
            if (mDataRow != null)
            {
                int toolId = ExtractToolId(mDataRow);
                int toolHomeLocationId = ExtractToolHomeLocationId(mDataRow);
                if(toolId != -1) 
                    return new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, toolId, toolHomeLocationId);
                int personalToolId = ExtractPersonalToolId(mDataRow);
                if(personalToolId != -1) 
                    return new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.PersonalTool, personalToolId);
            }
            return null;
        }
        
        private int ExtractToolHomeLocationId(DataRowView dataRow)
        {
            if (mToolHomeLocationColIndex != -1)
            {
                object val = dataRow.Row.ItemArray[mToolHomeLocationColIndex];
                if (!Convert.IsDBNull(val))
                {
                    // This unboxing cast needs the cell to hold a boxed int. Any other numeric
                    // type throws InvalidCastException.
                    return (int) val;
                }
            }
            return -1;
        }
        
        private int ExtractToolId(DataRowView dataRow)
        {
            if (mToolIdColIndex != -1)
            {
                object val = dataRow.Row.ItemArray[mToolIdColIndex];
                if (!Convert.IsDBNull(val))
                {
                    return (int) val;
                }
            }
            return -1;
        }
        private int ExtractPersonalToolId(DataRowView dataRow)
        {
            if (mPersonalToolIdIndex != -1)
            {
                object val = dataRow.Row.ItemArray[mPersonalToolIdIndex];
                if (!Convert.IsDBNull(val))
                {
                    return (int) val;
                }
            }
            return -1;
        }

        private int ExtractDrawer(DataRowView dataRow)
        {
            if (mDrawerColIndex != -1)
            {
                object val = dataRow.Row.ItemArray[mDrawerColIndex];
                if (!Convert.IsDBNull(val))
                {
                    return (int) val;
                }
            }
            return -1;
        }

        /// <summary>
        /// Options from all rows are gathered into one list, and jump links are added only when
        /// exactly one row is given. For example, two rows that each carry a tool id, with no
        /// drawer column, add Scrap, DeliverTo, CompleteProcess, TransferHomeLocation and PrintTag
        /// for each row, giving ten options and no jumps.
        /// </summary>
        public List<HotLinkOption> GetHotLinkOptions(bool isSingleSelection)
        {
            List<HotLinkOption> options = new List<HotLinkOption>();

            bool isSingleDataRow = mDataRows.Count == 1;

            foreach (DataRowView dataRow in mDataRows)
            {
                int toolHomeLocationId = ExtractToolHomeLocationId(dataRow);

                int toolId = ExtractToolId(dataRow);
                if (toolId != -1)
                {
                    if(isSingleDataRow)
                        options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Tool, toolId, toolHomeLocationId));
                    // Scrap is offered only when the drawer column is absent or its cell is
                    // DBNull.
                    if(ExtractDrawer(dataRow) == -1)
                        options.Add(new HotLinkOption(HotLinkMenuGroupTypes.Scrap, HotLinkObjectTypes.Tool, toolId, toolHomeLocationId));
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.DeliverTo, HotLinkObjectTypes.Tool, toolId, toolHomeLocationId));
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.CompleteProcess, HotLinkObjectTypes.Tool, toolId, toolHomeLocationId));
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.TransferHomeLocation, HotLinkObjectTypes.Tool, toolId, toolHomeLocationId));
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.PrintTag, HotLinkObjectTypes.Tool, toolId, toolHomeLocationId));
                }

                int personalToolId = ExtractPersonalToolId(dataRow);
                if (personalToolId != -1)
                {
                    if(isSingleDataRow)
                        options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.PersonalTool, personalToolId));
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.DeliverTo, HotLinkObjectTypes.PersonalTool, personalToolId));
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.CompleteProcess, HotLinkObjectTypes.PersonalTool, personalToolId));
                }
                
                //only going to one location which is possibly the overall home location
                if (toolHomeLocationId != -1 && isSingleDataRow)
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.JumpLink, HotLinkObjectTypes.Location, toolHomeLocationId, toolHomeLocationId));
                

                // A null status cell yields no action option. When the row has no
                // tool id, toolId is -1 here.
                if (mStatusIdColIndex != -1 && !Convert.IsDBNull(dataRow.Row.ItemArray[mStatusIdColIndex]))
                {
                    int statusId = (int) dataRow.Row.ItemArray[mStatusIdColIndex];
                    options.Add(new HotLinkOption(HotLinkMenuGroupTypes.ClearStatus, HotLinkObjectTypes.Tool, toolId, toolHomeLocationId, statusId, toolId));
                }

            }


            return options;
        }

    }
}
