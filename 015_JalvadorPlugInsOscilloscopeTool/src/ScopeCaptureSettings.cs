/*
 * Holds the oscilloscope's capture settings and derives from them how many table samples a capture
 * needs and where they end. SamplesPerTrace, SamplesDataRangeSize and SamplesDataRangeEndAddress
 * are computed on each read from samples per division, division count, trace count and trigger
 * repeat mode, so every setter of those inputs raises change notifications for the derived values
 * too. The block data ranges start as four entries whose global exclusions are switched on and off
 * together. Settings round-trip through a ScopeTableInfo XML element, and Clone gives a copy with
 * its own block ranges.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;

namespace Jalvador.PlugIns.OscilloscopeTool
{
  public class ScopeCaptureSettings : NotifyPropertyChangedBase
  {
    public const string _keyScopeTableInfo = "ScopeTableInfo";

    const string _keySamplesPerDivision = "SamplesPerDivision";
    const int _defaultSamplesPerDivision = 20;
    const string _keyPointsPerDivision = "PointsPerDivision";
    const int _defaultPointsPerDivision = 10;
    const string _keyFitToDisplay = "FitToDisplay";
    const string _keyIsAutoSamplesDataRangeStartAddress = "IsAutoSamplesDataRangeStartAddress";
    const string _keySamplesDataRangeStartAddress = "SamplesDataRangeStartAddress";
    const string _keyBlockDataRanges = "BlockDataRanges";
    const string _keyUseAutoReArm = "UseAutoReArm";
    const string _keyUseFIFO = "Use_FIFO";
    const string _keyFIFOName = "FIFOName";

    /// <summary>
    /// While true, each change to a sample-count input also re-announces
    /// SamplesDataRangeStartAddress; the stored start address itself is not altered by this class.
    /// </summary>
    bool _isAutoSamplesDataRangeStartAddress = true;
    int _samplesDataRangeStartAddress = 0;
    int _samplesPerDivision = _defaultSamplesPerDivision;
    int _pointsPerDivision = _defaultPointsPerDivision;
    /// <summary>
    /// Division and trace counts start at 1 and are neither reset nor written to XML here.
    /// </summary>
    int _numDivisions = 1;
    int _numTraces = 1;
    /// <summary>
    /// Starts at the enum's default value; it decides whether each trace carries one extra sample.
    /// </summary>
    TriggerRepeatMode _triggerRepeatMode;

    bool _useAutoReArm = true;
    /// <summary>
    /// Fixed at construction from the controller's FIFO_SCOPE feature; while false, UseFIFO reads
    /// false whatever _useFIFO holds.
    /// </summary>
    readonly bool _canUseFIFO;
    /// <summary>
    /// With no initializer this static field holds false, the value Reset and FromXML fall back to.
    /// </summary>
    static readonly bool _useFIFODefault;
    bool _useFIFO = _useFIFODefault;
    const string _defaultFIFOName = "MC_SCOPE_FIFO";
    string _FIFOName = _defaultFIFOName;
    bool _fitToDisplay;

    public int TableSize { get; set; }

    /// <summary>
    /// Toggling also announces the start and end addresses so bound views re-read both.
    /// </summary>
    public bool IsAutoSamplesDataRangeStartAddress
    {
      get
      {
        return _isAutoSamplesDataRangeStartAddress;
      }
      set
      {
        if (_isAutoSamplesDataRangeStartAddress != value)
        {
          _isAutoSamplesDataRangeStartAddress = value;
          NotifyPropertyChanged(_keyIsAutoSamplesDataRangeStartAddress);
          NotifyPropertyChanged(_keySamplesDataRangeStartAddress);
          NotifyPropertyChanged("SamplesDataRangeEndAddress");
        }
      }
    }

    public int SamplesDataRangeStartAddress
    {
      get
      {
        return _samplesDataRangeStartAddress;
      }
      set
      {
        if (_samplesDataRangeStartAddress != value)
        {
          _samplesDataRangeStartAddress = value;
          NotifyPropertyChanged(_keySamplesDataRangeStartAddress);
          NotifyPropertyChanged("SamplesDataRangeEndAddress");
        }
      }
    }

    /// <summary>
    /// Inclusive last address of the sample block: start 1000 with size 41 gives 1040.
    /// </summary>
    public int SamplesDataRangeEndAddress
    {
      get
      {
        return SamplesDataRangeStartAddress + SamplesDataRangeSize - 1;
      }
    }

    /// <summary>
    /// Samples for all traces together, e.g. 20 per division, 2 divisions, 3 traces in a non-Single
    /// mode gives 41 × 3 = 123.
    /// </summary>
    public int SamplesDataRangeSize
    {
      get
      {
        return SamplesPerTrace * _numTraces;
      }
    }


    /// <summary>
    /// Single mode needs samples per division × divisions; every other mode adds one, so 20 per
    /// division over 10 divisions gives 200 or 201.
    /// </summary>
    public int SamplesPerTrace
    {
      get
      {
        if (TriggerRepeatMode == TriggerRepeatMode.Single)
        {
          return _samplesPerDivision * _numDivisions;
        }
        else
        {
          return _samplesPerDivision * _numDivisions + 1;
        }
      }
    }

    /// <summary>
    /// Only a real change notifies; the sample counts and end address depend on this value and are
    /// re-announced with it.
    /// </summary>
    public int SamplesPerDivision
    {
      get
      {
        return _samplesPerDivision;
      }
      set
      {
        if (_samplesPerDivision != value)
        {
          _samplesPerDivision = value;
          NotifyPropertyChanged(_keySamplesPerDivision);
          NotifyPropertyChanged("SamplesPerTrace");
          NotifyPropertyChanged("SamplesDataRangeEndAddress");
          NotifyPropertyChanged("SamplesDataRangeSize");
          if (_isAutoSamplesDataRangeStartAddress)
          {
            NotifyPropertyChanged(_keySamplesDataRangeStartAddress);
          }
        }
      }
    }

    /// <summary>
    /// Unlike SamplesPerDivision, this setter notifies on every assignment, equal values included,
    /// and also announces PointsPerTrace, which depends on the division count.
    /// </summary>
    public int NumDivisions
    {
      get
      {
        return _numDivisions;
      }
      set
      {
        _numDivisions = value;
        NotifyPropertyChanged("NumDivisions");
        NotifyPropertyChanged("SamplesPerTrace");
        NotifyPropertyChanged("PointsPerTrace");
        NotifyPropertyChanged("SamplesDataRangeEndAddress");
        NotifyPropertyChanged("SamplesDataRangeSize");
        if (_isAutoSamplesDataRangeStartAddress)
        {
          NotifyPropertyChanged(_keySamplesDataRangeStartAddress);
        }
      }
    }

    /// <summary>
    /// No change check; SamplesPerTrace does not depend on the trace count, so only the total size
    /// and end address are re-announced.
    /// </summary>
    public int NumTraces
    {
      get
      {
        return _numTraces;
      }
      set
      {
        _numTraces = value;
        NotifyPropertyChanged("NumTraces");
        NotifyPropertyChanged("SamplesDataRangeEndAddress");
        NotifyPropertyChanged("SamplesDataRangeSize");
        if (_isAutoSamplesDataRangeStartAddress)
        {
          NotifyPropertyChanged(_keySamplesDataRangeStartAddress);
        }
      }
    }

    /// <summary>
    /// A mode change can add or drop the extra sample per trace, hence the size and end address
    /// notifications.
    /// </summary>
    public TriggerRepeatMode TriggerRepeatMode
    {
      get
      {
        return _triggerRepeatMode;
      }
      set
      {
        _triggerRepeatMode = value;
        NotifyPropertyChanged("TriggerRepeatMode");
        NotifyPropertyChanged("SamplesDataRangeEndAddress");
        NotifyPropertyChanged("SamplesDataRangeSize");
        if (_isAutoSamplesDataRangeStartAddress)
        {
          NotifyPropertyChanged(_keySamplesDataRangeStartAddress);
        }
      }
    }

    public bool UseAutoReArm
    {
      get
      {
        return _useAutoReArm;
      }
      set
      {
        if (_useAutoReArm != value)
        {
          _useAutoReArm = value;
          NotifyPropertyChanged(_keyUseAutoReArm);
        }
      }
    }

    public bool CanUseFIFO
    {
      get { return _canUseFIFO; }
    }

    public decimal MinFwVerCanUseFIFO { get; private set; }

    /// <summary>
    /// The getter is gated by CanUseFIFO, but the setter stores the request regardless, so the
    /// choice is kept and written to XML even where FIFO is unsupported.
    /// </summary>
    public bool UseFIFO
    {
      get
      {
        return _canUseFIFO && _useFIFO;
      }
      set
      {
        if (_useFIFO != value)
        {
          _useFIFO = value;
          NotifyPropertyChanged("UseFIFO");
        }
      }
    }

    public string FIFOName
    {
      get
      {
        return _FIFOName;
      }
      set
      {
        if (_FIFOName != value)
        {
          _FIFOName = value;
          NotifyPropertyChanged(_keyFIFOName);
        }
      }
    }

    /// <summary>
    /// Replaced with a new collection by Clone and refilled by FromXML.
    /// </summary>
    public ObservableCollectionEx<ScopeTableDataRange> BlockDataRanges { get; private set; }

    public int PointsPerDivision
    {
      get
      {
        return _pointsPerDivision;
      }
      set
      {
        _pointsPerDivision = value;
        NotifyPropertyChanged(_keyPointsPerDivision);
        NotifyPropertyChanged("PointsPerTrace");
      }
    }

    /// <summary>
    /// One more than points per division times divisions, e.g. 10 per division over 5 divisions
    /// gives 51.
    /// </summary>
    public int PointsPerTrace
    {
      get
      {
        return (_pointsPerDivision * _numDivisions) + 1;
      }
    }

    public bool FitToDisplay
    {
      get
      {
        return _fitToDisplay;
      }
      set
      {
        _fitToDisplay = value;
        NotifyPropertyChanged(_keyFitToDisplay);
      }
    }

    /// <summary>
    /// Starts with four default block ranges, each with its exclusion flag off.
    /// </summary>
    public ScopeCaptureSettings(IController controller)
    {
      BlockDataRanges = new ObservableCollectionEx<ScopeTableDataRange>();
      for (int n = 0; n < 4; n++)
      {
        BlockDataRanges.Add(new ScopeTableDataRange());
      }

      _canUseFIFO = controller.SupportsFeature("FIFO_SCOPE");
      versionRange_t[] vr = FeaturesHelper.GetFeatureVersionRanges("FIFO_SCOPE", controller.ProductId);
      // The minimum firmware version is taken from the first version range for this product, or 0
      // when the list is null or empty.
      MinFwVerCanUseFIFO = (vr == null || vr.Length == 0) ? 0.0000m : vr[0].Min;
    }

    /// <summary>
    /// Restores only the values below; start address, division and trace counts, trigger mode, FIFO
    /// name and block ranges keep their current values.
    /// </summary>
    public void Reset()
    {
      IsAutoSamplesDataRangeStartAddress = true;
      SamplesPerDivision = _defaultSamplesPerDivision;
      UseAutoReArm = true;
      UseFIFO = _useFIFODefault;
      FitToDisplay = false;
      PointsPerDivision = _defaultPointsPerDivision;
    }

    /// <summary>
    /// Setting the flag on each range registers its span with the shared TableRangeHeap;
    /// RemoveBlockRangesFromGlobalExcludeList undoes it.
    /// </summary>
    public void AddBlockRangesToGlobalExcludeList()
    {
      foreach (var bdr in BlockDataRanges)
      {
        bdr.AddToGlobalExclusionList = true;
      }
    }

    public void RemoveBlockRangesFromGlobalExcludeList()
    {
      foreach (var bdr in BlockDataRanges)
      {
        bdr.AddToGlobalExclusionList = false;
      }
    }

    /// <summary>
    /// The copy gets a new collection of cloned ranges so edits to it do not reach this instance's
    /// ranges; each cloned range has its exclusion flag cleared, so the copy holds no heap entries.
    /// </summary>
    public ScopeCaptureSettings Clone()
    {
      ScopeCaptureSettings result = (ScopeCaptureSettings)MemberwiseCloneNoEvents();
      result.BlockDataRanges = new ObservableCollectionEx<ScopeTableDataRange>();

      foreach (ScopeTableDataRange item in BlockDataRanges)
      {
        result.BlockDataRanges.Add(item.Clone());
      }

      return result;
    }

    /// <summary>
    /// Writes the raw _useFIFO rather than UseFIFO, so the requested setting survives on
    /// controllers without FIFO; division count, trace count, trigger mode and TableSize are not
    /// written.
    /// </summary>
    public XElement ToXML()
    {
      return new XElement(_keyScopeTableInfo,
        new XAttribute(_keySamplesPerDivision, SamplesPerDivision),
        new XAttribute(_keyPointsPerDivision, PointsPerDivision),
        new XAttribute(_keyFitToDisplay, FitToDisplay),
        new XAttribute(_keyIsAutoSamplesDataRangeStartAddress, IsAutoSamplesDataRangeStartAddress),
        new XAttribute(_keySamplesDataRangeStartAddress, _samplesDataRangeStartAddress),
        new XAttribute(_keyUseAutoReArm, _useAutoReArm),
        new XAttribute(_keyUseFIFO, _useFIFO),
        new XAttribute(_keyFIFOName, _FIFOName),
        new XElement(_keyBlockDataRanges, BlockDataRanges.Select(stdr => stdr.ToXML())));
    }

    /// <summary>
    /// Null or differently named elements are ignored; a missing attribute falls back to the
    /// default given in its call, and for UseAutoReArm that default is false.
    /// </summary>
    public void FromXML(XElement element)
    {
      if (element != null && element.Name == _keyScopeTableInfo)
      {
        SamplesPerDivision = element.GetAttributeValueOrDefault(_keySamplesPerDivision, _defaultSamplesPerDivision);
        PointsPerDivision = element.GetAttributeValueOrDefault(_keyPointsPerDivision, _defaultPointsPerDivision);
        FitToDisplay = element.GetAttributeValueOrDefault(_keyFitToDisplay, false);
        IsAutoSamplesDataRangeStartAddress = element.GetAttributeValueOrDefault(_keyIsAutoSamplesDataRangeStartAddress, true);
        SamplesDataRangeStartAddress = element.GetAttributeValueOrDefault(_keySamplesDataRangeStartAddress, 0);
        UseAutoReArm = element.GetAttributeValueOrDefault(_keyUseAutoReArm, false);
        UseFIFO = element.GetAttributeValueOrDefault(_keyUseFIFO, _useFIFODefault);
        FIFOName = element.GetAttributeValueOrDefault(_keyFIFOName, _defaultFIFOName);
        var blockRanges = element.Element(_keyBlockDataRanges);
        if (blockRanges != null)
        {
          var stdrList = blockRanges.Elements(ScopeTableDataRange._keyScopeTableDataRange);
          // Current ranges are replaced only when at least one ScopeTableDataRange child exists,
          // so an empty or absent BlockDataRanges element keeps them; ranges read here start with
          // exclusion off.
          if (stdrList != null && stdrList.Count() > 0)
          {
            BlockDataRanges.Clear();
            foreach (var item in stdrList)
            {
              var stdr = new ScopeTableDataRange();
              stdr.FromXML(item);
              BlockDataRanges.Add(stdr);
            }
          }
        }
      }
    }
  }
}
