/*
 * Reads and writes the XML robot format through a shared XmlSerializer, and imports RoKiSim robot
 * definitions. Loading deserializes the document, loads the listed geometry relative to the robot
 * file's folder, then rebuilds the joint tree and moves named meshes under their joints; saving
 * walks the node tree in the other direction. RoKiSim import chains a transform per axis into a
 * joint hierarchy and attaches STL files found by name prefix in the same folder, with custom STL
 * options that read colour and tool lines. Static helpers detect each format by its root element
 * and list the geometry files a definition refers to.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Serialization;
using Jalvador.Lib3D.Model.XML;
using Jalvador.Lib3D.Properties;
using SharpDX;
using String = System.String;

namespace Jalvador.Lib3D.Model
{
    partial class CadRobo
    {
        private const string HasGeometry_PropertyName = "HasGeometry";

        /// <summary>
        /// Tests if a given file exists, is readable as XML and starts with a robo element
        /// </summary>
        /// <param name="filename">CHecker file name</param>
        /// <returns>true == a very likely XML RoBo file</returns>
        public static bool IsXmlFile(string filename)
        {
            if (!File.Exists(filename))
                return false;
            try
            {
                // IsStartElement moves past the XML declaration, whitespace and comments before
                // testing, so a leading declaration does not matter. Any read error, such as a
                // plain text file, yields false instead of an exception.
                using (var reader = XmlReader.Create(filename))
                {
                    reader.Read();
                    return reader.IsStartElement("robo");
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Geometry has to be loaded before OnLoadProcessChildren runs, because assoc entries only
        /// re-parent meshes that already exist under the robot.
        /// </summary>
        public void LoadXMLRoboFile(string fileName, List<string> problemLog)
        {
            XML.robo roboXml;
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                // A document whose root is not robo makes Deserialize throw
                // InvalidOperationException.
                roboXml = _xmlSerializer.Deserialize(fs) as XML.robo;
            }
            // ResolveEnvironmentMap receives the robot file name together with the stored map
            // value.
            EnvironmentMap = ResolveEnvironmentMap(fileName, roboXml.environment_map);
            if (roboXml.geometries != null && roboXml.geometries.Count > 0)
            {
                // Each geometry entry keeps its file, optional transform, prefix and suffix; its
                // hint enum is turned into a reader hint string by HintFromType.
                _geometrySources.AddRange(roboXml.geometries
                                                 .Select(g =>
                                                         GeometrySource.Create(g.file, g.transform, g.prefix,
                                                                               g.suffix, HintFromType(g.hint))));
                // Model files resolve against the folder of the robot file, the same folder
                // SaveRobot copies data files into.
                var path = Path.GetDirectoryName(fileName);
                foreach (var modelSource in _geometrySources)
                {
                    modelSource.LoadContent(path, this, null, problemLog);
                }
            }
            OnLoadProcessChildren(this, roboXml.children);
        }

        /// <summary>
        /// Deserializes the whole file only to list the geometry file names as written. A file
        /// without geometries yields an empty sequence. The Select runs lazily over the
        /// deserialized object, so closing the stream does not affect it.
        /// </summary>
        private static IEnumerable<string> EnumGeometrySourceFilesXml(string fileName)
        {
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                var roboXml = _xmlSerializer.Deserialize(fs) as XML.robo;
                if (roboXml.geometries == null)
                    return Enumerable.Empty<string>();
                return roboXml.geometries.Select(g => g.file);
            }
        }

        /// <summary>
        /// Recursively mirrors the XML node tree. A joint element becomes a Joint under parent, and
        /// its own children are processed under that joint. An assoc element moves an existing mesh
        /// under parent; the name is searched from the robot root, not from parent, so a mesh is
        /// found wherever the geometry loader placed it. Empty or unmatched assoc names and other
        /// node kinds are ignored.
        /// </summary>
        private void OnLoadProcessChildren(Node parent, List<XML.node> children)
        {
            if (children == null || children.Count == 0)
                return;
            foreach (var xmlChild in children)
            {
                var joint = xmlChild as Jalvador.Lib3D.Model.XML.joint;
                var assoc = xmlChild as Jalvador.Lib3D.Model.XML.assoc;
                if (joint != null)
                {
                    // Arguments are max, min, then zero movement, the same order as
                    // JointConstructor.Construct. Hidden is the inverse of the stored visible
                    // flag.
                    Joint jnt = new Joint(joint.type, joint.move_max, joint.move_min, joint.move_base)
                        {
                            Name = joint.name,
                            Hidden = !joint.visible,
                        };
                    // Places the joint from its base point and Z axis, as the legacy loader does.
                    jnt.SetWorldToLocal(joint.pointBase, joint.axisZ);
                    parent.AddChild(jnt);
                    OnLoadProcessChildren(jnt, joint.children);
                }
                else
                {
                    if (assoc != null)
                    {
                        if (!String.IsNullOrEmpty(assoc.name))
                        {
                            string assignName = assoc.name.Trim();
                            ISpatialObject geometryFile = SpatialObject.FindChildByName(this, assignName, true);
                            if (geometryFile != null)
                            {
                                geometryFile.Parent = parent;
                                geometryFile.Hidden = !assoc.visible;
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Static, so the serializer for XML.robo is built once and shared by every load and save
        /// in the process.
        /// </summary>
        private static XmlSerializer _xmlSerializer =
            new XmlSerializer(typeof (XML.robo));

        /// <summary>
        /// Mapping an empty prefix to the empty namespace keeps the serializer from writing the xsi
        /// and xsd declarations on the root element.
        /// </summary>
        private static XmlSerializerNamespaces _xmlNamespaces =
            new XmlSerializerNamespaces(new[] {new XmlQualifiedName("", "")});

        /// <summary>
        /// Output settings used by WriteAsXML: UTF-8 with indentation.
        /// </summary>
        private static XmlWriterSettings _xmlSettings = new XmlWriterSettings()
            {
                Encoding = System.Text.Encoding.UTF8,
                Indent = true
            };

        /// <summary>
        /// Builds an XML.robo from the live node tree and the geometry sources, then serializes it.
        /// geometries stays null when the robot has no sources.
        /// </summary>
        public void WriteAsXML(TextWriter writer)
        {
            XML.robo roboXml = new XML.robo();
            roboXml.environment_map = EnvironmentMap;
            OnSaveProcessChildren(this, ref roboXml.children);
            if (_geometrySources.Count > 0)
            {
                // The transform is stored through GetValueOrDefault, and hasTransform records
                // whether the source had one. Without the flag, the default matrix would not show
                // whether a transform existed.
                roboXml.geometries = _geometrySources.Select(g => new geometry() {file = g.ModelFile, prefix = g.NamePrefix, suffix = g.NameSuffix, hint = TypeFromHint(g.ReaderHint), transform = g.Transform.GetValueOrDefault(), hasTransform = g.Transform.HasValue}).ToList();
            }
            using (var xmlWriter = XmlWriter.Create(writer, _xmlSettings))
            {
                _xmlSerializer.Serialize(xmlWriter, roboXml,_xmlNamespaces);
            }
        }

        /// <summary>
        /// Inverse of OnLoadProcessChildren. Joints become joint elements and named meshes become
        /// assoc elements. Any other node is not written itself, but its children are added to the
        /// current list. The list is passed by ref and created only when the first entry arrives,
        /// so a level with nothing to write stays null.
        /// </summary>
        private void OnSaveProcessChildren(ISpatialObject node, ref List<XML.node> children)
        {
            {
                var joint = node as Joint;
                if (joint != null)
                {
                    if (children == null)
                        children = new List<XML.node>();
                    var newNode = new XML.joint()
                        {
                            name = joint.Name,
                            visible = !joint.Hidden,
                            type = joint.Type,
                            pointBase = joint.BasePoint,
                            axisZ = joint.Axis,

                            move_min = joint.MinMovement,
                            move_max = joint.MaxMovement,
                            move_base = joint.ZeroMovement
                        };
                    children.Add(newNode);
                    // A joint's children go into the new element's own list, which keeps the
                    // nesting needed to rebuild parent links on load.
                    if (joint.HasChildren)
                    {
                        foreach (var c in joint.Children)
                        {
                            OnSaveProcessChildren(c, ref newNode.children);
                        }
                    }
                    return;
                }
            }
            {
                var assoc = node as Mesh;
                if (assoc != null)
                {
                    // Unnamed meshes are skipped because loading finds assoc targets only by name.
                    // Children of a mesh are never visited.
                    if (string.IsNullOrWhiteSpace(assoc.Name))
                        return;

                    if (children == null)
                        children = new List<XML.node>();
                    var newNode = new XML.assoc()
                        {
                            name = assoc.Name,
                            visible = !assoc.Hidden,
                        };
                    children.Add(newNode);
                    return;
                }

                // This branch is reached for the robot itself and for any node that is neither
                // joint nor mesh; their children are written at the same level.
                if (node.HasChildren)
                {
                    foreach (var c in node.Children)
                    {
                        OnSaveProcessChildren(c, ref children);
                    }
                }
            }
        }

        /// <summary>
        /// return true if the file starts with a RoKiSim robot_definition element
        /// </summary>
        /// <param name="filename">Checker file name</param>
        /// <returns>true == with high probability a RoKiSim robot file</returns>
        public static bool IsRoKiSimRobotFile(string filename)
        {
            // Same root element test as IsXmlFile, here for robot_definition.
            if (!File.Exists(filename))
                return false;
            try
            {
                using (var reader = XmlReader.Create(filename))
                {
                    reader.Read();
                    return reader.IsStartElement("robot_definition");
                }
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads a RoKiSim robot definition; an unquoted name attribute of robot_dk is quoted before parsing
        /// </summary>
        private static RoKiSim_Definition DeserializeRoKiSimFromXML(string fileName)
        {
            var serializer = new XmlSerializer(typeof (RoKiSim_Definition));
            var xmlText = File.ReadAllText(fileName);
            // Quotes a bare attribute value on robot_dk, which XmlReader would reject: <robot_dk
            // name=ArmA> becomes <robot_dk name="ArmA">. The lookbehind and lookahead restrict the
            // match to the word between name= and >. Values that are already quoted do not match,
            // because a quote is not a word character.
            var fixedText = Regex.Replace(xmlText, @"(?<=robot_dk\s+name=)([\w\d]+)(?=>)", "\"$1\"",
                                          RegexOptions.Multiline);
            using (var reader = new StringReader(fixedText))
            {
                return serializer.Deserialize(reader) as RoKiSim_Definition;
            }
        }

        /// <summary>
        /// XmlSerializer mapping of a RoKiSim robot definition. robot_dk holds one axis element per
        /// axis, robot_geometry lists geometry elements, and the CAD elements scale and place the
        /// mesh data.
        /// </summary>
        [XmlRoot("robot_definition")]
        public class RoKiSim_Definition
        {
            [XmlArray("robot_dk"), XmlArrayItem("axis")]
            public RoKiSim_Axis[] Axes { get; set; }

            [XmlArray("robot_geometry"), XmlArrayItem("geometry")] 
            public RoKiSim_Geometry[] Geometries { get; set; }

            public CAD_base CAD_base { get; set; }
            public CAD_scale CAD_scale { get; set; }
            public CAD_offsets CAD_offsets { get; set; }
        }

        /// <summary>
        /// LoadRoKiSimXMLFile builds each axis frame from d, theta, a and alpha, with the angles in
        /// degrees, and uses limsup and liminf as the joint limits.
        /// </summary>
        public class RoKiSim_Axis
        {
            [XmlAttribute] public string id { get; set; }
            [XmlAttribute] public float minvalue { get; set; }
            [XmlAttribute] public float maxvalue { get; set; }
            [XmlAttribute] public float limsup { get; set; }
            [XmlAttribute] public float liminf { get; set; }
            [XmlAttribute] public float alpha { get; set; }
            [XmlAttribute] public float a { get; set; }
            [XmlAttribute] public float theta { get; set; }
            [XmlAttribute] public float d { get; set; }
        }
        /// <summary>
        /// geo is the name prefix of the STL files to load; name is matched against an axis id.
        /// </summary>
        public class RoKiSim_Geometry
        {
            [XmlAttribute]
            public string geo { get; set; }
            [XmlAttribute]
            public string name { get; set; }
        }
        /// <summary>
        /// Placement of the CAD data. LoadRoKiSimXMLFile subtracts x, y and z, and rotates by the
        /// negated rx, ry and rz in degrees.
        /// </summary>
        public class CAD_base
        {
            [XmlAttribute]
            public float x { get; set; }
            [XmlAttribute]
            public float y { get; set; }
            [XmlAttribute]
            public float z { get; set; }
            [XmlAttribute]
            public float rx { get; set; }
            [XmlAttribute]
            public float ry { get; set; }
            [XmlAttribute]
            public float rz { get; set; }
        }
        /// <summary>
        /// Uniform scale applied to the STL data before the base offset.
        /// </summary>
        public class CAD_scale
        {
            [XmlAttribute]
            public float FACTOR { get; set; }
        }
        public class CAD_offsets
        {
            [XmlAttribute]
            public float cad_theta1 { get; set; }
            [XmlAttribute]
            public float cad_theta2 { get; set; }
            [XmlAttribute]
            public float cad_theta3 { get; set; }
            [XmlAttribute]
            public float cad_theta4 { get; set; }
            [XmlAttribute]
            public float cad_theta5 { get; set; }
            [XmlAttribute]
            public float cad_theta6 { get; set; }
        }

        /// <summary>
        /// STL import options that read a colour line in the solid header and accept normal and
        /// endtool lines; PostProcessMesh turns the colour into a material. Color and hasColor are
        /// instance fields, so they stay set for every later mesh handled by the same instance.
        /// </summary>
        public class STLOptionsRoKiSimRobot : STLImport.Options
        {
            public SharpDX.Color3 Color = new Color3();
            public bool hasColor = false;
            public override bool ParseTextLine(STLImport.Progress progress, string[] tokens)
            {
                // A four-token color line is accepted at any stage but only read at the solid
                // stage. The values are stored in reverse order: "color 0.1 0.2 0.3" gives
                // Color[0] = 0.3, Color[1] = 0.2 and Color[2] = 0.1.
                if ((tokens.Length == 4) && "color".Equals(tokens[0], StringComparison.InvariantCultureIgnoreCase))
                {
                    if (progress != STLImport.Progress.solid)
                        return true;
                    for (int i = 0; i < 3; i++)
                    {
                        Color[i] =
                            float.Parse(tokens[3 - i], System.Globalization.CultureInfo.InvariantCulture);
                    }
                    hasColor = true;
                    return true;
                }
                // A four-token normal line at the normal stage and any endtool line are accepted
                // without effect. Every other line returns false.
                if ((progress == STLImport.Progress.normal) &&
                    (tokens.Length == 4) &&
                    "normal".Equals(tokens[0], StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                if ("endtool".Equals(tokens[0], StringComparison.InvariantCultureIgnoreCase))
                {
                    return true;
                }
                return false;
            }

            /// <summary>
            /// Acts only when a colour was read. Ambient takes the full colour and diffuse and
            /// specular take a quarter of it, so 0.8 gives 0.2; power is 96 and alpha is 1.
            /// </summary>
            public override void PostProcessMesh(Mesh mesh)
            {
                if (hasColor)
                    mesh.Material = new ObjectMaterial(null)
                        {
                            Material =
                                new Jalvador.Lib3D.Render.BoxedMaterial(new Jalvador.Lib3D.Render.Material()
                                    {
                                        Alpha = 1f,
                                        Ambient = Color,
                                        Diffuse = Color * 0.25f,
                                        Specular = Color * 0.25f,
                                        Power = 96
                                    }),
                        };
            }
        }

        /// <summary>
        /// Tool variant that gives the robot options the first chance at each line. It then reads,
        /// only at the solid stage, "H=" followed by six numbers into cooefs in order, and
        /// "toolparts n" into toolparts.
        /// </summary>
        public class STLOptionsRoKiSimTool : STLOptionsRoKiSimRobot
        {
            public readonly float[] cooefs = new float[6];
            public int toolparts;

            public override bool ParseTextLine(STLImport.Progress progress, string[] tokens)
            {
                if (base.ParseTextLine(progress, tokens))
                    return true;

                if (progress == STLImport.Progress.solid
                    && tokens.Length == 7
                    && "H=".Equals(tokens[0], StringComparison.InvariantCultureIgnoreCase))
                {
                    for (int i = 0; i < 6; i++)
                    {
                        cooefs[i] = float.Parse(tokens[i + 1],
                                           System.Globalization.CultureInfo.InvariantCulture);
                    }
                    return true;
                }

                if ((progress == STLImport.Progress.solid) && // first field
                    (tokens.Length == 2) &&
                    "toolparts".Equals(tokens[0], StringComparison.InvariantCultureIgnoreCase))
                {
                    toolparts = int.Parse(tokens[1]);
                    return true;
                }
                return false;
            }
        }

        /// <summary>
        /// Builds a serial chain. Axis 0 is the pedestal and gets no joint; every later axis
        /// becomes a rotary joint under the previous one. Each axis's STL files are attached to the
        /// joint current at that step, which is the robot itself for axis 0. Throws when the file
        /// defines no axes.
        /// </summary>
        public void LoadRoKiSimXMLFile(string fileName, List<string> problemLog)
        {
            var rokisimDef = DeserializeRoKiSimFromXML(fileName);

            var axes = rokisimDef.Axes;
            var geoms = rokisimDef.Geometries;
            // A missing robot_dk element leaves Axes null, which counts as zero axes.
            var nAxis = rokisimDef.Axes == null ? 0 : rokisimDef.Axes.Length;
            if (nAxis == 0)
                throw new ApplicationException(string.Format(Localizable.StrNoAxisDefinitionsFoundIn_0_, fileName));
            // cumulative is the product of all axis steps so far, that is, the frame of the
            // current axis in the base frame.
            Matrix cumulative = Matrix.Identity;
            Node lastJoint = this;
            for (int i=0; i< nAxis;i++)
            {
                var anAxis = axes[i];
                if (i >0) //0 is pedestial
                {
                    // limsup becomes the max movement and liminf the min movement; zero movement
                    // is 0.
                    var jnt = new Joint(Joint.JointType.Rotary, anAxis.limsup,anAxis.liminf,0f) 
                        { Name = anAxis.id, };
                    
                    lastJoint.AddChild(jnt);
                    lastJoint = jnt;

                    // One axis step: move d along Z, turn theta about Z, move a along X, turn
                    // alpha about X. SharpDX uses row vectors, so the left factor acts first, and
                    // premultiplying onto cumulative places the new step inside the frames of the
                    // earlier axes.
                    var placeInRokiSimWorld = Matrix
                        .Translation(new Vector3(0f, 0f, anAxis.d))*
                        Matrix.RotationZ(MathUtil.DegreesToRadians(anAxis.theta))*
                        Matrix.Translation(new Vector3(anAxis.a, 0, 0))*
                        Matrix.RotationX(MathUtil.DegreesToRadians(anAxis.alpha));
                    cumulative = placeInRokiSimWorld * cumulative;
                    // Passes the frame origin, its Z row (Backward in SharpDX) as the axis, and
                    // its X row (Right) as the second direction.
                    jnt.SetWorldToLocal(cumulative.TranslationVector, cumulative.Backward, cumulative.Right);
                }
                // geoms is null when robot_geometry is absent; the joints are still built.
                if(geoms!=null)
                {
                    // The geometry whose name equals the axis id belongs to that axis. An axis
                    // without one gets no meshes.
                    var geom = geoms.FirstOrDefault(g => (g.name == anAxis.id));
                    if (geom!=null)
                    {
                        // The same matrix is used for every axis: scale first, then remove the CAD
                        // base offset, then apply the negated rotations in X, Y, Z order.
                        Matrix transform = Matrix.Scaling(rokisimDef.CAD_scale.FACTOR) 
                            * Matrix.Translation(new Vector3(-rokisimDef.CAD_base.x, -rokisimDef.CAD_base.y, -rokisimDef.CAD_base.z))
                            * Matrix.RotationX(MathUtil.DegreesToRadians(-rokisimDef.CAD_base.rx))
                            * Matrix.RotationY(MathUtil.DegreesToRadians(-rokisimDef.CAD_base.ry))
                            * Matrix.RotationZ(MathUtil.DegreesToRadians(-rokisimDef.CAD_base.rz));
                        var path = Path.GetDirectoryName(fileName);
                        // Every STL file in the definition's folder whose name starts with geo is
                        // taken, so one geometry entry can produce several sources.
                        var stlFiles = Directory.GetFiles(path, geom.geo+"*.STL");
                        var opts = new STLOptionsRoKiSimRobot();
                        foreach (var fileN in stlFiles)
                        {
                        
                            // Only the file name is stored, because LoadContent combines it with
                            // path again.
                            var gs = GeometrySource.Create(Path.GetFileName(fileN),transform,null,null, "rokisim_robot");
                            _geometrySources.Add(gs);
                            // The callback runs synchronously inside LoadContent, so it sees
                            // lastJoint as it is for this axis. It adds each mesh to that joint
                            // after the reader has parented the mesh to the robot.
                            gs.LoadContent(path, this, (s,o)=>lastJoint.AddChild(o), problemLog);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Lists the same STL files the loader would pick, but as full paths from
        /// Directory.GetFiles. The other Enum methods return names as written in the definition.
        /// </summary>
        private static IEnumerable<string> EnumGeometrySourceFilesRoKiSim(string fileName)
        {
            var rokisimDef = DeserializeRoKiSimFromXML(fileName);
            var geoms = rokisimDef.Geometries;
            var path = Path.GetDirectoryName(fileName);
            var result = new List<string>();
            if (geoms == null)
                return result;
            foreach (var geom in geoms)
            {
                var objFiles = Directory.GetFiles(path, geom.geo + "*.STL");
                result.AddRange(objFiles);
            }
            return result;
        }
    }
}
