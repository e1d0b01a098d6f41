/*
 * Base of all sectors: batches property-change notifications and regenerates the sector's output.
 * NotifyPropertyChanged queues names in a set. When no suppression level is active,
 * NotifyPropertiesChangedCore raises them and calls OutputGenerator.Update, unless only CanUndo or
 * CanRedo changed. SuppressEvents pushes a level onto a stack that its Dispose pops, and Dispose
 * then either flushes the queue or drops it. A static factory builds concrete sectors from a
 * ProfileClass name.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Jalvador.BaseLib;
using Jalvador.ProfilesLib.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.ProfilesLib
{
  /// <summary>
  /// Base class for command profiles.
  /// </summary>
  public abstract partial class Sector : NotifyPropertyChangedBase, IEditableObjectWithUndo, IEditableObject
  {
    public abstract void ApplyOperator(ISectorOperator visitor);

    public abstract void CopyTo(Sector other);

    public abstract ProfileClass ProfileClass { get; }

    // Override base.NotifyPropertyChanged
    protected override void NotifyPropertyChanged(string propertyName)
    {
      // Names go into a set, so a property changed many times under suppression raises one event.
      _pendingPropertiesChanged.Add(propertyName);
      if (_eventSuppress.Count != 0)
        return;
      NotifyPropertiesChangedCore();
    }

    // To call from NotifyProperyChanged and (EventSuppress)Dispose
    private void NotifyPropertiesChangedCore()
    {
      // Also guards calls from EventSuppress.Dispose while outer suppression levels are still
      // active.
      if (_eventSuppress.Count != 0)
        return;

      bool toUpdateCanvas = false;

      // Invoke all pending PropertyChanged events; the batch is taken out of the set first, so a
      // handler that sets another property queues it in a fresh batch
      var pending = new List<string>(_pendingPropertiesChanged);
      _pendingPropertiesChanged.Clear();
      foreach (var property in pending)
      {
        base.NotifyPropertyChanged(property);

        // Update canvas
        if (String.Compare(property, "CanUndo") != 0 && String.Compare(property, "CanRedo") != 0)
        {
          // Changes to undo availability alone never trigger regeneration.
          toUpdateCanvas = true;
        }
      }

      // Clear pending changes
      _pendingPropertiesChanged.Clear();

      // Only update when needed
      if (!toUpdateCanvas || OutputGenerator == null)
        return;

      // Update table if values changes
      try
      {
        // An exception from Update is logged and not rethrown, so the property change that caused
        // it still completes.
        OutputGenerator.Update();
      }
      catch (Exception ex)
      {
        Logger.LogMessage(LogMessageType.Error, ex.Message, ex);
      }
    }

    /// <summary>
    /// One suppression level. Dispose pops whatever level is on top, so levels must end in the
    /// reverse order of creation, as nested using blocks do.
    /// </summary>
    protected class EventSuppress : IDisposable
    {
      private bool _raiseEventsOnDispose;
      private Sector _source;

      public EventSuppress(Sector source, bool raiseEventsOnDispose)
      {
        _source = source;
        _source._eventSuppress.Push(this);
        _raiseEventsOnDispose = raiseEventsOnDispose;
      }

      #region IDisposable Members

      public void Dispose()
      {
        // Remove one suppression level from the stack.
        _source._eventSuppress.Pop();
        // When raising, the queue is flushed only if this was the outermost level; otherwise Core
        // returns and keeps it. When not raising, the queue is dropped once the last level ends
        // and is kept for outer levels until then.
        if (_raiseEventsOnDispose)
          _source.NotifyPropertiesChangedCore();
        else if (_source._eventSuppress.Count == 0)
          _source._pendingPropertiesChanged.Clear();
      }

      #endregion
    }

    public virtual IDisposable SuppressEvents(bool raiseEventsOnDispose)
    {
      return new EventSuppress(this, raiseEventsOnDispose);
    }

    private class SectorFactory : ISectorFactory
    {
      public SectorFactory()
      {
      }

      public Sector CreateSector(string sectorClass, bool generatePoints)
      { 
        // Enum.Parse throws for a name that is not a ProfileClass member; a member without a case
        // below yields null.
        ProfileClass? type = Enum.Parse(typeof(ProfileClass), sectorClass) as ProfileClass?;
        if (type != null && type is ProfileClass)
        {
          ProfileClass cls = type.GetValueOrDefault();
          switch (cls)
          {
            case ProfileClass.SinCurve:   
              return new SinCurveSector(generatePoints);
            case ProfileClass.SinSpeedCurve:    
              return new SinSpeedCurveSector(generatePoints);
            case ProfileClass.SinConstCurve:    
              return new SinConstCurveSector(generatePoints);
            case ProfileClass.OffsetSinCurve:
              return new OffsetSinCurveSector(generatePoints);
            case ProfileClass.OffsetSinSpeedCurve:    
              return new OffsetSinSpeedCurveSector(generatePoints);
            case ProfileClass.OffsetSinSpeedConstCurve:
              return new OffsetSinSpeedConstCurveSector(generatePoints);
            case ProfileClass.PiecewiseCurve:
              return new PiecewiseCurveSector(generatePoints);
            default: break;
          }
        }
        return null;
      }

      public IEnumerable<string> SupportedProfilesTypes
      {
        get
        {
          // Since profiles have different constructors, this is not yet supported.
          IEnumerable<string> types = Enum.GetNames(typeof(ProfileClass))
            .Except(new List<string>{
              ProfileClass.SinCurve.ToString()
            , ProfileClass.SinSpeedCurve.ToString()
            , ProfileClass.SinConstCurve.ToString()
            });
          return types;
        }
      }


      
    }

    /// <summary>
    /// A single factory instance shared by all sectors.
    /// </summary>
    private static SectorFactory _factory = new SectorFactory();
    public static ISectorFactory Factory
    {
      get
      {
        return _factory;
      }
    }

    /// <summary>
    /// Suppression depth; any nonzero count defers notifications.
    /// </summary>
    private Stack<EventSuppress> _eventSuppress = new Stack<EventSuppress>();
    private HashSet<string> _pendingPropertiesChanged = new HashSet<string>();

    #region Undo Management

    protected UndoManager<Sector> _undoManager;
    private IEnumerable<string> _propertiesToIgnore = new string[] { "CanUndo", "CanRedo" };

    #endregion
  }
}
