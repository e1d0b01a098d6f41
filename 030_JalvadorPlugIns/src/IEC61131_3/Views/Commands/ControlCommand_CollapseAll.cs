using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IEC61131_3.Views.Commands
{
    /// <summary>
    /// Folds every section of the code.
    /// </summary>
    public class ControlCommand_CollapseAll : ControlCommand_Base<IItemView>
    {
        private bool _wasEnabled;
        
        public ControlCommand_CollapseAll(IItemView control)
            : base(control, SharedLibrary.Properties.Localizable.StrCollapseAllSections, SharedLibrary.Themes.IconSet.InfoCollapseIcon16, null)
        {
            AppearsInContextMenu = false;
            _wasEnabled = IsEnabled;
        }

        public override bool IsEnabled
        {
            get { return _control != null && _control.CodeCollapsingSupported; }
        }

        protected override void DoExecute()
        {
            _control.CollapseAllSections();
        }

        protected override void OnUpdateState()
        {
            if (_wasEnabled != IsEnabled)
            {
                _wasEnabled = IsEnabled;
                NotifyPropertyChanged("IsEnabled");
            }
            base.OnUpdateState();
        }
    }
}
