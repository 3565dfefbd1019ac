/*
 * A camera controller for white-strip calibration that captures a taller window than the default
 * and builds a WhiteStripFinder for each image, passing along the drawer position. The column
 * window depends on whether the camera is first, last or in the middle of the strip.
 */
using System;
using ToolControlDevice.Hardware.CameraBoard;
using static ToolControlDevice.Hardware.CameraBoard.CameraCalibrationData;
using ToolControlDevice.Hardware.Commands;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class CameraControllerWhiteStripVM : CameraController
    {
        private const int WINDOW_ROW_EXPANSION = 288;
        private int mDrawerPosition;

        /// <summary>
        /// The window is the default one grown by the row expansion, half above and half below;
        /// the first and last cameras of a strip look through half-width windows at its ends.
        /// </summary>
        public CameraControllerWhiteStripVM(CameraHW camera, int drawerPosition, ToolControlGUI.IDisplayManagerInfo info, bool isFirst, bool isLast) :
            base(camera,
                info,
                new CameraChipConfigData()
                {
                    RowSize = mConfigDefaults.RowSize.Value + WINDOW_ROW_EXPANSION,
                    RowStartImageSpace = mConfigDefaults.RowStartImageSpace.Value - WINDOW_ROW_EXPANSION / 2,
                    ColumnStart = GetColumnStart(isFirst),
                    ColumnSize = GetColumnSize(isFirst || isLast)
                })
        {
            mDrawerPosition = drawerPosition;
        }

        protected override IFinder GetFinder(CalibrationImage calImage)
        {
            return new WhiteStripFinder(calImage, mDrawerPosition);
        }

        /// <summary>
        /// The first camera starts at the middle of the default window, so with its half width it
        /// sees the right half; every other camera starts at the default column.
        /// </summary>
        private static int GetColumnStart(bool isFirst)
        {
            if (isFirst)
            {
                return mConfigDefaults.ColumnStart.Value + 4 * (int)Math.Round(mConfigDefaults.ColumnSize.Value / 8.0);
            }
            else
            {
                return mConfigDefaults.ColumnStart.Value;
            }
        }

        /// <summary>
        /// Half the default width rounded to a multiple of 4; e.g. 1280 gives 640. A camera that is
        /// both first and last gets the right half.
        /// </summary>
        private static int GetColumnSize(bool isEdge)
        {
            if (isEdge)
            {
                return 4 * (int)Math.Round(mConfigDefaults.ColumnSize.Value / 8.0);
            }
            else
            {
                return mConfigDefaults.ColumnSize.Value;
            }
        }

    }
}
