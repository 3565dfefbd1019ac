/*
 * Delegate signature for handlers of a time-selection change that carries routed event args.
 */
namespace ToolControlGUI.Shared
{
    public delegate void TimeSelectedChangedEventHandler(object sender, TimeSelectedChangedRoutedEventArgs e);
}
