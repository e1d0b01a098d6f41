/*
 * Extends Tool with a DispatcherTimer that calls the abstract AsyncUpdate for partial refreshes.
 * It also runs a full refresh on wake-up and a partial one when the program pauses. OnWakeUp
 * starts the AsyncActionHelper, the timer if enabled, and the program-state subscription, and
 * OnHibernate stops them in reverse. IsPeriodicUpdateEnabled is saved and loaded with the machine
 * settings; WakeUp loads them before OnWakeUp, so the loaded value decides whether the timer
 * starts.
 */
using System;
using System.Xml.Linq;
using System.Windows;
using Jalvador.BaseLib;
using System.Windows.Threading;

namespace Jalvador.SharedLibrary
{
    /// <summary>Abstract base with a timer / async update method and an optional "PeriodicUpdateEnabled" setting</summary>
    /// <typeparam name="TControl">tool control</typeparam>
    public abstract class ToolWithPeriodicUpdate<TControl> : Tool<TControl>
        where TControl : FrameworkElement, IToolControl
    {
        private const string _keyIsPeriodicUpdateEnabled = @"IsPeriodicUpdateEnabled";

        /// <summary>Performs an asynchronous update</summary>
        /// <param name="fullUpdate">Whether also a full update should be performed.</param>
        public abstract void AsyncUpdate(bool fullUpdate);

        private bool _isPeriodicUpdateEnabled;
        private bool _skipAsyncUpdateIfBusy;
        
        /// <summary>
        /// A DispatcherTimer raises Tick on the dispatcher thread, so timer-driven AsyncUpdate
        /// calls happen there.
        /// </summary>
        private readonly DispatcherTimer _timerPeriodicUpdate = new DispatcherTimer();
        /// <summary><see cref="AsyncActionHelper"/> object containing the methods and properties for the async update</summary>
        public AsyncActionHelper AsyncHelper { get; private set; }
        /// <summary>Whether the timer is enabled</summary>
        public bool IsPeriodicUpdateEnabled
        {
            get => this._isPeriodicUpdateEnabled;
            // Only stores and notifies; starting or stopping the timer is left to
            // ActivatePeriodicUpdate and DeactivatePeriodicUpdate.
            set {
                this._isPeriodicUpdateEnabled = value;
                // The key constant has the same text as the property name, so bindings see the
                // change.
                this.NotifyPropertyChanged(_keyIsPeriodicUpdateEnabled);
            }
        }
        /// <summary>Whether the timer should skip its update if a previous update is still running.</summary>
        public bool SkipAsyncUpdateIfBusy
        {
            get => this._skipAsyncUpdateIfBusy;
            set
            {
                if (this._skipAsyncUpdateIfBusy != value)
                {
                    this._skipAsyncUpdateIfBusy = value;
                    this.NotifyPropertyChanged(nameof(this.SkipAsyncUpdateIfBusy));
                }
            }
        }

        #region Constructors
        public ToolWithPeriodicUpdate(TControl control, ToolFactoryBase factory, string toolName) : base(control, factory, toolName)
        {
            this.IsPeriodicUpdateEnabled = true;
            this.AsyncHelper = new AsyncActionHelper();

            this._timerPeriodicUpdate.Tick += this.PeriodicUpdate_Tick;
            // The backing field starts at 0, so 1000 passes the change check and sets a one-second
            // Interval.
            this.PeriodicUpdateRateMS = 1000;
        }
        public ToolWithPeriodicUpdate(TControl control, ToolFactory factory) : this(control, factory, factory.CreateToolName()) { }
        #endregion

        #region Awake and hibernate methods

        protected virtual void OnProgramStateChanged(ProgramStateEvent e)
        {
            // Only the Paused state triggers an update, and it is a partial one.
            if (e._programState == ProgramStateEvent.State.Paused)
                this.AsyncUpdate(false);
        }

        protected override void OnWakeUp()
        {
            base.OnWakeUp();

            this.AsyncHelper.Start();
            if (this.IsPeriodicUpdateEnabled)
                this.ActivatePeriodicUpdate();
            // The first update after waking is full; later timer and pause updates are partial.
            this.AsyncUpdate(true);
            // Removing before adding keeps repeated wake-ups from subscribing twice.
            this.Controller.ProgramStateChanged -= this.OnProgramStateChanged;
            this.Controller.ProgramStateChanged += this.OnProgramStateChanged;
        }
        protected override void OnHibernate()
        {
            // Stops everything in the reverse order of OnWakeUp before the base hibernation step.
            this.Controller.ProgramStateChanged -= this.OnProgramStateChanged;
            this.DeactivatePeriodicUpdate();
            this.AsyncHelper.Stop();
            base.OnHibernate();
        }
        #endregion

        #region SaveToRegistry LoadFromRegistry

        protected override bool ToXml(XElement xeContent, bool userSettings)
        {
            // For machine settings, returning true makes Tool save the entry even when base ToXml
            // has nothing to write. For user settings the base result decides, and its default
            // false removes the entry.
            bool ret = base.ToXml(xeContent, userSettings);
            // The flag is written only in machine settings, whether it is true or false.
            if (!userSettings)
            {
                xeContent.SetAttributeValue(_keyIsPeriodicUpdateEnabled, this.IsPeriodicUpdateEnabled);
                ret = true;
            }
            return ret;
        }

        protected override void FromXML(XElement xeToolContent, bool userSettings)
        {
            base.FromXML(xeToolContent, userSettings);
            if (!userSettings)
                this.IsPeriodicUpdateEnabled = xeToolContent.GetAttributeValueOrDefault(_keyIsPeriodicUpdateEnabled, this.IsPeriodicUpdateEnabled);
        }

        #endregion

        #region Periodic update

        public long PeriodicUpdateRateMS
        {
            get => this._periodicUpdateRateMS;
            set
            {
                if (this._periodicUpdateRateMS != value)
                {
                    this._periodicUpdateRateMS = value;
                    this.NotifyPropertyChanged(nameof(this.PeriodicUpdateRateMS));
                    // For example, 250 gives a 0.25-second interval.
                    this._timerPeriodicUpdate.Interval = TimeSpan.FromMilliseconds(this.PeriodicUpdateRateMS);
                }
            }
        }
        long _periodicUpdateRateMS;

        private void PeriodicUpdate_Tick(object sender, EventArgs e)
        {
            // With SkipAsyncUpdateIfBusy off, a tick starts an update even while a previous one is
            // still running.
            if (this._skipAsyncUpdateIfBusy && this.AsyncHelper.IsBusy)
                return;
            this.AsyncUpdate(false);
        }

        public void ActivatePeriodicUpdate()
        {
            // Checking IsEnabled makes repeated calls do nothing.
            if (!this._timerPeriodicUpdate.IsEnabled)
                this._timerPeriodicUpdate.Start();
        }

        public void DeactivatePeriodicUpdate()
        {
            if (this._timerPeriodicUpdate.IsEnabled)
                this._timerPeriodicUpdate.Stop();
        }

        #endregion
    }
}
