/*
 * Contract for a disposable object-editor sub-UI that creates new child locations.
 */
using ToolControlGUI.AdminClient;
using ToolControlSystem.Enums;
using System;

namespace ToolControlGUI.Locations
{
    public interface ILocationChildEditor : IObjectEditorSubUI, IDisposable
    {
        void CreateNew(LocationTypes type, int homeLocationId, bool[] permissions);
    }
}
