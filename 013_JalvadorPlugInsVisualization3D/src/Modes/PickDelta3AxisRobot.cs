/*
 * Runs an interactive 3D edit mode that gathers the geometry of a three-armed delta robot, either
 * for a new kinematic group or for an existing one passed in as a modifier. The geometry is three
 * active axes (origin and direction), three passive chains of left, right and end points, and
 * optional central cardan shafts. Every picked value goes through a property setter, which marks
 * it as defined, raises change notification, recomputes the derived base center and direction,
 * redraws the matching axis marker and reruns validation. Start loads an existing group through
 * those same setters and shows the panel, ApplyChanges writes the values into a new or existing
 * group, and End disposes the markers and removes the panel. Validation results are published
 * through INotifyDataErrorInfo for the panel to bind to.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Documents;
using System.Windows.Input;
using SharpDX;
using Jalvador.Lib3D;
using Jalvador.Lib3D.Model;
using static Jalvador.Lib3D.Model.Joint;
using Jalvador.PlugIns.Visualization3D.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D.Modes
{
  /// <summary>
  /// Markers are drawn only while the mode is started, so the order is: construct, Start, edit,
  /// then ApplyChanges and End.
  /// </summary>
  internal class PickDelta3AxisRobot : ViewModeBase3D, INotifyDataErrorInfo, IKinematiGroupEditMode
  {
    private string? _title;
    private string _robotNamePrefix;

    private JointType _activeAxisType;
    private bool _isPrismatic;
    private bool _cardanPassive;
    #region axis representation

    private AxisMarker _baseMarker;

    private AxisMarker _axis1Marker;
    /// <summary>
    /// Each defined flag is set by the first setter call that actually changes its value and is
    /// never cleared; Validate reads these flags, not the vectors. Assigning a value equal to the
    /// current one, such as Vector3.Zero on a fresh instance, leaves the flag unset.
    /// </summary>
    private bool _axis1BaseDefined;
    private bool _axis1DirDefined;
    private AxisMarker _axis2Marker;
    private bool _axis2BaseDefined;
    private bool _axis2DirDefined;
    private AxisMarker _axis3Marker;
    private bool _axis3BaseDefined;
    private bool _axis3DirDefined;

    /// <summary>
    /// A passive chain has a left point L, a right point R and an end point E. All three markers of
    /// a chain point along E minus L, so they only get a visible direction once both L and E are
    /// defined.
    /// </summary>
    private AxisMarker _passive1LMarker;
    private bool _passive1LBaseDefined;
    private AxisMarker _passive1RMarker;
    private bool _passive1RBaseDefined;
    private AxisMarker _passive1EMarker;
    private bool _passive1EBaseDefined;

    private AxisMarker _passive2LMarker;
    private bool _passive2LBaseDefined;
    private AxisMarker _passive2RMarker;
    private bool _passive2RBaseDefined;
    private AxisMarker _passive2EMarker;
    private bool _passive2EBaseDefined;

    private AxisMarker _passive3LMarker;
    private bool _passive3LBaseDefined;
    private AxisMarker _passive3RMarker;
    private bool _passive3RBaseDefined;
    private AxisMarker _passive3EMarker;
    private bool _passive3EBaseDefined;
    /// <summary>
    /// Base center and direction are normally written by UpdateBaseVector, not picked. They only
    /// drive _baseMarker and are not passed to SetJoints.
    /// </summary>
    private Vector3 _baseCenter = Vector3.Zero;
    private Vector3 _baseDir = Vector3.Zero;

    private Vector3 _axis1Base = Vector3.Zero;
    private Vector3 _axis1Dir = Vector3.Zero;
    private Vector3 _axis2Base = Vector3.Zero;
    private Vector3 _axis2Dir = Vector3.Zero;
    private Vector3 _axis3Base = Vector3.Zero;
    private Vector3 _axis3Dir = Vector3.Zero;

    private Vector3 _passive1LBase = Vector3.Zero;
    private Vector3 _passive1RBase = Vector3.Zero;
    private Vector3 _passive1EBase = Vector3.Zero;

    private Vector3 _passive2LBase = Vector3.Zero;
    private Vector3 _passive2RBase = Vector3.Zero;
    private Vector3 _passive2EBase = Vector3.Zero;

    private Vector3 _passive3LBase = Vector3.Zero;
    private Vector3 _passive3RBase = Vector3.Zero;
    private Vector3 _passive3EBase = Vector3.Zero;
    /// <summary>
    /// Passed as the last argument of SetJoints. Start does not read it from an edited group, so it
    /// keeps its current value when modifying.
    /// </summary>
    private bool _centerEffector = true;
    #endregion
    #region base vector properties

    /// <summary>
    /// Only redraws the base marker; no validation depends on the base values.
    /// </summary>
    public Vector3 BaseCenter
    {
      get
      {
        return _baseCenter;
      }

      set
      {
        if (_baseCenter != value)
        {
          _baseCenter = value;
          NotifyPropertyChanged("BaseCenter");

          ActivateAxisMarker(ref _baseMarker, _baseCenter, _baseDir);
        }
      }
    }

    public Vector3 BaseDir
    {
      get
      {
        return _baseDir;
      }

      set
      {
        if (_baseDir != value)
        {
          _baseDir = value;
          NotifyPropertyChanged("BaseDir");

          ActivateAxisMarker(ref _baseMarker, _baseCenter, _baseDir);
        }
      }
    }
    #endregion
    #region axis properties

    /// <summary>
    /// A new origin redraws the marker with the current direction. While the direction is still
    /// zero, ActivateAxisMarker keeps that marker hidden.
    /// </summary>
    public Vector3 Axis1Base
    {
      get
      {
        return _axis1Base;
      }

      set
      {
        if (_axis1Base != value)
        {
          _axis1BaseDefined = true;
          _axis1Base = value;
          NotifyPropertyChanged("Axis1Base");

          ActivateAxisMarker(ref _axis1Marker, _axis1Base, _axis1Dir);

          Validate();
        }
      }
    }

    /// <summary>
    /// UpdateBaseVector runs before the marker redraw so the base follows the new direction. In
    /// prismatic non-rotary mode it writes Axis2Dir and Axis3Dir back through their setters, which
    /// re-enter UpdateBaseVector. The recursion stops because every setter ignores a value equal to
    /// the stored one.
    /// </summary>
    public Vector3 Axis1Dir
    {
      get
      {
        return _axis1Dir;
      }

      set
      {
        if (_axis1Dir != value)
        {
          _axis1DirDefined = true;
          _axis1Dir = value;
          NotifyPropertyChanged("Axis1Dir");

          UpdateBaseVector();

          ActivateAxisMarker(ref _axis1Marker, _axis1Base, _axis1Dir);

          Validate();
        }
      }
    }

    /// <summary>
    /// Same rules as Axis1Base, for the second active axis.
    /// </summary>
    public Vector3 Axis2Base
    {
      get
      {
        return _axis2Base;
      }

      set
      {
        if (_axis2Base != value)
        {
          _axis2BaseDefined = true;
          _axis2Base = value;
          NotifyPropertyChanged("Axis2Base");

          ActivateAxisMarker(ref _axis2Marker, _axis2Base, _axis2Dir);

          Validate();
        }
      }
    }

    /// <summary>
    /// Same rules as Axis1Dir; in prismatic mode this value is overwritten whenever axis 1 changes.
    /// </summary>
    public Vector3 Axis2Dir
    {
      get
      {
        return _axis2Dir;
      }

      set
      {
        if (_axis2Dir != value)
        {
          _axis2DirDefined = true;
          _axis2Dir = value;
          NotifyPropertyChanged("Axis2Dir");

          UpdateBaseVector();

          ActivateAxisMarker(ref _axis2Marker, _axis2Base, _axis2Dir);

          Validate();
        }
      }
    }

    /// <summary>
    /// Same rules as Axis1Base, for the third active axis.
    /// </summary>
    public Vector3 Axis3Base
    {
      get
      {
        return _axis3Base;
      }

      set
      {
        if (_axis3Base != value)
        {
          _axis3BaseDefined = true;
          _axis3Base = value;
          NotifyPropertyChanged("Axis3Base");

          ActivateAxisMarker(ref _axis3Marker, _axis3Base, _axis3Dir);

          Validate();
        }
      }
    }

    /// <summary>
    /// Same rules as Axis1Dir, for the third active axis.
    /// </summary>
    public Vector3 Axis3Dir
    {
      get
      {
        return _axis3Dir;
      }

      set
      {
        if (_axis3Dir != value)
        {
          _axis3DirDefined = true;
          _axis3Dir = value;
          NotifyPropertyChanged("Axis3Dir");

          UpdateBaseVector();

          ActivateAxisMarker(ref _axis3Marker, _axis3Base, _axis3Dir);

          Validate();
        }
      }
    }

    /// <summary>
    /// With L=(0,0,0) and E=(0,0,-2) defined, all three chain markers get direction (0,0,-2), which
    /// ActivateAxisMarker normalizes to (0,0,-1). Without E, the L marker gets a zero direction and
    /// stays hidden.
    /// </summary>
    public Vector3 Passive1LBase
    {
      get
      {
        return _passive1LBase;
      }

      set
      {
        if (_passive1LBase != value)
        {
          _passive1LBaseDefined = true;
          _passive1LBase = value;
          NotifyPropertyChanged("Passive1LBase");

          UpdateBaseVector();

          if (_passive1EBaseDefined)
          {
            ActivateAxisMarker(ref _passive1LMarker, _passive1LBase, _passive1EBase - _passive1LBase);
            ActivateAxisMarker(ref _passive1EMarker, _passive1EBase, _passive1EBase - _passive1LBase);
            if (_passive1RBaseDefined)
            {
              ActivateAxisMarker(ref _passive1RMarker, _passive1RBase, _passive1EBase - _passive1LBase);
            }
          }
          else
          {
            ActivateAxisMarker(ref _passive1LMarker, _passive1LBase, Vector3.Zero);
          }

          Validate();
        }
      }
    }

    /// <summary>
    /// The R marker uses the chain direction E minus L, not E minus R, so it is drawn parallel to
    /// the left marker.
    /// </summary>
    public Vector3 Passive1RBase
    {
      get
      {
        return _passive1RBase;
      }

      set
      {
        if (_passive1RBase != value)
        {
          _passive1RBaseDefined = true;
          _passive1RBase = value;
          NotifyPropertyChanged("Passive1RBase");

          UpdateBaseVector();

          if (_passive1LBaseDefined && _passive1EBaseDefined)
          {
            ActivateAxisMarker(ref _passive1RMarker, _passive1RBase, _passive1EBase - _passive1LBase);
          }
          else
          {
            ActivateAxisMarker(ref _passive1RMarker, _passive1RBase, Vector3.Zero);
          }

          Validate();
        }
      }
    }

    /// <summary>
    /// Once L is known, every defined marker of chain 1 is re-aimed along the new E minus L.
    /// Otherwise only the E marker is touched, with a zero direction.
    /// </summary>
    public Vector3 Passive1EBase
    {
      get
      {
        return _passive1EBase;
      }

      set
      {
        if (_passive1EBase != value)
        {
          _passive1EBaseDefined = true;
          _passive1EBase = value;
          NotifyPropertyChanged("Passive1EBase");

          if (_passive1LBaseDefined)
          {
            ActivateAxisMarker(ref _passive1LMarker, _passive1LBase, _passive1EBase - _passive1LBase);
            ActivateAxisMarker(ref _passive1EMarker, _passive1EBase, _passive1EBase - _passive1LBase);
            if (_passive1RBaseDefined)
            {
              ActivateAxisMarker(ref _passive1RMarker, _passive1RBase, _passive1EBase - _passive1LBase);
            }
          }
          else
          {
            ActivateAxisMarker(ref _passive1EMarker, _passive1EBase, Vector3.Zero);
          }

          Validate();
        }
      }
    }

    /// <summary>
    /// Chain 2 follows the same marker rules as chain 1.
    /// </summary>
    public Vector3 Passive2LBase
    {
      get
      {
        return _passive2LBase;
      }

      set
      {
        if (_passive2LBase != value)
        {
          _passive2LBaseDefined = true;
          _passive2LBase = value;
          NotifyPropertyChanged("Passive2LBase");

          UpdateBaseVector();

          if (_passive2EBaseDefined)
          {
            ActivateAxisMarker(ref _passive2LMarker, _passive2LBase, _passive2EBase - _passive2LBase);
            ActivateAxisMarker(ref _passive2EMarker, _passive2EBase, _passive2EBase - _passive2LBase);
            if (_passive2RBaseDefined)
            {
              ActivateAxisMarker(ref _passive2RMarker, _passive2RBase, _passive2EBase - _passive2LBase);
            }
          }
          else
          {
            ActivateAxisMarker(ref _passive2LMarker, _passive2LBase, Vector3.Zero);
          }

          Validate();
        }
      }
    }

    /// <summary>
    /// Chain 2 right point; drawn along E minus L only when both are defined.
    /// </summary>
    public Vector3 Passive2RBase
    {
      get
      {
        return _passive2RBase;
      }

      set
      {
        if (_passive2RBase != value)
        {
          _passive2RBaseDefined = true;
          _passive2RBase = value;
          NotifyPropertyChanged("Passive2RBase");

          UpdateBaseVector();

          if (_passive2LBaseDefined && _passive2EBaseDefined)
          {
            ActivateAxisMarker(ref _passive2RMarker, _passive2RBase, _passive2EBase - _passive2LBase);
          }
          else
          {
            ActivateAxisMarker(ref _passive2RMarker, _passive2RBase, Vector3.Zero);
          }

          Validate();
        }
      }
    }

    /// <summary>
    /// Chain 2 end point; re-aims the chain's markers once L is known.
    /// </summary>
    public Vector3 Passive2EBase
    {
      get
      {
        return _passive2EBase;
      }

      set
      {
        if (_passive2EBase != value)
        {
          _passive2EBaseDefined = true;
          _passive2EBase = value;
          NotifyPropertyChanged("Passive2EBase");

          if (_passive2LBaseDefined)
          {
            ActivateAxisMarker(ref _passive2LMarker, _passive2LBase, _passive2EBase - _passive2LBase);
            ActivateAxisMarker(ref _passive2EMarker, _passive2EBase, _passive2EBase - _passive2LBase);
            if (_passive2RBaseDefined)
            {
              ActivateAxisMarker(ref _passive2RMarker, _passive2RBase, _passive2EBase - _passive2LBase);
            }
          }
          else
          {
            ActivateAxisMarker(ref _passive2EMarker, _passive2EBase, Vector3.Zero);
          }

          Validate();
        }
      }
    }

    /// <summary>
    /// Chain 3 follows the same marker rules as chain 1.
    /// </summary>
    public Vector3 Passive3LBase
    {
      get
      {
        return _passive3LBase;
      }

      set
      {
        if (_passive3LBase != value)
        {
          _passive3LBaseDefined = true;
          _passive3LBase = value;
          NotifyPropertyChanged("Passive3LBase");

          UpdateBaseVector();

          if (_passive3EBaseDefined)
          {
            ActivateAxisMarker(ref _passive3LMarker, _passive3LBase, _passive3EBase - _passive3LBase);
            ActivateAxisMarker(ref _passive3EMarker, _passive3EBase, _passive3EBase - _passive3LBase);
            if (_passive3RBaseDefined)
            {
              ActivateAxisMarker(ref _passive3RMarker, _passive3RBase, _passive3EBase - _passive3LBase);
            }
          }
          else
          {
            ActivateAxisMarker(ref _passive3LMarker, _passive3LBase, Vector3.Zero);
          }

          Validate();
        }
      }
    }

    /// <summary>
    /// Chain 3 right point; drawn along E minus L only when both are defined.
    /// </summary>
    public Vector3 Passive3RBase
    {
      get
      {
        return _passive3RBase;
      }

      set
      {
        if (_passive3RBase != value)
        {
          _passive3RBaseDefined = true;
          _passive3RBase = value;
          NotifyPropertyChanged("Passive3RBase");

          UpdateBaseVector();

          if (_passive3LBaseDefined && _passive3EBaseDefined)
          {
            ActivateAxisMarker(ref _passive3RMarker, _passive3RBase, _passive3EBase - _passive3LBase);
          }
          else
          {
            ActivateAxisMarker(ref _passive3RMarker, _passive3RBase, Vector3.Zero);
          }

          Validate();
        }
      }
    }

    /// <summary>
    /// Chain 3 end point; re-aims the chain's markers once L is known.
    /// </summary>
    public Vector3 Passive3EBase
    {
      get
      {
        return _passive3EBase;
      }

      set
      {
        if (_passive3EBase != value)
        {
          _passive3EBaseDefined = true;
          _passive3EBase = value;
          NotifyPropertyChanged("Passive3EBase");

          if (_passive3LBaseDefined)
          {
            ActivateAxisMarker(ref _passive3LMarker, _passive3LBase, _passive3EBase - _passive3LBase);
            ActivateAxisMarker(ref _passive3EMarker, _passive3EBase, _passive3EBase - _passive3LBase);
            if (_passive3RBaseDefined)
            {
              ActivateAxisMarker(ref _passive3RMarker, _passive3RBase, _passive3EBase - _passive3LBase);
            }
          }
          else
          {
            ActivateAxisMarker(ref _passive3EMarker, _passive3EBase, Vector3.Zero);
          }

          Validate();
        }
      }
    }

    /// <summary>
    /// Plain flag with notification; it triggers neither validation nor base recomputation.
    /// </summary>
    public bool CenterEffector
    {
      get
      {
        return _centerEffector;
      }

      set
      {
        if (_centerEffector != value) { _centerEffector = value; NotifyPropertyChanged("CenterEffector"); }
      }
    }
    #endregion
    /// <summary>
    /// Revalidates because the name check in Validate depends on this prefix.
    /// </summary>
    public string RobotNamePrefix
    {
      get
      {
        return _robotNamePrefix;
      }

      set
      {
        if (_robotNamePrefix != value)
        {
          _robotNamePrefix = value;
          NotifyPropertyChanged("RobotNamePrefix");
          Validate();
        }
      }
    }

    /// <summary>
    /// Revalidates because origin and 120-degree checks apply only to rotary joints. It does not
    /// rerun UpdateBaseVector, so the base is recomputed on the next direction or passive point
    /// change.
    /// </summary>
    public JointType ActiveAxisType
    {
      get
      {
        return _activeAxisType;
      }

      set
      {
        if (_activeAxisType != value)
        {
          _activeAxisType = value;
          NotifyPropertyChanged("ActiveAxisType");
          Validate();
        }
      }
    }

    /// <summary>
    /// Read only by the non-rotary branch of UpdateBaseVector; changing it neither revalidates nor
    /// recomputes the base.
    /// </summary>
    public bool IsPrismatic
    {
      get
      {
        return _isPrismatic;
      }

      set
      {
        if (_isPrismatic != value)
        {
          _isPrismatic = value;
          NotifyPropertyChanged("IsPrismatic");
        }
      }
    }

    public bool CardanPassive
    {
      get
      {
        return _cardanPassive;
      }

      set
      {
        if (_cardanPassive != value)
        {
          _cardanPassive = value;
          NotifyPropertyChanged("CardanPassive");
        }
      }
    }

    /// <summary>
    /// Working list of cardan shaft edit modes. ApplyCentralAxes copies it into the group modifier.
    /// </summary>
    public ObservableCollectionEx<PickCardanShaft> CentralAxes { get; } = new ObservableCollectionEx<PickCardanShaft>();

    #region INotifyDataErrorInfo Members

    /// <summary>
    /// Delegates to the helper, which raises HasErrors changes through RaiseHasErrorsChanged.
    /// </summary>
    public bool HasErrors
    {
      get
      {
        return _errorHelper.HasErrors;
      }
    }

    /// <summary>
    /// Produces inlines for a text block, with a LineBreak only between messages. Two errors give
    /// Run, LineBreak, Run; no errors give an empty sequence.
    /// </summary>
    public virtual IEnumerable<Inline> AllErrors
    {
      get
      {
        bool lb = false;
        foreach (var error in _errorHelper.GetAllErrors())
        {
          if (lb)
          {
            yield return new LineBreak();
          }

          lb = true;

          yield return new Run(error);
        }

        yield break;
      }
    }

    /// <summary>
    /// Raised by the error helper through RaiseErrorsChanged with the affected property name.
    /// </summary>
    public event EventHandler<DataErrorsChangedEventArgs>? ErrorsChanged;

    /// <summary>
    /// Returns the helper's messages for one property; the empty name used in Validate carries
    /// errors for the whole group.
    /// </summary>
    public IEnumerable GetErrors(string propertyName)
    {
      return _errorHelper.GetErrors(propertyName);
    }

    private void RaiseErrorsChanged(string propertyName)
    {
      ErrorsChanged?.Invoke(this, new DataErrorsChangedEventArgs(propertyName));
    }

    /// <summary>
    /// Both computed properties are notified so bindings to the summary text refresh along with the
    /// flag.
    /// </summary>
    private void RaiseHasErrorsChanged()
    {
      NotifyPropertyChanged("HasErrors");
      NotifyPropertyChanged("AllErrors");
    }

    /// <summary>
    /// Recomputes every error condition on each call, adding or removing each message. Every
    /// geometry setter calls it, and Start calls it directly when there is no modifier to load.
    /// </summary>
    private void Validate()
    {
      // validate RobotName
      string ret;

      // The edited modifier is passed along with the prefix; a non-empty return is the error
      // message to show.
      ret = Context.CheckKinematicGroupPrefixName(RobotNamePrefix, _modifier);

      // Cleared before adding so that a message from a previous name disappears once the name
      // passes.
      _errorHelper.ClearErrors("RobotNamePrefix");
      if (!string.IsNullOrEmpty(ret))
      {
        _errorHelper.AddError(ret, "RobotNamePrefix");
      }

      // Check active axes are defined
      _errorHelper.AddOrRemoveError(_activeAxisType == JointType.Rotary && !_axis1BaseDefined, Localizable.StrActiveAxis1OriginNotDefined, "Axis1Base");
      // Origins are required only when the active joints are rotary.
      _errorHelper.AddOrRemoveError(_activeAxisType == JointType.Rotary && !_axis2BaseDefined, Localizable.StrActiveAxis2OriginNotDefined, "Axis2Base");
      _errorHelper.AddOrRemoveError(_activeAxisType == JointType.Rotary && !_axis3BaseDefined, Localizable.StrActiveAxis3OriginNotDefined, "Axis3Base");

      // Directions are required for every joint type.
      _errorHelper.AddOrRemoveError(!_axis1DirDefined, Localizable.StrActiveAxis1DirectionNotDefined, "Axis1Dir");
      _errorHelper.AddOrRemoveError(!_axis2DirDefined, Localizable.StrActiveAxis2DirectionNotDefined, "Axis2Dir");
      _errorHelper.AddOrRemoveError(!_axis3DirDefined, Localizable.StrActiveAxis3DirectionNotDefined, "Axis3Dir");

      // Check zero length axes directions
      _errorHelper.AddOrRemoveError(_axis1DirDefined && Vector3Extensions.WithinEpsilon(ref _axis1Dir, ref zero), Localizable.StrActiveAxis1HasZeroLengthDirection, "Axis1Dir");
      // A defined but zero direction gets its own message. The static zero field exists because
      // WithinEpsilon takes both arguments by ref, which needs a variable.
      _errorHelper.AddOrRemoveError(_axis2DirDefined && Vector3Extensions.WithinEpsilon(ref _axis2Dir, ref zero), Localizable.StrActiveAxis2HasZeroLengthDirection, "Axis2Dir");
      _errorHelper.AddOrRemoveError(_axis3DirDefined && Vector3Extensions.WithinEpsilon(ref _axis3Dir, ref zero), Localizable.StrActiveAxis3HasZeroLengthDirection, "Axis3Dir");

      // Check passive axes are defined
      _errorHelper.AddOrRemoveError(!_passive1LBaseDefined, Localizable.StrLeftPassiveAxis1OriginNotDefined, "Passive1LBase");
      // All nine passive points are required whatever the active joint type.
      _errorHelper.AddOrRemoveError(!_passive1RBaseDefined, Localizable.StrRightPassiveAxis1OriginNotDefined, "Passive1RBase");
      _errorHelper.AddOrRemoveError(!_passive1EBaseDefined, Localizable.StrLeftPassiveAxis1EndNotDefined, "Passive1EBase");

      _errorHelper.AddOrRemoveError(!_passive2LBaseDefined, Localizable.StrLeftPassiveAxis2OriginNotDefined, "Passive2LBase");
      _errorHelper.AddOrRemoveError(!_passive2RBaseDefined, Localizable.StrRightPassiveAxis2OriginNotDefined, "Passive2RBase");
      _errorHelper.AddOrRemoveError(!_passive2EBaseDefined, Localizable.StrLeftPassiveAxis2EndNotDefined, "Passive2EBase");

      _errorHelper.AddOrRemoveError(!_passive3LBaseDefined, Localizable.StrLeftPassiveAxis3OriginNotDefined, "Passive3LBase");
      _errorHelper.AddOrRemoveError(!_passive3RBaseDefined, Localizable.StrRightPassiveAxis3OriginNotDefined, "Passive3RBase");
      _errorHelper.AddOrRemoveError(!_passive3EBaseDefined, Localizable.StrLeftPassiveAxis3EndNotDefined, "Passive3EBase");

      // Check active axis are 120 deg from each other
      bool rotary = _activeAxisType == JointType.Rotary;
      // The 120-degree and coplanarity checks run only when all three directions are defined and
      // the joints are rotary.
      bool errorScan = _axis1DirDefined && _axis2DirDefined && _axis3DirDefined;
      // Normalizing local copies keeps the stored directions unchanged.
      Vector3 a1 = Axis1Dir;
      a1.Normalize();
      Vector3 a2 = Axis2Dir;
      a2.Normalize();
      Vector3 a3 = Axis3Dir;
      a3.Normalize();

      // Pairs are 1-2 in d, 2-3 in d1 and 3-1 in d2, each compared with cos120 = -0.5. For
      // a1=(1,0,0), a2=(-0.5,0.866,0) and a3=(-0.5,-0.866,0), each dot is -0.5 and no error is
      // raised.
      float d = Vector3.Dot(a1, a2);
      float d1 = Vector3.Dot(a2, a3);
      float d2 = Vector3.Dot(a3, a1);

      // Each flag is true when its pair is not at 120 degrees within epsilon.
      bool bError = !d.WithinEpsilon(cos120)!;
      bool b1Error = !d1.WithinEpsilon(cos120)!;
      bool b2Error = !d2.WithinEpsilon(cos120)!;

      // When all three pairs fail, no single axis can be blamed, so one message is attached with
      // an empty property name, meaning the whole group.
      bool allError = bError && b1Error && b2Error! ;
      _errorHelper.AddOrRemoveError(errorScan && rotary && allError, Localizable.StrActiveAxesAreNotOrientedAt120DegreesFromEachOther, string.Empty);
      // A single misaligned axis breaks the two pairs it belongs to. Axis 1 off makes d and d2
      // fail while d1 passes, which selects this message.
      _errorHelper.AddOrRemoveError(errorScan && rotary && bError && !b1Error && b2Error, Localizable.StrActiveAxis1IsNotOrientedAt120DegreesAgainstTheOtherTwo, "Axis1Dir");
      // Axis 2 belongs to pairs d and d1, so those failing with d2 passing points at axis 2.
      _errorHelper.AddOrRemoveError(errorScan && rotary && bError && b1Error && !b2Error, Localizable.StrActiveAxis2IsNotOrientedAt120DegreesAgainstTheOtherTwo, "Axis2Dir");
      // Axis 3 belongs to pairs d1 and d2, so those failing with d passing points at axis 3.
      _errorHelper.AddOrRemoveError(errorScan && rotary && !bError && b1Error && b2Error, Localizable.StrActiveAxis3IsNotOrientedAt120DegreesAgainstTheOtherTwo, "Axis3Dir");

      // Check active axes are coplanar
      var dc = Vector3.Dot(a1, Vector3.Cross(a2, a3));
      // The scalar triple product a1·(a2×a3) is zero when the three directions lie in one plane.
      // In the example above all have z=0, so a2×a3 points along z and its dot with a1 is 0.
      _errorHelper.AddOrRemoveError(errorScan && rotary && !dc.WithinEpsilon(0), Localizable.StrActiveAxisDirectionsAreNotCoplanar, string.Empty);
    }
    #endregion

    /// <summary>
    /// Edit context used for name checks, picking helpers, group creation and removal.
    /// </summary>
    public ICadRoboEditContext Context { get; }

    public string? Title
    {
      get
      {
        return _title;
      }

      set
      {
        if (_title != value)
        {
          _title = value;
          NotifyPropertyChanged("Title");
        }
      }

    }

    /// <summary>
    /// Created in the constructor with callbacks that raise ErrorsChanged and refresh HasErrors and
    /// AllErrors.
    /// </summary>
    private readonly NotifyDataErrorHelper _errorHelper;
    /// <summary>
    /// Panel shown in the navigator's UI holder between Start and End; it is collapsed while a
    /// cardan shaft sub-mode runs.
    /// </summary>
    private PickDelta3AxisRobotWindow _panel;
    /// <summary>
    /// Part-info mode started under this one on the first Start and ended and disposed in End.
    /// </summary>
    private PickPartInfo? _defaultMode;

    /// <summary>
    /// A null modifier means a new robot is being defined; otherwise the modifier's group is
    /// edited.
    /// </summary>
    public PickDelta3AxisRobot(ICadRoboEditContext context, Delta3AxisRobotModifier? modifier)
      : base(context?.Navigator!, null, MouseButton.Left)
    {
      // A null context is rejected here, after it has already been passed to the base constructor
      // as a null navigator.
      Context = context ?? throw new ArgumentNullException(nameof(context));
      _modifier = modifier;
      _errorHelper = new NotifyDataErrorHelper(RaiseErrorsChanged, RaiseHasErrorsChanged);
      // The title depends only on whether a modifier was supplied.
      Title = modifier is null ? Localizable.StrDefineDeltaRobot : Localizable.StrModifyDeltaRobot;
      Behaviour = ViewModeBehaviour.TemporaryMode;

      // Extents of the whole visual data set marker size. Start's AddExtents call fills the empty
      // extents.
      Jalvador.Lib3D.Extents3D extents = new Extents3D();
      Context.CadRoboVisual.DataOrigin.AddExtents(ref extents);
      // Markers are a quarter of the extents volume vector's length; a length of 8 gives markers
      // of length 2.
      _markerScale = extents.Volume.Length() / 4;

      // The panel receives this instance so it can bind to the properties and call the pick
      // methods.
      _panel = new PickDelta3AxisRobotWindow(this);
    }

    /// <summary>
    /// base.Start runs first so that the setter calls below can draw markers.
    /// </summary>
    public override void Start(MouseButton? track)
    {
      base.Start(track);
      _nav.UIHolder.Children.Add(_panel);

      // Started only once per instance; later Starts reuse the existing part-info mode.
      if (_defaultMode is null)
      {
        _defaultMode = new PickPartInfo(_nav, MouseButton.Left, Context, false);
        _defaultMode.Behaviour = ViewModeBehaviour.ReentrantTemporary;
        _nav.ModeManager.StartMode(_defaultMode, MouseButton.Left);
      }

      if (_modifier is not null)
      {
        // modify existing group
        var dgroup = _modifier.Edited;

        RobotNamePrefix = dgroup.Name;

        // Set first so that validation and base derivation in the following setters use the
        // group's joint type.
        ActiveAxisType = dgroup.Active1.Type;

        // Origins come before directions because the direction setters call UpdateBaseVector,
        // which in rotary mode intersects lines through these origins.
        Axis1Base = dgroup.Active1.BasePoint;
        Axis2Base = dgroup.Active2.BasePoint;
        Axis3Base = dgroup.Active3.BasePoint;

        Axis1Dir = dgroup.Active1.Axis;
        Axis2Dir = dgroup.Active2.Axis;
        Axis3Dir = dgroup.Active3.Axis;

        // Treated as prismatic when the stored axis 1 and axis 2 directions match within epsilon.
        // This is set after the directions, so their UpdateBaseVector calls used the previous
        // value.
        IsPrismatic = Vector3Extensions.WithinEpsilon(ref _axis1Dir, ref _axis2Dir);

        // Left points first, then right, then ends. The end setters re-aim every defined marker of
        // their chain, so all markers have directions once this block finishes.
        Passive1LBase = dgroup.Passive1L.BasePoint;
        Passive2LBase = dgroup.Passive2L.BasePoint;
        Passive3LBase = dgroup.Passive3L.BasePoint;

        Passive1RBase = dgroup.Passive1R.BasePoint;
        Passive2RBase = dgroup.Passive2R.BasePoint;
        Passive3RBase = dgroup.Passive3R.BasePoint;

        Passive1EBase = dgroup.Effector1.BasePoint;
        Passive2EBase = dgroup.Effector2.BasePoint;
        Passive3EBase = dgroup.Effector3.BasePoint;

        // Each existing central axis is wrapped in its own edit mode so it can be edited or
        // removed from the panel.
        foreach (var item in _modifier.CentralAxes)
        {
          var cAxis = new PickCardanShaft(Context, item);
          CentralAxes.Add(cAxis);
        }
      }
      else
      {
        // make sure the internal data is correct
        Validate();
      }
    }

    /// <summary>
    /// Disposes and clears the reference, so a second End does not dispose the same object twice.
    /// </summary>
    static void DisposeAndNull<T>(ref T? marker) where T : class?, IDisposable?
    {
      if (marker is not null)
      {
        marker.Dispose();
        marker = null;
      }
    }

    /// <summary>
    /// Ends and disposes the part-info mode and every marker, then detaches the panel.
    /// </summary>
    public override void End(bool cancel)
    {
      base.End(cancel);

      if (_defaultMode is not null)
      {
        _defaultMode.End(cancel);
        DisposeAndNull(ref _defaultMode);
      }

      // Markers that were never created are null and skipped.
      DisposeAndNull(ref _baseMarker);

      DisposeAndNull(ref _axis1Marker);
      DisposeAndNull(ref _axis2Marker);
      DisposeAndNull(ref _axis3Marker);

      DisposeAndNull(ref _passive1LMarker);
      DisposeAndNull(ref _passive1RMarker);
      DisposeAndNull(ref _passive1EMarker);

      DisposeAndNull(ref _passive2LMarker);
      DisposeAndNull(ref _passive2RMarker);
      DisposeAndNull(ref _passive2EMarker);

      DisposeAndNull(ref _passive3LMarker);
      DisposeAndNull(ref _passive3RMarker);
      DisposeAndNull(ref _passive3EMarker);

      if (_panel is not null)
      {
        _nav.UIHolder.Children.Remove(_panel);
      }
    }

    /// <summary>
    /// The helper gets the prompt, the current value and a setter lambda. Writing through the
    /// property means a picked point also marks the value as defined, draws the marker and
    /// revalidates.
    /// </summary>
    public void PickAxis1Origin()
    {
      new PickPointHelper(Context, _panel,
        Localizable.StrPickActiveAxis1Origin,
        () => Axis1Base,
        (val) => Axis1Base = val);
    }

    public void PickAxis2Origin()
    {
      new PickPointHelper(Context, _panel,
        Localizable.StrPickActiveAxis2Origin,
        () => Axis2Base,
        (val) => Axis2Base = val);
    }

    public void PickAxis3Origin()
    {
      new PickPointHelper(Context, _panel,
        Localizable.StrPickActiveAxis3Origin,
        () => Axis3Base,
        (val) => Axis3Base = val);
    }

    /// <summary>
    /// Passive point picks follow the same pattern as the active origins.
    /// </summary>
    public void PickPassive1LOrigin()
    {
      new PickPointHelper(Context, _panel,
        Localizable.StrPickLeftPassiveAxis1Origin,
        () => Passive1LBase,
        (val) => Passive1LBase = val);
    }

    public void PickPassive1ROrigin()
    {
      new PickPointHelper(Context, _panel,
        Localizable.StrPickRightPassiveAxis1Origin,
        () => Passive1RBase,
        (val) => Passive1RBase = val);
    }

    public void PickPassive1EOrigin()
    {
      new PickPointHelper(Context, _panel,
        Localizable.StrPickLeftPassiveAxis1End,
        () => Passive1EBase,
        (val) => Passive1EBase = val);
    }

    public void PickPassive2LOrigin()
    {
      new PickPointHelper(Context, _panel,
        Localizable.StrPickLeftPassiveAxis2Origin,
        () => Passive2LBase,
        (val) => Passive2LBase = val);
    }

    public void PickPassive2ROrigin()
    {
      new PickPointHelper(Context, _panel,
        Localizable.StrPickRightPassiveAxis2Origin,
        () => Passive2RBase,
        (val) => Passive2RBase = val);
    }

    public void PickPassive2EOrigin()
    {
      new PickPointHelper(Context, _panel,
        Localizable.StrPickLeftPassiveAxis2End,
        () => Passive2EBase,
        (val) => Passive2EBase = val);
    }

    public void PickPassive3LOrigin()
    {
      new PickPointHelper(Context, _panel,
        Localizable.StrPickLeftPassiveAxis3Origin,
        () => Passive3LBase,
        (val) => Passive3LBase = val);
    }

    public void PickPassive3ROrigin()
    {
      new PickPointHelper(Context, _panel,
        Localizable.StrPickRightPassiveAxis3Origin,
        () => Passive3RBase,
        (val) => Passive3RBase = val);
    }

    public void PickPassive3EOrigin()
    {
      new PickPointHelper(Context, _panel,
        Localizable.StrPickLeftPassiveAxis3End,
        () => Passive3EBase,
        (val) => Passive3EBase = val);
    }

    /// <summary>
    /// Direction picks go through Axis1Dir, so they also recompute the base through
    /// UpdateBaseVector.
    /// </summary>
    public void PickAxis1Direction()
    {
      new PickDirectionHelper(Context, _panel,
        Localizable.StrPickActiveAxis1Direction,
        () => Axis1Dir,
        (val) =>
        {
          Axis1Dir = val;
        },
        null,
        null);
    }

    public void PickAxis2Direction()
    {
      new PickDirectionHelper(Context, _panel,
        Localizable.StrPickActiveAxis2Direction,
        () => Axis2Dir,
        (val) =>
        {
          Axis2Dir = val;
        },
        null,
        null);
    }

    public void PickAxis3Direction()
    {
      new PickDirectionHelper(Context, _panel,
        Localizable.StrPickActiveAxis3Direction,
        () => Axis3Dir,
        (val) =>
        {
          Axis3Dir = val;
        },
        null,
        null);
    }

    /// <summary>
    /// Starts a nested mode for a new shaft and hides this panel until that mode ends.
    /// </summary>
    public void AddCentralAxis()
    {
      var cardan = new PickCardanShaft(Context, null);
      // Find a suitable new default name
      cardan.NamePrefix = Context.CreateKinematicGroupPrefixName(RobotNamePrefix + "_ca");
      // Subscribed before starting so that the end of the nested mode always returns here.
      cardan.Ended += OnPickNewCardanShaft_Ended;
      Navigator.StartMode(cardan);
      _panel.IsExpanded = false;
      
    }

    /// <summary>
    /// Reuses the existing shaft mode; on return it stays in CentralAxes whatever the outcome.
    /// </summary>
    public void EditCentralAxis(PickCardanShaft pickCardanShaft)
    {
      pickCardanShaft.Ended += OnPickCardanShaft_Ended;
      Navigator.StartMode(pickCardanShaft);
      _panel.IsExpanded = false;
    }

    /// <summary>
    /// Re-expands the panel and unsubscribes. A canceled new shaft is disposed; any other is added
    /// to CentralAxes.
    /// </summary>
    void OnPickNewCardanShaft_Ended(object? sender, EventArgs e)
    {
      if (sender is PickCardanShaft pickCardanShaft)
      {
        _panel.IsExpanded = true;
        pickCardanShaft.Ended -= OnPickNewCardanShaft_Ended;
        if (pickCardanShaft.IsCanceled)
          pickCardanShaft.Dispose();
        else
          CentralAxes.Add(pickCardanShaft);
      }
    }

    /// <summary>
    /// Only restores the panel, because the edited shaft is already in the list.
    /// </summary>
    void OnPickCardanShaft_Ended(object? sender, EventArgs e)
    {
      if (sender is PickCardanShaft pickCardanShaft)
      {
        pickCardanShaft.Ended -= OnPickCardanShaft_Ended;
        _panel.IsExpanded = true;
      }
    }

    /// <summary>
    /// Shafts loaded from the group carry a modifier and are queued for removal from the context in
    /// ApplyCentralAxes. New shafts have none and are simply dropped.
    /// </summary>
    public void RemoveCentralAxis(PickCardanShaft pickCardanShaft)
    {
      pickCardanShaft.Dispose();
      CentralAxes.Remove(pickCardanShaft);
      if (pickCardanShaft.Modifier is not null)
      {
        _centralAxesToRemove.Add(pickCardanShaft.Modifier);
      }
    }

    #region internal

    /// <summary>
    /// Derives BaseDir and BaseCenter from the active directions and, for non-rotary joints, from
    /// the passive points. It writes through the properties so the base marker follows.
    /// </summary>
    private void UpdateBaseVector()
    {
      // A direction counts here only when its length is non-zero, whatever its defined flag says.
      bool b1Def = !MathUtil.IsZero(_axis1Dir.Length());
      bool b2Def = !MathUtil.IsZero(_axis2Dir.Length());
      bool b3Def = !MathUtil.IsZero(_axis3Dir.Length());



      if (_activeAxisType == JointType.Rotary)
      {
        if (b1Def && b2Def && b3Def)
        {
          var d1 = _axis1Dir;
          var d2 = _axis2Dir;
          var d3 = _axis3Dir;
          d1.Normalize();
          d2.Normalize();
          d3.Normalize();

          // Normal of the plane spanned by the first two directions. For d1=(1,0,0) and
          // d2=(0,1,0), the cross product d2×d1 is (0,0,-1).
          BaseDir = Vector3.Cross(d2, d1);

          Vector3 pc1 = default, pc2 = default, pc3 = default, pc4 = default, pc5 = default, pc6 = default;
          // Each pair of axis lines is intersected through its origins, and every call must
          // succeed before the center is updated. Otherwise BaseCenter keeps its old value.
          if (
            Vector3Extensions.IntersectTwoVectors(ref _axis1Base, ref d1, ref _axis2Base, ref d2, out pc1, out pc2) &&
            Vector3Extensions.IntersectTwoVectors(ref _axis1Base, ref d1, ref _axis3Base, ref d3, out pc3, out pc4) &&
            Vector3Extensions.IntersectTwoVectors(ref _axis2Base, ref d2, ref _axis3Base, ref d3, out pc5, out pc6)
            )
          {
            // Takes pc1 from pair 1-2, pc4 from pair 1-3 and pc5 from pair 2-3 and averages them.
            // (0,0,0), (3,0,0) and (0,3,0) give (1,1,0).
            BaseCenter = (pc1 + pc5 + pc4) / 3;
          }
        }
      }
      else
      {
        // dir stays zero unless the required directions exist, and then BaseDir is left unchanged.
        var dir = Vector3.Zero;
        // Prismatic axes share one direction, so only axis 1 is needed.
        if (_isPrismatic)
        {
          if (b1Def)
          {

            var d1 = _axis1Dir;
            d1.Normalize();
            dir = d1;

            // These writes re-enter UpdateBaseVector through the setters and stop once the stored
            // values equal d1.
            Axis2Dir = d1;
            Axis3Dir = d1;
          }
        }
        else
        {
          if (b1Def && b2Def && b3Def)
          {

            var d1 = _axis1Dir;
            var d2 = _axis2Dir;
            var d3 = _axis3Dir;
            d1.Normalize();
            d2.Normalize();
            d3.Normalize();

            // The sum of the unit directions gives the average tilt. Directions (1,0,1),
            // (-0.5,0.866,1) and (-0.5,-0.866,1), once normalized, sum to a vector along +z.
            dir = d1 + d2 + d3;
          }
        }

        if (!dir.IsZero)
        {
          if (_passive1LBaseDefined && _passive2LBaseDefined && _passive3LBaseDefined &&
            _passive1EBaseDefined && _passive2EBaseDefined && _passive3EBaseDefined)
          {
            // Sum of the vectors from each end point to its left point.
            var d = (_passive1LBase - _passive1EBase) +
              (_passive2LBase - _passive2EBase) +
              (_passive3LBase - _passive3EBase);

            // Flips dir so it has a non-negative dot product with that sum, making BaseDir point
            // from the end points toward the left points.
            if (Vector3.Dot(dir, d) < 0)
              dir = -dir;
          }

          dir.Normalize();
          BaseDir = dir;
        }

        // The center is the mean of the midpoints of the three left/right pairs. L1=(2,0,0) and
        // R1=(0,2,0) contribute (1,1,0).
        if (_passive1LBaseDefined && _passive2LBaseDefined && _passive3LBaseDefined &&
          _passive1RBaseDefined && _passive2RBaseDefined && _passive3RBaseDefined)
        {
          var p1 = (_passive1LBase + _passive1RBase) / 2;
          var p2 = (_passive2LBase + _passive2RBase) / 2;
          var p3 = (_passive3LBase + _passive3RBase) / 2;

          BaseCenter = (p1 + p2 + p3) / 3;
        }
      }
    }
    #endregion

    #region axis representation

    /// <summary>
    /// cos(120°) = -0.5, the expected dot product between unit active directions.
    /// </summary>
    static float cos120 = (float)Math.Cos(2 * Math.PI / 3);
    /// <summary>
    /// Static variable so it can be passed by ref to WithinEpsilon.
    /// </summary>
    static Vector3 zero = Vector3.Zero;

    /// <summary>
    /// Creates the marker on first use and places it at the base, with its tip one _markerScale
    /// along the normalized direction. A zero direction hides an existing marker instead.
    /// </summary>
    private void ActivateAxisMarker(ref AxisMarker? marker, Vector3 axisBase, Vector3 axisDir)
    {
      // Before Start nothing is drawn, and no marker is created.
      if (IsStarted)
      {
        // if there is no direction, deactivate the marker
        if (MathUtil.IsZero(axisDir.Length()))
        {
          // A marker that was never created stays null here.
          marker?.Activate(false, _nav.Engine);
          return;
        }

        if (marker is null)
        {
          marker = new AxisMarker();
        }

        marker.SetBase(axisBase, Context.CadRoboVisual);
        axisDir.Normalize();
        // axisDir is a by-value copy, so normalizing it does not change the caller's vector.
        marker.SetTip(axisBase + axisDir * _markerScale);
        marker.Activate(true, _nav.Engine);
      }
    }
    #endregion

    private float _markerScale;

    /// <summary>
    /// Null in definition mode until ApplyChanges creates the group and fetches its modifier.
    /// </summary>
    private Delta3AxisRobotModifier? _modifier;

    public Delta3AxisRobotModifier? Modifier
    {
      get
      {
        return _modifier;
      }
    }

    /// <summary>
    /// Explicit interface implementation returning the same modifier.
    /// </summary>
    IKinematicGroupModifier? IKinematiGroupEditMode.Modifier
    {
      get
      {
        return _modifier;
      }
    }

    /// <summary>
    /// Modifiers of loaded shafts removed through the panel; they are removed from the context in
    /// ApplyCentralAxes.
    /// </summary>
    private List<CardanShaftModifier> _centralAxesToRemove = new List<CardanShaftModifier>();
    /// <summary>
    /// Rebuilds the modifier's central axis list and the group's axis list from CentralAxes, then
    /// removes the queued shafts. Queued removals run even when there is no modifier.
    /// </summary>
    private void ApplyCentralAxes()
    {
      if (_modifier is not null)
      {
        // Both lists are cleared so that shafts removed in the panel are no longer attached to the
        // group.
        _modifier.CentralAxes.Clear();
        _modifier.Edited.ClearCentralAxes();
        if (CentralAxes.Count > 0)
        {
          foreach (var axis in CentralAxes)
          {
            // Captured before ApplyChanges, because applying a new shaft gives it a modifier.
            bool isCentralAxisCreated = axis.Modifier is null;
            axis.ApplyChanges();
            _modifier.CentralAxes.Add(axis.Modifier);
            _modifier.Edited.AddCentralAxis(axis.Modifier.Edited);
            if (isCentralAxisCreated)
            {
              // Only shafts created in this session are bound to this robot and parented to its
              // base joint.
              axis.Modifier.Owner = Modifier;
              axis.Modifier.ModActive.SetParent(Modifier.ModBase);
            }
          }
        }
      }
      foreach (var item in _centralAxesToRemove)
      {
        Context.RemoveKinematicGroup(item);
      }
    }

    /// <summary>
    /// Does nothing when the mode was canceled. Failures are logged, not rethrown.
    /// </summary>
    public void ApplyChanges()
    {
      if (!IsCanceled)
      {
        if (_modifier is not null)
        {
          // modifier mode
          try
          {
            // The existing group is updated in place, and its joint modifiers are then
            // re-synchronized with the new model data.
            _modifier.Edited.SetName(RobotNamePrefix);

            _modifier.Edited.SetJoints(ActiveAxisType,
              Axis1Base, Axis1Dir,
              Axis2Base, Axis2Dir,
              Axis3Base, Axis3Dir,
              Passive1LBase, Passive1RBase, Passive1EBase,
              Passive2LBase, Passive2RBase, Passive2EBase,
              Passive3LBase, Passive3RBase, Passive3EBase,
              CenterEffector);

            foreach (var jointModifier in _modifier.JointsEnum)
            {
              jointModifier.SyncWithModelData();
            }

            ApplyCentralAxes();
          }
          catch (Exception ex)
          {
            Logger.LogMessage(LogMessageType.Error, Localizable.StrEdit3AxisDeltaRobotFailed_ + ex.Message);
          }
        }
        else
        {
          // definition mode
          try
          {
            // A new group is built with the same joint values as the modify branch.
            var dgroup = new Delta3AxisRobot(RobotNamePrefix, ActiveAxisType);

            dgroup.SetJoints(ActiveAxisType,
              Axis1Base, Axis1Dir,
              Axis2Base, Axis2Dir,
              Axis3Base, Axis3Dir,
              Passive1LBase, Passive1RBase, Passive1EBase,
              Passive2LBase, Passive2RBase, Passive2EBase,
              Passive3LBase, Passive3RBase, Passive3EBase,
              CenterEffector);

            // Joint modifiers are created before the group modifier is requested; the modifier is
            // then used for the central axes.
            Context.CreateJointModifiersForKinematicGroup(dgroup);
            // If the returned modifier is not a Delta3AxisRobotModifier, _modifier becomes null
            // and ApplyCentralAxes only processes queued removals.
            _modifier = Context.GetOrCreateKinematicGroupModifier(dgroup) as Delta3AxisRobotModifier;
            ApplyCentralAxes();
          }
          catch (Exception ex)
          {
            Logger.LogMessage(LogMessageType.Error, Localizable.StrCreate3AxisDeltaRobotFailed_ + ex.Message);
          }
        }
      }
    }

  }
}
