/*
 * Shows the modules setup page only for a modular device outside simple mode. The check is
 * repeated whenever the context reports Device or IsSimpleMode, and once at construction so the
 * page starts in the right state.
 */
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using Jalvador.EtherCATLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.ModuleEtherCAT.ESI.Views
{
    /// <summary>
    /// Interaction logic for PageModules.xaml
    /// </summary>
    public partial class PageModules : PageBase
    {
        public PageModules(WizardDialog parent)
            : base(Properties.Localizable.StrModules, Properties.Localizable.StrSetupModulesOnDevice, parent)
        {
            InitializeComponent();

            Context.PropertyChanged += OnContextPropertyChanged;
            OnContextPropertyChanged(null, new PropertyChangedEventArgs(nameof(Context.Device)));
        }

        #region CodeBehind

        void OnContextPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(Context.Device) || e.PropertyName == nameof(Context.IsSimpleMode))
            {
                // A null context or device also excludes the page.
                IsIncluded = Context != null && Context.Device != null && Context.Device.IsModular && !Context.IsSimpleMode;
            }
        }
        #endregion
    }
}
