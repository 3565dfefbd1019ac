namespace ToolControlDevice.Hardware.Toolbox.Camera_Calibration
{
	using System;
	using System.Collections.Generic;
	using System.Windows;
	using ToolControlGUI;
	using ToolControlHardware.Communication.Commands;
	using ToolControlSystem;
	using ToolControlSystem.Enums;
	using CommandResults = ToolControlDevice.Hardware.Commands.CommandResults;

	/// <summary>
	/// Runs calibration as a chain: each hardware step starts the next only after reporting
	/// success.
	/// </summary>
	public abstract class AbstractCalibrator
	{
		protected IDisplayManagerInfo mInfo;
		protected ToolboxHardware mToolboxHardware;

		protected abstract ConditionLocations mLocation { get; }

		private Queue<Action> mActions;

		public AbstractCalibrator(IDisplayManagerInfo info, ToolboxHardware toolboxHardware)
		{
			mInfo = info;
			mToolboxHardware = toolboxHardware;
		}

		protected abstract List<AbstractCalibrationWorker> GetWorkers();

		protected void Start()
		{
			mActions = new Queue<Action>();

			// Without set-system-mode support, calibration stops here with UpgradeNeeded and the
			// queue stays empty.
			if (!mToolboxHardware.HardwareLayer.SupportsSetSystemMode)
			{
				OnActionComplete(ConditionCodes.UpgradeNeeded);
			}
			else
			{
				// Order matters: calibration mode first, then the workers, then reinitialisation.
				mActions.Enqueue(() => mToolboxHardware.HardwareLayer.SetSystemModeManaged(new ToolBoxSecureHelper(mInfo, SystemModes.Calibration, this.OnActionComplete, false, false)));

				// Workers are fetched once and each one is queued as its own step.
				GetWorkers().ForEach(w => mActions.Enqueue(() => w.Start(OnActionComplete)));

				// the run initialization step to make sure our calls affected the desired settings
				mActions.Enqueue(() => mToolboxHardware.Initialize(OnActionComplete));

				// Kick off the action queue
				OnActionComplete((ConditionInfo)null);
			}
		}

		/// <summary>
		/// Maps the hardware command result to a condition code; any unlisted value counts as a
		/// general error.
		/// </summary>
		private void OnActionComplete(CommandResults result)  // some of our commands return result 
		{
			var code = ConditionCodes.UndefinedError;
			switch (result)
			{
				case CommandResults.Success:
					code = ConditionCodes.Success;
					break;
				case CommandResults.Timeout:
					code = ConditionCodes.HardwareCommandTimeout;
					break;
				case CommandResults.Error:
				case CommandResults.FatalError:
					code = ConditionCodes.HardwareCommandFailed;
					break;
			}

			OnActionComplete(new ConditionInfo(code, mLocation, result.ToString()));
		}

		private void OnActionComplete(ConditionCodes result)  // some of our commands return result 
		{
			OnActionComplete(new ConditionInfo(result, mLocation));
		}

		private void OnActionComplete(ConditionInfo result)
		{
			// A null result counts as success, which is how Start sets off the first step. On any
			// failure the remaining steps are never run.
			ThreadHelper.BackgroundTaskWithDisplayHandler(mLocation, mInfo, () =>
			{
				switch (result?.Condition ?? ConditionCodes.Success)
				{
					case ConditionCodes.Success:
						if (mActions.Count > 0)
						{
							// pass for last action was a success and we have more actions to process
							var action = mActions.Dequeue();
							action();
						}
						else
						{
							// pass for last action was a success and we have no actions to process.
							MessageBox.Show("Pass!");
						}

						break;

					default:
						// fail:  either the action complete method gets called with a failure for the one of the workers
						// or a command itself called a command(...).Then method with a failure.
						MessageBox.Show(result.ToString());
						break;
				}
			});
		}
	}
}
