/*
 * Base for a tool whose view-model is itself: it becomes its control's DataContext and moves
 * between hibernated and awake states. WakeUp loads settings from the machine and user XML
 * registries, calls OnWakeUp, subscribes to controller events and registers with the tools
 * registry. Hibernate undoes the subscriptions, saves settings and always ends with Dispose.
 * Derived classes plug in through ToXml, FromXML, OnWakeUp, OnHibernate and Dispose. ExecuteAction
 * can hand out a reference-counted helper that keeps the tool's floating window enabled during a
 * modal dialog by hooking its window procedure.
 */
using System;
using System.Xml.Linq;
using System.Windows;
using System.Windows.Interop;
using Jalvador.BaseLib;
using Windows.Native;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Base class for a tool.
    /// </summary>
    /// <typeparam name="TControl"></typeparam>
    public class Tool<TControl> : NotifyPropertyChangedBase, ITool
        where TControl : FrameworkElement, IToolControl
    {
        /// <summary>
        /// Element name for a tool's stored content, used both when writing and when looking it up
        /// on load.
        /// </summary>
        public const string _keyTool = @"Tool";

        protected readonly TControl _control;
        private string _title;
        private string _name;
        private string _posXmlName;
        private readonly ToolFactoryBase _factory;
        private bool _hibernated = true;
        private bool _isReadOnly;
        /// <summary>
        /// Number of live EnableAfterModalHelper objects; the first and the last of them trigger
        /// setup and teardown.
        /// </summary>
        private int _enableCount;
        private HwndSource _hwndSrcFloating;
        /// <summary>
        /// Records whether OnEnableAfterModal undocked the control, so the restore step knows to
        /// dock it again.
        /// </summary>
        private bool _wasDocked;

        #region Constructors

        public Tool(TControl control, ToolFactoryBase factory, string toolName)
        {
            if (control == null) throw new ArgumentNullException(nameof(control));
            this._control = control;
            this._control.DataContext = this;
            if (factory == null) throw new ArgumentNullException(nameof(factory));
            this._factory = factory;
            // Setting Name also derives the position key. RequiredState and LastPosition then come
            // from the factory defaults for this name.
            this.Name = toolName;
            this.RequiredState = this.Factory.GetRequiredState(toolName);
            this.LastPosition = this.Factory.GetDefaultPositionCopy(toolName);
        }

        public Tool(TControl control, ToolFactory factory) : this(control, factory, factory.CreateToolName()) { }

        #endregion

        #region Awake and hibernate methods

        public void WakeUp()
        {
            if (this._hibernated)
            {
                // Deserialize runs before the flag is cleared because it returns early once the
                // tool is awake.
                this.Deserialize();
                this.OnWakeUp();

                this._hibernated = false;
                this.NotifyPropertyChanged(nameof(this.IsHibernated));

                if (this.Controller != null)
                    this.Controller.ConnectionStateChanging += this.OnControllerConnectedStateChanging;
                MainWindow.ControllerRemoved += this.OnControllerRemoved;

                MainWindow.ToolsRegistry.Register(this);
            }
        }
        protected virtual void OnWakeUp() { }

        public virtual void Hibernate()
        {
            if (!this._hibernated)
            {
                // Dispose runs in the finally block even if saving or OnHibernate throws; in that
                // case _hibernated stays false.
                try
                {
                    MainWindow.ControllerRemoved -= this.OnControllerRemoved;
                    if (this.Controller != null)
                        this.Controller.ConnectionStateChanging -= this.OnControllerConnectedStateChanging;

                    MainWindow.ToolsRegistry.Unregister(this);

                    this.Serialize();
                    this.OnHibernate();
                    this._hibernated = true;
                    this.NotifyPropertyChanged(nameof(this.IsHibernated));
                }
                finally
                {
                    this.Dispose();
                }
            }
        }
        protected virtual void Dispose() { }

        protected virtual void OnHibernate() { }
        public virtual bool IsHibernated => this._hibernated;

        public void Serialize()
        {
            // Machine settings are written first, then user settings; with no main window both
            // calls do nothing.
            var registry = this.MainWindow == null ? null : this.MainWindow.XmlRegistry;
            this.SerializeCore(registry, false);

            registry = this.MainWindow == null ? null : this.MainWindow.XmlUserRegistry;
            this.SerializeCore(registry, true);
        }

        private void SerializeCore(XmlRegistry xmlRegistry, bool isUserSettings)
        {
            if (xmlRegistry != null)
            {
                XElement xeContent = new XElement(_keyTool);
                // When ToXml returns false (the base default), any stored entry is removed instead
                // of saving an empty one.
                if (this.ToXml(xeContent, isUserSettings))
                    xmlRegistry.SetXmlContent(this._name, xeContent);
                else
                    xmlRegistry.RemoveXmlContent(this._name);

                // Window position is stored only among user settings, under the pos_ key derived
                // from Name.
                if (isUserSettings)
                    xmlRegistry.SetXmlContent(this._posXmlName, this.LastPosition.ToXML());
            }
        }

        protected virtual bool ToXml(XElement xeContent, bool userSettings)
        {
            return false;
        }

        /// <summary>
        /// Returns an empty Tool element; toolName is not used.
        /// </summary>
        public static XElement CreateToolContent(string toolName)
        {
            return new XElement(_keyTool);
        }

        public void Deserialize()
        {
            // Only a hibernated tool reloads, so calling this on an awake tool leaves its state
            // untouched.
            if (!this.IsHibernated)
                return;
            var registry = this.MainWindow?.XmlRegistry;
            this.DeserializeCore(registry, false);
            registry = this.MainWindow?.XmlUserRegistry;
            this.DeserializeCore(registry, true);
        }

        private void DeserializeCore(XmlRegistry xmlRegistry, bool isUserSettings)
        {
            // Position is restored only from user settings. A null registry or missing entry
            // leaves LastPosition unchanged, because FromXML returns early on null.
            if (isUserSettings)
            {
                var settings = xmlRegistry?.GetXmlContent(this._posXmlName);
                this.LastPosition.FromXML(settings);
            }

            // A missing registry, entry or Tool child all fall back to an empty Tool element, so
            // FromXML overrides always get a non-null element.
            var xeContent = xmlRegistry?.GetXmlContent(this._name)?.Element(_keyTool) ?? new XElement(_keyTool);
            this.FromXML(xeContent, isUserSettings);
        }

        protected virtual void FromXML(XElement xeToolContent, bool userSettings) { }

        #endregion

        #region Properties

        public virtual string Title
        {
            get => this._title;
            set
            {
                if (this._title != value)
                {
                    this._title = value;
                    this.NotifyPropertyChanged(nameof(this.Title));
                }
            }
        }
        /// <summary>
        /// The position key is the prefix plus the name; for example, the name Scope gives
        /// pos_Scope.
        /// </summary>
        public string Name { get => this._name; private set { this._name = value; this._posXmlName = ToolPositionSettings._keyPosNamePrefix + value; } }
        public IToolFactory Factory => this._factory;
        public IMainWindow MainWindow => MPSingletons.MainWindow;
        public IController Controller => MPSingletons.Controller;
        public TControl Control => this._control;
        IToolControl ITool.Control => this._control;
        public ConnectionState RequiredState {get; private set;}
        public ToolPositionSettings LastPosition {get; private set;}
        /// <summary>
        /// Replaces the settings with a fresh copy of the factory default for this name; it is not
        /// stored until the next Serialize.
        /// </summary>
        public void ResetLastPosition() => this.LastPosition = this.Factory.GetDefaultPositionCopy(this.Name);
        #endregion

        #region Methods

        /// <summary>
        /// The string EnableAfterModal, in any letter case, returns a helper that the caller must
        /// Dispose to undo the effect. Any other data is returned unchanged.
        /// </summary>
        public virtual object ExecuteAction(object data)
        {
            if (string.Equals(data as string, "EnableAfterModal", StringComparison.OrdinalIgnoreCase))
                return new EnableAfterModalHelper(this);
            return data;
        }

        #endregion

        /// <summary>
        /// Set to true to make the tool read-only.
        /// </summary>
        public bool IsReadOnly
        {
            get => this._isReadOnly;
            set {
                    if (this._isReadOnly != value)
                    {
                        this._isReadOnly = value;
                        this.NotifyPropertyChanged(nameof(this.IsReadOnly));
                    }
            }
        }
        #region Events

        /// <summary>
        /// Any controller removal hibernates this tool; which controller was removed is not
        /// checked.
        /// </summary>
        private void OnControllerRemoved(IController c) => this.Hibernate();

        /// <summary>
        /// Hibernation is due when the new state is below RequiredState. It is also due when the
        /// new state is Disconnected and RequiredState is anything other than Disconnected. A tool
        /// requiring Disconnected reacts only to states below it.
        /// </summary>
        protected virtual bool CheckIfBelowRequiredConnectionState(ConnectionState newState) => 
            newState < this.RequiredState || (this.RequiredState != ConnectionState.Disconnected && newState == ConnectionState.Disconnected);

        private void OnControllerConnectedStateChanging(object sender, ConnectionStateChangeArgs e)
        {
            if (this.CheckIfBelowRequiredConnectionState(e.NewState))
                this.Hibernate();
        }

        #endregion
        /// <summary>
        /// Reference-counted scope: the first live helper calls OnEnableAfterModal, and disposing
        /// the last one calls OnRestoreFromEnableAfterModal, so nested uses share one setup.
        /// </summary>
        protected class EnableAfterModalHelper : IDisposable
        {
            private Tool<TControl> _tool;
            public EnableAfterModalHelper(Tool<TControl> tool)
            {
                this._tool = tool;
                if (this._tool._enableCount++ == 0)
                    this._tool.OnEnableAfterModal();
            }
            public void Dispose()
            {
                if (this._tool != null)
                {
                    // Clearing _tool makes a second Dispose do nothing, so each helper decrements
                    // the count once.
                    if (--this._tool._enableCount == 0)
                        this._tool.OnRestoreFromEnableAfterModal();
                    this._tool = null;
                    GC.SuppressFinalize(this);
                }
            }
        }
        protected virtual void OnEnableAfterModal()
        {
            IMainWindow main = MPSingletons.MainWindow;
            // A docked control is first made floating, and attaching the hook is deferred to its
            // next Loaded event. Removing the handler before adding it keeps it from being
            // attached twice.
            this._wasDocked = !main.IsToolFloating(this._control);
            if (this._wasDocked)
            {
                main.SetToolFloating(this._control, true);
                this._control.Loaded -= this.OnControlLoaded;
                this._control.Loaded += this.OnControlLoaded;
            }
            else
                this.AttachToWndProc();
        }
        private void OnControlLoaded(object sender, RoutedEventArgs e)
        {
            this.AttachToWndProc();
            this._control.Loaded -= this.OnControlLoaded;
        }

        private void AttachToWndProc()
        {
            IMainWindow main = MPSingletons.MainWindow;
            HwndSource hwndSrc = PresentationSource.FromVisual(this._control) as HwndSource;
            // Nothing happens while the control is still hosted by the main window itself.
            if (hwndSrc != null && hwndSrc != PresentationSource.FromVisual(main.Window))
            {
                // The hooked window is the one GetLongPtr returns under GWL.WNDPARENT for the
                // control's own window.
                IntPtr hwndFloating = User32.GetLongPtr(hwndSrc.Handle, GWL.WNDPARENT);
                // If that window changed since the last attach, the hook moves from the old source
                // to the new one.
                if (this._hwndSrcFloating != null && this._hwndSrcFloating.Handle != hwndFloating)
                {
                    this._hwndSrcFloating.RemoveHook(this.MsgHook);
                    this._hwndSrcFloating = null;
                }
                if (this._hwndSrcFloating == null)
                    this._hwndSrcFloating = HwndSource.FromHwnd(hwndFloating);
                if (this._hwndSrcFloating != null)
                {
                    // Removing then adding keeps exactly one hook; EnableWindow re-enables the
                    // window in case it is already disabled.
                    this._hwndSrcFloating.RemoveHook(this.MsgHook);
                    this._hwndSrcFloating.AddHook(this.MsgHook);
                    User32.EnableWindow(this._hwndSrcFloating.Handle, true);
                }
            }
        }

        protected virtual void OnRestoreFromEnableAfterModal()
        {
            if (this._hwndSrcFloating != null)
            {
                this._hwndSrcFloating.RemoveHook(this.MsgHook);
                this._hwndSrcFloating = null;
            }

            // Only a control that OnEnableAfterModal undocked is docked again.
            if (this._wasDocked)
                MPSingletons.MainWindow.SetToolFloating(this._control, false);
            this._wasDocked = false;
        }
        private IntPtr MsgHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // WM_ENABLE with wParam FALSE means the window is being disabled, so it is re-enabled
            // at once. handled stays false so normal processing continues.
            const int WM_ENABLE = 0x000A /* WinUser.h */;
            const int FALSE = 0;
            if (msg == WM_ENABLE && (int)wParam == FALSE)
                User32.EnableWindow(hwnd, true);
            handled = false;
            return IntPtr.Zero;
        }
    }
}
