using System.Windows;
using ToolControlGUI;
using ToolControlGUI.AndonLight;
using ToolControlGUI.Barcode;
using ToolControlGUI.Employees;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Information;
using ToolControlGUI.Licensing;
using ToolControlGUI.MobileInterface;
using ToolControlGUI.Network;
using ToolControlGUI.Printers;
using ToolControlGUI.Security;
using ToolControlGUI.Shared;
using ToolControlGUI.WowService;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.SetupWizard
{
    /// <summary>
    /// Setup wizard view model. It holds no state or behaviour.
    /// </summary>
    public class SetupWizardVM 
    {
        public SetupWizardVM()
        {
        }
       
      


    }

}
