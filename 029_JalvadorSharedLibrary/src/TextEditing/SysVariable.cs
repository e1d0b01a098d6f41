/*
 * Reads one controller system variable by name through SystemVariable.ExecuteGet. A modifier can
 * be added, with a fixed integer parameter or a parameter computed from the communications
 * context. Reference counting and subscription counting work as in INVariable, with no index
 * provider. The first successful read fixes Type and VariableType: text that parses as a double
 * makes the variable numeric, and anything else makes it a string. String values are stored
 * quoted, with embedded quotes doubled.
 */
namespace Jalvador.SharedLibrary.TextEditing
{
  using System;
  using System.Collections.Generic;
  using System.Text;
  using System.Threading;

  using Jalvador.BaseLib;
  using Jalvador.CommunicationsLibrary;
  using Jalvador.SharedLibrary.Properties;

  using SymbolType_t = Jalvador.CommunicationsLibrary.LOOKUP.SymbolType_t;

  public class SysVariable : ProcessVariableBase, IProcessVariable, IRefCountedObject
  {
    public string VariablePath
    {
      // This is the bare name with no modifier. SourceString gives the form that includes it.
      get { return _info.name; }
    }

    /// <see cref="IProcessVariable.Type"/>
    public Type Type
    {
      // The type stays object until the first successful read runs DetectType.
      get;
      private set;
    } = typeof(object);

    public string VariableType
    {
      get;
      private set;
    } = SymbolType_t.Unknown.ToString();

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
      // The name comes first and the modifier text after it. The context is passed along so a
      // modifier whose parameter comes from a delegate can compute it now.
      StringBuilder builder = new StringBuilder();

      _info.AppendName(builder);

      if (_modifier != null)
      {
        _modifier.AppendModifier(builder, context);
      }

      return builder.ToString();
    }

    private IRunningProcess _process;

    public IController Controller { get; set; }

    private int _subscribeCount;

    private int _lastUpdateTime;

    private string _variableValue = Localizable.StrNA;

    private IList<SysVariable> _owner;

    private SystemVariable.Info_t _info;

    public SysVariable(IController controller, IRunningProcess process, string name, IList<SysVariable> owner)
    {
      Controller = controller;

      _process = process;

      _owner = owner;

      _info = new SystemVariable.Info_t(name);
    }

    /// <summary>
    /// Chains to the base constructor, so name, owner and process are set before the modifier.
    /// </summary>
    public SysVariable(IController controller, IRunningProcess process, string name, IList<SysVariable> owner, string modifierName, int modifierParam)
      : this(controller, process, name, owner)
    {
      _modifier = new SystemVariable.Modifier_t(modifierName, modifierParam);
    }

    public SysVariable(IController controller, IRunningProcess process, string name, IList<SysVariable> owner, string modifierName, Func<ICommunicationsContext, int> modifierParam)
      : this(controller, process, name, owner)
    {
      _modifier = new SystemVariable.Modifier_t(modifierName, modifierParam);
    }

    private int _refCount = 0; // DO NOT TOUCH

    void IRefCountedObject.AddRef()
    {
      // The first reference adds the instance to the shared owner list, and the lock guards that
      // list.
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
      // After the last release, _owner is null, so a later AddRef does not put the instance back
      // in the list.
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
    /// Only the first call starts polling. Later calls just count.
    /// </summary>
    public void Subscribe(ICommunicationsContext context)
    {
      // only create the first time
      bool initialized = _subscribeCount == 0;

      ++_subscribeCount;

      if (initialized)
      {
        RuntimeValuesPoller.BeginPoll(this);
      }
    }

    public void Unsubscribe()
    {
      if (_subscribeCount > 0)
        --_subscribeCount;


      if (_subscribeCount == 0)
      {
        // Resetting the timestamp lets the next read skip the 250 ms throttle. The empty value
        // makes HasRuntimeValue false.
        _lastUpdateTime = 0;

        _variableValue = string.Empty;

        RuntimeValuesPoller.StopPoll(this);
      }
    }

    private SystemVariable.Modifier_t _modifier;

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

        // Calls that come less than 250 ms after the last successful read do nothing and return
        // false.
        if (_lastUpdateTime == 0 || ticks - _lastUpdateTime > 250)
        {
          // After a successful get, the fetched text is read from _info.value.
          if (SystemVariable.ExecuteGet(Controller.CommandQueue, _info, _modifier, context))
          {
            _lastUpdateTime = ticks;

            // The type is detected only once. A later read in a different form keeps the first
            // type.
            if (_typeDetected == false)
            {
              DetectType(_info.value);

              _typeDetected = true;
            }

            if (Type == typeof(string))
            {
              // Quotes are doubled and the value is wrapped in quotes. For example, AB"C becomes
              // "AB""C".
              _variableValue = string.Format("\"{0}\"", _info.value?.Replace("\"", "\"\""));
            }
            else
            {
              _variableValue = _info.value;
            }

            resultValid = true;
          }
          else
          {
            _variableValue = Localizable.StrNA;

            resultValid = false;
          }

          OnValueChanged(_variableValue, SymbolType_t.Numeric);
        }
      }

      return resultValid;
    }

    private bool _typeDetected = false;
    private void DetectType(string value)
    {
      double value2;

      // Empty or whitespace text also counts as a string. double.TryParse uses the current
      // culture's number format.
      if (string.IsNullOrWhiteSpace(value) || double.TryParse(value, out value2) == false)
      {
        VariableType = SymbolType_t.String.ToString();

        Type = typeof(string);

      }
      else
      {
        VariableType = SymbolType_t.Numeric.ToString();

        Type = typeof(double);
      }
    }

    /// <summary>
    /// Compares the name case-sensitively, then the fixed parameter, then the provider delegate
    /// with ==. It returns false when there is no modifier.
    /// </summary>
    public bool HasModifier(string modifierName, int modifierValue, Func<ICommunicationsContext, int> modifierValueProvider)
    {
      return _modifier != null && _modifier.name == modifierName && _modifier.param == modifierValue && _modifier.paramValueProvider == modifierValueProvider;
    }
  }
}
