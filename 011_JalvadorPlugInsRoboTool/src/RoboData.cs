/*
 * Keeps a runtime copy of a controller's robot data in fixed-size arrays: targets, tools, object
 * frames, robot frames, collision objects and robot definitions. The arrays are sized from the
 * controller's static configuration when a RoboData is constructed, and every slot is filled with
 * a placeholder object, so later loads overwrite objects in place instead of replacing them.
 * InitFromControllerData copies records from a RoboDataProvider.combined_data into those slots by
 * address, choosing what to load through Options flags; Diff, Match, HasData and Clear take the
 * same flag sets. The point-like classes share PointWithOrientation, whose setters raise change
 * notifications only on real changes, and Set and ToCommData move values in and out of the
 * communication records. RuntimeRobotDef and its RuntimeAxisInfo objects check axis numbering and
 * jog input assignments across axes and robots, and DynamicData_t pushes active tool and frame
 * changes to the controller unless a lock is held.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Jalvador.BaseLib;
using Jalvador.CommunicationsLibrary;
using static Jalvador.CommunicationsLibrary.GTA;
using static Jalvador.CommunicationsLibrary.robo_data;
using static Jalvador.PlugIns.RoboTool.RoboDataProvider;
using Jalvador.PlugIns.RoboTool.Properties;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.XSD;
using Localizable = Jalvador.PlugIns.RoboTool.Properties.Localizable;

#region Doc comments

/// <summary>
/// A set of classes and interfaces used internally in the RoboTool add-in for working with the data defined for points, robots, tools, frames and collision objects in a controller running GDB and kinematic.exe or a 
/// compatible robotics runtime.
/// </summary>

#endregion

namespace Jalvador.PlugIns.RoboTool
{
   #region RoboData class

   /// <summary>
   /// A runtime context for the data defined for robot points, tools, frames and collision objects in a controller running GDB and kinematic.exe or a compatible robotics runtime.
   /// </summary>
   public partial class RoboData : NotifyPropertyChangedBase, IIOInUseEnumerable
   {
      #region Constants

      /// <summary>
      /// Use for the epsilon floating point comparision.
      /// </summary>
      public const double epsilon = 0.0001;

      #endregion // Constants

      #region Inner classes, structs and enums

      public enum CoordSpace
      {
         World,
         Base,
         Tool,
         /// <summary>
         /// The robot's joint positions rather than a Cartesian point.
         /// </summary>
         Joint
      }

      /// <summary>
      /// Each basic member is a separate bit, so values combine with | and are tested with HasFlag;
      /// ToolsFramesAndCollisionObjects equals 15 and All equals 63, covering every kind of data
      /// that InitFromControllerData, Diff, HasData and Clear can select.
      /// </summary>
      [Flags]
      public enum Options
      {
         None = 0,
         Tools = 1,
         ObjectFrames = 2,
         RobotFrames = 4,
         CollisionObjects = 8,
         ToolsFramesAndCollisionObjects = Tools | ObjectFrames | RobotFrames | CollisionObjects,
         GTAs = 16,
         RobotDefs = 32,
         All = Tools | ObjectFrames | RobotFrames | CollisionObjects | GTAs | RobotDefs
      }

      /// <summary>
      /// Unkwnown is the zero value, so it is what a fresh field holds until
      /// RobotStaticData.GetAxisType assigns another type.
      /// </summary>
      public enum AxisType
      {
         Unkwnown,
         Rotary,
         Linear
      }

      /// <summary>
      /// An object whose values can be copied from another object of the same type.
      /// </summary>
      public interface ISettable<T>
      {
         /// <summary>
         /// Implementations copy all values of another instance into this one; CopySettable relies
         /// on it to refresh pre-created array elements in place.
         /// </summary>
         void Set(T other);
      }

      /// <summary>
      /// Base class for robot points, tools, frames and collision objects used at run-time.
      /// </summary>
      public class PointWithOrientation : NotifyPropertyChangedBase, IEquatable<PointWithOrientation>, ISettable<PointWithOrientation>
      {
         #region Member variables

         /// <summary>
         /// Fixed at construction; neither Set nor Clear touches it, so an object keeps the array
         /// slot number it was created for.
         /// </summary>
         private readonly int _index;
         private string _name;
         private double _x, _y, _z;
         private double _u, _v, _w;
         /// <summary>
         /// False marks an unused slot: the full-value constructor sets it true, while the
         /// index-only constructor and Clear set it false.
         /// </summary>
         private bool _isValid;

         #endregion // Member variables

         #region Constructors

         ///<summary>
         /// Constructs a runtime <see cref="PointWithOrientation"/> object.
         ///</summary>
         /// <param name="index">The 1-based index of the point, frame or tool this object represents.</param>
         /// <param name="x">The X position.</param>
         /// <param name="y">The Y position.</param>
         /// <param name="z">The Z position.</param>
         /// <param name="u">The U orienation.</param>
         /// <param name="v">The V orienation.</param>
         /// <param name="w">The W orienation.</param>
         /// <param name="name">Optional name.</param>
         public PointWithOrientation(int index, double x, double y, double z, double u, double v, double w, string name = null)
         {
            // Fields are assigned directly rather than through the properties, so construction
            // raises no PropertyChanged events, and every object built through this constructor
            // starts valid.
            _index = index;
            _x = x;
            _y = y;
            _z = z;
            _u = u;
            _v = v;
            _w = w;
            _name = name;
            _isValid = true;
         }

         ///<summary>
         /// Constructs an empty <see cref="PointWithOrientation"/> object.
         ///</summary>
         /// <param name="index">The 1-based index of the point, frame or tool this object represents.</param>
         public PointWithOrientation(int index) :
            this(index, 0, 0, 0, 0, 0, 0, null)
         {
            // Replaces the true set by the chained constructor, so an index-only object starts as
            // an empty, invalid slot.
            _isValid = false;
         }

         /// <summary>
         /// Constructs a <see cref="PointWithOrientation"/> object by copying another.
         /// </summary>
         /// <param name="src">The source <see cref="PointWithOrientation"/> object.</param>
         public PointWithOrientation(PointWithOrientation src)
         {
            // Only the index is taken from the source's field here; Set copies everything else
            // through the property setters, including the source's validity flag.
            _index = src._index;
            Set(src);
         }

         /// <summary>
         /// Costructs a <see cref="PointWithOrientation"/> object from a data object,.
         /// </summary>
         /// <param name="data">The <see cref="named_orientation_t"/> object from which the initial values for the new runtime <see cref="PointWithOrientation"/> object will be obtained.</param>
         public PointWithOrientation(named_orientation_t data)
         {
            // The record's address becomes the fixed index, and Set then marks the new object
            // valid.
            _index = data.address;
            Set(data);
         }

         #endregion // Constructors

         #region Public properties

         /// <summary>
         /// Gets or sets a value by index.
         /// </summary>
         /// <param name="i">The 0-based index.</param>
         /// <returns>The property value.</returns>
         public double this[int i]
         {
            get
            {
               // Positions 0 to 5 map onto X, Y, Z, U, V and W; for example this[3] reads U, and
               // any position outside 0..5 throws ArgumentOutOfRangeException.
               switch (i)
               {
                  case 0:
                     return _x;
                  case 1:
                     return _y;
                  case 2:
                     return _z;
                  case 3:
                     return _u;
                  case 4:
                     return _v;
                  case 5:
                     return _w;
                  default:
                     throw new ArgumentOutOfRangeException(nameof(i));
               }
            }
            set
            {
               // Writes go through the named properties, so a change raises the same notification
               // as a direct assignment and writing the current value raises none.
               switch (i)
               {
                  case 0:
                     X = value;
                     break;
                  case 1:
                     Y = value;
                     break;
                  case 2:
                     Z = value;
                     break;
                  case 3:
                     U = value;
                     break;
                  case 4:
                     V = value;
                     break;
                  case 5:
                     W = value;
                     break;
                  default:
                     throw new ArgumentOutOfRangeException(nameof(i));
               }
            }
         }

         /// <summary>
         /// The nominal access index of the point, frame or tool this object represents.
         /// </summary>
         public int Index
         {
            get { return _index; }
         }

         /// <summary>
         /// The optional name assigned to this point, frame or tool.
         /// </summary>
         public string Name
         {
            get { return _name; }
            set
            {
               // Only a real change notifies, and NameWithIndex is announced as well because its
               // text is built from the name.
               if (_name != value)
               {
                  _name = value;
                  NotifyPropertyChanged(); // "Name"
                  NotifyPropertyChanged("NameWithIndex");
               }
            }
         }

         /// <summary>
         /// A string representing the name and index.
         /// </summary>
         public string NameWithIndex
         {
            get
            {
               // Index 0 shows the localized none text whatever the name is; otherwise a name
               // "Gripper" at index 3 gives "Gripper (3)", and a null or empty name gives just
               // "3".
               if (_index != 0)
               {
                  return string.IsNullOrEmpty(_name)
                     ? string.Format("{0}", _index)
                     : string.Format("{0} ({1})", _name, _index);
               }
               return Localizable.StrNone_0_;
            }
         }

         /// <summary>
         /// The X or Range Of Motion1 coordinate.
         /// </summary>
         public double X
         {
            get { return _x; }
            set
            {
               // Exact floating-point comparison, so any difference, however small, counts as a
               // change and raises a notification.
               if (_x != value)
               {
                  _x = value;
                  NotifyPropertyChanged(); // "X"
               }
            }
         }

         /// <summary>
         /// The Y or second Range Of Motion coordinate.
         /// </summary>
         public double Y
         {
            get { return _y; }
            set
            {
               if (_y != value)
               {
                  _y = value;
                  NotifyPropertyChanged(); // "Y"
               }
            }
         }

         /// <summary>
         /// The Z or third Range Of Motion coordinate.
         /// </summary>
         public double Z
         {
            get { return _z; }
            set
            {
               if (_z != value)
               {
                  _z = value;
                  NotifyPropertyChanged(); // "Z"
               }
            }
         }

         /// <summary>
         /// The U or first orientation coordinate.
         /// </summary>
         public double U
         {
            get { return _u; }
            set
            {
               if (_u != value)
               {
                  _u = value;
                  NotifyPropertyChanged(); // "U"
               }
            }
         }

         /// <summary>
         /// The V or second orientation coordinate.
         /// </summary>
         public double V
         {
            get { return _v; }
            set
            {
               if (_v != value)
               {
                  _v = value;
                  NotifyPropertyChanged(); // "V"
               }
            }
         }

         /// <summary>
         /// The W or third orientation coordinate.
         /// </summary>
         public double W
         {
            get { return _w; }
            set
            {
               if (_w != value)
               {
                  _w = value;
                  NotifyPropertyChanged(); // "W"
               }
            }
         }

         /// <summary>
         /// A boolean value indicating whether the values in this <see cref="PointWithOrientation"/> are valid.
         /// </summary>
         public bool IsValid
         {
            get { return _isValid; }
            set
            {
               // A notification is raised only when the flag actually flips.
               if (_isValid != value)
               {
                  _isValid = value;
                  NotifyPropertyChanged();
               }
            }
         }

         #endregion // Public properties
         #region Public virtual methods

         /// <summary>
         /// Clears this <see cref="PointWithOrientation"/> object.
         /// </summary>
         public virtual void Clear()
         {
            // Each reset goes through a property setter so bound views see it; the index is kept
            // and the object ends up invalid whatever its previous state.
            X = Y = Z = U = V = W = 0.0;
            Name = null;
            IsValid = false;
         }

         #endregion // Public virtual methods
         #region Public methods

         /// <summary>
         /// Copies values from another run-time <see cref="PointWithOrientation"/> object.
         /// </summary>
         /// <param name="src">The source run-tiem <see cref="PointWithOrientation"/> object.</param>
         public void Set(PointWithOrientation src)
         {
            // Reads the source's fields and writes through this object's setters, so only values
            // that differ raise notifications; the index is not copied because it identifies this
            // object's own slot.
            X = src._x;
            Y = src._y;
            Z = src._z;
            U = src._u;
            V = src._v;
            W = src._w;
            Name = src._name;
            IsValid = src.IsValid;
         }

         /// <summary>
         /// Copies values from a <see cref="named_orientation_t"/> object.
         /// </summary>
         /// <param name="src">The source <see cref="named_orientation_t"/> object.</param>
         public void Set(named_orientation_t src)
         {
            // Validity is not taken from the record: any record copied in makes the object valid.
            X = src.X;
            Y = src.Y;
            Z = src.Z;
            U = src.U;
            V = src.V;
            W = src.W;
            Name = src.name;

            IsValid = true; // Must be after assigning the coordinates
         }

         /// <summary>
         /// Copies the values in this <see cref="PointWithOrientation"/> object into a <see cref="named_orientation_t"/> object.
         /// </summary>
         /// <param name="data">The destination <see cref="named_orientation_t"/> object.</param>
         public void ToCommData(named_orientation_t data)
         {
            // The record's address is overwritten with this object's index and no validity is
            // written; RobotTarget adds that separately as the active flag.
            data.X = _x;
            data.Y = _y;
            data.Z = _z;
            data.U = _u;
            data.V = _v;
            data.W = _w;
            data.address = _index;
            data.name = _name;
         }

         #endregion // Public methods
         #region IEquatable<PointWithOrientation> interface

         /// <summary>
         /// Tests whether another <see cref="PointWithOrientation"/> object is value-wise equal to this one.
         /// </summary>
         /// <param name="other">The other object to compare.</param>
         /// <returns>True if equal, otherwise false.</returns>
         public bool Equals(PointWithOrientation other)
         {
            if (other == null)
            {
               return false;
            }
            if (ReferenceEquals(this, other))
            {
               return true;
            }
            // Names match when both are null, empty or whitespace, or when they are equal
            // ordinally; then all six coordinates must be exactly equal and both objects must
            // agree on validity. Indexes are not compared, so a nameless valid point at
            // (1,0,0,0,0,0) in slot 2 equals a nameless valid point with the same values in slot
            // 7.
            if (string.IsNullOrWhiteSpace(_name) && string.IsNullOrWhiteSpace(other.Name) ||
               string.Equals(_name, other._name))
            {
               if (_x == other._x &&
                  _y == other._y &&
                  _z == other._z &&
                  _u == other._u &&
                  _v == other._v &&
                  _w == other._w &&
                  _isValid == other._isValid)
               {
                  return true;
               }
            }
            return false;
         }

         #endregion // IEquatable<PointWithOrientation> interface
      }

      /// <summary>
      /// A point, tool or frame that has no optional values.
      /// </summary>
      public class ToolOrFrame : PointWithOrientation, IEquatable<ToolOrFrame>
      {
         /// <summary>
         /// Only index 0 starts valid; every other index starts as an invalid slot, which matches
         /// HasData and Diff skipping element 0 for tools and frames.
         /// </summary>
         public ToolOrFrame(int index) : base(index, 0, 0, 0, 0, 0, 0)
         {
            IsValid = (0 == index);
         }

         public ToolOrFrame(int index, double x, double y, double z, double u, double v, double w, string name = null)
            : base(index, x, y, z, u, v, w, name)
         { }

         public ToolOrFrame(ToolOrFrame src) : base(src) { }

         public ToolOrFrame(named_orientation_t data) : base(data) { }

         #region Covariant implementation of Clone

         /// <summary>
         /// MemberwiseClone copies every field of the actual runtime type, so cloning a ToolOffset
         /// or ObjectFrame through this method still yields that type with its extra fields, and
         /// the result is cast back to ToolOrFrame.
         /// </summary>
         public ToolOrFrame Clone()
         {
            return (ToolOrFrame)MemberwiseClone();
         }

         #endregion // Covariant implementation of Clone

         #region IEquatable<ToolOrFrame> interface

         /// <summary>
         /// Implementation of IEquatable to avoid extra comparison of the Name property.
         /// </summary>
         /// <param name="other">The other object to compare.</param>
         /// <returns>True if equal, otherwise false.</returns>
         public bool Equals(ToolOrFrame other)
         {
            return base.Equals(other);
         }

         #endregion // IEquatable<ToolOrFrame> interface
      }

      /// <summary>
      /// A tool run-time object with optional values.
      /// </summary>
      public class ToolOffset : ToolOrFrame, IEquatable<ToolOffset>, ISettable<ToolOffset>
      {
         #region Member variables

         /// <summary>
         /// Collision centre and half sizes of the tool; they are exchanged with the controller in
         /// a second named_orientation_t record whose X, Y, Z and U, V, W slots carry them.
         /// </summary>
         private double _cx, _cy, _cz;
         private double _dx, _dy, _dz;

         #endregion // Member variables

         /// <summary>
         /// The center X coordinate of the collision.
         /// </summary>
         public double CX
         {
            get { return _cx; }
            set
            {
               // Same change-only notification pattern as the coordinate properties of the base
               // class, repeated for each collision value below.
               if (_cx != value)
               {
                  _cx = value;
                  NotifyPropertyChanged(); // "CX"
               }
            }
         }

         /// <summary>
         /// The center Y coordinate of the collision.
         /// </summary>
         public double CY
         {
            get { return _cy; }
            set
            {
               if (_cy != value)
               {
                  _cy = value;
                  NotifyPropertyChanged(); // "CY"
               }
            }
         }

         /// <summary>
         /// The center Z coordinate of the collision.
         /// </summary>
         public double CZ
         {
            get { return _cz; }
            set
            {
               if (_cz != value)
               {
                  _cz = value;
                  NotifyPropertyChanged(); // "CZ"
               }
            }
         }

         /// <summary>
         /// The half X size of the collision.
         /// </summary>
         public double DX
         {
            get { return _dx; }
            set
            {
               if (_dx != value)
               {
                  _dx = value;
                  NotifyPropertyChanged(); // "DX"
               }
            }
         }

         /// <summary>
         /// The half Y size of the collision.
         /// </summary>
         public double DY
         {
            get { return _dy; }
            set
            {
               if (_dy != value)
               {
                  _dy = value;
                  NotifyPropertyChanged(); // "DY"
               }
            }
         }

         /// <summary>
         /// The half Z size of the collision.
         /// </summary>
         public double DZ
         {
            get { return _dz; }
            set
            {
               if (_dz != value)
               {
                  _dz = value;
                  NotifyPropertyChanged(); // "DZ"
               }
            }
         }

         #region Constructors

         /// <summary>
         /// Goes through ToolOrFrame(int), so only tool 0 starts valid, and all six collision
         /// values stay zero.
         /// </summary>
         public ToolOffset(int index) : base(index)
         { }

         public ToolOffset(int index, double x, double y, double z, double u, double v, double w,
            double cx, double cy, double cz, double dx, double dy, double dz, string name = null)
            : base(index, x, y, z, u, v, w, name)
         {
            // Fields are assigned directly, so constructing with collision values raises no
            // notifications.
            _cx = cx;
            _cy = cy;
            _cz = cz;
            _dx = dx;
            _dy = dy;
            _dz = dz;
         }

         public ToolOffset(ToolOffset src) : base(src)
         {
            // Collision values are copied field by field after the base copy, again without
            // notifications.
            _cx = src._cx;
            _cy = src._cy;
            _cz = src._cz;
            _dx = src._dx;
            _dy = src._dy;
            _dz = src._dz;
         }

         #endregion // Constructors

         #region Overridden base class methods

         public override void Clear()
         {
            // The base reset runs first, then the collision values, so a cleared tool has zero
            // offset, no name, a zero collision box and is invalid.
            base.Clear();
            CX = CY = CZ = DX = DY = DZ = 0.0;
         }

         #endregion // Overridden base class methods

         #region Public methods

         /// <summary>
         /// Copies values from another run-time <see cref="ToolOffset"/> object.
         /// </summary>
         /// <param name="src">The source run-tiem <see cref="ToolOffset"/> object.</param>
         public void Set(ToolOffset src)
         {
            // Copies the base values, validity included, then the six collision values, each
            // through its setter so only changed values notify.
            base.Set(src);
            CX = src._cx;
            CY = src._cy;
            CZ = src._cz;
            DX = src._dx;
            DY = src._dy;
            DZ = src._dz;
         }

         /// <summary>
         /// Copies values from a <see cref="named_orientation_t"/> object.
         /// </summary>
         /// <param name="src">The source <see cref="named_orientation_t"/> object.</param>
         public void SetCollisionInfo(named_orientation_t src)
         {
            // X, Y and Z become the centre and U, V and W the half sizes; validity and the tool
            // offset itself are left alone, so the offset must come from a separate Set on the
            // tool record.
            CX = src.X;
            CY = src.Y;
            CZ = src.Z;
            DX = src.U;
            DY = src.V;
            DZ = src.W;
            // An empty collision name keeps the name taken from the tool record; a non-empty,
            // different one replaces it.
            if (!string.IsNullOrEmpty(src.name) && src.name != Name)
            {
               Name = src.name;
            }
         }

         /// <summary>
         /// Copies the values in this <see cref="ToolOffset"/> object into a <see cref="named_orientation_t"/> object.
         /// </summary>
         /// <param name="data">The destination <see cref="named_orientation_t"/> object.</param>
         public void CollisionInfoToCommData(named_orientation_t data)
         {
            // Mirrors SetCollisionInfo: centre into X, Y, Z and half sizes into U, V, W, together
            // with this tool's index and name.
            data.X = _cx;
            data.Y = _cy;
            data.Z = _cz;
            data.U = _dx;
            data.V = _dy;
            data.W = _dz;
            data.address = Index;
            data.name = Name;
         }

         #endregion // Public methods

         #region IEquatable<ToolOffset> interface

         /// <summary>
         /// Tests whether another <see cref="ToolOffset"/> object is value-wise equal to this one.
         /// </summary>
         /// <param name="other">The other object to compare.</param>
         /// <returns>True if equal, otherwise false.</returns>
         public bool Equals(ToolOffset other)
         {
            // A null argument is rejected inside the base comparison before any collision field is
            // read; otherwise name, pose and validity must match and all six collision values must
            // be exactly equal.
            return base.Equals(other) &&
                   _cx == other._cx && _cy == other._cy && _cz == other._cz &&
                   _dx == other._dx && _dy == other._dy && _dz == other._dz;
         }

         #endregion // IEquatable<ToolOffset> interface
      }

      /// <summary>
      /// An object frame run-time object with optional values.
      /// </summary>
      public class ObjectFrame : ToolOrFrame, IEquatable<ObjectFrame>, ISettable<ObjectFrame>
      {
         #region Member variables

         /// <summary>
         /// Only object frames carry this flag, and it changes how Equals compares two frames.
         /// </summary>
         private bool _isAttached;

         #endregion // Member variables
         #region Public properties

         /// <summary>
         /// A boolean value indicating that the frame is attahed to a robot frame.
         /// If true, the frame should translate and rotate with the robot frame, otherwise the frame stands still while the robot moves around it.
         /// </summary>
         public bool IsAttached
         {
            get { return _isAttached; }
            set
            {
               if (_isAttached != value)
               {
                  _isAttached = value;
                  NotifyPropertyChanged();
               }
            }
         }

         #endregion // Public properties

         #region Constructors

         /// <summary>
         /// Like tools, only object frame 0 starts valid.
         /// </summary>
         public ObjectFrame(int index) : base(index) { }

         public ObjectFrame(int index, double x, double y, double z, double u, double v, double w, string name = null)
            : base(index, x, y, z, u, v, w, name)
         { }

         public ObjectFrame(ObjectFrame src) : base(src)
         {
            // Copied directly, so the copy raises no notification for the attachment state.
            _isAttached = src._isAttached;
         }

         #endregion // Constructors

         #region Overridden base class methods

         public override void Clear()
         {
            base.Clear();
            // Detaches the frame after the base reset, so a cleared slot compares as a detached,
            // invalid frame.
            IsAttached = false;
         }

         #endregion // Overridden base class methods

         #region Public methods

         /// <summary>
         /// Copies values from another run-time <see cref="ObjectFrame"/> object.
         /// </summary>
         /// <param name="src">The source run-tiem <see cref="ObjectFrame"/> object.</param>
         public void Set(ObjectFrame src)
         {
            // The base copy brings name, pose and validity; the attachment follows through its
            // setter.
            base.Set(src);
            IsAttached = src._isAttached;
         }

         #endregion // Public methods

         #region IEquatable<ObjectFrame> interface

         /// <summary>
         /// Tests whether another <see cref="ObjectFrame"/> object is value-wise equal to this one.
         /// </summary>
         /// <param name="other">The other object to compare.</param>
         /// <returns>True if equal, otherwise false.</returns>
         public bool Equals(ObjectFrame other)
         {
            if (other == null)
            {
               return false;
            }
            if (ReferenceEquals(this, other))
            {
               return true;
            }
            // Frames that differ in attachment are never equal; an attached and a detached frame
            // with identical coordinates compare unequal.
            if (_isAttached != other._isAttached)
            {
               return false;
            }
            if (_isAttached)
            {
               // If attached, ignore also the point's value
               // but not the name because "-" is also a legal value
               return String.Equals(Name, other.Name) &&
                  (IsValid == other.IsValid);
            }
            // Detached frames fall back to the full base comparison of name, six coordinates and
            // validity.
            return base.Equals(other);
         }

         #endregion // IEquatable<ObjectFrame> interface
      }

      /// <summary>
      /// A robot frame run-time object with optional values.
      /// </summary>
      public class RobotFrame : ToolOrFrame, IEquatable<RobotFrame>, ISettable<RobotFrame>
      {
         /// <summary>
         /// Only robot frame 0 starts valid, as with the other ToolOrFrame types.
         /// </summary>
         public RobotFrame(int index) : base(index) { }

         public RobotFrame(int index, double x, double y, double z, double u, double v, double w, string name = null)
            : base(index, x, y, z, u, v, w, name)
         { }

         public RobotFrame(RobotFrame src) : base(src) { }

         /// <summary>
         /// Copies values from another run-time <see cref="RobotFrame"/> object.
         /// </summary>
         /// <param name="src">The source run-tiem <see cref="RobotFrame"/> object.</param>
         public void Set(RobotFrame src)
         {
            // Needed to satisfy ISettable<RobotFrame>; it adds nothing to the base copy.
            base.Set(src);
         }

         #region IEquatable<RobotFrame> interface

         /// <summary>
         /// Tests whether another <see cref="RobotFrame"/> object is value-wise equal to this one.
         /// </summary>
         /// <param name="other">The other object to compare.</param>
         /// <returns>True if equal, otherwise false.</returns>
         public bool Equals(RobotFrame other)
         {
            return base.Equals(other);
         }

         #endregion // IEquatable<RobotFrame> interface
      }

      /// <summary>
      /// Position and orientation plus three half sizes. Unlike tools and frames, every index,
      /// including 0, starts invalid, because the index-only constructor chains straight to the
      /// PointWithOrientation one.
      /// </summary>
      public class CollisionObject : PointWithOrientation, IEquatable<CollisionObject>, ISettable<CollisionObject>
      {
         #region Member variables

         private double _dx, _dy, _dz;

         #endregion // Member variables

         #region Public properties

         /// <summary>
         /// The half X size of the collision object.
         /// </summary>
         public double DX
         {
            get { return _dx; }
            set
            {
               if (_dx != value)
               {
                  _dx = value;
                  NotifyPropertyChanged(); // "DX"
               }
            }
         }

         /// <summary>
         /// The half Y size of the collision object.
         /// </summary>
         public double DY
         {
            get { return _dy; }
            set
            {
               if (_dy != value)
               {
                  _dy = value;
                  NotifyPropertyChanged(); // "DY"
               }
            }
         }

         /// <summary>
         /// The half Z size of the collision object.
         /// </summary>
         public double DZ
         {
            get { return _dz; }
            set
            {
               if (_dz != value)
               {
                  _dz = value;
                  NotifyPropertyChanged(); // "DZ"
               }
            }
         }

         #endregion // Public properties

         #region Constructors

         public CollisionObject(int index) : base(index) { }

         public CollisionObject(int index, double x, double y, double z, double u, double v, double w,
            double dx, double dy, double dz, string name = null)
            : base(index, x, y, z, u, v, w, name)
         {
            _dx = dx;
            _dy = dy;
            _dz = dz;
         }

         public CollisionObject (CollisionObject src) : base(src)
         {
            _dx = src._dx;
            _dy = src._dy;
            _dz = src._dz;
         }

         /// <summary>
         /// The record's pose, name and address go through the base record constructor, which marks
         /// the object valid; the sizes are then stored directly.
         /// </summary>
         public CollisionObject(named_orientation_and_size_t data) : base(data)
         {
            _dx = data.DX;
            _dy = data.DY;
            _dz = data.DZ;
         }

         #endregion // Constructors

         #region Overridden base class methods
         
         public override void Clear()
         {
            // Base reset first, then the sizes, so a cleared slot is a zero-sized, invalid object.
            base.Clear();
            DX = DY = DZ = 0.0;
         }

         #endregion // Overridden base class methods

         #region Public methods

         /// <summary>
         /// Copies values from another run-time <see cref="CollisionObject"/> object.
         /// </summary>
         /// <param name="src">The source run-tiem <see cref="CollisionObject"/> object.</param>
         public void Set(CollisionObject src)
         {
            base.Set(src);
            DX = src._dx;
            DY = src._dy;
            DZ = src._dz;
         }

         /// <summary>
         /// Copies values from a <see cref="named_orientation_and_size_t"/> object.
         /// </summary>
         /// <param name="src">The source run-time <see cref="named_orientation_and_size_t"/> object.</param>
         public void Set(named_orientation_and_size_t src)
         {
            // The base overload makes the object valid; the sizes then follow through their
            // setters.
            base.Set(src);
            DX = src.DX;
            DY = src.DY;
            DZ = src.DZ;
         }

         /// <summary>
         /// Copies the values in this <see cref="CollisionObject"/> object into a <see cref="named_orientation_and_size_t"/> object.
         /// </summary>
         /// <param name="data">The destination <see cref="named_orientation_and_size_t"/> object.</param>
         public void ToCommData(named_orientation_and_size_t data)
         {
            // The base writes pose, address and name into the record; the sizes are added after.
            base.ToCommData(data);
            data.DX = _dx;
            data.DY = _dy;
            data.DZ = _dz;
         }

         #endregion // Public methods

         #region IEquatable<CollisionObject> interface

         /// <summary>
         /// Tests whether another <see cref="CollisionObject"/> object is value-wise equal to this one.
         /// </summary>
         /// <param name="other">The other object to compare.</param>
         /// <returns>True if equal, otherwise false.</returns>
         public bool Equals(CollisionObject other)
         {
            if (other == null)
            {
               return false;
            }
            if (ReferenceEquals(this, other))
            {
               return true;
            }
            // Any size difference decides the result before the base compares name, pose and
            // validity.
            if (_dx != other._dx || _dy != other._dy || _dz != other._dz)
            {
               return false;
            }
            return base.Equals(other);
         }

         #endregion // IEquatable<CollisionObject> interface
      }

      /// <summary>
      /// A target point to be used in runtime moves.
      /// </summary>
      public class RobotTarget : PointWithOrientation, IEquatable<RobotTarget>, ISettable<RobotTarget>
      {
         #region Member variables

         /// <summary>
         /// When true the six coordinates are joint values rather than a Cartesian pose; the flag
         /// travels with the record as its joint field.
         /// </summary>
         private bool _isJoint;

         #endregion // Member variables
         #region Public properties

         /// <summary>
         /// A boolean value which must be true if the joint value should be used and not the Cartesian ones.
         /// </summary>
         public bool IsJoint
         {
            get { return _isJoint; }
            set
            {
               if (_isJoint != value)
               {
                  _isJoint = value;
                  NotifyPropertyChanged();
               }
            }
         }

         #endregion // Public properties

         #region Constructors

         /// <summary>
         /// The chained constructor marks the point valid, so the body resets it; every target slot
         /// built by CreatePoints therefore starts unused.
         /// </summary>
         public RobotTarget(int index) : base(index, 0, 0, 0, 0, 0, 0)
         {
            IsValid = false;  // Must be false just after init
         }

         public RobotTarget(int index, double x, double y, double z, double u, double v, double w, string name = null)
            : base(index, x, y, z, u, v, w, name)
         { }

         public RobotTarget(RobotTarget src)
            : base(src)
         {
            // Goes through the setter after the base copy, so a true flag raises a notification
            // during construction.
            IsJoint = src.IsJoint;
         }

         #endregion // Constructors
         #region Public methods

         /// <summary>
         /// Copies values from another run-time <see cref="RobotTarget"/> object.
         /// </summary>
         /// <param name="src">The source run-tiem <see cref="RobotTarget"/> object.</param>
         public void Set(RobotTarget src)
         {
            base.Set(src);
            IsJoint = src.IsJoint;
         }

         /// <summary>
         /// Copies values from a <see cref="gta_t"/> object.
         /// </summary>
         /// <param name="src">The source <see cref="gta_t"/> object.</param>
         public void Set(gta_t src)
         {
            // The gta_t record is passed to the named_orientation_t overload, which sets IsValid
            // true; the record's active flag is not read, so every record copied in becomes a
            // valid point.
            base.Set(src);
            IsJoint = src.joint;
         }

         /// <summary>
         /// Copies the values in this <see cref="RobotTarget"/> object into a <see cref="gta_t"/> object.
         /// </summary>
         /// <param name="data">The destination <see cref="gta_t"/> object.</param>
         public void ToCommData(gta_t data)
         {
            // Writes the base fields first, then validity as the active flag and the joint flag.
            base.ToCommData(data);
            data.active = IsValid;
            data.joint = IsJoint;
         }

         public override void Clear()
         {
            // The base reset runs first, then the joint flag is cleared, leaving an invalid
            // Cartesian point.
            base.Clear();
            IsJoint = false;
         }

         #endregion // Public methods

         #region IEquatable<RobotTarget> interface

         /// <summary>
         /// Tests whether another <see cref="RobotTarget"/> object is value-wise equal to this one.
         /// </summary>
         /// <param name="other">The other object to compare.</param>
         /// <returns>True if equal, otherwise false.</returns>
         public bool Equals(RobotTarget other)
         {
            // The base comparison handles null first, so other is only read when it exists.
            return base.Equals(other) && _isJoint == other._isJoint;
         }

         #endregion
      }

      /// <summary>
      /// Runtime robot definition, equivalent to a robot_def_x variable in kinematic.exe or a compatible robot runtime.
      /// </summary>
      public class RuntimeRobotDef : NotifyPropertyChangedBase, IEquatable<RuntimeRobotDef>, IDataValidation
      {
         /// <summary>
         /// One axis of a robot: its MC axis number, its forward and reverse jog inputs, and a type
         /// and real-axis flag derived from the owning robot's type and this axis's position. Jog
         /// changes ask the robot to re-announce JogRelatedError, and a change of the robot's
         /// RobotType recomputes the derived fields.
         /// </summary>
         [DebuggerDisplay("Axis[{Index}]={MCAxis}")]
         public class RuntimeAxisInfo : NotifyPropertyChangedBase, IEquatable<RuntimeAxisInfo>, IDataValidation
         {
            #region Member variables

            /// <summary>
            /// Both jog objects are created once in the constructor and never replaced; CopyFrom
            /// copies into them, so the change subscriptions made at construction stay attached.
            /// </summary>
            private JogInput _fwdJog;
            private JogInput _revJog;
            private AxisType _axisType;
            private bool _isRealAxis;
            /// <summary>
            /// -1 means unassigned, as set for every axis of a new robot; validation treats any
            /// negative value as invalid.
            /// </summary>
            private int _mcAxis;
            private string _errorString;

            #endregion // Member variables
            #region Public properties

            /// <summary>
            /// The definition of the forward jog parameters.
            /// </summary>
            public JogInput FwdJog
            {
               get { return _fwdJog; }
            }

            /// <summary>
            /// The definition of the reverse jog parameters.
            /// </summary>
            public JogInput RevJog
            {
               get { return _revJog; }
            }

            /// <summary>
            /// Position of the axis within its robot's Axes array, 0 to 5, used together with the
            /// robot type to look up static axis data.
            /// </summary>
            public int Index { get; private set; }

            public AxisType AxisType
            {
               get { return _axisType; }
               // Private, so only UpdateAxisType and CopyFrom change the type; the same holds for
               // IsRealAxis.
               private set
               {
                  if (_axisType != value)
                  {
                     _axisType = value;
                     NotifyPropertyChanged();
                  }
               }
            }

            public bool IsRealAxis
            {
               get { return _isRealAxis; }
               private set
               {
                  if (_isRealAxis != value)
                  {
                     _isRealAxis = value;
                     NotifyPropertyChanged();
                  }
               }
            }

            public int MCAxis
            {
               get { return _mcAxis; }
               set
               {
                  if (_mcAxis != value)
                  {
                     _mcAxis = value;
                     NotifyPropertyChanged();
                  }
               }
            }

            public RuntimeRobotDef Robot { get; private set; }

            #endregion // Public properties

            #region Constructors

            public RuntimeAxisInfo(int index, int mcAxis, RuntimeRobotDef robot)
            {
               if (robot == null)
               {
                  throw new ArgumentNullException(nameof(robot));
               }
               // Robot must be set and both jog objects created before UpdateAxisType, which reads
               // Robot.RobotType and writes RequireToBeSet on the jog objects.
               Robot = robot;
               Index = index;
               MCAxis = mcAxis;
               _fwdJog = new JogInput();
               // Any jog property change makes the owning robot raise a JogRelatedError
               // notification so views re-read the cross-axis check.
               _fwdJog.PropertyChanged += (o, e) => robot.CheckJogValidity();
               _revJog = new JogInput();
               _revJog.PropertyChanged += (o, e) => robot.CheckJogValidity();
               UpdateAxisType();
               // Keeps the derived type fields in step whenever the robot's type changes, for
               // example when Init assigns the kinematic number.
               robot.PropertyChanged += (o, e) =>
                  {
                     if (e.PropertyName == "RobotType")
                     {
                        UpdateAxisType();
                     }
                  };
            }

            private void UpdateAxisType()
            {
               // Both the type and the real-axis flag come from RobotStaticData for the pair of
               // robot type and axis position; only real axes require their jog inputs, and the
               // same flag gates the jog checks in the validation indexer.
               AxisType = RobotStaticData.GetAxisType(Robot.RobotType, Index);
               IsRealAxis = RobotStaticData.IsRealAxis(Robot.RobotType, Index);
               _fwdJog.RequireToBeSet = IsRealAxis;
               _revJog.RequireToBeSet = IsRealAxis;
            }

            #endregion // Constructors

            #region IEquatable<RuntimeAxisInfo> interface

            /// <summary>
            /// Tests whether another <see cref="RuntimeAxisInfo"/> object is value-wise equal to this one.
            /// </summary>
            /// <param name="other">The other <see cref="RuntimeAxisInfo"/> object to compare.</param>
            /// <returns>True if equal, otherwise false.</returns>
            public virtual bool Equals(RuntimeAxisInfo other)
            {
               if (other == null)
               {
                  return false;
               }
               if (ReferenceEquals(this, other))
               {
                  return true;
               }
               // Index and owning robot are not compared, so axes of two robot objects with the
               // same settings match; the jog objects are compared with the static object.Equals,
               // which treats two nulls as equal and otherwise calls the forward object's
               // Equals(object).
               if (_mcAxis != other._mcAxis)
               {
                  return false;
               }
               if (_axisType != other._axisType)
               {
                  return false;
               }
               if (_isRealAxis != other._isRealAxis)
               {
                  return false;
               }
               if (!Equals(_fwdJog, other._fwdJog))
               {
                  return false;
               }
               if (!Equals(_revJog, other._revJog))
               {
                  return false;
               }
               return true;
            }

            #endregion // IEquatable<RuntimeAxisInfo> interface

            #region Public methods

            public void SetJogInfoToController(ICommunicationsContext context)
            {
               // Forward settings are sent with true and reverse settings with false, both tagged
               // with this axis's MC number.
               _fwdJog.SetToController(true, _mcAxis, context);
               _revJog.SetToController(false, _mcAxis, context);
            }

            /// <summary>
            /// Updates the active states of the jog inputs based on the active state of inputs defined for routines in this controller.
            /// </summary>
            /// <param name="activeStates">The active input states, where the input input is the key and the boolean value is true when active.</param>
            public void UpdateJogInputActiveStates(Dictionary<int, bool> activeStates)
            {
               // Both jog inputs consult the same map of input number to active state.
               _fwdJog.UpdateActiveState(activeStates);
               _revJog.UpdateActiveState(activeStates);
            }

            #endregion // Public methods

            #region IDataValidation interface

            public virtual string Error
            {
               get { return _errorString; }
               protected set
               {
                  // After raising Error and HasError, the owning robot re-runs its validation so
                  // its own error reflects this axis; the nested pass computes the same text for
                  // this axis, which is no change, so the setter does not recurse again.
                  if (value != _errorString)
                  {
                     _errorString = value;
                     NotifyPropertyChanged(); // "Error"
                     NotifyPropertyChanged("HasError");
                     // ensure that the robot shows up as erroneous too.
                     Robot.CheckValidity();
                  }
               }
            }

            public virtual string this[string columnName]
            {
               get
               {
                  // With a null column every check runs and the first failure wins, so MC axis
                  // problems are reported before jog problems.
                  if (columnName == null || 0 == string.CompareOrdinal(columnName, "MCAxis"))
                  {
                     // Catches the -1 left on axes that were never assigned.
                     if (MCAxis < 0)
                     {
                        return Localizable.StrMCAxisNotValid;
                     }
                     // Compares every axis of this robot, not only this one, against each other
                     // defined robot. If two defined robots both list MC axis 3, every axis of
                     // either robot reports axis 3 as already in use.
                     foreach (RuntimeRobotDef robot in Robot.Context.Robots)
                     {
                        if (robot.IsDefined && robot.Index != Robot.Index)
                        {
                           foreach (RuntimeAxisInfo otherAxis in Robot.Axes)
                           {
                              if (robot.Axes.Any(i => i.MCAxis == otherAxis.MCAxis))
                              {
                                 return string.Format(Localizable.StrAxesXAlreadyInUse, otherAxis.MCAxis);
                              }
                           }
                        }
                     }
                     // Starts below any axis number so the first axis passes; each following axis
                     // needs a strictly larger MC number. For axes 1, 2, 4, 3, 5, 6 the fourth
                     // fails and the message lists "1,2,4,3,5,6", the trailing comma dropped by
                     // taking Length - 1.
                     int lastmotornum = short.MinValue;
                     foreach (RuntimeAxisInfo axis in Robot.Axes)
                     {
                        if (axis.MCAxis <= lastmotornum)
                        {
                           StringBuilder strb = new StringBuilder(20);
                           foreach (RuntimeAxisInfo infoAxis in axis.Robot.Axes)
                           {
                              strb.Append(infoAxis.MCAxis);
                              strb.Append(',');
                           }
                           return string.Format(Localizable.StrNotAscendingMCAxisNumber_X, strb.ToString(0, strb.Length - 1));
                        }
                        lastmotornum = axis.MCAxis;
                     }
                  }
                  if (columnName == null || columnName == "FwdJog" || columnName == "RevJog")
                  {
                     // Jog inputs of axes that are not real are never checked.
                     if (IsRealAxis)
                     {
                        string jogError = JogError;
                        if (!string.IsNullOrEmpty(jogError))
                        {
                           return jogError;
                        }
                     }
                  }
                  return string.Empty;
               }
            }

            /// <summary>
            /// Only checks for unassigned inputs, forward before reverse, and names the axis by its
            /// position; inputs shared between axes are detected at robot level by JogRelatedError.
            /// </summary>
            public string JogError
            {
               get
               {
                  if (_fwdJog.Input < 0)
                  {
                     return string.Format(Localizable.StrSelectForwardJogInputForAxis_0_, Index);
                  }
                  if (_revJog.Input < 0)
                  {
                     return string.Format(Localizable.StrSelectReverseJogInputForAxis_0_, Index);
                  }
                  return string.Empty;
               }
            }

            public virtual bool HasError
            {
               get { return !string.IsNullOrEmpty(_errorString); }
            }

            /// <summary>
            /// Recomputes the full check with a null column and stores it through Error, which also
            /// makes the robot revalidate when the text changed.
            /// </summary>
            public virtual bool CheckValidity()
            {
               Error = this[null];
               return !HasError;
            }

            #endregion // IDataValidation interface

            #region Internal ops

            /// <summary>
            /// Index and Robot are kept, so values can come from the matching axis of another robot
            /// object; jog values are copied into the existing objects, and assigning Error makes
            /// this axis's robot revalidate if the text differs.
            /// </summary>
            internal void CopyFrom(RuntimeAxisInfo src)
            {
               MCAxis = src.MCAxis;
               AxisType = src.AxisType;
               IsRealAxis = src.IsRealAxis;
               _fwdJog.CopyFrom(src._fwdJog);
               _revJog.CopyFrom(src._revJog);
               Error = src.Error;
            }

            #endregion // Internal ops
         }
         #region Member variables

         /// <summary>
         /// Starts null; InitRobotArray and InitDynamicRobotData replace it with a new object.
         /// </summary>
         private DynamicData_t _dynamicData;
         private readonly int _index;
         /// <summary>
         /// Six axes; the constructor fills every slot and the array is not reassigned, so code
         /// indexes 0 to 5 without null checks.
         /// </summary>
         private RuntimeAxisInfo[] _axes = new RuntimeAxisInfo[6];
         private robo_data.RobotType _robotType;
         /// <summary>
         /// -1 marks a KGIO number as unassigned; EnumIoInUse skips such values.
         /// </summary>
         private int _kgio_KMI = -1;
         private int _kgio_KAI = -1;
         private int _kgio_ESI = -1;
         private int _kgio_DMI = -1;
         private int _kgio_REI = -1;
         private int _kgio_SAI = -1;
         private int _kgio_MEI = -1;
         private int _kgio_DEI = -1;
         private int _kgio_MPO = -1;
         private int _kgio_REO = -1;
         private int _kgio_ERO = -1;
         private string _errorString;

         #endregion // Member variables
         #region Public properties

         public DynamicData_t DynamicData
         {
            get { return _dynamicData; }
            set
            {
               // Compares references, so assigning a new object with identical contents still
               // notifies.
               if (!ReferenceEquals(_dynamicData, value))
               {
                  _dynamicData = value;
                  NotifyPropertyChanged();
               }
            }
         }

         public int Index { get { return _index; } }

         public IEnumerable<ToolOrientation> SupportedToolOrientations
         {
            get { return RobotStaticData.GetSupportedToolOrientations(RobotType); }
         }

         public RuntimeAxisInfo[] Axes
         {
            get { return _axes; }
         }

         /// <summary>
         /// Yields the MC number of each of the six axes in order, including -1 for unassigned
         /// ones.
         /// </summary>
         public IEnumerable<int> AxisNumbers
         {
            get
            {
               if (_axes != null)
               {
                  foreach (RuntimeAxisInfo axis in _axes)
                  {
                     yield return axis.MCAxis;
                  }
               }
            }
         }

         public int FirstAxis
         {
            get
            {
               // -1 when the robot is undefined; otherwise the MC number of axis 0, which
               // DynamicData_t uses to address the robot in provider calls.
               return IsDefined ? Axes[0].MCAxis : -1;
            }
         }

         public RoboData Context { get; private set; }

         /// <summary>
         /// Zero means undefined; each axis listens for this property's change to recompute its
         /// type and jog requirement.
         /// </summary>
         public RobotType RobotType
         {
            get { return _robotType; }
            set
            {
               if (value != _robotType)
               {
                  _robotType = value;
                  NotifyPropertyChanged();
               }
            }
         }

         #region KGIO numbers

         public int Kgio_KMI
         {
            get { return _kgio_KMI; }
            set
            {
               if (_kgio_KMI != value)
               {
                  _kgio_KMI = value;
                  NotifyPropertyChanged();
               }
            }
         }

         public int Kgio_KAI
         {
            get { return _kgio_KAI; }
            set
            {
               if (_kgio_KAI != value)
               {
                  _kgio_KAI = value;
                  NotifyPropertyChanged();
               }
            }
         }

         public int Kgio_ESI
         {
            get { return _kgio_ESI; }
            set
            {
               if (_kgio_ESI != value)
               {
                  _kgio_ESI = value;
                  NotifyPropertyChanged();
               }
            }
         }

         public int Kgio_DMI
         {
            get { return _kgio_DMI; }
            set
            {
               if (_kgio_DMI != value)
               {
                  _kgio_DMI = value;
                  NotifyPropertyChanged();
               }
            }
         }

         public int Kgio_REI
         {
            get { return _kgio_REI; }
            set
            {
               if (_kgio_REI != value)
               {
                  _kgio_REI = value;
                  NotifyPropertyChanged();
               }
            }
         }

         public int Kgio_SAI
         {
            get { return _kgio_SAI; }
            set
            {
               if (_kgio_SAI != value)
               {
                  _kgio_SAI = value;
                  NotifyPropertyChanged();
               }
            }
         }

         public int Kgio_MEI
         {
            get { return _kgio_MEI; }
            set
            {
               if (_kgio_MEI != value)
               {
                  _kgio_MEI = value;
                  NotifyPropertyChanged();
               }
            }
         }

         public int Kgio_DEI
         {
            get { return _kgio_DEI; }
            set
            {
               if (_kgio_DEI != value)
               {
                  _kgio_DEI = value;
                  NotifyPropertyChanged();
               }
            }
         }

         public int Kgio_MPO
         {
            get { return _kgio_MPO; }
            set
            {
               if (_kgio_MPO != value)
               {
                  _kgio_MPO = value;
                  NotifyPropertyChanged();
               }
            }
         }

         public int Kgio_REO
         {
            get { return _kgio_REO; }
            set
            {
               if (_kgio_REO != value)
               {
                  _kgio_REO = value;
                  NotifyPropertyChanged();
               }
            }
         }

         public int Kgio_ERO
         {
            get { return _kgio_ERO; }
            set
            {
               if (_kgio_ERO != value)
               {
                  _kgio_ERO = value;
                  NotifyPropertyChanged();
               }
            }
         }

         #endregion // KGIO numbers

         /// <summary>
         /// Active tool, object frame, robot frame and collision mask of one robot. The three id
         /// setters forward new values to RoboDataProvider for the robot's first MC axis unless a
         /// lock from GetLockApplyActiveStateChangeToController is open; the mask is only stored
         /// and announced.
         /// </summary>
         public class DynamicData_t : NotifyPropertyChangedBase
         {
            #region Member variables

            private RuntimeRobotDef _robot;
            private int _activeToolId = -1;
            private int _activeObjectFrameId = -1;
            private int _activeRobotFrameId = -1;
            private int _activeCollisionObjectMask;
            /// <summary>
            /// Number of open locks; any value above zero stops the id setters from calling the
            /// provider.
            /// </summary>
            private int _lockCountApplyActiveStateChangeToController;

            #endregion // Member variables
            
            public int ActiveToolId
            {
               get { return _activeToolId; }
               set
               {
                  if (_activeToolId != value)
                  {
                     _activeToolId = value;
                     NotifyPropertyChanged();
                     // Runs after the notification, so listeners see the new id even when the
                     // provider call is skipped. With the robot's first axis at 4 and no lock,
                     // setting 2 calls SetActiveToolForRobot(2, 4); a negative id or an undefined
                     // robot makes no call.
                     if (_lockCountApplyActiveStateChangeToController == 0)
                     {
                        int axis = (_robot == null) ? -1 : _robot.FirstAxis;
                        if (value >= 0 && axis >= 0)
                        {
                           RoboDataProvider.SetActiveToolForRobot(value, axis);
                        }
                     }
                  }
               }
            }

            public int ActiveObjectFrameId
            {
               get { return _activeObjectFrameId; }
               set
               {
                  if (_activeObjectFrameId != value)
                  {
                     _activeObjectFrameId = value;
                     NotifyPropertyChanged();
                     // Same rule as ActiveToolId, forwarding through SetActiveObjectFrameForRobot.
                     if (_lockCountApplyActiveStateChangeToController == 0)
                     {
                        int axis = (_robot == null) ? -1 : _robot.FirstAxis;
                        if (value >= 0 && axis >= 0)
                        {
                           RoboDataProvider.SetActiveObjectFrameForRobot(value, axis);
                        }
                     }
                  }
               }
            }

            public int ActiveRobotFrameId
            {
               get { return _activeRobotFrameId; }
               set
               {
                  if (_activeRobotFrameId != value)
                  {
                     _activeRobotFrameId = value;
                     NotifyPropertyChanged();
                     // Same rule again, forwarding through SetActiveRobotFrameForRobot.
                     if (_lockCountApplyActiveStateChangeToController == 0)
                     {
                        int axis = (_robot == null) ? -1 : _robot.FirstAxis;
                        if (value >= 0 && axis >= 0)
                        {
                           RoboDataProvider.SetActiveRobotFrameForRobot(value, axis);
                        }
                     }
                  }
               }
            }

            public int ActiveCollisionObjectMask
            {
               get { return _activeCollisionObjectMask; }
               set
               {
                  // Unlike the ids, a new mask is never sent to the controller from here.
                  if (_activeCollisionObjectMask != value)
                  {
                     _activeCollisionObjectMask = value;
                     NotifyPropertyChanged();
                  }
               }
            }

            #region Constructors

            public DynamicData_t(RuntimeRobotDef robot, RobotDefExt roboDef)
            {
               _robot = robot;
               // Fields are set directly, so construction never notifies or calls the provider; a
               // null definition or a missing entry gives 0, replacing the -1 field defaults.
               _activeToolId = (roboDef == null || roboDef.active_tool_offset == null) ? 0 : roboDef.active_tool_offset.address;
               _activeObjectFrameId = (roboDef == null || roboDef.active_object_frame == null) ? 0 : roboDef.active_object_frame.address;
               _activeRobotFrameId = (roboDef == null || roboDef.active_robot_frame == null) ? 0 : roboDef.active_robot_frame.address;
               _activeCollisionObjectMask = (roboDef == null) ? 0 : roboDef.active_collision_object_mask;
            }

            #endregion // Constructors

            #region LockApplyActiveStateChangeToController

            /// <summary>
            /// Dispose the returned object, for example in a using block, to end the lock; each
            /// call adds one to the count, so nested locks release the setters only after all of
            /// them are disposed.
            /// </summary>
            public IDisposable GetLockApplyActiveStateChangeToController()
            {
               return new LockApplyActiveStateChangeToController(this);
            }

            private class LockApplyActiveStateChangeToController : IDisposable
            {
               private DynamicData_t _dynData;

               public LockApplyActiveStateChangeToController(DynamicData_t dynData)
               {
                  _dynData = dynData;
                  _dynData._lockCountApplyActiveStateChangeToController++;
               }

               /// <summary>
               /// If a lock is never disposed, finalization still decrements the count, but only
               /// whenever the garbage collector runs it.
               /// </summary>
               ~LockApplyActiveStateChangeToController()
               {
                  Dispose();
               }

               public void Dispose()
               {
                  // Taking and nulling the reference first makes repeated Dispose calls decrement
                  // only once, and suppressing finalization stops the finalizer from decrementing
                  // again.
                  DynamicData_t dynData = _dynData;
                  _dynData = null;
                  if (dynData != null)
                  {
                     dynData._lockCountApplyActiveStateChangeToController--;
                     GC.SuppressFinalize(this);
                  }
               }
            }

            #endregion // LockApplyActiveStateChangeToController
         }
         #endregion // Public properties
         #region IDataValidation interface

         public virtual string Error
         {
            get { return _errorString; }
            protected set
            {
               // Only a real change notifies; unlike the axis Error, it triggers no further
               // validation.
               if (value != _errorString)
               {
                  _errorString = value;
                  NotifyPropertyChanged(); // "Error"
                  NotifyPropertyChanged("HasError");
               }
            }
         }

         /// <summary>
         /// Validates all inter-field fields (since this is a container object).
         /// </summary>
         public virtual string this[string columnName]
         {
            get
            {
               // A negative robot index fails before any other check.
               if (columnName == null || 0 == string.CompareOrdinal(columnName, "Index"))
               {
                  if (_index < 0)
                  {
                     return Localizable.StrInvalidKinematicGroupIndex;
                  }
               }
               // The cross-axis jog check runs only for the full validation with a null column.
               if (columnName == null)
               {
                  string jogRelatedError = JogRelatedError;
                  if (!string.IsNullOrEmpty(jogRelatedError))
                  {
                     return jogRelatedError;
                  }
               }
               return string.Empty;
            }
         }

         public virtual bool HasError { get { return !string.IsNullOrEmpty(_errorString); } }

         public virtual bool CheckValidity()
         {
            // The field is emptied without notification so the first failing axis can set its
            // message through the setter. When no axis fails and an error existed, the old text is
            // put back into the field and Error is then set to empty, which the setter sees as a
            // change and so announces the cleared state.
            string savedError = _errorString;
            _errorString = string.Empty;
            CheckAxisValidity();
            if (string.IsNullOrEmpty(_errorString) && !string.IsNullOrEmpty(savedError))
            {
               // keep the original message if there's no new message.
               _errorString = savedError;
               Error = string.Empty;
            }
            return !HasError;
         }

         private void CheckAxisValidity()
         {
            // Every axis is validated, because its CheckValidity is called before the HasError
            // test; only the first failing axis's message becomes the robot's error.
            foreach (RuntimeAxisInfo axis in _axes)
            {
               if (!axis.CheckValidity() && !HasError)
               {
                  Error = axis.Error;
               }
            }
         }

         #endregion // IDataValidation interface
         #region Runtime also jog-input-specific validation

         public string JogRelatedError
         {
            get
            {
               // Real axes are checked in array order, each against itself and then against every
               // earlier real axis, so each pair is compared once. If axis 0 has forward 5 and
               // reverse 6 and axis 1 has forward 6, the REV_JOG of the first clashes with the
               // FWD_JOG of the second; messages name axes by MC number.
               for (int axisIndex = Axes.Length, iAxis = 0; iAxis < axisIndex; ++iAxis)
               {
                  RuntimeAxisInfo axis = Axes[iAxis];
                  if (axis.IsRealAxis)
                  {
                     int fwdInput = axis.FwdJog.Input;
                     int revInput = axis.RevJog.Input;
                     if (fwdInput < 0)
                     {
                        return string.Format(Localizable.StrInputNotAssignedForFWD_JOGOnAxis_0_, axis.MCAxis);
                     }
                     if (revInput < 0)
                     {
                        return string.Format(Localizable.StrInputNotAssignedForREV_JOGOnAxis_0_, axis.MCAxis);
                     }
                     // One input cannot drive both directions of the same axis.
                     if (fwdInput == revInput)
                     {
                        return string.Format(Localizable.StrSameIOAssignedForFWD_JOGAndREV_JOGOnAxis_0_, axis.MCAxis);
                     }
                     for (int i = 0; i < iAxis; i++)
                     {
                        RuntimeAxisInfo otherAxis = Axes[i];
                        if (otherAxis.IsRealAxis)
                        {
                           int otherFwdInput = otherAxis.FwdJog.Input;
                           int otherRevInput = otherAxis.RevJog.Input;
                           if (otherFwdInput == fwdInput)
                           {
                              // Same input assigned to axes {0} and {1}.
                              return string.Format(Localizable.StrSameIOAssignedFor_0_OnAxis_1_And_2_OnAxis_3_, "FWD_JOG", otherAxis.MCAxis, "FWD_JOG", axis.MCAxis);
                           }
                           if (otherFwdInput == revInput)
                           {
                              // Same input assigned to axes {0} and {1}.
                              return string.Format(Localizable.StrSameIOAssignedFor_0_OnAxis_1_And_2_OnAxis_3_, "FWD_JOG", otherAxis.MCAxis, "REV_JOG", axis.MCAxis);
                           }
                           if (otherRevInput == fwdInput)
                           {
                              // Same input assigned to axes {0} and {1}.
                              return string.Format(Localizable.StrSameIOAssignedFor_0_OnAxis_1_And_2_OnAxis_3_, "REV_JOG", otherAxis.MCAxis, "FWD_JOG", axis.MCAxis);
                           }
                           if (otherRevInput == revInput)
                           {
                              // Same input assigned to axes {0} and {1}.
                              return string.Format(Localizable.StrSameIOAssignedFor_0_OnAxis_1_And_2_OnAxis_3_, "REV_JOG", otherAxis.MCAxis, "REV_JOG", axis.MCAxis);
                           }
                        }
                     }
                  }
               }
               return string.Empty;
            }
         }

         /// <summary>
         /// Only announces the property; listeners re-read JogRelatedError to get the new result.
         /// </summary>
         private void CheckJogValidity()
         {
            NotifyPropertyChanged("JogRelatedError");
         }

         #endregion // Runtime also jog-input-specific validation
         #region Constructors

         public RuntimeRobotDef(int index, RoboData context)
         {
            if (context == null)
            {
               throw new ArgumentNullException("context");
            }
            Context = context;
            _index = index;
            // Each axis gets its position and MC number -1; RobotType is still zero, so a new
            // robot starts undefined.
            for (int i = 0; i < _axes.Length; i++)
            {
               _axes[i] = new RuntimeAxisInfo(i, -1, this);
            }
         }

         /// <summary>
         /// Copies another <see cref="RuntimeRobotDef"/> to the new object.
         /// </summary>
         protected RuntimeRobotDef(RuntimeRobotDef other)
            : this(other.Index, other.Context)
         {
            // Chains to the normal constructor for fresh axes with their own subscriptions, then
            // copies values into them; DynamicData is not copied, so a clone starts with none.
            CopyFrom(other);
         }

         #endregion // Constructors
         #region Init from RobotDefExt info

         public void Init(RobotDefExt src)
         {
            // Setting RobotType first lets every axis recompute its type and jog requirement
            // before jog data is copied in.
            RobotType = src.kinematic_number;
            for (int i = 0; i < _axes.Length; ++i)
            {
               RuntimeAxisInfo axis = _axes[i];
               if (src.axes != null)
               {
                  // When present, src.axes must hold at least six entries; axis information is
                  // copied only for positions that exist in axes_infos.
                  axis.MCAxis = src.axes[i];
               }
               if (src.axes_infos != null && i < src.axes_infos.Length)
               {
                  axis.FwdJog.CopyFrom(src.axes_infos[i].fwd_jog);
                  axis.RevJog.CopyFrom(src.axes_infos[i].rev_jog);
               }
            }

            if (src.kgio == null)
            {
               // A missing KGIO record is replaced on the source itself, so src carries a
               // robot_def_io object after the call.
               src.kgio = new robot_def_io();
            }
            Kgio_KMI = src.kgio.KMI;
            Kgio_KAI = src.kgio.KAI;
            Kgio_ESI = src.kgio.ESI;
            Kgio_DMI = src.kgio.DMI;
            Kgio_REI = src.kgio.REI;
            Kgio_SAI = src.kgio.SAI;
            Kgio_MEI = src.kgio.MEI;
            Kgio_DEI = src.kgio.DEI;
            Kgio_MPO = src.kgio.MPO;
            Kgio_REO = src.kgio.REO;
            Kgio_ERO = src.kgio.ERO;
         }

         #endregion // Init from RobotDefExt info
         #region CopyFrom

         public void CopyFrom(RuntimeRobotDef src)
         {
            // Copies type, error, all six axes and the KGIO numbers; index, context and
            // DynamicData stay those of this object.
            RobotType = src.RobotType;
            Error = src.Error;
            for (int i = 0, cnt = _axes.Length; i < cnt; ++i)
            {
               _axes[i].CopyFrom(src._axes[i]);
            }

            Kgio_KMI = src.Kgio_KMI;
            Kgio_KAI = src.Kgio_KAI;
            Kgio_ESI = src.Kgio_ESI;
            Kgio_DMI = src.Kgio_DMI;
            Kgio_REI = src.Kgio_REI;
            Kgio_SAI = src.Kgio_SAI;
            Kgio_MEI = src.Kgio_MEI;
            Kgio_DEI = src.Kgio_DEI;
            Kgio_MPO = src.Kgio_MPO;
            Kgio_REO = src.Kgio_REO;
            Kgio_ERO = src.Kgio_ERO;
         }

         #endregion // CopyFrom
         #region Clone

         /// <summary>
         /// Creates a new <see cref="RuntimeRobotDef"/> object that has the same values as this one.
         /// </summary>
         public RuntimeRobotDef Clone()
         {
            return new RuntimeRobotDef(this);
         }

         #endregion // Clone
         #region IEquatable interface

         /// <summary>
         /// Tests whether another <see cref="RuntimeRobotDef"/> object is value-wise equal to this one.
         /// </summary>
         /// <param name="other">The other <see cref="RuntimeRobotDef"/> object to compare.</param>
         /// <returns>True if equal, otherwise false.</returns>
         public bool Equals(RuntimeRobotDef other)
         {
            if (other == null)
            {
               return false;
            }
            if (ReferenceEquals(this, other))
            {
               return true;
            }
            if (_robotType != other._robotType)
            {
               return false;
            }
            // SequenceEqual uses the default equality comparer, which picks RuntimeAxisInfo's
            // IEquatable implementation; KGIO numbers and the index take no part in this
            // comparison.
            if (!_axes.SequenceEqual(other._axes))
            {
               return false;
            }
            return true;
         }

         /// <summary>
         /// Tests whether an <see cref="RobotDefExt"/> object is value-wise equal to this one.
         /// </summary>
         /// <param name="other">The other <see cref="RobotDefExt"/> object to compare.</param>
         /// <param name="checkAxisParams">True to exclude the JOG limits.</param>
         /// <returns>True if equal, otherwise false.</returns>
         public bool Equals(RobotDefExt other, bool checkAxisParams)
         {
            if (other == null)
            {
               return false;
            }
            if (other.address != Index)
            {
               return false;
            }
            if (other.kinematic_number != RobotType)
            {
               return false;
            }
            // Axes has six entries, so the other definition must list six MC axes and six axis
            // infos to match.
            int axesCount = Axes.Length;
            if (axesCount > 0 || (other.axes != null && other.axes.Length > 0))
            {
               if (other.axes == null || other.axes_infos == null || 
                  axesCount != other.axes.Length || axesCount != other.axes_infos.Length)
               {
                  return false;
               }
               for (int i = 0; i < axesCount; ++i)
               {
                  RuntimeAxisInfo axis = Axes[i];
                  if (axis.MCAxis != other.axes[i])
                  {
                     return false;
                  }
                  RobotDefExt.axis_info otherAxisInfo = other.axes_infos[i];
                  // A missing jog record on the other side matches only while the local input is
                  // zero or below; otherwise the jog objects must compare equal.
                  if (otherAxisInfo.fwd_jog == null && axis.FwdJog.Input > 0)
                  {
                     return false;
                  }
                  if (otherAxisInfo.fwd_jog != null && !axis.FwdJog.Equals(otherAxisInfo.fwd_jog))
                  {
                     return false;
                  }
                  if (otherAxisInfo.rev_jog == null && axis.RevJog.Input > 0)
                  {
                     return false;
                  }
                  if (otherAxisInfo.rev_jog != null && !axis.RevJog.Equals(otherAxisInfo.rev_jog))
                  {
                     return false;
                  }
               }
            }

            return true;
         }

         #endregion // IEquatable interface
         #region Public methods

         /// <summary>
         /// A read-only property indicating whether this runtime robot is defined.
         /// </summary>
         public bool IsDefined { get { return RobotType != 0; } }
         
         /// <summary>
         /// Clears the definition of the robot.
         /// </summary>
         public void Clear()
         {
            // Only the type is reset; axes, KGIO numbers and DynamicData remain, but IsDefined
            // becomes false, so validation, RobotFromAxis, the cross-robot axis check and IO
            // enumeration skip the robot.
            RobotType = 0;
         }

         /// <summary>
         /// Enumerates all IOs in use with help from a delegate.
         /// </summary>
         /// <param name="handler">The delegate to call.</param>
         /// <param name="rps2Enabled">A boolean value indicating whether RPS2 is enabled.</param>
         public void EnumIoInUse(EnumIoHandlerDelegate handler, bool rps2Enabled)
         {
            // For each axis the reverse input is reported before the forward one, with the axis
            // position, its MC number and this robot's index; negative inputs are skipped.
            foreach (RuntimeAxisInfo axis in Axes)
            {
               if (axis.RevJog.Input >= 0)
               {
                  handler((int)axis.RevJog.Input, true, axis.Index, axis.MCAxis, Index, IOUsage.RevJog);
               }
               if (axis.FwdJog.Input >= 0)
               {
                  handler((int)axis.FwdJog.Input, true, axis.Index, axis.MCAxis, Index, IOUsage.FwdJog);
               }
            }
            // KGIO entries are reported only when rps2Enabled; they carry -1 for axis position and
            // MC number, and the second argument is true for the eight entries from KMI to MEI and
            // false for MPO, REO and ERO.
            if (rps2Enabled)
            {
               if (Kgio_KMI >= 0)
               {
                  handler(Kgio_KMI, true, -1, -1, Index, IOUsage.Kgio_KMI);
               }
               if (Kgio_KAI >= 0)
               {
                  handler(Kgio_KAI, true, -1, -1, Index, IOUsage.Kgio_KAI);
               }
               if (Kgio_ESI >= 0)
               {
                  handler(Kgio_ESI, true, -1, -1, Index, IOUsage.Kgio_ESI);
               }
               if (Kgio_DMI >= 0)
               {
                  handler(Kgio_DMI, true, -1, -1, Index, IOUsage.Kgio_DMI);
               }
               if (Kgio_REI >= 0)
               {
                  handler(Kgio_REI, true, -1, -1, Index, IOUsage.Kgio_REI);
               }
               if (Kgio_SAI >= 0)
               {
                  handler(Kgio_SAI, true, -1, -1, Index, IOUsage.Kgio_SAI);
               }
               if (Kgio_DEI >= 0)
               {
                  handler(Kgio_DEI, true, -1, -1, Index, IOUsage.Kgio_DEI);
               }
               if (Kgio_MEI >= 0)
               {
                  handler(Kgio_MEI, true, -1, -1, Index, IOUsage.Kgio_MEI);
               }
               if (Kgio_MPO >= 0)
               {
                  handler(Kgio_MPO, false, -1, -1, Index, IOUsage.Kgio_MPO);
               }
               if (Kgio_REO >= 0)
               {
                  handler(Kgio_REO, false, -1, -1, Index, IOUsage.Kgio_REO);
               }
               if (Kgio_ERO >= 0)
               {
                  handler(Kgio_ERO, false, -1, -1, Index, IOUsage.Kgio_ERO);
               }
            }
         }

         #endregion // Public methods
      }

      #endregion // Inner classes, structs and enums

      #region Constants and member variables

      /// <summary>
      /// Each array is created once with its Max size and filled with placeholder objects; later
      /// loads overwrite those objects in place, so references taken from the properties keep
      /// pointing at the live objects.
      /// </summary>
      private RobotTarget[] _roboPoints;
      private ToolOffset[] _roboTools;
      private ObjectFrame[] _objectFrames;
      private RobotFrame[] _robotFrames;
      private CollisionObject[] _collisionObjects;
      private RuntimeRobotDef[] _robots;
      public const Options allKnownData = Options.All;

      #endregion // Constants and member variables
      #region Public properties

      /// <summary>
      /// The arrays are returned directly, so callers see and can change the live elements.
      /// </summary>
      public RobotTarget[] RobotPoints { get { return _roboPoints; } }
      public ToolOffset[] RobotTools { get { return _roboTools; } }
      public ObjectFrame[] ObjectFrames { get { return _objectFrames; } }
      public RobotFrame[] RobotFrames { get { return _robotFrames; } }
      public CollisionObject[] CollisionObjects { get { return _collisionObjects; } }
      public RuntimeRobotDef[] Robots { get { return _robots; } }

      /// <summary>
      /// Enumerates the axes of all robots.
      /// </summary>
      public IEnumerable<RuntimeRobotDef.RuntimeAxisInfo> EnumAxesInUse
      {
         get
         {
            // Yields the six axes of every robot slot, defined or not.
            foreach (RuntimeRobotDef robot in _robots)
            {
               foreach (RuntimeRobotDef.RuntimeAxisInfo axis in robot.Axes)
               {
                  yield return axis;
               }
            }
         }
      }

      #endregion // Public properties
      #region InitFromControllerData methods

      public void InitFromControllerData(Options whatToInit, ref RoboDataProvider.combined_data data)
      {
         // Robot definitions load first; each other selected kind then clears and refills its
         // array from the matching record list.
         if (whatToInit.HasFlag(Options.RobotDefs))
         {
            InitRobotArray(data.robot_defs, _robots);
         }
         if (whatToInit.HasFlag(Options.Tools))
         {
            // Tool records must be applied before tool collision records: InitDataArray clears
            // every tool, while InitToolCollisions only adds collision values to the tools already
            // loaded.
            InitDataArray(data.tools, _roboTools);
            InitToolCollisions(data.tools_collisions, _roboTools);
         }
         if (whatToInit.HasFlag(Options.ObjectFrames))
         {
            InitDataArray(data.object_frames, _objectFrames);
         }
         if (whatToInit.HasFlag(Options.CollisionObjects))
         {
            InitCollisionObjects(data.collision_objects, _collisionObjects);
         }
         if (whatToInit.HasFlag(Options.RobotFrames))
         {
            InitDataArray(data.robot_frames, _robotFrames);
         }
         if (whatToInit.HasFlag(Options.GTAs))
         {
            // Points come from the gta records and are matched to slots by address.
            InitGTAs(data.gtas, _roboPoints);
         }
      }

      #endregion // InitFromControllerData methods
      #region Constructors

      public RoboData()
      {
         // CreateArrays must run first because each Create method fills an existing array; sizes
         // are read from the controller's static data at this moment and do not change afterwards.
         CreateArrays();
         CreatePoints(_roboPoints);
         CreateRobots(_robots);
         CreateTools(_roboTools);
         CreateObjectFrames(_objectFrames);
         CreateRobotFrames(_robotFrames);
         CreateCollisionObjects(_collisionObjects);
      }

      #endregion // Constructors

      #region Properties of the static data

      /// <summary>
      /// Shortcut to the <see cref="robotConfig_t"/> object.
      /// </summary>
      private static robotConfig_t RoboStaticData
      {
         get
         {
            // Null when there is no controller, no static data or no robot section, which makes
            // every Max property fall back to its default.
            controllerStaticData_t controllerStaticData = MPSingletons.Controller?.StaticData;
            return ((controllerStaticData?.RobotSpecified ?? false) ? controllerStaticData.Robot : null);
         }
      }

      public static int MaxRobots
      {
         get
         {
            robotConfig_t roboStaticData = RoboStaticData;
            // Defaults apply when a setting is absent: 8 robots, 32 each of robot frames, object
            // frames, collision objects and tools, and 1000 points.
            return ((roboStaticData == null || !roboStaticData.MaxRobotsSpecified) ? 8 : roboStaticData.MaxRobots);
         }
      }

      public static int MaxRobotFrames
      {
         get
         {
            robotConfig_t roboStaticData = RoboStaticData;
            return ((roboStaticData == null || !roboStaticData.MaxRobotFramesSpecified) ? 32 : roboStaticData.MaxRobotFrames);
         }
      }

      public static int MaxObjectFrames
      {
         get
         {
            robotConfig_t roboStaticData = RoboStaticData;
            return ((roboStaticData == null || !roboStaticData.MaxObjectFramesSpecified) ? 32 : roboStaticData.MaxObjectFrames);
         }
      }

      public static int MaxCollisionObjects
      {
         get
         {
            robotConfig_t roboStaticData = RoboStaticData;
            return ((roboStaticData == null || !roboStaticData.MaxCollisionObjectsSpecified) ? 32 : roboStaticData.MaxCollisionObjects);
         }
      }

      public static int MaxTools
      {
         get
         {
            robotConfig_t roboStaticData = RoboStaticData;
            return ((roboStaticData == null || !roboStaticData.MaxToolsSpecified) ? 32 : roboStaticData.MaxTools);
         }
      }

      public static int MaxPoints
      {
         get
         {
            robotConfig_t roboStaticData = RoboStaticData;
            return ((roboStaticData == null || !roboStaticData.MaxGTAsSpecified) ? 1000 : roboStaticData.MaxGTAs);
         }
      }

      #endregion // Properties of the static data
      #region Comparison

      /// <summary>
      /// Lengths must match exactly, and elements before startIndex are skipped; with startIndex 1,
      /// two tool arrays of 32 entries that differ only in tool 0 still match.
      /// </summary>
      private static bool MatchArrays<T>(IList<T> f1, IList<T> f2, int startIndex = 0) where T : IEquatable<T>
      {
         if (f1.Count != f2.Count)
         {
            return false;
         }
         for (int i = startIndex; i < f1.Count; ++i)
         {
            if (!f1[i].Equals(f2[i]))
            {
               return false;
            }
         }
         return true;
      }

      /// <summary>
      /// Tests whether the selected data of another object matches this one and optionally lists the kinds of data that differ.
      /// </summary>
      public bool Match(RoboData other, Options whatToMatch, List<string> messages)
      {
         // Messages follow a fixed order of points, tools, robot frames, object frames and robot
         // definitions; a difference only in collision objects returns false without adding a
         // message.
         Options differences = Diff(other, whatToMatch);
         if (differences == Options.None)
         {
            return true;
         }
         if (messages != null)
         {
            if (differences.HasFlag(Options.GTAs))
            {
               messages.Add(Localizable.StrRobotPoints);
            }
            if (differences.HasFlag(Options.Tools))
            {
               messages.Add(Localizable.StrRobotTools);
            }
            if (differences.HasFlag(Options.RobotFrames))
            {
               messages.Add(Localizable.StrRobotFrames);
            }
            if (differences.HasFlag(Options.ObjectFrames))
            {
               messages.Add(Localizable.StrObjectFrames);
            }
            if (differences.HasFlag(Options.RobotDefs))
            {
               messages.Add(Localizable.StrRobotDefinitions);
            }
         }
         return false;
      }

      /// <summary>
      /// Returns the flags of the selected data that differ from another object.
      /// </summary>
      public Options Diff(RoboData other, Options whatToMatch)
      {
         Options differences = Options.None;
         // Each selected kind is compared on its own, so the result can carry several flags; tools
         // and both frame kinds skip element 0, while points, collision objects and robots compare
         // every element.
         if (whatToMatch.HasFlag(Options.GTAs) && !MatchArrays(_roboPoints, other._roboPoints, 0))
         {
            differences |= Options.GTAs;
         }
         if (whatToMatch.HasFlag(Options.Tools) && !MatchArrays(_roboTools, other._roboTools, 1))
         {
            differences |= Options.Tools;
         }
         if (whatToMatch.HasFlag(Options.RobotFrames) && !MatchArrays(_robotFrames, other._robotFrames, 1))
         {
            differences |= Options.RobotFrames;
         }
         if (whatToMatch.HasFlag(Options.ObjectFrames) && !MatchArrays(_objectFrames, other._objectFrames, 1))
         {
            differences |= Options.ObjectFrames;
         }
         if (whatToMatch.HasFlag(Options.CollisionObjects) && !MatchArrays(_collisionObjects, other._collisionObjects, 0))
         {
            differences |= Options.CollisionObjects;
         }
         if (whatToMatch.HasFlag(Options.RobotDefs) && !MatchArrays(_robots, other._robots, 0))
         {
            differences |= Options.RobotDefs;
         }
         return differences;
      }

      #endregion // Comparison
      #region Creation of objects

      private void CreateArrays()
      {
         // Sizes come from the static-data properties, each of which may fall back to its default.
         _robots = new RuntimeRobotDef[MaxRobots];
         _robotFrames = new RobotFrame[MaxRobotFrames];
         _objectFrames = new ObjectFrame[MaxObjectFrames];
         _collisionObjects = new CollisionObject[MaxCollisionObjects];
         _roboTools = new ToolOffset[MaxTools];
         _roboPoints = new RobotTarget[MaxPoints];
      }

      /// <summary>
      /// The index equals the array position, which is the address InitGTAs uses to find each
      /// point.
      /// </summary>
      private static void CreatePoints(RobotTarget[] points)
      {
         for (int i = 0, cnt = points.Length; i < cnt; ++i)
         {
            points[i] = new RobotTarget(i);
         }
      }

      /// <summary>
      /// Copies element by element into existing objects; dst must be at least as long as src and
      /// fully populated.
      /// </summary>
      private static void CopyRobotPoints(RobotTarget[] src, RobotTarget[] dst)
      {
         int cnt = src.Length;
         for (int i = 0; i < cnt; ++i)
         {
            dst[i].Set(src[i]);
         }
      }

      private static void CreateTools(ToolOffset[] tools)
      {
         for (int i = 0, cnt = tools.Length; i < cnt; ++i)
         {
            tools[i] = new ToolOffset(i);
         }
      }

      private static void CreateObjectFrames(ObjectFrame[] frames)
      {
         for (int i = 0, cnt = frames.Length; i < cnt; ++i)
         {
            frames[i] = new ObjectFrame(i);
         }
      }

      private static void CreateRobotFrames(RobotFrame[] frames)
      {
         for (int i = 0, cnt = frames.Length; i < cnt; ++i)
         {
            frames[i] = new RobotFrame(i);
         }
      }

      private static void CreateCollisionObjects(CollisionObject[] objs)
      {
         for (int i = 0, cnt = objs.Length; i < cnt; ++i)
         {
            objs[i] = new CollisionObject(i);
         }
      }

      /// <summary>
      /// Same in-place copy for any ISettable type; dst must be at least as long as src, with every
      /// element created.
      /// </summary>
      private static void CopySettable<T>(T[] src, T[] dst) where T : ISettable<T>
      {
         for (int cnt = src.Length, i = 0; i < cnt; ++i)
         {
            dst[i].Set(src[i]);
         }
      }

      #endregion // Creation of objects
      #region Initializations

      /// <summary>
      /// A regular expression matching only numbers.
      /// </summary>
      public static readonly Regex RegexNumber = new Regex(@"^\s*[+-]?\d+\.?\d*(?:[eE][+-]?\d+)?\s*$", RegexOptions.Singleline | RegexOptions.Compiled);

      /// <summary>
      /// Every slot is cleared first, so a slot whose address is missing from the data ends up
      /// invalid and a null list leaves all slots cleared. Records with an address outside the
      /// array are ignored, and for duplicate addresses the last record wins.
      /// </summary>
      private static void InitDataArray(IEnumerable<named_orientation_t> data, PointWithOrientation[] result)
      {
         ClearDataArray(result);

         if (data != null)
         {
            foreach (named_orientation_t nor in data)
            {
               int index = nor.address;
               if (index >= 0 && index < result.Length)
               {
                  result[index].Set(nor);
               }
            }
         }
      }

      /// <summary>
      /// Same scheme as InitDataArray; each loaded point becomes valid whatever the record's active
      /// flag.
      /// </summary>
      private static void InitGTAs(IEnumerable<gta_t> data, RobotTarget[] result)
      {
         ClearDataArray(result);

         if (data != null)
         {
            foreach (gta_t gta in data)
            {
               int index = gta.address;
               
               if (index >= 0 && index < result.Length)
               {
                  result[index].Set(gta);
               }
            }
         }
      }

      /// <summary>
      /// Does not clear first; tools without a collision record keep the zero collision values left
      /// by the preceding InitDataArray, and out-of-range addresses are ignored.
      /// </summary>
      private static void InitToolCollisions(IEnumerable<named_orientation_t> data, ToolOffset[] result)
      {
         if (data != null)
         {
            foreach (named_orientation_t nor in data)
            {
               int index = nor.address;
               if (index >= 0 && index < result.Length)
               {
                  result[index].SetCollisionInfo(nor);
               }
            }
         }
      }

      private static void InitCollisionObjects(IEnumerable<named_orientation_and_size_t> data, CollisionObject[] result)
      {
         // Cleared first, then each in-range record fills its slot and marks it valid; unused
         // slots stay invalid.
         ClearDataArray(result);

         if (data != null)
         {
            foreach (named_orientation_and_size_t nos in data)
            {
               int index = nos.address;
               if (index >= 0 && index < result.Length)
               {
                  result[index].Set(nos);
               }
            }
         }
      }

      /// <summary>
      /// Clear is virtual, so subclass extras such as tool collision values, frame attachment and
      /// the joint flag are reset too; slot 0 of tools and frames also becomes invalid, unlike its
      /// state right after construction.
      /// </summary>
      private static void ClearDataArray(PointWithOrientation[] result)
      {
         for (int i = 0; i < result.Length; ++i)
         {
            result[i].Clear();
         }
      }

      /// <summary>
      /// Each robot keeps its array position as index and this RoboData as context, which the axis
      /// validation uses to reach the other robots.
      /// </summary>
      private void CreateRobots(RuntimeRobotDef[] robots)
      {
         for (int i = 0, cnt = robots.Length; i < cnt; ++i)
         {
            robots[i] = new RuntimeRobotDef(i, this);
         }
      }

      /// <summary>
      /// Undefined robots are skipped, so their -1 axis numbers never produce an error.
      /// </summary>
      public void ValidateRobots()
      {
         foreach (RuntimeRobotDef robot in _robots)
         {
            if (robot.IsDefined)
            {
               robot.CheckValidity();
            }
         }
      }

      /// <summary>
      /// A null list leaves the robots unchanged. Otherwise every robot is first undefined, then
      /// each record with an address inside the array redefines its robot and gets a new
      /// DynamicData built from it; robots without a record keep their old axes and DynamicData.
      /// </summary>
      private void InitRobotArray(RobotDefExt[] robotDefs, RuntimeRobotDef[] result)
      {
         if (robotDefs != null)
         {
            int index = 0, count = result.Length;
            for (index = 0; index < count; ++index)
            {
               ClearRobot(index);
            }
            foreach (RobotDefExt rdx in robotDefs)
            {
               index = rdx.address;
               if (index >= 0 && index < count)
               {
                  RuntimeRobotDef robot = _robots[index];
                  if (robot != null)
                  {
                     robot.Init(rdx);
                     // Built after Init so the new DynamicData sees the robot's axes when it later
                     // forwards active ids.
                     robot.DynamicData = new RuntimeRobotDef.DynamicData_t(robot, rdx);
                  }
               }
            }
         }
      }

      /// <summary>
      /// Gives every robot, defined or not, a DynamicData with zero ids and mask; the setter
      /// notifies because the reference changes.
      /// </summary>
      public void InitDynamicRobotData()
      {
         foreach (RuntimeRobotDef robot in Robots)
         {
            robot.DynamicData = new RuntimeRobotDef.DynamicData_t(robot, null);
         }
      }

      #endregion // Initializations
      #region Public methods

      /// <summary>
      /// Determines whether there is any data of the specified type in this object.
      /// </summary>
      internal bool HasData(Options dataField)
      {
         // Stops at the first kind with data. Tools and both frame kinds ignore element 0, so a
         // fresh RoboData, where only those elements are valid, reports no data.
         if (dataField.HasFlag(Options.GTAs))
         {
            if (_roboPoints.Any(x => x.IsValid))
            {
               return true;
            }
         }
         if (dataField.HasFlag(Options.Tools))
         {
            if (_roboTools.Skip(1).Any(x => x.IsValid))
            {
               return true;
            }
         }
         if (dataField.HasFlag(Options.RobotFrames))
         {
            if (_robotFrames.Skip(1).Any(x => x.IsValid))
            {
               return true;
            }
         }
         if (dataField.HasFlag(Options.ObjectFrames))
         {
            if (_objectFrames.Skip(1).Any(x => x.IsValid))
            {
               return true;
            }
         }
         if (dataField.HasFlag(Options.CollisionObjects))
         {
            if (_collisionObjects.Any(x => x.IsValid))
            {
               return true;
            }
         }
         if (dataField.HasFlag(Options.RobotDefs))
         {
            if (_robots.Any(x => x.IsDefined))
            {
               return true;
            }
         }
         return false;
      }

      /// <summary>
      /// Clears data in the objects corresponding to the specified flags.
      /// </summary>
      internal void Clear(Options whatToClear)
      {
         // Takes the same flags as HasData; robots are only undefined through ClearRobot, not
         // reset.
         if (whatToClear.HasFlag(Options.GTAs))
         {
            ClearDataArray(_roboPoints);
         }
         if (whatToClear.HasFlag(Options.Tools))
         {
            ClearDataArray(_roboTools);
         }
         if (whatToClear.HasFlag(Options.RobotFrames))
         {
            ClearDataArray(_robotFrames);
         }
         if (whatToClear.HasFlag(Options.ObjectFrames))
         {
            ClearDataArray(_objectFrames);
         }
         if (whatToClear.HasFlag(Options.CollisionObjects))
         {
            ClearDataArray(_collisionObjects);
         }
         if (whatToClear.HasFlag(Options.RobotDefs))
         {
            for (int i = 0; i < _robots.Length; ++i)
            {
               ClearRobot(i);
            }
         }
      }

      /// <summary>
      /// The index must lie inside the robots array.
      /// </summary>
      internal void ClearRobot(int index)
      {
         _robots[index].Clear();
      }

      /// <summary>
      /// Returns the first defined robot whose axes include the MC number; a negative number
      /// returns null without searching, which keeps -1 from matching an unassigned axis of a
      /// defined robot.
      /// </summary>
      internal RuntimeRobotDef RobotFromAxis(int mcAxis)
      {
         if (mcAxis >= 0)
         {
            foreach (RuntimeRobotDef robot in Robots)
            {
               if (robot.IsDefined && robot.Axes.Any(x => x.MCAxis == mcAxis))
               {
                  return robot;
               }
            }
         }
         return null;
      }

      #endregion // Public methods

      #region IIOInUseEnumerable interface

      public void EnumIoInUse(EnumIoHandlerDelegate handler, bool rps2Enabled)
      {
         // Undefined robots contribute nothing, even if jog inputs or KGIO numbers are still set
         // on them.
         foreach (RuntimeRobotDef robot in Robots)
         {
            if (robot.IsDefined)
            {
               robot.EnumIoInUse(handler, rps2Enabled);
            }
         }
      }

      #endregion // IIOInUseEnumerable interface
   }

   #endregion // RoboData class

}
