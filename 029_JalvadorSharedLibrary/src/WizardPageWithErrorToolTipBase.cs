/*
 * Wizard page base that shows one reusable error tooltip placed below a chosen element. Each
 * constructor path runs InitToolTip once, which puts the IconAndMessage content into the tooltip
 * and closes the tooltip when the page unloads. Subclasses call ShowProblemTooltip to show or
 * update the message and HideProblemTooltip to close it.
 */
#region Using directives

using System.Windows;
using System.Windows.Controls;

using Jalvador.SharedLibrary.Themes;

#endregion

namespace Jalvador.SharedLibrary {
    #region WizardPageBase class implementation

    public class WizardPageWithErrorToolTipBase : WizardPageBase {
        
        ToolTip _tooltipInvalidCode = new ToolTip();
        IconAndMessage _tooltipContent = new IconAndMessage( IconSet.ProhibitedIcon24, null);

        #region Constructors
        public WizardPageWithErrorToolTipBase() {
            InitToolTip();
        }
        public WizardPageWithErrorToolTipBase(WizardDialog wizard)
                : base(wizard) {
            InitToolTip();
        }
        /// <summary>
        /// Chains to the four-argument constructor, which calls InitToolTip, so it is not called
        /// again here.
        /// </summary>
        public WizardPageWithErrorToolTipBase(string title, string description, WizardDialog wizard)
                : this(title, title, description, wizard) {
        }
        public WizardPageWithErrorToolTipBase(string pageName, string title, string description, WizardDialog wizard)
                : base(pageName, title, description, wizard) {
            InitToolTip();
        }
        #endregion

        #region Public methods
        protected void HideProblemTooltip() {
            _tooltipInvalidCode.IsOpen = false;
        }
        /// <summary>
        /// The message is always replaced, but placement is set only when the tooltip opens. While
        /// it is already open, a different element argument is ignored and the tooltip stays on the
        /// first element.
        /// </summary>
        protected void ShowProblemTooltip(object message, UIElement element) {
            _tooltipContent.Content = message;
            if (!_tooltipInvalidCode.IsOpen) {
                _tooltipInvalidCode.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                _tooltipInvalidCode.PlacementTarget = element;
                _tooltipInvalidCode.IsOpen = true;
            }
        }
        #endregion
        #region Private methods

        private void InitToolTip() {
            // Unloading the page closes the tooltip.
            this.Unloaded += (object o, RoutedEventArgs e) => _tooltipInvalidCode.IsOpen = false;
            _tooltipInvalidCode.Content = _tooltipContent;
        }
        #endregion
    }
    #endregion
}
