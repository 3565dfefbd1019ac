/*
 * Recalibrates one drawer by running its calibration strip worker and then its position strip
 * worker, skipping the white strip step. Passing null instead of shared arrays lets
 * PositionStripWorker allocate its own exposures.
 */
using System.Collections.Generic;
using ToolControlSystem;
using ToolControlSystem.Enums;
using ToolControlGUI;

namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
    public class SingleDrawerCalibration : AbstractCalibrator
    {
        int mDrawerId;

        protected override ConditionLocations mLocation { get; } = ConditionLocations.PerformSingleDrawerCalibration;

        public SingleDrawerCalibration(int drawerId, IDisplayManagerInfo info, ToolboxHardware toolboxHardware) : base(info, toolboxHardware)
        {
            // GetWorkers reads this field, so it is assigned before Start is called.
            mDrawerId = drawerId;
            Start();
        }

        /// <summary>
        /// Create the calibration sub-processes (i.e., workers)
        /// </summary>
        protected override List<AbstractCalibrationWorker> GetWorkers()
        {
            var hal = mToolboxHardware.HardwareLayer;
            return new List<AbstractCalibrationWorker>()
            {
                new CalibrationStripWorker(mDrawerId, mInfo, hal, false, null, true),
                new PositionStripWorker(mDrawerId, mInfo, hal, null, false),
            };
        }
    }
}
