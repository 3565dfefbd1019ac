/*
 * A child panel of an admin details editor that loads an item or a blank one with permissions and
 * reports edits and conflicts.
 */
using System;

namespace ToolControlGUI.AdminClient
{
    public interface IObjectEditorSubUI : IDisposable
    {
        void ChangeSelection(int id, bool[] permissions);
        void CreateNew(int locationId, bool[] permissions);

        event Action Changed;
        event Action ConflictingUpdate;
    }
}
