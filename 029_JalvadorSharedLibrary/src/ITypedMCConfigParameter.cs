using System.ComponentModel;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// One startup or current configuration value, read and written through a config editor.
    /// </summary>
    public interface ITypedMCConfigParameter : INotifyPropertyChanged
    {
        /// <summary>
        /// Binds the parameter to the editor it reads from and writes to.
        /// </summary>
        void BindToContext(IMCConfigParameterEditor context);

        void ReadStartupValue(IMCConfigParameterEditor context);
        void ReadCurrentValue(IMCConfigParameterEditor context);

        void ApplyStartupValue(IMCConfigParameterEditor context);
        void ApplyCurrentValue(IMCConfigParameterEditor context);

        /// <summary>
        /// Clear resets IsSet, so only parameters that are set need to be applied.
        /// </summary>
        void Clear();
        bool IsSet { get; }

        /// <summary>
        /// The value the parameter holds, as its typed parameter gives it.
        /// </summary>
        object Value { get; }

        /// <summary>
        /// Checks if the parameter is associated with <paramref name="parameterName"/>.
        /// </summary>
        /// <param name="parameterName"></param>
        /// <returns></returns>
        bool Match(string parameterName);

        /// <summary>
        /// Copies the values held in this parameter to <paramref name="other"/> parameter.
        /// </summary>
        /// <param name="other"></param>
        void CopyValueTo(ITypedMCConfigParameter other);

        string ParameterName { get; }
    }
}
