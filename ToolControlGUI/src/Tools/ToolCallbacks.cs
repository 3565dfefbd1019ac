/*
 * Wires a ToolDisplay's four callback delegates to the GUI through the shared IDisplayManagerInfo.
 * With them the tool can start verification updates, open a status or message overlay and request
 * a sound.
 */
using System;
using ToolControlDatabase.DisplayClasses;
using ToolControlGUI.Shared;
using ToolControlGUI.Tools.Verifications;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlSystem.Wcf;

namespace ToolControlGUI.Tools
{
    public static class ToolCallbacks
    {
        public static void AddCallbacks(IDisplayManagerInfo info, ToolDisplay tool, Func<int, ToolDisplay> toolGetter = null)
        {
            // toolGetter is passed to the verification logic exactly as given, including when it
            // is null.
            tool.IssuedStateChange_VerificationUpdate = (theTool, beingIssued, silentMode) => ToolVerificationExtensionMethods.IssuedStateChange(theTool, beingIssued, info, silentMode, toolGetter);
            // info.CurrentEmployee is read each time the overlay is requested, not when the
            // callbacks are added.
            tool.StatusOverlayRequest = () => (new SessionToolOverlayVM(info, info.CurrentEmployee, tool)).Launch();
            tool.SoundCallback = (sound, custom) => info.EventManager.GetEvent<SoundRequestEvent>().Publish(new SoundInfo(sound, custom, SoundInfo.PlayOptions.Once));
            tool.MessageDisplayCallback = (message) => (new MessageOverlayVM(message, info)).Launch();
        }
    }
}
