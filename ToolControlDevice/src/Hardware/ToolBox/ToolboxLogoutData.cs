/*
 * Immutable logout outcome that pairs a condition code with the drawer image set. The image set
 * can be null when the logout helper received no images.
 */
using System.Collections.Generic;
using Common;
using ToolControlDevice.Hardware.CameraBoard;
using ToolControlGUI;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox
{
    public class ToolboxLogoutData
    {
        public ConditionCodes Result { get; }

        public IEnumerable<DrawerImageData> ImageSet { get; }

        public ToolboxLogoutData(ConditionCodes result, IEnumerable<DrawerImageData> imageSet)
        {
            Result = result;
            ImageSet = imageSet;
        }
    }
}
