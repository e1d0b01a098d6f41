using System.ComponentModel;
using Jalvador.DrivesLib.Models.Functions;

namespace Jalvador.DrivesLib.Models.Parameters.Export
{
    /// <summary>
    /// The choice of target: Next needs a file name, unless the export goes to the startup program.
    /// </summary>
    internal class State_SelectFile : FunctionState<ExportParameters>
    {
        public State_SelectFile(ExportParameters owner)
            : base(owner)
        {
        }

        public override bool CanMoveNext
        {
            get { return base.CanMoveNext && (Owner.ExportType == ExportTypes.StartupProgram || !string.IsNullOrWhiteSpace(Owner.FileName)); }
        }

        protected override void OnOwnerPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "FileName" || e.PropertyName == "ExportType")
            {
                NotifyPropertyChanged("CanMoveNext");
            }
        }
    }
}
