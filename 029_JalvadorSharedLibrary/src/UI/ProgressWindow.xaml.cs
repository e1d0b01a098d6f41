/*
 * Shows a header and a progress indicator in a window whose close button is hidden once loaded.
 * ShowUIAndContinue opens it modelessly, so the caller keeps running while the window is up.
 */
using static Jalvador.SharedLibrary.CancelableOperation;
using System.Windows;
using System.Windows.Threading;
using Jalvador.SharedLibrary.Properties;
using Jalvador.Themes;

namespace Jalvador.SharedLibrary.UI
{
    public partial class ProgressWindow : TWindow, IUIHelper, IHelp
    {
        #region Private Members

        /// <summary>
        /// Created with the window and returned by Progress, so every caller shares this one
        /// instance.
        /// </summary>
        ProgressIndicator _progressHandler = new ProgressIndicator();
        #endregion

        #region Public Properties

        public string HelpKeyword { get { return "MotionPerfect"; } }

        #endregion

        #region Constructors

        public ProgressWindow()
        {
            // Set before InitializeComponent so bindings without an explicit source resolve
            // against this window's Header and Progress.
            DataContext = this;

            Loaded += (s, e) =>
            {
                HideCloseButton();
            };

            InitializeComponent();
        }

        #endregion

        #region Dependency Properties

        /// <summary>
        /// Typed as object so the header can hold text or any other content.
        /// </summary>
        public static readonly DependencyProperty HeaderProperty =
            DependencyProperty.Register("Header", typeof(object), typeof(ProgressWindow));

        public object Header
        {
            get { return GetValue(HeaderProperty); }
            set { SetValue(HeaderProperty, value); }
        }

        public ProgressIndicator Progress
        {
            get { return _progressHandler; }
        }
        #endregion

        #region Public Methods

        public void ShowUIAndContinue()
        {
            Show();
        }

        #endregion
    }
}
