/*
 * Holds incoming GUI updater managers in a first-in, first-out queue instead of running them right
 * away, until Flush is called. Flush runs the queued managers in arrival order and then turns
 * buffering off, so later managers run directly through the base class.
 */
using System.Collections.Generic;
using ToolControlGUI;
using ToolControlGUI.ServiceInterface;
using ToolControlGUI.Shared;
using ToolControlSystem;
using ToolControlSystem.Enums;

namespace AdminClient.ServiceInterface
{
    public class AdminServiceCallbacks : ServiceCallbacks
    {
        private bool mDatabaseUpdateQueueIsActive;
        private readonly Queue<IGuiUpdaterManager> mDatabaseUpdateQueue;

        private readonly object mQueueLockObject = new object();

        public AdminServiceCallbacks(IDisplayManagerInfo info) : base(info, null, null)
        {
            mDatabaseUpdateQueueIsActive = true;
            mDatabaseUpdateQueue = new Queue<IGuiUpdaterManager>();
        }

        protected override void ExecuteUpdater(IGuiUpdaterManager manager)
        {
            // The check outside the lock skips locking once buffering is off. The check is
            // repeated inside the lock because Flush may turn buffering off in between, and a
            // manager queued after the final drain would never run.
            if (mDatabaseUpdateQueueIsActive)
            {
                lock (mQueueLockObject)
                {
                    if (mDatabaseUpdateQueueIsActive)
                    {
                        mDatabaseUpdateQueue.Enqueue(manager);
                        return;
                    }
                }
            }

            base.ExecuteUpdater(manager);
        }

        public void Flush()
        {
            while (true)
            {
                IGuiUpdaterManager manager;

                lock (mQueueLockObject)
                {
                    if (mDatabaseUpdateQueue.Count > 0)
                    {
                        manager = mDatabaseUpdateQueue.Dequeue();
                    }
                    else
                    {
                        // Buffering is turned off under the same lock as the empty-queue check, so
                        // no manager can be queued after the queue was found empty.
                        mDatabaseUpdateQueueIsActive = false;
                        break;
                    }
                }

                // Runs outside the lock, so a slow updater does not block ExecuteUpdater from
                // queuing new managers.
                base.ExecuteUpdater(manager);
            }
        }
    }
}
