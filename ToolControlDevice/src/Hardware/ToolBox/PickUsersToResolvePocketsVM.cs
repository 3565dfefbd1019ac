using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlGUI.Shared.SelectorLists;
using ToolControlSystem.Interfaces;
using ToolControlSystem.LocalizedText;
using ToolControlSystem.Wcf;

namespace ToolControlDevice.Hardware.Toolbox
{
    /// <summary>
    /// Asks whose tools went back into a drawer whose unconfirmed pockets may hold tools issued to
    /// other users: several employees may be chosen, and the chosen ones go to the callback (null
    /// on cancel). The sets are the ones ManualResolveUnconfirmedPocketsVM resolves with them.
    /// </summary>
    public class PickUsersToResolvePocketsVM : MultiItemSelectVM
    {
        public PickUsersToResolvePocketsVM(List<WcfEmployee> users, List<ToolDetectionMonitor.ToolConfirmSet> sets, IDeviceInfo info, Action<List<IScreenObject>> callback)
            : base(info, GUIStrings.ToolsIssuedToOtherEmployees, users.Select(u => new SelectableScreenObject(u)), callback, allowCancel: true, isMultiSelect: true)
        {
        }
    }
}
