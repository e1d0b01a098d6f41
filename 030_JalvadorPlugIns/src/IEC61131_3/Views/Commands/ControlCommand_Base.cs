/*
 * Base class for editor commands bound to an item view. It holds the name, icon key, shortcuts and
 * menu placement, and exposes them through WPF's ICommand and INotifyPropertyChanged. Each command
 * watches its control's PropertyChanged event, and while the control reports IsVisible true the
 * command sits in a static list shared by all commands of the same closed type T. A 250 ms
 * DispatcherTimer runs while that list holds a visible control and calls OnUpdateState on every
 * listed command, so subclasses can poll their enabled state. Execute runs DoExecute only when
 * IsEnabled is true and turns any exception into a log entry and an error report.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Imaging;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using System.Windows.Threading;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using static Jalvador.SharedLibrary.Known;
using Jalvador.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    public class ControlCommand_Base<T> : IControlCommand, ICommand, INotifyPropertyChanged, IDisposable where T : IItemView
    {
        #region Properties
        /// <summary>
        /// Starts true; a subclass can clear it in its constructor, as the value-converter command
        /// does.
        /// </summary>
        public bool ArrowVisibility { get; protected set; } = true;

        /// <summary>
        /// Property is set true by sender item view component if 
        /// any link or menu item clicked has been raised with init command from 
        /// context or tool bar menu.
        /// </summary>
        public bool SetStyleForSelectedItem { get; protected set; }
        #endregion

        #region Methods
        /// <summary>
        /// Creates the timer on first use and hooks _OnUpdateState to its Tick. A DispatcherTimer
        /// belongs to the dispatcher of the thread that creates it, so ticks arrive on that thread.
        /// Calling this while the timer already runs changes nothing.
        /// </summary>
        private static void StartUpdateTimer()
        {
            if (__timer == null)
            {
                __timer = new DispatcherTimer();
                __timer.Tick += _OnUpdateState;
                __timer.Interval = TimeSpan.FromMilliseconds(250);
            }
            if (!__timer.IsEnabled)
            {
                __timer.Start();
            }
        }

        /// <summary>
        /// Drops the timer entirely rather than only stopping it, so the next StartUpdateTimer
        /// builds and hooks a fresh one.
        /// </summary>
        private static void StopUpdateTimer()
        {
            if (__timer != null)
            {
                __timer.Stop();
                __timer = null;
            }
        }

        /// <summary>
        /// Starts the timer if at least one listed command has a non-null, visible control, and
        /// stops it otherwise. It re-reads IsVisible rather than relying on list membership alone,
        /// and it runs after every change to the list.
        /// </summary>
        private static void StartStopUpdateTimer()
        {
            bool start = false;
            foreach (var command in __commands)
            {
                T stateUpdatable = command._control;
                if (stateUpdatable != null && stateUpdatable.IsVisible)
                {
                    start = true;
                    break;
                }
            }

            if (start)
            {
                StartUpdateTimer();
            }
            else
            {
                StopUpdateTimer();
            }
        }
        #endregion

        #region Variables
        protected ResourceKey _imageKey;
        protected T _control;
        private string _contextMenuPath = string.Empty; // top menu bar as default
        private bool _appearsInContextMenu = true;
        private bool _appearsInToolBar = true;
        /// <summary>
        /// May be null; GestureText then yields an empty string.
        /// </summary>
        private IEnumerable<InputGesture> _shortcuts = null;
        //-------------------------------------------------
        private static List<ControlCommand_Base<T>> __commands = new List<ControlCommand_Base<T>>();
        /// <summary>
        /// Shared, like the command list, by every command of this closed generic type. It is null
        /// whenever no listed control is visible.
        /// </summary>
        private static DispatcherTimer __timer = null;
        protected string _name = "";

        private static int total = 0;
        private static int count = 0;

        #endregion

        #region CTOR / DTOR

        /// <summary>
        /// The control must not be null, because the constructor dereferences it at once. After
        /// subscribing, the constructor replays one IsVisible change so that a control that is
        /// already visible is listed immediately. The replay also calls the virtual
        /// OnControlPropertyChanged before any derived constructor body has run, so an override
        /// sees derived fields at their initializer values.
        /// </summary>
        protected ControlCommand_Base(T control, string name, ResourceKey imageKey, IEnumerable<InputGesture> shortcut)
        {
            _control = control;
            _name = name;
            _imageKey = imageKey;
            _shortcuts = shortcut;
            
            _control.PropertyChanged += new PropertyChangedEventHandler(_control_PropertyChanged);
            _control_PropertyChanged(_control, new PropertyChangedEventArgs("IsVisible"));

            StartStopUpdateTimer();
        }

        /// <summary>
        /// Removes the command from the polling list, re-evaluates the timer and unsubscribes from
        /// the control. Afterwards _control is default, so members that read it should not be
        /// called.
        /// </summary>
        public void Dispose()
        {
            OnDispose(true);
        }

        protected virtual void OnDispose(bool isDisposing)
        {
            if (isDisposing)
            {
                __commands.Remove(this);
                StartStopUpdateTimer();

                if (_control != null)
                {
                    // A new delegate built for the same method and target compares equal to the
                    // original, so this removes the handler added in the constructor.
                    _control.PropertyChanged -= new PropertyChangedEventHandler(_control_PropertyChanged);
                    _control = default(T);
                }
            }
        }

        /// <summary>
        /// Passes false, so the base class does no list or event work on the finalizer thread.
        /// </summary>
        ~ControlCommand_Base()
        {
            OnDispose(false);
        }
        #endregion

        #region Interface

        #region Event handling
        /// <summary>
        /// Runs on each timer tick and asks every listed command to refresh its state.
        /// Environment.TickCount is in milliseconds, so total sums the milliseconds spent per tick
        /// and count counts the ticks.
        /// </summary>
        private static void _OnUpdateState(object sender, EventArgs e)
        {

            int start = Environment.TickCount;
            foreach (var command in __commands)
            {
                command.OnUpdateState();
            }
            int stop = Environment.TickCount;
            total += (stop - start);
            count++;
          }

        /// <summary>
        /// Hook for subclasses. It is called for every property change of the control, before the
        /// visibility bookkeeping in the handler below.
        /// </summary>
        protected virtual void OnControlPropertyChanged(string name)
        {
        }

        /// <summary>
        /// The subclass's action. Execute calls it only when IsEnabled is true.
        /// </summary>
        protected virtual void DoExecute()
        {
        }

        /// <summary>
        /// Called on each 250 ms tick while the command is listed. Subclasses compare a cached flag
        /// with the current one here and raise IsEnabled only when it changes.
        /// </summary>
        protected virtual void OnUpdateState()
        {
        }

        /// <summary>
        /// Keeps the list in step with visibility. A visible control adds the command once, because
        /// Contains guards against duplicates from repeated notifications. Any other state,
        /// including a sender that is not an IItemView, removes the command.
        /// </summary>
        void _control_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            OnControlPropertyChanged(e.PropertyName);

            if (e.PropertyName == "IsVisible")
            {
                IItemView itemView = sender as IItemView;
                if (itemView != null && itemView.IsVisible)
                {
                    if (!__commands.Contains(this))
                    {
                        __commands.Add(this);
                    }
                }
                else
                {
                    __commands.Remove(this);
                }

                StartStopUpdateTimer();
            }
            
        }
        #endregion

        #region IExecutable
        /// <summary>
        /// Gets a value indicating if the current <see cref="IControlCommand"/> can be executed.
        /// </summary>
        public virtual bool IsEnabled
        {
            get { return true; }
        }
        #endregion
        #endregion

        #region IControlCommand
        public virtual bool IsCheckable
        {
            get { return false; }
        }

        /// <summary>
        /// The base getter always returns false. The setter ignores the value: any assignment runs
        /// the command through Execute and then announces IsChecked.
        /// </summary>
        public virtual bool IsChecked
        {
            get { return false; }
            set
            {
                Execute(null);

                NotifyPropertyChanged("IsChecked");
            }
        }

        public virtual bool AppearsInContextMenu
        {
            get
            {
                return _appearsInContextMenu;
            }
            set
            {
                _appearsInContextMenu = value;
            }
        }

        public virtual bool AppearsInToolBar
        {
            get
            {
                return _appearsInToolBar;
            }
            set
            {
                _appearsInToolBar = value;
            }
        }
        #endregion

        #region IControlCommand
        /// <summary>
        /// Gets or sets the context menu path. A text such as "Tools/IEC Checker" would add the command to the "Tools" menu in a sub menu called "IEC Checker".
        /// </summary>
        public string ContextMenuPath
        {
            get { return _contextMenuPath; }
            set { _contextMenuPath = value; }
        }

        /// <summary>
        /// Gets the displayed text, or title
        /// </summary>
        public string Text
        {
            get { return _name; }
        }

        /// <summary>
        /// Defaults to the same text as Text.
        /// </summary>
        public virtual string Description
        {
            get
            {
                return Text;
            }
        }
        
        /// <summary>
        /// Gets a resource key that points to the icon resource used by the command.
        /// </summary>
        public ResourceKey ImageKey
        {
            get { return _imageKey; }
            set 
            {
                // Announces ImageKey, and through NotifyPropertyChanged also CanExecuteChanged,
                // only when the new key differs from the stored one.
                if (_imageKey != value)
                {
                    _imageKey = value;
                    NotifyPropertyChanged("ImageKey");
                }
            }
        }
        #endregion

        virtual public IEnumerable<InputGesture> Shortcuts
        {
            get { return _shortcuts ; }
        }

        /// <summary>
        /// Only KeyGesture entries are shown, each formatted for the current culture and joined
        /// with commas. Other gestures are skipped, so a list holding one key gesture and one mouse
        /// wheel gesture gives a single entry.
        /// </summary>
        public string GestureText
        {
            get
            {
                if (Shortcuts != null)
                    return string.Join(",", Shortcuts.OfType<KeyGesture>().Select(x =>
                        x.GetDisplayStringForCulture(System.Globalization.CultureInfo.CurrentCulture)));

                return string.Empty;
            }
        }

        /// <summary>
        /// Stays null unless a subclass assigns a list in its constructor.
        /// </summary>
        public IEnumerable<IControlCommand> SubCommands
        {
            get; protected set;
        }
        #region IExecutable

        /// <summary>
        /// state is not used. A failure in DoExecute is logged with the command name and then shown
        /// in an error report owned by the main window, which is reached through _control.Model.
        /// The control must therefore still be attached when Execute runs.
        /// </summary>
        public void Execute(object state)
        {
            try
            {
                if (this.IsEnabled)
                {
                    DoExecute();
                }
            }
            catch (Exception e)
            {
                Logger.LogMessage(LogMessageType.Error, string.Format(Jalvador.PlugIns.IEC61131_3.Properties.Localizable.StrExecutionOfTheCommand_0_Failure_, _name), e);
                MPErrorReport.ReportError(_control.Model.MainWindow.Window, Jalvador.PlugIns.IEC61131_3.Properties.Localizable.TitleError, e, e.Message);
            }
        }

        #endregion

        #region ICommand

        /// <summary>
        /// WPF re-reads this after CanExecuteChanged, which every NotifyPropertyChanged call
        /// raises.
        /// </summary>
        public bool CanExecute(object state)
        {
            return IsEnabled;
        }

        /// <summary>
        /// Occurs when changes occur that affect whether or not the command should execute
        /// </summary>
        public event EventHandler CanExecuteChanged;

        protected void OnCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
            {
                CanExecuteChanged(this, new EventArgs());
            }
        }

        /// <summary>
        /// Occurs when changes occur that affect either the visibility of the command or its image
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Every property notification also raises CanExecuteChanged, so bound buttons and menu
        /// items re-read CanExecute whenever IsEnabled or any other property is announced. When no
        /// argument is given, CallerMemberName fills in the name of the calling member.
        /// </summary>
        protected void NotifyPropertyChanged([System.Runtime.CompilerServices.CallerMemberName] string name = null)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(name));
            OnCanExecuteChanged();
        }

        #endregion

        #region IControlCommandWithInputEventArgs
        /// <summary>
        /// By default the input event is ignored and the normal Execute path runs; the ladder zoom
        /// commands override this to read mouse wheel data.
        /// </summary>
        virtual public void Execute(object parameter, InputEventArgs inputEventArgs)
        {
            Execute(parameter);
        }
        #endregion
    }
}
