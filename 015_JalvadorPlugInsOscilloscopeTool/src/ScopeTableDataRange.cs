/*
 * Describes an evenly spaced run of table addresses by start, step and count, derives its end
 * address, and can register that span as an exclusion in the shared TableRangeHeap. Each setter
 * that changes the span removes the old exclusion before changing the field and adds the new one
 * after, so while the flag is set and the count is positive the heap tracks the current span.
 */
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.OscilloscopeTool
{
  public class ScopeTableDataRange : NotifyPropertyChangedBase
  {
    public const string _keyScopeTableDataRange = "ScopeTableDataRange";
    const string _keyStartAddress = "StartAddress";
    const string _keyEndAddress = "EndAddress";
    const string _keyStep = "Step";

    bool _addToGlobalExclusionList = false;

    int _startAddress = 0;
    int _step = 1;
    int _count = 0;

    public bool AddToGlobalExclusionList
    {
      get
      {
        return _addToGlobalExclusionList;
      }
      set
      {
        if (_addToGlobalExclusionList != value)
        {
          RemoveGlobalExclusion();
          _addToGlobalExclusionList = value;
          AddGlobalExclusion();
        }
      }
    }

    public int StartAddress
    {
      get
      {
        return _startAddress;
      }
      set
      {
        if (_startAddress != value)
        {
          RemoveGlobalExclusion();
          _startAddress = value;
          AddGlobalExclusion();
          NotifyPropertyChanged(_keyStartAddress);
          NotifyPropertyChanged(_keyEndAddress);
        }
      }
    }

    /// <summary>
    /// End is start + (count − 1) × step, e.g. start 100, step 2, count 5 gives 108; the setter
    /// back-computes count with integer division, so end 109 also gives count 5.
    /// </summary>
    public int EndAddress
    {
      get
      {
        return _startAddress + (_count - 1) * _step;
      }
      set
      {
        Count = ((value - _startAddress) / _step) + 1;
      }
    }

    public int Step
    {
      get
      {
        return _step;
      }
      set
      {
        // Steps below 1 are raised to 1, which also keeps the EndAddress setter from dividing by
        // zero.
        if (value < 1) value = 1;
        if (_step != value)
        {
          RemoveGlobalExclusion();
          _step = value;
          AddGlobalExclusion();
          NotifyPropertyChanged(_keyStep);
          NotifyPropertyChanged(_keyEndAddress);
        }
      }
    }

    public int Count
    {
      get
      {
        return _count;
      }
      set
      {
        if (_count != value)
        {
          RemoveGlobalExclusion();
          _count = value;
          AddGlobalExclusion();
          NotifyPropertyChanged("Count");
          NotifyPropertyChanged(_keyEndAddress);
        }
      }
    }

    /// <summary>
    /// The flag is cleared on the copy so it never removes or adds heap entries belonging to this
    /// instance.
    /// </summary>
    public ScopeTableDataRange Clone()
    {
      var result = (ScopeTableDataRange)MemberwiseCloneNoEvents();
      result._addToGlobalExclusionList = false;
      return result;
    }

    public XElement ToXML()
    {
      return new XElement( _keyScopeTableDataRange,
        new XAttribute(_keyStartAddress, StartAddress),
        new XAttribute(_keyEndAddress, EndAddress),
        new XAttribute(_keyStep, Step)  );
    }

    /// <summary>
    /// Step is read before EndAddress because the end-to-count conversion divides by the step;
    /// start 0 with no end attribute gives count 1.
    /// </summary>
    public void FromXML(XElement element)
    {
      if (element.Name == _keyScopeTableDataRange)
      {
        StartAddress = element.GetAttributeValueOrDefault(_keyStartAddress, 0);
        Step = element.GetAttributeValueOrDefault(_keyStep, 1);
        EndAddress = element.GetAttributeValueOrDefault(_keyEndAddress, 0);
      }
    }

    /// <summary>
    /// Both helpers read the current fields, which is why setters remove before changing a value
    /// and add after; spans with a count of zero or less are never registered.
    /// </summary>
    void AddGlobalExclusion()
    {
      if (_addToGlobalExclusionList && _count > 0) Singleton<TableRangeHeap>.Instance.AddExclusion(_startAddress, EndAddress);
    }
    void RemoveGlobalExclusion()
    {
      if (_addToGlobalExclusionList && _count > 0) Singleton<TableRangeHeap>.Instance.RemoveExclusion(_startAddress, EndAddress);
    }
  }
}
