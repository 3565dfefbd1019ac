/*
 * Lists four notification log kinds, pairing an added and a deleted entry for email and for text.
 */
using Newtonsoft.Json;
using ToolControlSystem.Wcf;

namespace ToolControlDatabase.ChangeLogging
{
    internal enum NotificationLogTypes
    {
        EmailAdded,
        EmailDeleted,
        TextAdded,
        TextDeleted
    }
}
