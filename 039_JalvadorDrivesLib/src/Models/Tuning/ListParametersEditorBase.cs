/*
 * Editor over a fixed subset of a module's parameters. The constructor asks the module's
 * Component_Parameters for a subset editor covering the given numbers, and load, save and dispose
 * are forwarded to that editor. The editor's ReadOnly value is copied onto the subset editor
 * whenever a new one is assigned and whenever ReadOnly changes.
 */
using System.Collections.Generic;

namespace Jalvador.DrivesLib.Models.Tuning
{
    public abstract class ListParametersEditorBase : ParametersEditorBase
    {
        private Component_Parameters _parameterEditor;

        public ListParametersEditorBase(string key, string name, Module module, IEnumerable<ushort> parameters)
            : base(key, name)
        {
            var component = module.GetComponent<Component_Parameters>();
            ParameterEditor = component.CreateSubSetEditor(parameters);
        }

        public Component_Parameters ParameterEditor
        {
            get { return _parameterEditor; }
            protected set
            {
                // Assigning the same reference does nothing: no notification is raised and the
                // read-only flag is not applied again.
                if (!ReferenceEquals(_parameterEditor, value))
                {
                    this._parameterEditor = value;
                    if (_parameterEditor != null)
                    {
                        // Copying the flag here covers a subset editor assigned after ReadOnly was
                        // set; OnReadOnlyChanged covers later changes.
                        _parameterEditor.IsReadOnly = ReadOnly;
                    }
                    NotifyPropertyChanged("ParameterEditor");
                }
            }
        }

        protected override void OnReadOnlyChanged()
        {
            base.OnReadOnlyChanged();
            if (ParameterEditor != null)
            {
                ParameterEditor.IsReadOnly = ReadOnly;
            }
        }

        public override void LoadParameters()
        {
            ParameterEditor.ReadParametersAsync();
        }

        public override void SaveParameters()
        {
            ParameterEditor.WriteParameters(ParameterEditor.Parameters);
        }

        public override void Dispose()
        {
            base.Dispose();
            if (ParameterEditor != null)
            {
                ParameterEditor.Dispose();
                // Assigning null through the property raises the ParameterEditor change
                // notification after the old editor has been disposed.
                ParameterEditor = null;
            }
        }
    }
}
