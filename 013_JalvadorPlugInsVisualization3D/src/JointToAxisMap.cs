/*
 * Binds a model joint to a numbered axis and parameter name, with an offset and scale, and raises
 * change notifications for UI binding. The joint is identified by JointID, which persists through
 * ToXml/FromXml. MapJoint resolves it case-insensitively against a joint list. While TrackMovement
 * is on, the joint's MovementChanged events feed MovementStr. IsValid is recomputed whenever the
 * joint, axis or parameter name changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

using Jalvador.BaseLib;
using Jalvador.Lib3D.Model;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.Visualization3D {
  public class JointToAxisMap : NotifyPropertyChangedBase {
    /// <summary>
    /// Handlers are detached from the old joint before the swap. Assigning TrackMovement from the
    /// new joint's frozen state attaches MovementChanged through its setter, so the -=/+= pair here
    /// prevents a double subscription. NameChanged is attached only when tracking is on.
    /// </summary>
    public Joint Joint {
      get { return _joint; }
      private set {
        if (_joint != value) {
          if (_joint != null) {
            _joint.MovementChanged -= OnMovementChanged;
            _joint.NameChanged -= OnJointNameChanged;
          }
          _joint = value;
          if (_joint != null) {
            TrackMovement = !_joint.IsFrozen;
            if(_trackMovement) {
              _joint.MovementChanged -= OnMovementChanged;
              _joint.MovementChanged += OnMovementChanged;
              _joint.NameChanged += OnJointNameChanged;
            }
          }
          NotifyPropertyChanged(nameof(Joint));
          NotifyPropertyChanged(nameof(JointName));
          UpdateValidity();
        }
      }
    }
    public string JointID { get; private set; }
    public int Axis {
      get { return _axis; }
      set {
        if (_axis != value) {
          _axis = value;
          NotifyPropertyChanged(_keyAxis);
          UpdateParamAndAxis();
          UpdateValidity();
        }
      }
    }

    public string ParamName {
      get { return _paramName; }
      set {
        if (_paramName != value) {
          _paramName = value;
          NotifyPropertyChanged(_keyParamName);
          UpdateParamAndAxis();
          UpdateValidity();
        }
      }
    }

    public string ParamAndAxis { get; private set; }

    private void UpdateParamAndAxis() {
      // For example, the defaults with axis 2 give "AXIS_DPOS AXIS(2)".
      ParamAndAxis = string.Format("{0} AXIS({1})", _paramName, _axis);
      NotifyPropertyChanged(nameof(ParamAndAxis));
    }

    public double Offset {
      get { return _offset; }
      set {
        if (_offset != value) {
          _offset = value;
          NotifyPropertyChanged(_keyOffset);
        }
      }
    }

    public double Scale {
      get { return _scale; }
      set {
        if (_scale != value) {
          _scale = value;
          NotifyPropertyChanged(_keyScale);
        }
      }
    }

    /// <summary>
    /// joint must be non-null because its Name is read first. An empty axisParameter keeps
    /// DefaultParamName. The final two calls are needed because the Axis setter does nothing when
    /// axis equals the current value, as -1 does.
    /// </summary>
    public JointToAxisMap(Joint joint, int axis, string axisParameter) {
      JointID = joint.Name;
      Joint = joint;
      if (!string.IsNullOrEmpty(axisParameter)) {
        ParamName = axisParameter;
      }
      Axis = axis;
      UpdateParamAndAxis();
      UpdateValidity();
    }

    /// <summary>
    /// Leaves Axis at InvalidAxis and Joint null, so IsValid stays false until FromXml and MapJoint
    /// fill it in.
    /// </summary>
    public JointToAxisMap() { }

    public JointToAxisMap Clone() => (JointToAxisMap)MemberwiseCloneNoEvents();

    public XElement ToXml() => new XElement(_keyJointToAxisMap,
      new XAttribute(_keyAxis, Axis),
      new XAttribute(_keyParamName, ParamName),
      new XAttribute(_keyOffset, Offset),
      new XAttribute(_keyScale, Scale),
      new XAttribute(_keyJointID, JointID)
      );

    /// <summary>
    /// Only the stored JointID is restored here. The Joint itself stays unresolved until MapJoint
    /// is called.
    /// </summary>
    public void FromXml(XElement xeElement) {
      Axis = xeElement.GetAttributeValueOrDefault<int>(_keyAxis);
      ParamName = xeElement.GetAttributeValueOrDefault<string>(_keyParamName, DefaultParamName);
      Offset = xeElement.GetAttributeValueOrDefault<double>(_keyOffset);
      Scale = xeElement.GetAttributeValueOrDefault<double>(_keyScale, 1.0);
      JointID = xeElement.GetAttributeValueOrDefault<string>(_keyJointID, string.Empty);
    }

    /// <summary>
    /// First drops a joint that has no parent or is disposed. If no joint remains, it takes the
    /// first joint whose name matches JointID ignoring case. A joint found either way must also be
    /// in the given list. If it is, JointID is refreshed from its current name, so renames are
    /// picked up; if not, it is cleared. The result tells whether a joint is now mapped.
    /// </summary>
    public bool MapJoint(IEnumerable<Joint> joints) {
      if (Joint != null) {
        if (Joint.Parent == null || Joint.IsDisposed) {
          Joint = null;
        }
      }
      if (Joint == null) {
        Joint j = null;
        if (joints != null && !string.IsNullOrEmpty(JointID)) {
          j = joints.FirstOrDefault(x => (x != null && string.Compare(x.Name, JointID, true) == 0));
        }
        Joint = j;
      }
      if (Joint != null) {
        if (joints.Contains(Joint)) {
          JointID = Joint.Name;
        }
        else {
          Joint = null;
        }
      }
      return Joint != null;
    }

    /// <summary>
    /// Offset and scale are reset. Joint is assigned last, so its validity check sees the final
    /// axis and parameter name.
    /// </summary>
    internal void FromJoint(Joint j, int axis, string axisParam) {
      Axis = axis;
      ParamName = axisParam;
      Offset = 0.0;
      Scale = 1.0;
      JointID = j.Name;
      Joint = j;
    }

    Joint _joint;
    /// <summary>
    /// A negative axis fails the IsValid check.
    /// </summary>
    int _axis = InvalidAxis;
    string _paramName = DefaultParamName;
    public const int InvalidAxis = -1;
    public const string DefaultParamName = "AXIS_DPOS";
    /// <summary>
    /// NaN compares unequal to every value, so the first reported movement always updates
    /// MovementStr.
    /// </summary>
    float _movement = float.NaN;
    double _offset;
    double _scale = 1.0;
    public const string _keyJointToAxisMap = "JointToAxisMap";
    private const string _keyAxis = "Axis";
    private const string _keyParamName = "ParamName";
    private const string _keyScale = "Scale";
    private const string _keyOffset = "Offset";
    private const string _keyJointID = "JointID";

    public static bool HasJointID(XElement xeElement)
      => !string.IsNullOrEmpty(xeElement.GetAttributeValueOrDefault<string>(_keyJointID, string.Empty));

    private void OnMovementChanged(Joint sender, float movement) {
      if (_trackMovement && _movement != movement) {
        _movement = movement;
        MovementStr = movement.ToString();
      }
    }

    private void OnJointNameChanged(object sender, EventArgs e) {
      if (sender is Joint) {
        NotifyPropertyChanged(nameof(JointName));
      }
    }

    /// <summary>
    /// Also sets the joint's IsFrozen to the opposite of tracking. Turning tracking off therefore
    /// freezes the joint.
    /// </summary>
    public bool TrackMovement {
      get { return _trackMovement; }
      set {
        if (_trackMovement != value) {
          if (_joint != null) {
            if (value) {
              _joint.MovementChanged -= OnMovementChanged;
              _joint.MovementChanged += OnMovementChanged;
            } else {
              _joint.MovementChanged -= OnMovementChanged;
            }
          }
          _trackMovement = value;
          NotifyPropertyChanged(nameof(TrackMovement));
          if (_joint != null) { _joint.IsFrozen = !TrackMovement; }
        }
      }
    }
    /// <summary>
    /// On first read, _movement is forced to MaxValue so the joint's current Movement counts as a
    /// change and is formatted. If tracking is off, OnMovementChanged ignores it and the result
    /// stays null.
    /// </summary>
    public string MovementStr {
      get {
        if (_movementStr == null && _joint != null) {
          _movement = float.MaxValue;
          OnMovementChanged(_joint, _joint.Movement);
        }
        return _movementStr;
      }
      set {
        if (_movementStr != value) {
          _movementStr = value;
          NotifyPropertyChanged(nameof(MovementStr));
        }
      }
    }

    public string JointName => Joint?.Name;

    bool _trackMovement;
    string _movementStr;
    bool _isValid;
    public bool IsValid {
      get => _isValid;
      private set {
        if(_isValid != value) {
          _isValid = value;
          NotifyPropertyChanged(nameof(IsValid));
        }
      }
    }
    private void UpdateValidity() {
      // Requires a non-negative axis, a mapped joint, and a parameter name that is not blank.
      IsValid = _axis >= 0 && _joint != null && !string.IsNullOrWhiteSpace(_paramName);
    }
  }
}
