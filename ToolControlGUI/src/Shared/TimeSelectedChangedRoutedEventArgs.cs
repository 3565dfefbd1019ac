/*
 * Routed event arguments that carry the old and new TimeSpan when a selected time changes.
 */
using System;
using System.Windows;

namespace ToolControlGUI.Shared
{
    public class TimeSelectedChangedRoutedEventArgs : RoutedEventArgs
    {
        public TimeSpan NewTime { get; set; }
        public TimeSpan OldTime { get; set; }
        public TimeSelectedChangedRoutedEventArgs(RoutedEvent routedEvent) : base(routedEvent)
        {
        }
    }

}
