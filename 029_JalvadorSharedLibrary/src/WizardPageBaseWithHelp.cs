namespace Jalvador.SharedLibrary {
    #region WizardPageBasedWithHelp class implementation

    /// <summary>
    /// This class extends the base wizard page class and adds a help button.
    /// </summary>
    public class WizardPageBaseWithHelp : WizardPageBase, IHelp {

        #region Public properties

        /// <summary>
        /// Makes the wizard show the "More information" link while this page is current.
        /// </summary>
        public override bool SupportsHelp => true;

        #endregion

        /// <summary>
        /// Initializes a new instance of the WizardPageBaseWithHelp class.
        /// </summary>
        public WizardPageBaseWithHelp(WizardDialog wizard)
                : base(wizard) {
        }
        /// <summary>
        /// The title also serves as the page name.
        /// </summary>
        public WizardPageBaseWithHelp(string title, string description, WizardDialog wizard)
                : base(title, title, description, wizard) {
        }
        public WizardPageBaseWithHelp(string pageName, string title, string description, WizardDialog wizard)
                : base(pageName, title, description, wizard) {
        }
        public WizardPageBaseWithHelp() { }
    }
    #endregion
}
