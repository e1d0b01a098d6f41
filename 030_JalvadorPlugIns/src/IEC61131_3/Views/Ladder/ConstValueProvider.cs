/*
 * Supplies a fixed string to controls that expect a process variable, so a constant can stand
 * where a live value would appear. The value is set once in the constructor and never changes.
 * Subscription and reference counting do nothing, and updates report success so callers treat the
 * value as current.
 */
namespace Jalvador.PlugIns.IEC61131_3.Views.Ladder
{
    using System;
    using Jalvador.CommunicationsLibrary;
    using Jalvador.SharedLibrary;

    /// <summary>
    /// Provides a runtime value to a control that represents a constant value.
    /// </summary>
    /// <remarks>This class is designed to represent the RuntimeValue in a way
    /// that a controller can understand.</remarks>
    internal class ConstValueProvider : IProcessVariable
    {
        public ConstValueProvider(string constValue)
        {
            this.RuntimeValue = constValue;
        }

        public string VariablePath
        {
            get { return string.Empty; }
        }

        public Type Type
        {
            get { return typeof(string); }
        }

        public string VariableType
        {
            get { return "STRING"; }
        }

        /// <summary>
        /// Get-only, so it is assigned only in the constructor and stays fixed for the instance's
        /// lifetime.
        /// </summary>
        public string RuntimeValue { get; }

        public bool HasRuntimeValue
        {
            get { return true; }
        }

        public bool IsRuntimeValueValid
        {
            // A null or empty constant still counts as having a value, but it is reported as not
            // valid.
            get { return !string.IsNullOrEmpty(this.RuntimeValue); }
        }

        public event EventHandler RuntimeValueChanged;

        private void OnRuntimeValueChanged()
        {
            if (this.RuntimeValueChanged != null)
            {
                this.RuntimeValueChanged(this, EventArgs.Empty);
            }
        }

        /// <inheritdoc/>
        public string SourceString(ICommunicationsContext context)
        {
            return null;
        }

        public void AddRef()
        {
        }

        public void Dispose()
        {
        }

        public void RemoveRef()
        {
        }

        public void Subscribe(ICommunicationsContext context)
        {
        }
        public void Unsubscribe()
        {
        }

        /// <summary>
        /// There is nothing to refresh, so this reports success without reading anything.
        /// </summary>
        public bool UpdateRuntimeValue(ICommunicationsContext context, bool force, string variableInstanceName)
        {
            return true;
        }
    }
}
