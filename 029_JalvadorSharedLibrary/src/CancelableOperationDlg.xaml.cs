/*
 * A single progress dialog shared by cancelable operations: Instance builds it lazily on the
 * application's UI thread, and ShowUIAndContinue shows it or raises it. While the window is
 * visible, it hooks its window procedure to track user sizing. It calls EnterModal when an
 * operation is added and ExitModal when one is removed, and it copies log messages aimed at the
 * dialog into __Log. The Closing handler always cancels the close and instead posts a hide, which
 * is refused while operations run. The hide restores focus and clears the log. The half-second
 * timer asks for that close once the collection reports nothing left in progress.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Threading;
using Jalvador.Themes;
using Windows.Native;
using Dispatcher = System.Windows.Threading.Dispatcher;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Interaction logic for CancelableOperationDlg.xaml. Closes on timeout if there are no subscribed opertaions.
    /// </summary>
    public partial class CancelableOperationDlg : TWindow, CancelableOperation.IUIHelper, IHelp
    {
        #region Private fields
        /// <summary>
        /// Turned on only when a removal leaves no operation in progress; its tick closes the
        /// dialog if nothing has started in the meantime.
        /// </summary>
        private DispatcherTimer _dtNoMoreOperations;
        /// <summary>
        /// Built with the id of the constructing thread, which Instance keeps to the application's
        /// UI thread.
        /// </summary>
        private ModalityControl _modalityControl = new ModalityControl(Kernel32.GetCurrentThreadId());
        /// <summary>
        /// Guards _handle and _source, which are set on show and cleared on hide;
        /// OnOperationsCollectionChanged reads _handle under the same lock.
        /// </summary>
        private Object _handleLock = new object();
        /// <summary>
        /// Non-zero only while the window is visible; zero makes collection changes skip EnterModal
        /// and ExitModal, and makes ShowUIAndContinue skip the z-order call.
        /// </summary>
        private IntPtr _handle;
        private HwndSource _source;
        /// <summary>
        /// True between WM_ENTERSIZEMOVE and WM_EXITSIZEMOVE, so SizeChanged can tell a user drag
        /// from a content-driven resize.
        /// </summary>
        private bool _isInSizeMove;
        /// <summary>
        /// True while __grid carries the screen-based size caps; the first user resize clears the
        /// caps and this flag, and hiding puts both back.
        /// </summary>
        private bool _canResetMaxWidthHeight;
        /// <summary>
        /// Set during the posted hide, so the focus loss caused by Hide does not overwrite the
        /// remembered window.
        /// </summary>
        private bool _isHiding;
        /// <summary>
        /// Held weakly so the dialog does not keep another window alive; names the window that gets
        /// focus back on hide.
        /// </summary>
        private WeakReference _oldFocusedWnd;
        /// <summary>
        /// Focus is moved back explicitly on hide only if the dialog itself took keyboard focus
        /// during this showing.
        /// </summary>
        private bool _gotKeyboardFocus;
        private static object _instanceLock = new object();
        /// <summary>
        /// The shared dialog; null until Instance builds it and again after Closed runs.
        /// </summary>
        private static CancelableOperationDlg _instance;
        #endregion

        #region Constructor & destructor

        private CancelableOperationDlg()
        {
            // Owner is chosen before InitializeComponent runs and before any show, while the
            // window is still unowned.
            TryToSetOwner();

            _dtNoMoreOperations = new DispatcherTimer();
            _dtNoMoreOperations.Interval = TimeSpan.FromMilliseconds(500);
            _dtNoMoreOperations.Tick += OnTimerNoMoreOperations;

            CancelableOperation.OperationsCollectionChanged += OnOperationsCollectionChanged;

            LostKeyboardFocus += (o, e) =>
            {
                if (!_isHiding)
                    RememberFocusedWindow(e.NewFocus as DependencyObject);
            };

            GotKeyboardFocus += (o, e) =>
            {
                _gotKeyboardFocus = true;
            };

            IsVisibleChanged += (o, e) =>
            {
                if (IsVisible)
                {
                    lock (_handleLock)
                    {
                        // The handle exists only once the window has been shown, so hooking and
                        // modality setup wait for visibility.
                        _handle = new WindowInteropHelper(this).Handle;

                        _source = HwndSource.FromHwnd(_handle);
                        _source.AddHook(WndProcHook);

                        EnterModal();
                        HideMinimizeButton();
                    }
                    // If nothing is running when the dialog appears, a queued check closes it; the
                    // check is repeated because an operation may start before the queued action
                    // runs.
                    if (!CancelableOperation.AnyOperationsInProgress)
                        Dispatcher.BeginInvoke(new Action(() =>
                        {
                            if (!CancelableOperation.AnyOperationsInProgress)
                                Close();
                        }));
                }
                else
                {
                    lock (_handleLock)
                    {
                        // Reverses the show-time setup; zeroing _handle makes later collection
                        // changes leave modality alone.
                        ExitModal();
                        _source.RemoveHook(WndProcHook);
                        _handle = IntPtr.Zero;
                    }
                    // Restores the caps a user resize removed; for example, a 1920 by 1080 screen
                    // gives 480 by 360. SizeToContent is reset so the next show fits its content
                    // again.
                    if (!_canResetMaxWidthHeight)
                    {
                        __grid.MaxWidth = SystemParameters.PrimaryScreenWidth / 4;
                        __grid.MaxHeight = SystemParameters.PrimaryScreenHeight / 3;
                        _canResetMaxWidthHeight = true;
                        this.ClearValue(SizeToContentProperty);
                        this.SizeToContent = SizeToContent.WidthAndHeight;
                    }
                    if (_oldFocusedWnd != null && _oldFocusedWnd.IsAlive)
                    {
                        Window win = _oldFocusedWnd.Target as Window;
                        if (win != null)
                            win.Focus();
                    }
                    // A dialog hidden while maximized comes back in normal state.
                    if (WindowState == WindowState.Maximized)
                        WindowState = WindowState.Normal;
                }
            };

            Closing += (o, e) =>
            {
                // Cancelling keeps the window object alive so later shows reuse it; the actual
                // hide is posted to run after this close request returns.
                e.Cancel = true;

                Dispatcher.BeginInvoke(new Action(() =>
                {
                    // When this reports operations still running, the dialog stays visible and
                    // nothing is reset.
                    if (CancelableOperation.DisplayMessageIfAnyOperationsInProgress(this))
                        return;
                    try
                    {
                        _isHiding = true;
                        // Lets pending dispatcher work above Background priority run before the
                        // window is hidden.
                        Dispatcher.Invoke(DispatcherPriority.Background, new Action(() => { }));
                        Hide();
                        // Focus goes to the remembered window if it is still visible, otherwise to
                        // the owner, and only if the dialog had taken focus.
                        Window newFocusedWnd = Owner;
                        if (_oldFocusedWnd != null && _oldFocusedWnd.IsAlive)
                        {
                            Window win = _oldFocusedWnd.Target as Window;
                            if (win.IsVisible)
                                newFocusedWnd = win;
                        }
                        if (Keyboard.FocusedElement != newFocusedWnd && _gotKeyboardFocus && newFocusedWnd != null)
                            newFocusedWnd.Focus();
                        // Stops mirroring the log; ShowUIAndContinue subscribes again and replays
                        // the stored messages.
                        CancelableOperation.Progress.MessageLoggedDisplayTarget -= OnMessageLogged;
                        LogViewerTextBox log = __Log;
                        if (log != null)
                        {
                            log.Clear();
                            log.MinWidth = 0;
                            log.ClearValue(MinWidthProperty);
                        }
                    }
                    finally
                    {
                        // Per-showing state is reset even if hiding throws.
                        _isHiding = false;
                        _oldFocusedWnd = null;
                        _gotKeyboardFocus = false;
                    }
                }));
            };

            Closed += (o, e) =>
            {
                lock (_instanceLock)
                {
                    // The next Instance read builds a fresh dialog.
                    _instance = null;
                    CancelableOperation.OperationsCollectionChanged -= OnOperationsCollectionChanged;
                }
            };

            SizeChanged += (o, e) =>
            {
                // The first user drag removes the caps so the dialog can grow beyond a quarter by
                // a third of the screen.
                if (_isInSizeMove && _canResetMaxWidthHeight)
                {
                    __grid.ClearValue(MaxWidthProperty);
                    __grid.ClearValue(MaxHeightProperty);
                    _canResetMaxWidthHeight = false;
                }
            };

            InitializeComponent();
            // Content is capped to a quarter of the primary screen width and a third of its height
            // until the user resizes.
            __grid.MaxWidth = SystemParameters.PrimaryScreenWidth / 4;
            __grid.MaxHeight = SystemParameters.PrimaryScreenHeight / 3;
            _canResetMaxWidthHeight = true;
        }

        #endregion

        #region Private methods

        private void EnterModal()
        {
            // After the modality call, the dialog's own window is enabled again if it was
            // disabled, then brought to the top without moving or resizing.
            _modalityControl.EnterModal(_handle);
            if (!User32.IsWindowEnabled(_handle))
                User32.EnableWindow(_handle, true);
            User32.SetWindowPos(_handle, NativeConstants.HWND_TOP, 0, 0, 0, 0, SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOSIZE);
        }

        private void ExitModal()
        {
            _modalityControl.ExitModal();
        }

        private void TryToSetOwner()
        {
            // The main window is the owner when it exists; otherwise, during a modal loop, the
            // search below supplies one.
            if (MPSingletons.MainWindow != null)
                Owner = MPSingletons.MainWindow.Window;
            if (Owner == null && ComponentDispatcher.IsThreadModal)
            {
                bool foundSelf = false;
                // Walks the window collection from its end; only windows reached after this
                // dialog, that is earlier in the collection, can become owner, and the first one
                // in a topmost chain wins.
                for (int i = Application.Current.Windows.Count - 1; i >= 0; i--)
                {
                    Window win = Application.Current.Windows[i];
                    if (foundSelf)
                    {
                        if (IsInTopmostChain(win))
                        {
                            Owner = win;
                            return;
                        }
                    }
                    else if (win == this)
                        foundSelf = true;
                }
            }
        }

        /// <summary>
        /// Follows Owner links upward and is true when some window on that chain, including win
        /// itself, is Topmost.
        /// </summary>
        private bool IsInTopmostChain(Window win)
        {
            Window current = win;
            while (current != null && !current.Topmost)
                current = current.Owner;
            return current != null && current.Topmost;
        }

        /// <summary>
        /// Returns zero and never sets handled, so every message still gets its normal processing.
        /// </summary>
        private IntPtr WndProcHook(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (hwnd == _handle)
            {
                if (msg == (int)WindowMessage.WM_ENTERSIZEMOVE)
                    _isInSizeMove = true;
                if (msg == (int)WindowMessage.WM_EXITSIZEMOVE)
                    _isInSizeMove = false;
            }
            return IntPtr.Zero;
        }

        private void OnOperationsCollectionChanged(bool operationAdded)
        {
            lock (_handleLock)
            {
                // Changes that arrive while another helper is the current one are ignored.
                if (CancelableOperation.UIHelper != this) return;
                if (_handle != IntPtr.Zero)
                {
                    if (operationAdded)
                        EnterModal();
                    else
                        ExitModal();
                }
            }
            // An addition stops the timer; a removal starts it only when nothing is left in
            // progress.
            _dtNoMoreOperations.IsEnabled = !operationAdded && !CancelableOperation.AnyOperationsInProgress;
        }

        private void OnMessageLogged(string message, MessageDisplayTarget target)
        {
            // Only messages whose target flags include Dialog are shown.
            if ((target & MessageDisplayTarget.Dialog) != MessageDisplayTarget.Dialog)
                return;
            
            LogViewerTextBox log = __Log;
            if (log != null)
                log.AsyncAppendMessage(AppendNLIfNeeded(message));
        }
        private static string AppendNLIfNeeded(string message)
        {
            // For example "Done" becomes "Done\n", while "Done\n" is kept as is.
            return message.EndsWith("\n") ? message : message + "\n";
        }

        private void OnTimerNoMoreOperations(Object obj, EventArgs args)
        {
            _dtNoMoreOperations.IsEnabled = false;
            // Rechecked because an operation may have started between the removal and this tick.
            if (CancelableOperation.AnyOperationsInProgress)
                return;
            Close();
        }

        #endregion

        #region Public interface

        public string HelpKeyword
        {
            get { return "MotionPerfect"; }
        }

        public static CancelableOperation.IUIHelper Instance
        {
            get
            {
                // The window must be built on the application's UI thread; other threads
                // ask that thread for it without holding the instance lock.
                Dispatcher dispatcher = Application.Current.Dispatcher;
                lock (_instanceLock)
                {
                    // Only the UI thread may construct the dialog; other threads fall through to
                    // the dispatcher call, which runs this getter again on the UI thread.
                    if (_instance == null && Thread.CurrentThread == dispatcher.Thread)
                        _instance = new CancelableOperationDlg();
                    if (_instance != null)
                        return _instance;
                }
                return dispatcher.Invoke(() => Instance);
            }
        }
        void CancelableOperation.IUIHelper.ShowUIAndContinue()
        {
            this.ExecuteInUIContext(() =>
            {
                // Already shown: only raised to the top, with no new subscription or replay.
                if (IsVisible)
                {
                    IntPtr handle = _handle;
                    if (handle != IntPtr.Zero)
                        User32.SetWindowPos(handle, NativeConstants.HWND_TOP, 0, 0, 0, 0, SetWindowPosFlags.SWP_NOMOVE | SetWindowPosFlags.SWP_NOSIZE);
                    return;
                }
                // Recorded before Show, which would move focus to the dialog.
                RememberFocusedWindow(Keyboard.FocusedElement as DependencyObject);
                Show();
                IProgressIndicator progress = CancelableOperation.Progress;
                // Removing before adding keeps a single subscription across repeated shows.
                progress.MessageLoggedDisplayTarget -= OnMessageLogged;
                progress.MessageLoggedDisplayTarget += OnMessageLogged;

                LogViewerTextBox log = __Log;
                // Replays the messages logged for the dialog before it appeared.
                if (log != null)
                    foreach (string message in progress.GetMessageLogForDisplayTarget(MessageDisplayTarget.Dialog))
                        log.AppendMessage(AppendNLIfNeeded(message));
            });
        }

        /// <summary>
        /// Elements outside any window, and the dialog itself, are not recorded.
        /// </summary>
        private void RememberFocusedWindow(DependencyObject d)
        {
            if (d != null)
            {
                Window win = Window.GetWindow(d);
                if (win != null && win != this)
                    _oldFocusedWnd = new WeakReference(win);
            }
        }
        #endregion
    }
}
