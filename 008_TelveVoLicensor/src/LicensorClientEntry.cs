/*
 * Delivers license renewal events to one ILicensorClient on a thread-pool thread. Notifiers write
 * the newest event into graceTimeSeconds under entryLock and pulse the worker. NotificationTask
 * forwards each change, leaving the lock while it calls the client, and exits after a renewal or a
 * cancel. Only the latest value is delivered, so events that arrive while the client is being
 * called can be merged.
 */
using System.Runtime.InteropServices;
using System.Threading;

namespace TelveVo.Licensor
{
    internal struct PendingRegistration
    {
        public bool Register;
        public string FeatureName;
        public string FeatureVersion;
        public ILicenseClient Client;

        public PendingRegistration([MarshalAs(UnmanagedType.U1)] bool _register, string featureName, string featureVersion, ILicenseClient client)
        {
            Register = _register;
            FeatureName = featureName;
            FeatureVersion = featureVersion;
            Client = client;
        }
    }

    internal class LicensorClientEntry
    {
        public LicensorClientEntry(ILicensorClient client)
        {
            this.client = client;
            this.entryLock = new object();
            this.graceTimeSeconds = 0;
            this.taskRunning = false;
            this.taskWaiting = false;
        }

        public void NotifyRenewalFailure(int graceTime)
        {
            Monitor.Enter(entryLock);
            try
            {
                StartNotificationTask();
                // The task is started before the value is written, but it cannot read the value
                // until this thread leaves entryLock; Monitor lets StartNotificationTask re-enter
                // that lock. The grace time must not be -1 or -2, because the task reads those as
                // renewed and cancelled.
                this.graceTimeSeconds = graceTime;
                if (taskWaiting)
                    Monitor.Pulse(entryLock);
            }
            finally
            {
                Monitor.Exit(entryLock);
            }
        }

        public void NotifyRenewed()
        {
            Monitor.Enter(entryLock);
            try
            {
                StartNotificationTask();
                this.graceTimeSeconds = -1;
                if (taskWaiting)
                    Monitor.Pulse(entryLock);
            }
            finally
            {
                Monitor.Exit(entryLock);
            }
        }

        public void CancelNotification()
        {
            Monitor.Enter(entryLock);
            try
            {
                if (this.taskRunning)
                {
                    // -2 tells a running task to stop. When no task is running there is nothing to
                    // cancel, and nothing changes.
                    this.graceTimeSeconds = -2;
                    if (taskWaiting)
                        Monitor.Pulse(entryLock);
                }
            }
            finally
            {
                Monitor.Exit(entryLock);
            }
        }

        private void NotificationTask(object state)
        {
            const int INITIAL = -3;
            Monitor.Enter(entryLock);
            try
            {
                // graceTime is the last value delivered; starting at -3 makes the first real value
                // differ from it. Equal values mean nothing new, so repeated failures with the
                // same grace time, such as 300 and then 300, reach the client once.
                int graceTime = INITIAL;

                while (true)
                {
                    if (graceTime == this.graceTimeSeconds)
                    {
                        this.taskWaiting = true;
                        Monitor.Wait(entryLock);
                        this.taskWaiting = false;
                    }
                    else if (this.graceTimeSeconds == -2)
                    {
                        return;
                    }
                    else
                    {
                        graceTime = this.graceTimeSeconds;
                        // The lock is released during the client call so notifiers are not held up
                        // by the client; the finally takes the lock again before the loop reads
                        // state.
                        Monitor.Exit(entryLock);
                        try
                        {
                            if (graceTime == -1)
                            {
                                this.client.NotifyLicenseRenewed();
                                // A renewal ends the task; a later event starts a new one.
                                return;
                            }
                            else
                            {
                                this.client.NotifyLicenseRenewalFailed(graceTime);
                            }
                        }
                        finally
                        {
                            Monitor.Enter(entryLock);
                        }
                    }
                }
            }
            finally
            {
                // Clearing taskRunning on every exit lets the next notification start a fresh
                // task.
                this.taskRunning = false;
                Monitor.Exit(entryLock);
            }
        }

        private void StartNotificationTask()
        {
            Monitor.Enter(entryLock);
            try
            {
                if (!this.taskRunning)
                {
                    ThreadPool.QueueUserWorkItem(new WaitCallback(NotificationTask));
                    this.taskRunning = true;
                }
            }
            finally
            {
                Monitor.Exit(entryLock);
            }
        }

        private ILicensorClient client;
        private object entryLock;
        private int graceTimeSeconds;
        private bool taskRunning;
        private bool taskWaiting;
    }
}
