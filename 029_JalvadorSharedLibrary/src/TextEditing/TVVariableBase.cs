using System;
using System.Collections.Generic;
using System.Threading;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.LOOKUP;
using Jalvador.MathLib.Expressions;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    /// Abstract base for all instances which represent a TVARIABLE or an entry of TVARIABLE().
    /// </summary>
    public abstract class TVVariableBase : ProcessVariableBase, IProcessVariable, IRuntimeObject, IUpdatableRuntimeValue, IRefCountedObject, IDisposable
    {
        /// <summary>The process associated with this variable.</summary>
        private IRunningProcess _process;

        /// <summary>The number of subcribes that have happenned without a corresponding unsubcribe.</summary>
        private int _subscribeCount;

        /// <summary>The ticks value that the runtime value was last updated.</summary>
        private int _lastUpdateTime;

        /// <summary>The provider of the index of this variable.</summary>
        private ArrayIndexProvider _arrayIndexProvider;

        /// <summary>The list this variable adds itself to while referenced.</summary>
        private IList<TVVariableBase> _owner;

        /// <summary>The number of references held on this variable.</summary>
        private int _refCount;

        /// <summary>The format used to build the variable path from the index.</summary>
        private readonly string _variablePathFormat;

        /// <summary>The runtime value of this variable in string form.</summary>
        private string _variableValue = Localizable.StrNA;

        /// <summary>The last index string, which gets used for displaying the variable path.</summary>
        private string _lastIndexString = string.Empty;

        /// <summary>
        /// This subclass of ProcessVariableBase is used to represent an entry of a system variable array, or a system variable itself.
        /// </summary>
        public TVVariableBase(IController controller, IRunningProcess process, ArrayIndexProvider arrayIndexProvider, IList<TVVariableBase> owner, string variablePathFormat)
        {
            Controller = controller;
            _process = process;
            _arrayIndexProvider = arrayIndexProvider;
            _owner = owner;
            _variablePathFormat = variablePathFormat;
        }

        /// <summary>
        /// This is the 'path' of the variable, to be added at the start of the 'path' which comes from MinoLinWatch.VBWatchViewModel.
        /// </summary>
        public string VariablePath => string.Format(_variablePathFormat, _lastIndexString);

        /// <summary>
        /// This is the type of the result, as per IValueProvider.ValueType.
        /// </summary>
        public Type Type => typeof(double);

        /// <summary>
        /// This property generates a string to show the data type and structure type of this variable with no structure type.
        /// </summary>
        public string VariableType => SymbolType_t.FLOAT.ToString();

        /// <summary>This property gets the runtime value of the variable, as of the last call to UpdateRuntimeValue.</summary>
        public string RuntimeValue => _variableValue;

        /// <summary>This is true if the runtime value of the variable has been updated at least once..</summary>
        public bool HasRuntimeValue => !string.IsNullOrEmpty(_variableValue);

        /// <summary>This is true if the runtime value of the variable has been updated, and is valid.</summary>
        public bool IsRuntimeValueValid => !string.IsNullOrEmpty(RuntimeValue);

        /// <summary>
        /// Returns a textual 'source' which can be displayed to match the variable up with the source code.
        /// This string exposes aliases and structure mappings.
        /// </summary>
        /// <param name="context"/>
        /// <returns>The string version of the 'source' which is always null.</returns>
        public string SourceString(ICommunicationsContext context) =>
            //Lookups are somewhat complex, too complex to implement for system variables, so don't bother for now.
            null;

        /// <summary>
        /// Controller instance, which manages <see cref="IRunningProcess">processes</see> on this controller.
        /// </summary>
        /// <remarks>
        /// This property is used for runtime variable evaluation when BreakPointEngine holds break process.
        /// </remarks>
        public IController Controller { get; set; }

        /// <summary>
        /// Adds this variable to its owner list on the first reference.
        /// </summary>
        void IRefCountedObject.AddRef()
        {
            // Only the 0-to-1 transition adds to the owner list, so repeated references never
            // create duplicate entries.
            if (Interlocked.Increment(ref _refCount) == 1 && _owner != null)
            {
                lock (_owner)
                {
                    _owner.Add(this);
                }
            }
        }

        /// <summary>
        /// Removes this variable from its owner list when the last reference is released.
        /// </summary>
        void IRefCountedObject.RemoveRef()
        {
            // Once the last reference goes, the owner is cleared, so a later AddRef no longer
            // re-adds this variable to any list.
            if (Interlocked.Decrement(ref _refCount) == 0 && _owner != null)
            {
                lock (_owner)
                {
                    _owner.Remove(this);
                }
                _owner = null;
            }
        }

        /// <summary>
        /// The actual implementation of the variable get.
        /// </summary>
        protected abstract bool ExecuteGet(CommandQueue commandQueue, int address, out double value, ICommunicationsContext context);

        /// <summary>
        /// The upper bound (exclusive) of valid addresses.
        /// </summary>
        protected abstract uint MaxAddress { get; }

        /// <summary>
        /// Subscribe and start querying for the variable value if variable is used in multiple real-time watch or frequent query.
        /// </summary>
        /// <param name="context"/>
        public void Subscribe(ICommunicationsContext context)
        {
            // Only the first subscriber starts the index provider and the poller; later ones only
            // bump the count.
            bool firstSubscr = _subscribeCount == 0;

            _subscribeCount++;

            if (firstSubscr)
            {
                _arrayIndexProvider.Subscribe(context);

                RuntimeValuesPoller.BeginPoll(this);
            }
        }

        /// <summary>
        /// Unsubscribe and stop querying for variable value if this is the last real-time monitor variable.
        /// </summary>
        public void Unsubscribe()
        {
            // Extra unsubscribes are clamped at zero, but reaching zero runs the teardown again on
            // each call.
            if (_subscribeCount > 0)
                _subscribeCount--;

            if (_subscribeCount == 0)
            {
                // Resetting the timestamp makes the next update read at once instead of waiting
                // out the 250 ms throttle.
                _lastUpdateTime = 0;

                _arrayIndexProvider.Unsubscribe();

                // Empty rather than N/A, so HasRuntimeValue reports false while not subscribed.
                _variableValue = string.Empty;

                RuntimeValuesPoller.StopPoll(this);
            }
        }

        /// <summary>
        /// Reads the runtime value from the controller, at most every 250 ms, while subscribed or when forced.
        /// </summary>
        /// <param name="context"/>
        /// <param name="force">True to force an update, even if already subscribed.</param>
        /// <param name="variableInstanceName">The fully qualified outermost variable, eg "/MyTask/MyFun/MyStructVar in "/MyTask/MyFun/MyStructVar.MyDoubleField".</param>
        /// <returns>True if succeeded in updating the value.</returns>
        public bool UpdateRuntimeValue(ICommunicationsContext context, bool force, string variableInstanceName)
        {
            if (context == null)
            {
                return false;
            }

            bool updateSucceeded = false;

            if (_process.IsDead)
            {
                return false; // Ignore dead threads.
            }

            // Non-short-circuit OR; both operands are plain bools, so the result equals ||.
            if (_subscribeCount > 0 | force)
            {
                int tc = Environment.TickCount;

                // TickCount is in milliseconds, so reads are throttled to one every 250 ms; a zero
                // timestamp means never read, and the subtraction stays correct across TickCount
                // wrap-around.
                if (_lastUpdateTime == 0 || tc - _lastUpdateTime > 250)
                {
                    _arrayIndexProvider.UpdateRuntimeValue(context, force);

                    // Calculate the index from the index provider expression.
                    int index = -1;
                    IValue idxValue = _arrayIndexProvider.ProvideValue();
                    // Only a double index is used; any other type leaves index at -1, which fails
                    // the range check below.
                    if (idxValue != NoValue.Instance && idxValue.Value is double)
                    {
                        double indexDouble = (double) idxValue.Value;
                        // Truncates toward zero, so 3.9 selects entry 3 and -0.5 selects entry 0.
                        index = (int) indexDouble;
                    }

                    double value;

                    // MaxAddress is exclusive: with MaxAddress 1024, indices 0 to 1023 are read.
                    if (index >= 0 && index < MaxAddress && ExecuteGet(Controller.CommandQueue, index, out value, context))
                    {
                        _lastUpdateTime = tc;

                        _lastIndexString = string.Format("{0}", index);
                        _variableValue = string.Format("{0}", value);

                        updateSucceeded = true;
                    }
                    else
                    {
                        // On a failed read the timestamp is not moved, so the next call retries
                        // without waiting 250 ms.
                        _variableValue = Localizable.StrNA;

                        updateSucceeded = false;
                    }

                    // Raised after every attempted read, success or failure, so watchers also see
                    // the N/A state.
                    OnValueChanged(_variableValue, SymbolType_t.FLOAT);
                }
            }

            return updateSucceeded;
        }

        /// <summary>
        /// Check whether is the variable has asked for value might be different to the desired value,
        /// in which case it might have to change if it should be used.
        /// </summary>
        /// <param name="arrayIndexProvider">An 'array reader' which describes the index of this variable.</param>
        /// <returns>True if it is for that index.</returns>
        public bool IsForIndex(ArrayIndexProvider arrayIndexProvider)
        {
            IValue myIndex = _arrayIndexProvider.ProvideValue();

            if (myIndex.HasValidValue)
            {
                IValue testIndex = arrayIndexProvider.ProvideValue();

                if (testIndex.HasValidValue)
                {
                    // Equals on boxed values is type-sensitive: a double 3 does not equal an int
                    // 3.
                    return myIndex.Value.Equals(testIndex.Value);
                }
            }

            return false;
        }

        /// <summary>
        /// Check whether is the variable has asked for value might be different to the desired value,
        /// in which case it might have to change if it should be used.
        /// </summary>
        /// <param name="testIndex">Value to be tested.</param>
        /// <returns>True if it is for that index.</returns>
        public bool IsForIndex(Object testIndex)
        {
            IValue myIndex = _arrayIndexProvider.ProvideValue();

            return myIndex.HasValidValue && myIndex.Value.Equals(testIndex);
        }
    }
}
