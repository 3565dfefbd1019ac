/*
 * Sends a drawer's camera regions to all cameras at once, with one SingleCameraRegionSender per
 * camera interface. Each sender runs its own sequence: training on, one ROI definition per region,
 * then training off. Per-camera results arrive in OnCameraRegionSenderResult, and the first
 * failure cancels every sender. The caller's callback fires once, after all senders have finished,
 * carrying the first error or Success. Camera numbers are 1-based positions in the interface list,
 * and PercentComplete is recomputed from the senders' counters each time it is read.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Toolbox.DrawerTraining
{
    public class RegionSender
    {
        /// <summary>
        /// Recomputed on every read from the senders' SentRegions, outside the lock.
        /// </summary>
        public int PercentComplete { get { UpdateCompletionPercentage(); return mPercentComplete; } }

        private int mPercentComplete;
        private List<SingleCameraRegionSender> mCameraRegionSenders;
        private readonly Action<ConditionInfo> mCallback;
        private readonly object mLockObject = new object();
        /// <summary>
        /// Holds the first failure so the final report gives the cause rather than the
        /// ProcessCancelled results that the cancellations produce.
        /// </summary>
        private ConditionInfo mFirstErrorResponse = null;
        private bool mCallbackRaised = false;

        public RegionSender(int drawerNumber, List<IHardwareCommandExecuter> cameraSetInterface, List<AssignedSilData> assignedRegions, Action<ConditionInfo> callback)
        {
            mCallback = callback;
            mPercentComplete = 0;
            mCameraRegionSenders = new List<SingleCameraRegionSender>();

            var groups = assignedRegions.GroupBy(ar => ar.CameraNumber).ToList();
            // Any CameraNumber outside 1..interface count throws before any sender is created.
            if (groups.Any(gr => gr.Key > cameraSetInterface.Count || gr.Key < 1))
            {
                throw new Exception();
            }

            // The interface at index 0 is camera 1. A camera with no regions still gets a sender
            // with an empty list, so it still toggles training on and off.
            int cameraNumber = 1;
            foreach (var cameraInterface in cameraSetInterface)
            {
                var group = groups.FirstOrDefault(gr => gr.Key == cameraNumber);
                var cleans = group?.ToList();
                if (cleans == null)
                {
                    cleans = new List<AssignedSilData>();
                }
                var regions = cleans;

                mCameraRegionSenders.Add(new SingleCameraRegionSender(cameraNumber.ToString(), drawerNumber, regions, cameraInterface));
                cameraNumber++;
            }
        }

        /// <summary>
        /// This will not block
        /// </summary>
        public void StartSendingRegionsToCameras()
        {
            foreach(var cameraRegionSender in mCameraRegionSenders)
            {
                cameraRegionSender.StartSending(OnCameraRegionSenderResult);
            }
        }

        private void UpdateCompletionPercentage()
        {
            int totalRegions = mCameraRegionSenders.Sum(crs => crs.RegionCount);
            int sentRegions = mCameraRegionSenders.Sum(crs => crs.SentRegions);

            // integer error, but we don't want 100% if last few have not been sent yet
            if (totalRegions == 0)
            {
                mPercentComplete = 100;
            }
            else
            {
                // Truncation keeps 100 for the point when every region is sent: 7 of 9 gives 77,
                // and 9 of 9 gives 100.
                mPercentComplete = (int)((double)sentRegions / totalRegions * 100.0);
            }
        }

        private void OnCameraRegionSenderResult(ConditionInfo result)
        {
            bool allFinished = false;

            lock (mLockObject)
            {
                if (result.Condition != ConditionCodes.Success)
                {
                    if (mFirstErrorResponse == null)
                    {
                        mFirstErrorResponse = result;
                    }

                    // Cancel reports back through this same method on the same thread; the lock is
                    // reentrant, so the nested call proceeds and may itself raise the final
                    // callback while this lock is still held.
                    foreach(var cameraRegionSender in mCameraRegionSenders)
                    {
                        cameraRegionSender.Cancel();
                    }
                }

                // mCallbackRaised makes sure the final callback fires once, even when several
                // results arrive after all senders have finished.
                if (!mCallbackRaised && mCameraRegionSenders.All(crs => crs.IsFinished))
                {
                    mCallbackRaised = true;
                    allFinished = true;
                }
            }

            if (allFinished)
            {
                // Without any recorded error, a Success condition is reported.
                mCallback?.Invoke(mFirstErrorResponse ?? new ConditionInfo(ConditionCodes.Success, ConditionLocations.SingleCameraRegionSender_StartSending));
            }
        }
    }

    /// <summary>
    /// Drives one camera through Idle, StartTraining, SendingRois (once per region), StopTraining
    /// and Finished. Each acknowledged command advances the state and sends the next one, while a
    /// failed command or a Cancel moves it to Failed.
    /// </summary>
    internal class SingleCameraRegionSender
    {
        private List<AssignedSilData> mRegionsToSend;
        private IHardwareCommandExecuter mCameraInterface;
        private Action<ConditionInfo> mResultCallback;

        private readonly string mCameraId;
        private readonly int mDrawerNumber;

        /// <summary>
        /// Counts acknowledged ROI commands and also indexes the next region to send.
        /// </summary>
        public int SentRegions { get; private set; }
        public int RegionCount { get; }
        public bool IsFinished { get; private set; }

        public SingleCameraRegionSender(string cameraId, int drawerNumber, List<AssignedSilData> regionsToSend, IHardwareCommandExecuter cameraInterface)
        {
            mCameraId = cameraId;
            mCameraInterface = cameraInterface;
            mRegionsToSend = regionsToSend;
            RegionCount = regionsToSend.Count;
            SentRegions = 0;
            mDrawerNumber = drawerNumber;
            CurrentState = CurrentStates.Idle;
            IsFinished = false;
        }

        public CurrentStates CurrentState { get; private set; }

        /// <summary>
        /// Only an Idle sender starts, so repeat calls are ignored; the callback is stored first so
        /// that any later Finished can report.
        /// </summary>
        public void StartSending(Action<ConditionInfo> callback)
        {
            // run only once
            if (CurrentState == CurrentStates.Idle)
            {
                mResultCallback = callback;
                ProcessSuccessResult();
            }
        }

        /// <summary>
        /// Has no effect once the sender is Finished or Failed. If a command is still in flight,
        /// its later success stops at the Failed case, and a later failure's report is suppressed
        /// by IsFinished.
        /// </summary>
        public void Cancel()
        {
            if (CurrentState != CurrentStates.Finished && CurrentState != CurrentStates.Failed)
            {
                CurrentState = CurrentStates.Failed;
                Finished(new ConditionInfo(ConditionCodes.ProcessCancelled, ConditionLocations.SingleCameraRegionSender_StartSending));
            }
        }

        public enum CurrentStates
        {
            Idle,
            StartTraining,
            SendingRois,
            StopTraining,
            Finished,
            Failed,
        }

        private void SendNextPacket()
        {
            switch (CurrentState)
            {
                case CurrentStates.StartTraining:
                    mCameraInterface.SendCommandToDevice(new Commands.DrawerTrainingStateToggleCommand(mDrawerNumber, true, OnCameraSendDataResult));
                    break;

                case CurrentStates.SendingRois:
                    // The index is in range because SendingRois is entered only with a non-empty
                    // list and is left when SentRegions reaches the count.
                    var region = mRegionsToSend[SentRegions];
                    mCameraInterface.SendCommandToDevice(new Commands.DefineCameraRoiCommand(region.CameraRegionID, region.Silhouette, OnCameraSendDataResult));
                    break;

                case CurrentStates.StopTraining:
                    mCameraInterface.SendCommandToDevice(new Commands.DrawerTrainingStateToggleCommand(mDrawerNumber, false, OnCameraSendDataResult));
                    break;

                case CurrentStates.Finished:
                    Finished(new ConditionInfo(ConditionCodes.Success, ConditionLocations.SingleCameraRegionSender_StartSending));
                    break;

                case CurrentStates.Failed:
                    // do nothing, not expected
                    break;
            }
        }

        /// <summary>
        /// With 2 regions: Idle leads to StartTraining and training on; the ack sends region 0; the
        /// next ack sets SentRegions to 1 and sends region 1; the next sets it to 2 and turns
        /// training off; the final ack reaches Finished and reports Success.
        /// </summary>
        private void ProcessSuccessResult()
        {
            switch (CurrentState)
            {
                case CurrentStates.Idle:
                    CurrentState = CurrentStates.StartTraining;
                    break;

                case CurrentStates.StartTraining:
                    if (mRegionsToSend.Count > 0)
                    {
                        CurrentState = CurrentStates.SendingRois;
                    }
                    else
                    {
                        CurrentState = CurrentStates.StopTraining;
                    }
                    break;

                case CurrentStates.SendingRois:
                    SentRegions++;
                    if (SentRegions == mRegionsToSend.Count)
                    {
                        CurrentState = CurrentStates.StopTraining;
                    }
                    break;

                case CurrentStates.StopTraining:
                    CurrentState = CurrentStates.Finished;
                    break;

                // SendNextPacket then calls Finished again, which IsFinished suppresses.
                case CurrentStates.Finished:
                    // noop
                    break;

                case CurrentStates.Failed:
                    // we don't want to send more commands if a command fails, otherwise we would continue to execute the other commands after a cancel was processed
                    return;
            }

            SendNextPacket();
        }

        private void OnCameraSendDataResult(Commands.CommandResults result)
        {
            if (result == Commands.CommandResults.Success)
            {
                ProcessSuccessResult();
            }
            else
            {
                // The state is captured before it is overwritten so the message names the failing
                // step, for example "Camera 2, SendingRois, 3/5 regions sent".
                var prevState = CurrentState;
                CurrentState = CurrentStates.Failed;

                Finished(new ConditionInfo(
                    result == Commands.CommandResults.Timeout ? ConditionCodes.HardwareCommandTimeout : ConditionCodes.HardwareCommandFailed,
                    ConditionLocations.SingleCameraRegionSender_StartSending,
                    $"Camera {mCameraId}, {prevState.ToString()}, {SentRegions}/{RegionCount} regions sent"));
            }
        }

        /// <summary>
        /// IsFinished limits each sender to a single report, whether success, failure or cancel.
        /// </summary>
        private void Finished(ConditionInfo result)
        {
            if (!IsFinished)
            {
                IsFinished = true;
                mResultCallback?.Invoke(result);
            }
        }
    }

}
