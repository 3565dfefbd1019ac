/*
 * Starts several command queues together and reports one condition: either when all of them have
 * succeeded, or as soon as any one fails.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ToolControlDevice.Hardware.Interfaces;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace ToolControlDevice.Hardware.Commands
{
    public class MultiHardwareCommandQueues
    {
        private Action<ConditionInfo> mCallback;
        private int mQueueCompleteCountdown;
        private object mLockObject = new object();

        public MultiHardwareCommandQueues(List<HardwareCommandQueue> commandQueues, Action<ConditionInfo> callback)
        {
            mCallback = callback;
            // The count is set before any queue starts because an empty queue completes inside
            // Start and calls OnQueueComplete at once. With no queues at all, the callback is
            // never invoked.
            mQueueCompleteCountdown = commandQueues.Count();
            commandQueues.ForEach(q => q.Start(OnQueueComplete));
        }

        public void OnQueueComplete(ConditionInfo result)
        {
            // The lock serialises completions so that the countdown and the single callback
            // invocation stay consistent.
            lock (mLockObject)
            {
                if (mQueueCompleteCountdown > 0)
                {
                    mQueueCompleteCountdown--;

                    if (result.Condition != ConditionCodes.Success)
                    {
                        // A failure forces the countdown to zero so it is reported at once.
                        // Clearing mCallback, together with the zero guard, ignores later
                        // completions.
                        mQueueCompleteCountdown = 0;
                    }

                    if (mQueueCompleteCountdown == 0)
                    {
                        mCallback?.Invoke(result);
                        mCallback = null;
                    }
                }
            }
        }
    }
}
