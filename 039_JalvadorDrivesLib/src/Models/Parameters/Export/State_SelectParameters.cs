using System.ComponentModel;
using Jalvador.DrivesLib.Models.Functions;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    /// <summary>
    /// The choice of parameters: Next needs at least one of them selected.
    /// </summary>
    internal class State_SelectParameters : FunctionState<ExportParameters>
    {
        private ModuleExportModel _observed;

        public State_SelectParameters(ExportParameters owner)
            : base(owner)
        {
        }

        public override bool CanMoveNext
        {
            get { return base.CanMoveNext && Owner.ModuleExport != null && Owner.ModuleExport.IsSelected != false; }
        }

        public override void OnEnter(bool movingBack)
        {
            base.OnEnter(movingBack);
            Observe(Owner.ModuleExport);
        }

        protected override void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ModuleExport")
            {
                Observe(Owner.ModuleExport);
                NotifyPropertyChanged("CanMoveNext");
            }
        }

        private void Observe(ModuleExportModel model)
        {
            if (_observed != null)
            {
                _observed.PropertyChanged -= OnModelPropertyChanged;
            }
            _observed = model;
            if (_observed != null)
            {
                _observed.PropertyChanged += OnModelPropertyChanged;
            }
        }

        private void OnModelPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "IsSelected")
            {
                NotifyPropertyChanged("CanMoveNext");
            }
        }

        protected override void Dispose(bool disposing)
        {
            Observe(null);
            base.Dispose(disposing);
        }
    }
}
