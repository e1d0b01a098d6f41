using System;

using System.Windows;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Scoped progress display. The constructor pushes a state and Dispose pops exactly that state,
    /// so it is meant to wrap work in a using block.
    /// </summary>
    public class SimpleProgressHelper : IDisposable
    {
        protected readonly object _instanceLock = new object();

        /// <summary>
        /// Gets the progress.
        /// </summary>
        /// <value>
        /// The progress.
        /// </value>
        public IProgressIndicator Progress { get; private set; }

        private int _stateID;

        /// <summary>
        /// Initializes a new instance of the <see cref="SimpleProgressHelper" /> class.
        /// </summary>
        /// <param name="progress">The progress.</param>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        /// <param name="indeterminate">if set to <c>true</c> [indeterminate]; work of unknown length
        /// (the IEC plug-in's calls that give only whether to show progress) is indeterminate.</param>
        /// <param name="percentage">The percentage.</param>
        public SimpleProgressHelper(IProgressIndicator progress, bool enable, bool indeterminate = true, double percentage = 0)
            : this(progress)
        {
            // Runs after the chained constructor has pushed a state, so the settings are applied
            // only once there is a state for Dispose to pop.
            this.Init(enable, indeterminate, percentage);
        }

        public SimpleProgressHelper(IProgressIndicator progress)
        {
            this.Progress = progress;
            // progress must not be null, because PushState is called on it directly. The null
            // checks elsewhere only cover use after Dispose.
            this._stateID = progress.PushState();
        }

        /// <summary>
        /// Initializes the specified enable.
        /// </summary>
        /// <param name="enable">if set to <c>true</c> [enable].</param>
        /// <param name="indeterminate">if set to <c>true</c> [indeterminate].</param>
        /// <param name="percentage">The percentage.</param>
        protected void Init(bool enable, bool indeterminate, double percentage)
        {
            // Shares its lock with Dispose, so Init cannot write to an indicator that is being
            // released.
            lock (this._instanceLock)
            {
                if (this.Progress != null)
                {
                    this.Progress.IsVisible = enable;
                    this.Progress.IsIndeterminate = indeterminate;
                    this.Progress.Percentage = percentage;
                }
            }
        }

        /// <summary>
        /// Pops the pushed progress state and releases the progress indicator.
        /// </summary>
        public virtual void Dispose()
        {
            // Clearing Progress makes a second Dispose, and any later Init, a no-op.
            lock (this._instanceLock)
            {
                if (this.Progress != null)
                {
                    this.Progress.PopState(this._stateID);
                    this.Progress = null;
                }
            }
        }
    }
}
