/*
 * Exposes a boolean expression as a process variable, caching the text form of its last valid
 * value in _value, which drives RuntimeValue and IsRuntimeValueValid. Subscriptions are counted,
 * so the component variables are subscribed on the first Subscribe and unsubscribed when the count
 * returns to zero. A separate reference count, changed with Interlocked, drops the expression,
 * components and cached value when the last reference is removed. UpdateRuntimeValue evaluates
 * only while subscribed or when forced.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using Jalvador.MathLib.Expressions;
using Jalvador.SharedLibrary.Properties;
using Jalvador.SharedLibrary.TextEditing;

namespace Jalvador.SharedLibrary
{
    public class BooleanExpressionRuntimeValueProvider : ProcessVariableBase, IProcessVariable, IRuntimeObject, IUpdatableRuntimeValue, IRefCountedObject, IDisposable
    {
        public BooleanExpressionRuntimeValueProvider(IValueProvider valueProvider, IEnumerable<IProcessVariable> values)
        { _valueProvider = valueProvider; _values = values; }

        private IValueProvider _valueProvider;
        private IEnumerable<IProcessVariable> _values;
        private string _value;
        /// <summary>
        /// Number of outstanding Subscribe calls. Only the transitions 0→1 and 1→0 touch the
        /// component variables.
        /// </summary>
        private int _subscribeCount;
        /// <summary>
        /// When RemoveRef brings this to zero, all held state is released.
        /// </summary>
        private int _refCount;

        #region Properties

        /// <summary>
        /// The expression's ToString text serves as the path; it is empty once the provider has
        /// been released.
        /// </summary>
        public string VariablePath { get { if (_valueProvider == null) { return string.Empty; } return _valueProvider.ToString(); } }

        public Type Type { get { return typeof(bool); } }
        public string VariableType { get { return "BOOL"; } }

        /// <summary>
        /// A null or empty cached value shows the localized N/A text instead.
        /// </summary>
        public string RuntimeValue { get { if (string.IsNullOrEmpty(_value)) { return Localizable.StrNA; } return _value; } }
        public bool HasRuntimeValue { get { return true; } }

        public bool IsRuntimeValueValid { get { return !string.IsNullOrEmpty(_value); } }

        #endregion

        public string SourceString(ICommunicationsContext context) { return null; }

        #region IRefCountedObject Members

        void IRefCountedObject.AddRef()
        {
            Interlocked.Increment(ref _refCount);
        }

        void IRefCountedObject.RemoveRef()
        {
            // Example: after AddRef, AddRef, RemoveRef, RemoveRef, only the second RemoveRef
            // reaches 0 and clears the fields. A later UpdateRuntimeValue then fails on the null
            // provider inside the try and returns false.
            if (Interlocked.Decrement(ref _refCount) == 0)
            {
                _values = null;
                _value = null;
                _valueProvider = null;
            }
        }
        #endregion

        #region IRuntimeObject Members

        public void Subscribe(ICommunicationsContext context)
        {
            ++_subscribeCount;
            // subscribe to the component values when the subscription count goes to 1
            if (_subscribeCount == 1)
            {
                if (_values != null) { foreach (IProcessVariable value in _values) { value.Subscribe(context); } }
            }
        }

        public void Unsubscribe()
        {
            // A little defensive programming here in case we return from a mode without entering it...
            if (_subscribeCount > 0)
            {
                --_subscribeCount;
                // unsubscribe the components when the subscription count drops to 0
                if (_subscribeCount == 0)
                {
                    if (_values != null) { foreach (IProcessVariable value in _values) { value.Unsubscribe(); } }
                }
            }
        }

        public bool UpdateRuntimeValue(ICommunicationsContext context, bool force, string variableInstanceName)
        {
            // force lets callers evaluate while nothing is subscribed.
            if ((_subscribeCount > 0) | force)
            {
                try
                {
                    // get the expression value
                    IValue value = _valueProvider.ProvideValue();
                    // Accepts bool or literal results only. A missing, invalid or other-typed
                    // result clears the cache, so IsRuntimeValueValid turns false.
                    if (value == null || !value.HasValidValue || (value.Type != BoolValue._Type && value.Type != LiteralValue._Type)) { _value = null; }
                    else { _value = value.Value.ToString(); }
                    // Listeners are notified even when the value was cleared to null.
                    OnValueChanged(_value, LOOKUP.SymbolType_t.VT_BOOL);
                    if (_value != null) { return true; }
                }
                catch (Exception) { }
            }
            return false;
        }
        #endregion
    }
}
