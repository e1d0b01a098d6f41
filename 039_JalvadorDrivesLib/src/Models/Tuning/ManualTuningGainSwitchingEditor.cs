/*
 * Base for gain-switching editors. Subclasses map a parameter to its editor, and two helpers fetch
 * a parameter by number from the module, reading it only while its value state is Unknown.
 */
using System.Linq;
using Jalvador.CommunicationsLibrary;

namespace Jalvador.DrivesLib.Models.Tuning
{
    public abstract class ManualTuningGainSwitchingEditor : ParametersEditorBase
    {
        private readonly Module _module;

        public ManualTuningGainSwitchingEditor(string key, string name, Module module)
            : base(key, name)
        { 
            _module = module;
        }

        internal abstract Component_Parameters GetEditorByParameter(Parameter parameter); 

        /// <summary>
        /// Each call builds a new one-parameter subset editor; it is not stored here, so the caller
        /// holds the only reference.
        /// </summary>
        protected Component_Parameters ReadParameter(ushort pnId)
        {
            
            var parameterEditor = _module.GetComponent<Component_Parameters>().CreateSubSetEditor(new[] { pnId });
            if (parameterEditor.Parameters.Any(item => item.Value.State == ValueState.Unknown))
            {
                parameterEditor.ReadParameters(parameterEditor.Parameters, false, true);                
            }
            return parameterEditor;
        }

        protected Parameter GetParameter(ushort pnId)
        {
            var tunningComponent = _module.GetComponent<Component_Parameters>();
            var parameter = tunningComponent.Parameters.FirstOrDefault(item => item.Info.number == pnId);
            // Reads only while the value is Unknown, so repeated calls reuse the value already
            // held.
            if (parameter.Value.State == ValueState.Unknown)
            {
                tunningComponent.ReadParameters(new[] { parameter }, false, true);
            }
            return parameter;
        }     
    }
}
