/*
 * Base class that fixes the context type of the parameter import wizard pages to ImportParameters.
 */
using Jalvador.DrivesLib.Models.Parameters.Import;
using Jalvador.SharedLibrary;

namespace Jalvador.DrivesLib.Views.Parameters.Import
{
  public abstract class ImportParametersPageBase : FunctionPageT<ImportParameters>
  {
    protected ImportParametersPageBase(string title, string description, WizardDialog parent, bool isProgressPage = false)
      : base(title, description, parent, isProgressPage)
    {
    }
  }
}
