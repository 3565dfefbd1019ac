/*
 * Runs a whole-toolbox calibration: the white strip once, then a calibration strip and a position
 * strip for each drawer from 1 up to the drawer count. Start is called from the constructor, so
 * building the object begins the run.
 */
using System.Collections.Generic;
using ToolControlGUI;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class FullCalibration : AbstractCalibrator
    {
        protected override ConditionLocations mLocation { get; } = ConditionLocations.PerformFullCalibration;

        public FullCalibration(IDisplayManagerInfo info, ToolboxHardware toolboxHardware) : base(info, toolboxHardware)
        {
            Start();
        }

        protected override List<AbstractCalibrationWorker> GetWorkers()
        {
            var hal = mToolboxHardware.HardwareLayer;
            // These two arrays are created once and handed to every worker, so values one worker
            // stores are visible to the others; PositionStripWorker writes its end cameras'
            // exposures into lastExposures.
            int[] fidSpacings = new int[hal.CameraCalibrationDataSet[0].NumSystemCameras];
            int[] lastExposures = new int[hal.CameraCalibrationDataSet[0].NumSystemCameras];

            var res = new List<AbstractCalibrationWorker>()
            {
                new WhiteStripWorker(mInfo, hal),
                new CalibrationStripWorker(1, mInfo, hal, true, fidSpacings, false),
                new PositionStripWorker(1, mInfo, hal, lastExposures, false),
            };

            // Drawer 1 is added above with different flags; e.g. 3 drawers give 7 workers, and 1
            // drawer gives 3.
            for (int d = 2; d <= hal.CameraCalibrationDataSet[0].NumToolboxDrawers; ++d)
            {
                res.Add(new CalibrationStripWorker(d, mInfo, hal, false, fidSpacings, false));
                res.Add(new PositionStripWorker(d, mInfo, hal, lastExposures, false));
            }

            return res;
        }
    }
}
