/*
 * Dashboard bar-chart widget whose data comes from GetTopDevicesWithIssuedTools, asked for 15
 * entries. Each Refresh replaces ChartList from the temporary issued-tool data it is handed and
 * raises a property change so bindings pick up the new list. It holds nothing to dispose.
 */
using System.Collections.Generic;
using System.Data.Common;
using ToolControlDatabase.DisplayClasses;
using ToolControlDatabase.Update;
using ToolControlSystem.LocalizedText;

namespace ToolControlGUI.Dashboard
{
    public class DevicesWithIssuedToolsVM : AbstractDashboardWidget
    {
        public DevicesWithIssuedToolsVM(IDisplayManagerInfo info, int? currentLocationIdOverride) : 
            base(info, currentLocationIdOverride)
        {
            TitleText = GUIStrings.TopDevicesIssuedTools;
        }

        public override void Dispose()
        {
        }

        public List<BarChartEntry> ChartList { get; private set; }

        public string TitleText { get; }

        public override void Refresh(DbConnection dbConnection, IssuedToolTempDb issuedToolTemp)
        {
            ChartList = issuedToolTemp.GetTopDevicesWithIssuedTools(15);
            OnPropertyChanged(nameof(ChartList));
        }
    }
}
