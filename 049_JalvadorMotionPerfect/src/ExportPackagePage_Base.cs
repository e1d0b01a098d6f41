using Jalvador.BaseLib;
using Jalvador.MotionPerfect.LocalResources;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect
{
    /// <summary>
    /// A base class that provides wizard context attribtues to all wizard pages
    /// </summary>
    public class ExportPackagePage_Base : WizardPageWithErrorToolTipBase
    {
        /// <summary>
        /// Gets the current wizard context
        /// </summary>
        public ExportPackageContext Context
        {
            get
            {
                // Returns null when the page has no wizard or when the wizard's data context is
                // not an ExportPackageContext, so callers must handle null.
                if (this.Wizard != null)
                {
                    return this.Wizard.DataContext as ExportPackageContext;
                }
                return null;
            }
        }

        public ExportPackagePage_Base(string title, string description, WizardDialog wizard)
            : base(title, description, wizard)
        {
        }
    }
}
