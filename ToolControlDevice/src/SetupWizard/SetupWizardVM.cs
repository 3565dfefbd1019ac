/*
 * Declares an empty setup wizard view model that has only a parameterless constructor and holds no
 * state.
 */
using System.Windows;
using ToolControlGUI;
using ToolControlGUI.Employees;
using ToolControlGUI.HardwareInterfaces;
using ToolControlGUI.Licensing;
using ToolControlGUI.Shared;
using ToolControlOperations;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.LocalizedText;

namespace ToolControlDevice.SetupWizard
{
    public class SetupWizardVM 
    {
        public SetupWizardVM()
        {
        }
       
      


    }

}
