/*
 * Settings passed to AbstractAdminDisplayManager's constructor; add-new and deactivate support
 * default to on. That constructor does not read the two update events.
 */
using Common;
using Microsoft.Practices.Composite.Presentation.Events;
using System.Collections.Generic;
using ToolControlSystem.Enums;

namespace ToolControlGUI.AdminClient
{
    public class AdminDisplayManagerConfig
    {
        public bool SupportsDeactivate = true;
        public bool SupportsAddNew = true;

        public AbstractMainEditorVM DetailsControl;
        public List<string> FilterChoices;
        public CompositePresentationEvent<int> ObjectUpdateEvent;
        public CompositePresentationEvent<List<int>> BatchObjectUpdateEvent;

        public Permissions AddPermission;
    }
}
