/*
 * Turns a camera system choice and a list of per-drawer slot heights into a camera count, a drawer
 * count and cumulative drawer positions for the configurator.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.CameraBoard;

namespace ToolControlDevice.Hardware.Toolbox.Configuration
{
    public class ConfigurationSelectionData
    {
        public CameraSystemConfigurations CameraConfig { get; }
        public int NumDrawers { get; }
        public byte[] DrawerPositionsOneIndexed { get; }
        public int NumCameras { get; }

        public ConfigurationSelectionData(CameraSystemConfigurations cameraConfig, IEnumerable<int> drawerSlotHeights)
        {
            CameraConfig = cameraConfig;

            // Any enum value other than the four- and six-camera systems throws
            // NotSupportedException.
            switch (CameraConfig)
            {
                case CameraSystemConfigurations.FourCameraSystem:
                    NumCameras = 4;
                    break;
                case CameraSystemConfigurations.SixCameraSystem:
                    NumCameras = 6;
                    break;
                default:
                    throw new NotSupportedException();
            }

            int drawerPositionsTotal = 0;

            // The sequence is enumerated twice, once by Count and once by the loop, so it must
            // yield the same items both times; an empty one gives zero drawers and an empty array.
            NumDrawers = drawerSlotHeights.Count();
            DrawerPositionsOneIndexed = new byte[NumDrawers];

            int i = 0;
            foreach (var drawerSlotHeight in drawerSlotHeights)
            {
                drawerPositionsTotal += drawerSlotHeight;
                // Each entry is the running total of the heights so far, e.g. heights 2, 3, 1 give
                // positions 2, 5, 6.
                DrawerPositionsOneIndexed[i++] = (byte)drawerPositionsTotal;
            }
        }
    }
}
