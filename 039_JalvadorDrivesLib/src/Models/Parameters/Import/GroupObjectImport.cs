namespace Jalvador.DrivesLib.Models.Parameters.Import
{
    using System.ComponentModel;
    using System.Linq;

    /// <summary>
    /// An import tree item that holds other items (a module or a parameter group). HasNotValidValues
    /// tells whether an imported value below it is not valid for its parameter; it is worked out
    /// again whenever a child's validity changes.
    /// </summary>
    public abstract class GroupObjectImport : ItemImportBase
    {
        private bool? _hasNotValidValues;

        public bool? HasNotValidValues
        {
            get { return _hasNotValidValues; }
            set
            {
                if (_hasNotValidValues != value)
                {
                    _hasNotValidValues = value;
                    NotifyPropertyChanged("HasNotValidValues");
                }
            }
        }

        protected override void OnChildPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (e.PropertyName == "ImportedValueIsValid" || e.PropertyName == "HasNotValidValues")
            {
                HasNotValidValues = Children.Any(child =>
                    (child is ParameterImport parameter && parameter.ImportedValueIsValid == false) ||
                    (child is GroupObjectImport group && group.HasNotValidValues == true));
            }
            base.OnChildPropertyChanged(sender, e);
        }
    }
}
