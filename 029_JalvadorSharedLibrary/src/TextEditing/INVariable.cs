/*
 * Reads one digital input channel of the controller, with the channel number worked out at runtime
 * by an ArrayIndexProvider. Two counters drive its lifetime. The reference count puts the instance
 * into the shared owner list on the first AddRef and takes it out on the last RemoveRef. The
 * subscribe count subscribes the index provider and registers with RuntimeValuesPoller on the
 * first Subscribe, and undoes both on the last Unsubscribe. UpdateRuntimeValue evaluates the
 * index, checks that it is in range, sends the IN command and raises OnValueChanged with the
 * result.
 */
namespace Jalvador.SharedLibrary.TextEditing
{
  using System;
  using System.Collections.Generic;
  using System.Threading;

  using Jalvador.BaseLib;
  using Jalvador.CommunicationsLibrary;
  using Jalvador.MathLib.Expressions;
  using Jalvador.SharedLibrary.Properties;

  using SymbolType_t = Jalvador.CommunicationsLibrary.LOOKUP.SymbolType_t;

  /// <summary>
  /// Provides a process variable for accessing lines of the IN array of the controller.
  /// </summary>
  public class INVariable : ProcessVariableBase, IProcessVariable, IRefCountedObject
  {
    public string VariablePath
    {
      // Only a successful read updates the index text, so this shows the last index that was
      // actually read: "IN()" before any success, and "IN(5)" after reading channel 5.
      get { return string.Format("IN({0})", _lastIndexString); }
    }

    public Type Type
    {
      get { return typeof(bool); }
    }

    public string VariableType
    {
      get { return "BOOL"; }
    }

    public string RuntimeValue
    {
      get { return _variableValue; }
    }

    public bool HasRuntimeValue
    {
      get { return string.IsNullOrEmpty(_variableValue) == false; }
    }

    public bool IsRuntimeValueValid
    {
        get { return string.IsNullOrEmpty(RuntimeValue) == false; }
    }

    public string SourceString(ICommunicationsContext context)
    {
      return null;
    }

    private IRunningProcess _process;

    public IController Controller { get; set; }

    private int _subscribeCount;

    private int _lastUpdateTime;

    private string _variableValue = Localizable.StrNA;

    private ArrayIndexProvider _arrayIndexProvider;

    private string _lastIndexString = string.Empty;

    private IList<INVariable> _owner;

    public INVariable(IController controller, IRunningProcess process, ArrayIndexProvider arrayIndexProvider, IList<INVariable> owner)
    {
      Controller = controller;
      _process = process;
      _arrayIndexProvider = arrayIndexProvider;
      _owner = owner;
    }

    private int _refCount = 0; // DO NOT TOUCH (managed by Add/RemoveRef)

    void IRefCountedObject.AddRef()
    {
      // Only the 0 to 1 step registers the instance, and the lock guards the list because other
      // instances share it.
      if (Interlocked.Increment(ref _refCount) == 1 && _owner != null)
      {
        lock (_owner)
        {
          _owner.Add(this);
        }
      }
    }

    void IRefCountedObject.RemoveRef()
    {
      // Clearing _owner after the last release means a later AddRef no longer adds the instance
      // back to the list.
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
    /// Only the first call starts the index provider and polling. Later calls just raise the count,
    /// so each Subscribe needs a matching Unsubscribe.
    /// </summary>
    public void Subscribe(ICommunicationsContext context)
    {
      // only create the first time

      bool initialized = _subscribeCount == 0;

      ++_subscribeCount;

      if (initialized)
      {
        _arrayIndexProvider.Subscribe(context);

        RuntimeValuesPoller.BeginPoll(this);
      }
    }

    public void Unsubscribe()
    {
      if (_subscribeCount > 0)
        --_subscribeCount;

      if (_subscribeCount == 0)
      {
        // Resetting the timestamp lets the first read after a new Subscribe go straight through
        // the 250 ms throttle. The empty value makes HasRuntimeValue false.
        _lastUpdateTime = 0;

        _arrayIndexProvider.Unsubscribe();

        _variableValue = string.Empty;

        RuntimeValuesPoller.StopPoll(this);
      }
    }

    public bool UpdateRuntimeValue(ICommunicationsContext context, bool force, string variableInstanceName)
    {
      if (context == null)
      {
        // forgot to call subscribe on this object?
        return false;
      }

      // is the result of the get operation valid?
      bool resultValid = false;

      if (_process.IsDead)
      {
        return false;
      }

      // With force set, a read can happen even when nothing is subscribed.
      if ((_subscribeCount > 0) | force)
      {
        int ticks = Environment.TickCount;

        // Reads are throttled to one every 250 ms. For example, with a last read at 10000 and a
        // call at 10200, the gap is 200, so nothing is read, no event is raised and the method
        // returns false.
        if (_lastUpdateTime == 0 || ticks - _lastUpdateTime > 250)
        {
          IValue value = _arrayIndexProvider.ProvideValue();

          // If the index is missing or not a double, it becomes -1 and fails the range check. A
          // fractional index is truncated, so 2.7 reads channel 2.
          double? indexValue = value?.Value as double?;
          int index = indexValue.HasValue ? (int)indexValue.Value : -1;

          bool tmp = false;

          // The && order sends the IN command only for an index from 0 up to TotalChannels - 1.
          if (index >= 0 && index < Controller.StaticData.IO.Digital.TotalChannels && Jalvador.CommunicationsLibrary.IN.Execute(Controller.CommandQueue, index, out tmp, context))
          {
            _lastUpdateTime = ticks;

            _lastIndexString = string.Format("{0}", index); // do not localize

            _variableValue = tmp.ToString();

            resultValid = true;
          }
          else
          {
            _variableValue = Localizable.StrNA;

            resultValid = false;
          }

          // The event fires after every read attempt that gets past the throttle, whether it
          // succeeded or not.
          OnValueChanged(_variableValue, SymbolType_t.Boolean);
        }
      }

      return resultValid;
    }

    public bool IsForIndex(ArrayIndexProvider arrayIndexProvider, ICommunicationsContext context)
    {
      // lets fetch the latest value definitely.
      _arrayIndexProvider.UpdateRuntimeValue(context, true);
      arrayIndexProvider.UpdateRuntimeValue(context, true);

            // Both providers are refreshed first, and then their values are compared as integer
            // text. A value that is not integer text, such as "3.5", makes the result false.
            int thisIndex = 0;
            int thatIndex = 0;
            var thisVal = _arrayIndexProvider.ProvideValue()?.Value?.ToString() ?? string.Empty;
            var thatVal = arrayIndexProvider.ProvideValue()?.Value?.ToString() ?? string.Empty;
            if (int.TryParse(thisVal, out thisIndex) && int.TryParse(thatVal, out thatIndex) && thisIndex == thatIndex)
            {
                return true;
            }
            return false;
        }
  }
}
