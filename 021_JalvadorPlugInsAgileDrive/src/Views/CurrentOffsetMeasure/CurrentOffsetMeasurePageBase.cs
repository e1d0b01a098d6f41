/*
 * Provides the common base for the current offset measurement wizard pages, binding each page to a
 * CurrentOffsetMeasure function model and passing title, description and owning wizard dialog on
 * to FunctionPageT.
 */
using Pelrorix.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.DrivesLib.Models.EtherCAT;
using Jalvador.DrivesLib.Models.Functions;
using Jalvador.PlugIns.AgileDrive.Models.Functions;
using Jalvador.PlugIns.AgileDrive.Models.Functions.CurrentOffsetMeasure;
using Jalvador.PlugIns.AgileDrive.Views;
using Jalvador.PlugIns.AgileDrive.Models.Functions.LoadInertia;
using Jalvador.PlugIns.AgileDrive.Models.Functions.StatorResistanceCalculation;
using Jalvador.PlugIns.AgileDrive.Models.Functions.Phasing;
using Jalvador.PlugIns.AgileDrive.Models.Known;
using Jalvador.DrivesLib.Views;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.AgileDrive.Views.CurrentOffsetMeasure
  {
  public abstract class CurrentOffsetMeasurePageBase : FunctionPageT<Models.Functions.CurrentOffsetMeasure.CurrentOffsetMeasure>
  {
    /// <summary>
    /// Every derived page passes false as the fourth base argument and supplies only the title,
    /// description and parent.
    /// </summary>
    protected CurrentOffsetMeasurePageBase(string title, string description, SharedLibrary.WizardDialog parent)
      : base(title, description, parent, false)
    {
    }
  }
}
