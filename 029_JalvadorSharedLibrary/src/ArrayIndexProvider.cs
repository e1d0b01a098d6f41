/*
 * Wraps an expression value provider together with the process variables it reads. Subscribe and
 * Unsubscribe fan out over the variable list. ProvideValue and Type delegate to the expression.
 * Dispose only drops both references, after which the variable calls do nothing and the expression
 * calls throw.
 */
using System;
using System.Collections.Generic;
using Jalvador.CommunicationsLibrary;
using Jalvador.MathLib.Expressions;

namespace Jalvador.SharedLibrary
{
    public class ArrayIndexProvider : IValueProvider, IDisposable
    {
        private IEnumerable<IProcessVariable> _variables;
        private IValueProvider _expression;

        public ArrayIndexProvider(IEnumerable<IProcessVariable> variables, IValueProvider expression)
        {
            _variables = variables;
            _expression = expression;
        }

        #region IRuntimeObject Members

        public void Subscribe(ICommunicationsContext context)
        {
            // The list is null after Dispose, so subscribing a disposed provider does nothing
            // instead of failing.
            if (_variables != null) { foreach (IProcessVariable variable in _variables) { variable.Subscribe(context); } }
        }

        public void Unsubscribe()
        {
            if (_variables != null) { foreach (IProcessVariable variable in _variables) { variable.Unsubscribe(); } }
        }
        #endregion

        #region IDisposable Members

        public void Dispose()
        {
            _variables = null;
            _expression = null;
        }
        #endregion

        #region IValueProvider Members

        /// <summary>
        /// Dispose clears the expression, so calling this afterwards throws
        /// InvalidOperationException rather than returning a null value.
        /// </summary>
        public IValue ProvideValue() { if (_expression != null) { return _expression.ProvideValue(); } throw new InvalidOperationException(); }

        public bool UpdateRuntimeValue(ICommunicationsContext context, bool force)
        {
            IUpdatableRuntimeValue updatableValueProvider = _expression as IUpdatableRuntimeValue;
            // Only expressions that implement IUpdatableRuntimeValue are refreshed, with no
            // instance name; their result is ignored and true is returned either way.
            if (updatableValueProvider != null) { updatableValueProvider.UpdateRuntimeValue(context, force, null); }
            return true;
        }

        public string Type { get { if (_expression != null) { return _expression.Type; } throw new InvalidOperationException(); } }
        #endregion
    }
}
