using System;

namespace GiftBox.Common.API
{
    /// <summary>
    /// Delegate used for app status changed notifications
    /// </summary>
    /// <param name="e">Event args of the status change</param>
    public delegate void AppStatusChangedEventHandler(AppStatusChangedEventArgs e);

    /// <summary>
    /// Status changed event args.
    /// </summary>
    public class AppStatusChangedEventArgs : EventArgs
    {
        /// <summary>
        /// App status
        /// </summary>
        public AppStatus Status
        {
            get;
            private set;
        }

        /// <summary>
        /// Installing progress percentage
        /// </summary>
        public int InstallingProgressPercentage
        {
            get;
            private set;
        }

        /// <summary>
        /// Progress defaults to 0 for status changes that carry no percentage.
        /// </summary>
        public AppStatusChangedEventArgs( AppStatus status)
        {
            this.Status = status;
            this.InstallingProgressPercentage = 0;
        }

        /// <summary>
        /// The percentage is stored as given, with no clamping to 0 to 100.
        /// </summary>
        public AppStatusChangedEventArgs(AppStatus status, int progress)
        {
            this.Status = status;
            this.InstallingProgressPercentage = progress;
        }
    }
}
