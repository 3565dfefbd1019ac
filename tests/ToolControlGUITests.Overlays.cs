using ToolControlGUI.Shared;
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
    }
}
