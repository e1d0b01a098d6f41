/*
 * The XML schema of a robot description, read and written with XmlSerializer. The robo root holds
 * geometry file entries, a tree of joint and assoc nodes nested through joint children, and
 * kinematic groups of several kinds whose members are plain strings. Vectors and matrices live in
 * typed fields marked XmlIgnore. They are exchanged through string properties that format and
 * parse them with Vector3Helper and MatrixHelper.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SharpDX;

namespace Jalvador.Lib3D.Model.XML
{
    public class node
    {
        [XmlAttribute]
        public string name;

        /// <summary>
        /// When visible is true the attribute is left out on write. The initializer supplies true
        /// when the attribute is missing on read.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue (true)]
        public bool visible = true;
    }

    public class geometry
    {
        [XmlAttribute]
        public string file;

        [XmlAttribute]
        public string prefix;

        [XmlAttribute]
        public string suffix;

        /// <summary>
        /// The attribute is left out on write when hint equals Auto.
        /// </summary>
        [XmlAttribute]
        [System.ComponentModel.DefaultValue (typeof(CadRobo.GeometrySourceType), "Auto")]
        public CadRobo.GeometrySourceType hint;

        [XmlIgnore]
        public Matrix transform;

        [XmlIgnore]
        public bool hasTransform;

        [XmlAttribute ("transform")]
        public string transformString
        {
            get
            {
                // Returning null keeps the transform attribute out of the output when no transform
                // was set.
                if (!hasTransform)
                    return null;
                else
                    return MatrixHelper.ToString (ref transform);
            }
            set
            {
                // Resets first. An empty or blank value then leaves an identity transform with
                // hasTransform false. A malformed value throws from MatrixHelper after the reset.
                hasTransform = false;
                transform = Matrix.Identity;
                if (!string.IsNullOrWhiteSpace (value))
                {
                    transform = MatrixHelper.FromString (value);
                    hasTransform = true;
                }
            }
        }
    }

    public class assoc : node { }

    public class joint : node
    {
        [XmlAttribute]
        public Joint.JointType type;

        /// <summary>
        /// Children are written directly inside this joint, as joint or assoc elements chosen by
        /// their runtime type.
        /// </summary>
        [XmlElement ("joint", Type = typeof(joint))]
        [XmlElement ("assoc", Type = typeof(assoc))]
        public List<node> children;

        [XmlIgnore]
        public Vector3 pointBase;

        [XmlIgnore]
        public Vector3 axisZ;

        [XmlIgnore]
        public Vector3 axisX;

        [XmlAttribute]
        public float move_base;

        [XmlAttribute]
        public float move_min;

        [XmlAttribute]
        public float move_max;

        [XmlAttribute]
        public string kinematic_group;

        [XmlAttribute ("pointBase")]
        public string pointBaseString
        {
            // Always written. A missing attribute leaves pointBase at zero, but an empty or blank
            // one makes FromString throw.
            get { return Vector3Helper.ToString (ref pointBase); }
            set { pointBase = Vector3Helper.FromString (value); }
        }

        [XmlAttribute ("axisZ")]
        public string axisZString
        {
            get { return Vector3Helper.ToString (ref axisZ); }
            set { axisZ = Vector3Helper.FromString (value); }
        }

        [XmlAttribute ("axisX")]
        public string axisXString
        {
            // A zero axisX counts as absent: it is not written, and an empty value reads back as
            // zero.
            get { return axisX == Vector3.Zero ? null : Vector3Helper.ToString (ref axisX); }
            set { axisX = string.IsNullOrEmpty (value) ? Vector3.Zero : Vector3Helper.FromString (value); }
        }
    }

    public class kinematic_group
    {
        [XmlAttribute]
        public string name;

        [XmlAttribute]
        public string owner;
    }

    public class cardan_shaft : kinematic_group
    {
        public string active;
        public string hinge1;
        public string hinge2;
        public string linear;
        public string hinge3;
        public string hinge4;
    }

    public class delta3 : kinematic_group
    {
        public string @base;
        public string active1;
        public string active2;
        public string active3;
        public string passive1;
        public string passive2;
        public string passive3;
        public string passive1L;
        public string passive2L;
        public string passive3L;
        public string passive1R;
        public string passive2R;
        public string passive3R;
        public string effector1;
        public string effector2;
        public string effector3;
        public string effector;

        /// <summary>
        /// Written as repeated centralAxis elements with no wrapping element.
        /// </summary>
        [XmlElement ("centralAxis")]
        public string[] centralAxes;
    }

    public class ref_axis
    {
        [XmlAttribute]
        public string name;

        [XmlAttribute]
        [System.ComponentModel.DefaultValue (0.0f)]
        public float offset;

        [XmlAttribute]
        [System.ComponentModel.DefaultValue (1.0f)]
        public float scale;

        /// <summary>
        /// XmlSerializer does not apply DefaultValue when reading. The constructor therefore sets
        /// the values an omitted offset and scale stand for.
        /// </summary>
        public ref_axis ()
        {
            offset = 0.0f;
            scale = 1.0f;
        }
    }

    public class aux_axis
    {
        [XmlAttribute]
        public string name;

        /// <summary>
        /// Written as repeated ref elements directly inside aux_axis.
        /// </summary>
        [XmlElement ("ref")]
        public ref_axis[] refs;
    }
    
    public class parallel_robot : kinematic_group
    {
        public string @base;
        public string activeL;
        public string activeR;
        public string passiveL;
        public string passiveR;
        public string effectorL;
        public string effectorR;
        
        [XmlElement ("centralAxis")]
        public string[] centralAxes;

        /// <summary>
        /// With no attribute, the array becomes an auxAxes wrapper holding aux_axis elements.
        /// </summary>
        public aux_axis[] auxAxes;
    }

    public class universal_joint : kinematic_group
    {
        public string active;
        public string hinge1;
        public string hinge2;
    }

    public class robo
    {
        [XmlAttribute ("known_model_id")]
        public string known_model_id;

        [XmlAttribute ("environment_map")]
        public string environment_map;

        /// <summary>
        /// Written as a geometries wrapper holding one geometry element per entry.
        /// </summary>
        public List<geometry> geometries;

        /// <summary>
        /// The top-level nodes sit inside a tree element, each written as joint or assoc by runtime
        /// type.
        /// </summary>
        [XmlArray ("tree")]
        [XmlArrayItem ("joint", Type = typeof(joint))]
        [XmlArrayItem ("assoc", Type = typeof(assoc))]
        public List<node> children;

        /// <summary>
        /// Inside a kinematic_groups wrapper, each group is written as an element named after its
        /// concrete type.
        /// </summary>
        [XmlArrayItem ("delta3", Type = typeof(delta3))]
        [XmlArrayItem ("universal_joint", Type = typeof(universal_joint))]
        [XmlArrayItem ("cardan_shaft", Type = typeof(cardan_shaft))]
        [XmlArrayItem ("parallel_robot", Type = typeof(parallel_robot))]
        public List<kinematic_group> kinematic_groups;
    }
}
