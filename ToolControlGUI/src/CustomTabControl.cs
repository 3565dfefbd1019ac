using System.Windows.Controls;

namespace ToolControlGUI
{
    /// <summary>
    /// The tab control of the admin client's main screen (AdminMainControl): its tabs are the
    /// screens, whose content is built when a tab is first selected (TabController).
    /// </summary>
    public class CustomTabControl : TabControl
    {
    }
}
