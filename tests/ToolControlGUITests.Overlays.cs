using System.Collections.Generic;
using Microsoft.Practices.Composite.Presentation.Events;
using ToolControlGUI;
using ToolControlGUI.Shared;
using ToolControlGUI.Shared.Devices;
using ToolControlSystem.Enums;
using Xunit;

namespace Tests
{
    public partial class ToolControlGUITests
    {
        // ---- the overlay stack ----

        [Fact]
        public void LaunchedOverlaysStackUpAndLeaveWhenTheyFinish()
        {
            var info = new DeviceInfo(null);
            var manager = new OverlayManager(info.EventManager, info.GuiType);
            var message = new MessageOverlayVM("Saved", info);
            var editor = new MessageOverlayVM("Edit", info);
            var cancelledAtOnce = new MessageOverlayVM("Gone", info);

            message.Launch();
            editor.Launch();
            editor.IsChanged = true;
            cancelledAtOnce.HardCancel();
            cancelledAtOnce.Launch();

            Assert.Equal(new[] { message, editor }, manager.Overlays);
            Assert.Equal(new[] { editor }, manager.GetChangedOverlays());
            Assert.True(manager.IsChanged);
            message.HardCancel(OverlayFinishTypes.Accepted);
            Assert.Equal(new[] { editor }, manager.Overlays);
            Assert.False(manager.IsOverlayShowing(editor));
            manager.ClearAllOverlays(OverlayFinishTypes.Logout);
            Assert.Empty(manager.Overlays);
            Assert.False(manager.IsChanged);
        }

        [Fact]
        public void SessionSummarySpeaksTheSoundOfEachBlocksCount()
        {
            var info = new DeviceInfo(null);
            var sounds = new List<SoundFiles>();
            info.EventManager.GetEvent<SoundRequestEvent>().Subscribe(s => sounds.Add(s.SoundFile), ThreadOption.PublisherThread, true);

            // one tool issued, three returned and sixty confirmed, as the summary of a session
            new SessionSummaryOverlayVM(new List<SessionSummaryOverlayVM.SummaryBlockInfo>
            {
                new SessionSummaryOverlayVM.SummaryBlockInfo("Issued", SoundFiles.Issue1, SoundFiles.IssueMore, 1),
                new SessionSummaryOverlayVM.SummaryBlockInfo("Returned", SoundFiles.Return1, SoundFiles.ReturnMore, 3),
                new SessionSummaryOverlayVM.SummaryBlockInfo("Confirmed", SoundFiles.Confirm1, SoundFiles.ConfirmMore, 60),
            }, info, timeoutSeconds: 0).Activate();

            Assert.Equal(new List<SoundFiles> { SoundFiles.Issue1, SoundFiles.Return3, SoundFiles.ConfirmMore }, sounds);
        }
    }
}
