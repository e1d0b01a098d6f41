/*
 * Exposes a controller parameter whose index comes from another data point, and re-evaluates that
 * index on each read and write. GetValue and SetValue both call UpdateDynamicIndex first. That
 * call re-reads the index expression only when its session id moved, then swaps the poll source
 * from the selected page's poll registry according to the parameter block type. Reads cache the
 * poll source's value and advance a local session counter when the source reports new data. Writes
 * send the value through the TECP client and then push it into the poll source. SessionID lets
 * callers detect a pending change without reading, and both accessors throw until the index
 * expression is resolved.
 */
using System;
using Jalvador.TECP;

namespace Jalvador.HMI.Support
{
  internal class MCSourceWithDynamicIndex : Pollable, IDataPoint, IDisposable, ITGDResolvable
  {
    #region Fields

    private ParamBlockType _type;
    private string _paramName;
    private string _setName;
    /// <summary>
    /// Session id of the poll source at the last read; 0 forces the next GetValue to fetch again,
    /// which is why it is reset whenever the source is swapped or disposed.
    /// </summary>
    private int _lastPollEntrySessionId;

    public readonly IDataPoint IndexExpression;

    /// <summary>
    /// Session id of the index expression when it was last evaluated; 0 means it has never been
    /// evaluated and forces a fresh evaluation.
    /// </summary>
    private int _lastIndexSessionId;
    /// <summary>
    /// Current index, where -1 means none; _lastSetIndex is compared in SetValue to decide whether
    /// _setName must be rebuilt.
    /// </summary>
    private int _lastIndex;
    private int _lastSetIndex;
    /// <summary>
    /// Session id handed to callers; it is incremented on each poll refresh and replaced by the
    /// poll source's id after a write.
    /// </summary>
    private int _lastValueSessionId;
    private object _lastValue;

    #endregion  // Fields

    #region Constructors

    public MCSourceWithDynamicIndex(IDataPoint indexExpression, ParamBlockType type, string paramName)
    {
      this.IndexExpression = indexExpression;
      // Using -1 means the first non-negative index counts as a change and creates a poll source.
      _lastIndex = _lastSetIndex = -1;
      _type = type;
      _paramName = paramName;
    }

    #endregion  // Constructors

    #region Methods

    private void UpdateDynamicIndex()
    {
      int newIndex = _lastIndex;

      // The index is re-evaluated only when it was never read or the expression's session id
      // moved; for example, a cached index 3 with an unchanged session stays 3 without calling
      // GetValue.
      if (_lastIndexSessionId == 0 || _lastIndexSessionId != this.IndexExpression.SessionID)
      {
        object value = this.IndexExpression.GetValue(out _lastIndexSessionId);
        newIndex = (int)ObjectFactory.ChangeType(value, typeof(int));
      }

      Page page = SharedEnvironment.Instance.Dynamic.PageManager.SelectedPage;
      PollRegistry pollRegistry = page == null ? null : page.PollRegistry;

      // The poll source is swapped when the index changes or none is held yet; a negative index or
      // no selected page leaves it null, so reads keep returning the last cached value.
      if (newIndex != _lastIndex || (m_PollData == null && newIndex >= 0 && pollRegistry != null))
      {
        _lastIndex = newIndex;
        if (newIndex >= 0 && pollRegistry != null)
        {
          if (_type == ParamBlockType.PB_AXIS)
          {
            m_PollData = pollRegistry.GetOrCreateAxisParameterSource(_paramName, newIndex, true);
          }
          else if (_type == ParamBlockType.PB_VR)
          {
            m_PollData = pollRegistry.GetOrCreateVRSource(newIndex, true);
          }
          else if (_type == ParamBlockType.PB_TABLE)
          {
            m_PollData = pollRegistry.GetOrCreateTableSource(newIndex, true);
          }
          else if (_type == ParamBlockType.PB_SYS)
          {
            // System variables are keyed by a name built as name(index), e.g. P(5) for parameter P
            // and index 5.
            m_PollData = pollRegistry.GetOrCreateSysVariableSource(string.Format("{0}({1})", _paramName, newIndex), newIndex, true);
          }
          else
          {
            m_PollData = null;
          }
        }
        else
        {
          m_PollData = null;
        }
        // This reset makes GetValue fetch from the new source even if its session id happens to
        // equal the old one's.
        _lastPollEntrySessionId = 0;
      }
    }

    #endregion  // Methods

    #region IDataPoint interface

    public object GetValue(out int sessionID)
    {
      if (!this.IsResolved)
        throw new TGDRuntimeException(null, "Unresolved: {0}", Description);

      UpdateDynamicIndex();

      if (m_PollData != null)
      {
        // The cache is refreshed only on new poll data; for example, a source session of 7 against
        // a stored 7 returns the cached value and the same session id.
        if (_lastPollEntrySessionId == 0
          || _lastPollEntrySessionId != m_PollData.SessionID)
        {
          _lastValue = m_PollData.GetValue();
          _lastPollEntrySessionId = m_PollData.SessionID;
          _lastValueSessionId = _lastValueSessionId + 1;
        }
      }

      // The reported session id advances on each write or poll refresh; SessionID
      // reports the pending change as that id + 1.
      sessionID = _lastValueSessionId;
      return _lastValue;
    }

    public int SetValue(object value)
    {
      if (!this.IsResolved)
        throw new TGDRuntimeException(null, "Unresolved: {0}", Description);

      // Null and TGD.UndefinedValue send nothing and just return the current session id.
      if (value != null && value != TGD.UndefinedValue)
      {
        // NOTE: Currently only numeric parameters are supported
        value = ObjectFactory.ChangeType(value, typeof(double), SharedEnvironment.Instance.Culture);

        // If the conversion to double fails, nothing is written.
        if (value != null)
        {
          // Refreshing first makes the write target the index the expression evaluates to right
          // now.
          UpdateDynamicIndex();

          int index = _lastIndex;
          if (index >= 0)
          {
            TECPErrorCode ec;
            string emsg;

            // Names matching READ_OP are written with SetDigitalOutput, using the index as both
            // output bounds and 1 for any non-zero value; all other names go by name through
            // VarSet.
            if (!Utilities.MatchWord(_paramName, 0, "READ_OP", StringComparison.OrdinalIgnoreCase))
            {
              // The controller name is rebuilt when the index differs from _lastSetIndex or no
              // name exists yet; for example, PB_AXIS with parameter P and index 2 gives "P
              // AXIS(2)".
              if (index != _lastSetIndex || string.IsNullOrEmpty(_setName))
              {
                switch (_type)
                {
                  case ParamBlockType.PB_AXIS:
                    _setName = string.Format("{0} AXIS({1})", _paramName, index);
                    break;
                  case ParamBlockType.PB_VR:
                    _setName = string.Format("VR({0})", index);
                    break;
                  case ParamBlockType.PB_TABLE:
                    _setName = string.Format("TABLE({0})", index);
                    break;
                  case ParamBlockType.PB_SYS:
                    _setName = string.Format("{0}({1})", _paramName, index);
                    break;
                  default:
                    // Unsupported block types return without writing anything.
                    return _lastValueSessionId;
                }
              }

              ec = SharedEnvironment.Instance.Dynamic.TECPClient.VarSet(
                _setName, null, -1, value, DataFormat.DF_NUMBER, TECPClient.SyncMode.SYNC_TIMEOUT,
                SharedEnvironment.Instance.TransmitTimeout, out emsg
                );
            }
            else
            {
              ec = SharedEnvironment.Instance.Dynamic.TECPClient.SetDigitalOutput(
                index, index, (double)value == 0 ? 0 : 1, TECPClient.SyncMode.SYNC_TIMEOUT,
                SharedEnvironment.Instance.TransmitTimeout,
                out emsg
                );
            }

            // A failure is logged and thrown, and the cached value stays as it was.
            if (ec != TECPErrorCode.NO_ERROR)
            {
              string msg = string.Format("Set '{0}' to {1} failed: ({2}) {3}", _setName, value, ec, emsg);
              TelteRix.WriteLine(msg);
              throw new TGDRuntimeException(null, msg);
            }

            _lastValue = value;

            // The returned session id is taken from the poll source after the write; with no
            // source it becomes 0.
            if (m_PollData != null)
            {
              m_PollData.SetValue(value);
              _lastValueSessionId = m_PollData.SessionID;
            }
            else
            {
              _lastValueSessionId = 0;
            }
          }
        }
      }

      return _lastValueSessionId;
    }

    public int SessionID
    {
      get
      {
        // Returns 0 if either input is uninitialized. Otherwise it returns the last id, or that id
        // plus one when the index expression or poll source moved since the last read, without
        // performing the read.
        bool updated = false;
        if (this.IndexExpression != null)
        {
          int indexExpSessionID = this.IndexExpression.SessionID;
          if (indexExpSessionID == 0)
            return 0; // Not initialized

          if (indexExpSessionID != _lastIndexSessionId)
            updated = true;
        }

        if (m_PollData != null)
        {
          int subSessionID = m_PollData.SessionID;
          if (subSessionID == 0)
            return 0; // Not initialized

          if (subSessionID != _lastPollEntrySessionId)
            updated = true;
        }

        if (!updated)
          return _lastValueSessionId;
        else
          return _lastValueSessionId + 1;
      }
    }

    public Type ValueType
    {
      get { return typeof(double); }
    }

    public string Description
    {
      get
      {
        switch (_type)
        {
          case ParamBlockType.PB_AXIS:
            // The last index and the poll source's session id are shown, with 0 when there is no
            // source.
            return string.Format("{{{0} AXIS({1}) pelrorix:{2}}}", _paramName, _lastIndex, m_PollData == null ? 0 : m_PollData.SessionID);
          case ParamBlockType.PB_TABLE:
            return string.Format("{{TABLE({0}) pelrorix:{1}}}", _lastIndex, m_PollData == null ? 0 : m_PollData.SessionID);
          case ParamBlockType.PB_VR:
            return string.Format("{{VR({0}) pelrorix:{1}}}", _lastIndex, m_PollData == null ? 0 : m_PollData.SessionID);
          case ParamBlockType.PB_SYS:
            return string.Format("{{{0}({1}) pelrorix:{2}}}", _paramName, _lastIndex, m_PollData == null ? 0 : m_PollData.SessionID);
          default:
            return string.Format("{{Unsupported type: {0} pn:{1} i:{2} pelrorix:{3}}}", _type, _paramName, _lastIndex, m_PollData == null ? 0 : m_PollData.SessionID);
        }
      }
    }

    public DataPointCode ContentCode
    {
      // The content flags combine MCValue with those of the index expression.
      get { return DataPointCode.MCValue | (IndexExpression == null ? 0 : this.IndexExpression.ContentCode); }
    }

    public string SpyName
    {
      get { return this.Description; }
    }

    public string SpyValue
    {
      get
      {
        if (_lastValue == null)
          return string.Empty;
        return _lastValue.ToString();
      }
    }

    #endregion  // IDataPoint interface

    #region ITGDResolvable interface

    /// <summary>
    /// Only the index expression needs resolving, because the type and parameter name are fixed at
    /// construction.
    /// </summary>
    public void Resolve(ITGDResolveContext context, ComponentMetadata owner)
    {
      // Resolve index
      ITGDResolvable iIndex = this.IndexExpression as ITGDResolvable;
      if (iIndex != null && !iIndex.IsResolved)
      {
        iIndex.Resolve(context, owner);
      }
    }

    public bool IsResolved
    {
      get
      {
        // Check if any of the sub-expression is unresolved
        ITGDResolvable iIndex;

        iIndex = this.IndexExpression as ITGDResolvable;
        if (iIndex != null && !iIndex.IsResolved)
          return false;

        return true;
      }
    }

    #endregion // ITGDResolvable interface

    #region IDisposable interface

    /// <summary>
    /// After disposal the next read re-evaluates the index and rebuilds the poll source, since the
    /// index, its session id and the source are all cleared.
    /// </summary>
    public void Dispose()
    {
      if (m_PollData != null)
      {
        m_PollData.Dispose();
        m_PollData = null;
        _lastPollEntrySessionId = 0;
      }

      _lastIndexSessionId = 0; 
      _lastIndex = -1;
      _lastValueSessionId = 0;
      _lastValue = TGD.UndefinedValue;
    }

    #endregion // IDisposable interface
  }
}
