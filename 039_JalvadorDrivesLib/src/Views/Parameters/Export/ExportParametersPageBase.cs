using Jalvador.DrivesLib.Models;
using Jalvador.DrivesLib.Models.Parameters.Export;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.Parameters.Export
{
    /// <summary>
    /// Base class for all export wizard pages that handle parameter export functionality.
    /// Inherits from FunctionPageT with ExportParameters as the context type.
    /// </summary>
    public abstract class ExportParametersPageBase : FunctionPageT<ExportParameters>
    {
        /// <summary>
        /// The final flag defaults to a non-progress page; progress pages pass true.
        /// </summary>
        protected ExportParametersPageBase(string title, string description, WizardDialog parent, bool isProgressPage = false) : base(title, description, parent, isProgressPage) { }
    }
}
