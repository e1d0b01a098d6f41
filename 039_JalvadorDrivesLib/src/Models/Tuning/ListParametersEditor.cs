/*
 * List-based parameter editor that can attach an optional read-only behaviour to its subset
 * editor, and that disposes the behaviour together with itself.
 */
using System.Collections.Generic;

namespace Jalvador.DrivesLib.Models.Tuning
{
    public class ListParametersEditor : ListParametersEditorBase
    {
        ParamsReadOnlyBehavior _behavior;
        public ListParametersEditor(string key, string name, Module module, IEnumerable<ushort> parameters, ParamsReadOnlyBehavior behavior = null) : base(key, name, module, parameters)
        {
            if (behavior != null)
            {
                _behavior = behavior;
                // The base constructor has already run at this point, so ParameterEditor holds the
                // subset editor being registered.
                _behavior.RegisterParameterEditor(ParameterEditor);  
            }
        }

        public override void Dispose()
        {
            base.Dispose();
            if (_behavior != null)
            { 
                _behavior.Dispose();
                _behavior = null;
            }
        }
    }
}
