/*
 * Defines the robot node, its geometry sources and its entry points for loading, saving and
 * merging. FromFile picks a loader by extension and root element, and each loader fills
 * _geometrySources and the child tree. GeometrySource.LoadContent reads each model file once and
 * applies its transform and name prefix and suffix to every imported node. Saving writes the
 * definition and copies the loaded data files next to it; TransferContentFrom moves children and
 * sources from another robot after checking for shared files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using SharpDX;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D.Model
{
    /// <summary>
    /// Provides a 3D model of a robot based on its joints and the 3D-geometry of its links and tools.
    /// </summary>
    public partial class CadRobo : Node
    {
        /// <summary>
        /// Extension of robot definition files. FromFile then chooses between XML and legacy text
        /// by looking at the content.
        /// </summary>
        public const string RoboFileExtension = ".mprobo";

        /// <summary>
        /// Collects the values of one legacy joint block until the whole file has been read. The
        /// defaults are origin, Z axis, rotary type and all movements zero, so a block only needs
        /// the lines that differ.
        /// </summary>
        private class JointConstructor
        {
            public List<string> parts;
            public Vector3 basePoint;
            public Vector3 vecAxis;
            public Matrix orientation;

            public string jointName;
            public string parentName;
            public Joint.JointType jointType;
            public float maxMovement;
            public float minMovement;
            public float zeroPositionMovement;

            public JointConstructor()
            {
                parts = new List<string>();
                basePoint = Vector3.Zero;
                vecAxis = Vector3.UnitZ;
                orientation = Matrix.Identity;
                jointName = null;
                parentName = null;
                jointType = Joint.JointType.Rotary;
                maxMovement = minMovement = zeroPositionMovement = 0;
            }

            /// <summary>
            /// Returns null for a constructor without a name. A named one becomes a Joint placed by
            /// its base point and axis.
            /// </summary>
            public Joint Construct()
            {
                if (!string.IsNullOrEmpty(jointName))
                {
                    Joint newJoint = new Joint(jointType, maxMovement, minMovement, zeroPositionMovement)
                    {
                        Name = jointName
                    };
                    newJoint.SetWorldToLocal(basePoint, vecAxis);
                    return newJoint;
                }
                return null;
            }
        }

        private partial class GeometrySource
        {
            internal enum SrcType
            {
                Obj, Stl, Unknown
            }

            /// <summary>
            /// Reader contract: ReadData imports the file, parents each created object to target
            /// and reports it through onAdded.
            /// </summary>
            internal interface SourceReader
            {
                SrcType FileType { get;  }
                void ReadData(string dataPath, DataFileSet dataFiles, CadRobo target, SpatialObjectHandler onAdded, List<String> problemLog);
            }

            class SourceReaderObj : SourceReader
            {
                public SrcType FileType { get { return SrcType.Obj; } }

                /// <summary>
                /// Each object returned by OBJImport is parented to the robot and reported; a null
                /// result adds nothing. dataFiles is passed on to the importer.
                /// </summary>
                public void ReadData(string fileAndPath, DataFileSet dataFiles, CadRobo target,
                                     SpatialObjectHandler onAdded, List<string> problemLog)
                {
                    var importedObj = OBJImport.FromOBJ(fileAndPath, dataFiles, problemLog);
                    if (importedObj != null)
                    {
                        // Every imported mesh is handed over to target.
                        foreach (var child in importedObj)
                        {
                            child.Parent = target;
                            if (onAdded != null)
                                onAdded(target, child);
                        }
                    }
                }
            }

            class SourceReaderStl : SourceReader
            {
                private STLImport.Options _options;

                /// <summary>
                /// Only the two RoKiSim hints select special options. Any other hint, including
                /// null, leaves _options null for FromSTL.
                /// </summary>
                public SourceReaderStl(string hint)
                {
                    switch (hint)
                    {
                        case "rokisim_robot": _options = new STLOptionsRoKiSimRobot(); break;
                        case "rokisim_tool": _options = new STLOptionsRoKiSimTool(); break;
                    }
                        
                }

                public SrcType FileType { get { return SrcType.Stl; } }

                public void ReadData(string fileAndPath, DataFileSet dataFiles, CadRobo target,
                                     SpatialObjectHandler onAdded, List<string> problemLog)
                {
                    // The STL path is added to dataFiles, the set that CopyFilesTo and the
                    // collision checks work from.
                    var mesh = STLImport.FromSTL(fileAndPath, _options, problemLog);
                    dataFiles.AddDataName(fileAndPath);
                    mesh.Parent = target;
                    if (onAdded != null)
                        onAdded(target, mesh);
                }
            }

            /// <summary>
            /// Reader is fixed at creation, and Transform, when set, replaces the LocalTransform of
            /// every node the file reports. _dataFiles is set only by LoadContent; copying,
            /// collision checks and ContainsFile do nothing useful before that.
            /// </summary>
            internal readonly SourceReader Reader;
            internal readonly Matrix? Transform;
            private DataFileSet _dataFiles;

            /// <summary>
            /// A reader from ReaderFromHint takes precedence. Otherwise the extension decides,
            /// ignoring case. Null means unsupported, which LoadContent later turns into
            /// NotSupportedException. meshesOnly only reaches ReaderFromHint.
            /// </summary>
            private static SourceReader ReaderFromFile(string fileName, string hint, bool meshesOnly)
            {
                var typedReader = ReaderFromHint(fileName, hint, meshesOnly);
                if (typedReader != null)
                    return typedReader;
                string fileLower = Path.GetExtension(fileName).ToLower();
                if (fileName.EndsWith(".obj", StringComparison.OrdinalIgnoreCase))
                {
                    return new SourceReaderObj();
                }
                if (fileName.EndsWith(".stl", StringComparison.OrdinalIgnoreCase))
                {
                    return new SourceReaderStl(hint);
                }
                return null;
            }

            /// <summary>
            /// True for .obj and .stl names, or when ReaderFromHint returns a reader with no hint.
            /// </summary>
            internal static bool IsSupportedFile(string fileName)
            {
                return fileName.EndsWith(".obj", StringComparison.OrdinalIgnoreCase) ||
                       fileName.EndsWith(".stl", StringComparison.OrdinalIgnoreCase) ||
                       ReaderFromHint(fileName, null, false) != null;
            }

            private GeometrySource(string modelFile, Matrix? transform, SourceReader reader,
                                   string namePrefix, string nameSufix, string hint)
            {
                ModelFile = modelFile;
                Transform = transform;
                NamePrefix = namePrefix;
                NameSuffix = nameSufix;
                Reader = reader;
                ReaderHint = hint;
            }

            /// <summary>
            /// Returns a source even when no reader fits; such a source fails only when LoadContent
            /// is called.
            /// </summary>
            internal static GeometrySource Create(string modelFile, Matrix? transform = null, 
                string namePrefix = null, string nameSufix = null, string hint=null, bool meshesOnly = false)
            {
                var reader = ReaderFromFile(modelFile,hint,meshesOnly);
                return new GeometrySource(modelFile, transform, reader, namePrefix, nameSufix, hint);
            }

            internal string ModelFile { get; private set; }
            internal string NamePrefix { get; private set; }
            internal string NameSuffix { get; private set; }
            internal string ReaderHint { get; private set; }
            internal bool IsLoaded { get; private set; }
            
            /// <summary>
            /// Reads the model once; later calls return immediately. The file is resolved against
            /// dataPath and must lie inside it and exist, otherwise IOException is thrown. IsLoaded
            /// is set only after ReadData returns, so a failed load can be tried again.
            /// </summary>
            internal void LoadContent(string dataPath, CadRobo target, SpatialObjectHandler onAdded, List<string> problemLog)
            {
                if (IsLoaded)
                    return;
                // Path.Combine returns an absolute ModelFile unchanged, so such a path is judged
                // as it stands by IsWithinFolder.
                var fullFileName = Path.Combine(dataPath, ModelFile);
                if (!IsWithinFolder(dataPath, fullFileName))
                    throw new IOException(string.Format("The file {0} lies outside the folder {1}", ModelFile, dataPath));
                if (!File.Exists(fullFileName))
                    throw new IOException(string.Format(Localizable.StrFileXDoesNotExist, fullFileName));
                _dataFiles = new DataFileSet(fullFileName);
                if (Reader != null)
                {
                    // Before the caller's callback sees a reported node, the node gets the
                    // source's transform, and the name affixes are applied to it and all its
                    // descendants.
                    Reader.ReadData(fullFileName, _dataFiles, target, (o,s)=>
                    {
                        if (Transform != null)
                            s.LocalTransform = Transform.Value;
                        CadRobo.RenameNodes(s, NamePrefix, NameSuffix);
                        if (onAdded != null)
                            onAdded(o,s);
                    }, problemLog);
                }
                else
                {
                    throw new NotSupportedException(Localizable.StrUnsupportedFileType + ModelFile);
                }
                IsLoaded = true;
            }

            /// <summary>
            /// Compares fully resolved paths, ignoring case, so ".." segments are judged by where
            /// they end up. The appended separator stops a sibling folder with a longer name from
            /// matching: folder C:\robots accepts C:\robots\arm.stl but rejects C:\robots2\arm.stl
            /// and C:\robots\..\arm.stl. An empty folder means the current directory.
            /// </summary>
            private static bool IsWithinFolder(string folder, string file)
            {
                var root = Path.GetFullPath(string.IsNullOrEmpty(folder) ? "." : folder);
                if (!root.EndsWith(Path.DirectorySeparatorChar.ToString()))
                    root += Path.DirectorySeparatorChar;
                var full = Path.GetFullPath(file);
                return full.StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }

            /// <summary>
            /// Copies nothing for a source that was never loaded, or when the destination equals
            /// the folder the data came from by exact ordinal comparison.
            /// </summary>
            internal void CopyFilesTo(string destFolder, bool changeRoot)
            {
                if (_dataFiles != null && string.CompareOrdinal(destFolder, _dataFiles.RootPath) != 0)
                    _dataFiles.CopyFilesTo(destFolder, true);
            }

            /// <summary>
            /// Throws on the first file name both sources use, ignoring case. If either source is
            /// not yet loaded, nothing is compared.
            /// </summary>
            internal void ThrowOnCollisionWith(GeometrySource g)
            {
                if (g.IsLoaded && this.IsLoaded)
                {
                    foreach (var file in g._dataFiles.Files)
                    {
                        if (_dataFiles.Files.Contains(file, StringComparer.OrdinalIgnoreCase))
                            throw new ApplicationException(string.Format(Localizable.StrXFileAlreadyExists, file));
                    }
                }
            }

            /// <summary>
            /// Compares only the file name part of the argument, ignoring case. Returns false
            /// before loading.
            /// </summary>
            internal bool ContainsFile(string file)
            {
                return _dataFiles != null && _dataFiles.Files.Contains(Path.GetFileName(file), StringComparer.OrdinalIgnoreCase);
            }

            /// <summary>
            /// New prefixes go in front of existing ones and new suffixes after them, matching how
            /// RenameNodes wraps nodes that were already renamed. Prefix L_ followed by A_ gives
            /// A_L_; suffix _1 followed by _b gives _1_b. An empty new value keeps a field that is
            /// already set.
            /// </summary>
            internal void AddPrefixAndSuffix(string namePrefix, string nameSuffix)
            {
                if (string.IsNullOrEmpty(NamePrefix))
                {
                    NamePrefix = namePrefix;
                    
                }
                else
                {
                    if(!string.IsNullOrEmpty(namePrefix))
                        NamePrefix = namePrefix + NamePrefix;
                }
                if (string.IsNullOrEmpty(NameSuffix))
                    NameSuffix = nameSuffix;
                else
                {
                    if (!string.IsNullOrEmpty(nameSuffix))
                        NameSuffix += nameSuffix;
                }
            }
        }

        /// <summary>
        /// Writes the format LoadLegacyRoboFile reads: one usemodel block per source with its
        /// optional affixes and hint, then one block per joint in TraceJoints order. The loader's
        /// Trim removes the trailing spaces after values, and it skips the # separator lines as
        /// comments.
        /// </summary>
        public void WriteAsLegacyText(TextWriter writer)
        {
            foreach (var modelSource in _geometrySources)
            {
                writer.WriteLine("usemodel {0} ", modelSource.ModelFile);
                if (!string.IsNullOrEmpty(modelSource.NamePrefix))
                    writer.WriteLine("nameprefix {0} ", modelSource.NamePrefix);
                if (!string.IsNullOrEmpty(modelSource.NameSuffix))
                    writer.WriteLine("namesuffix {0} ", modelSource.NameSuffix);
                if (!string.IsNullOrEmpty(modelSource.ReaderHint))
                    writer.WriteLine("hint {0} ", modelSource.ReaderHint);
            }
            writer.WriteLine();
            
            Joint.TraceJoints(this, j =>
            {
                writer.WriteLine("######################################");
                writer.WriteLine(string.Format("joint {0}", j.Name));
                writer.WriteLine(string.Format("type {0}", j.Type));
                writer.WriteLine();
                if (j.Parent != null)
                {
                    // Names the Joint returned by FindParentOfType. When that is null, no parent
                    // line is written and the loader attaches the joint to the robot.
                    var parent = SpatialObject.FindParentOfType<Joint>(j);
                    if (parent != null)
                        writer.WriteLine(string.Format("parent {0}", parent.Name));
                }
                writer.WriteLine("base_pos {0} {1} {2}", j.BasePoint.X, j.BasePoint.Y, j.BasePoint.Z);
                writer.WriteLine("base_axis {0} {1} {2}", j.Axis.X, j.Axis.Y, j.Axis.Z);
                writer.WriteLine("move_base {0}", j.ZeroMovement);
                writer.WriteLine("move_max {0}", j.MaxMovement);
                writer.WriteLine("move_min {0}", j.MinMovement);
                // Only non-joint children are written as assoc lines; child joints write their own
                // blocks.
                if (j.HasChildren)
                {
                    writer.WriteLine();
                    foreach (var child in j.Children)
                    {
                        if (!(child is Joint))
                            writer.WriteLine("assoc {0}", child.Name);
                    }
                }

                writer.WriteLine();
            });
        }

        /// <summary>
        /// Saves edited robot file. Takes over creation of files in the destination folder containing
        /// all geometry data.
        /// </summary>
        /// <param name="file">Path and filename of robot file to be created/overwritten</param>
        /// <param name="as_xml">Save XML-robot file or legacy text robot file</param>
        public void SaveRobot(string file, bool as_xml = true)
        {
            // The definition is written and closed before the data files are copied. Each source
            // then copies its files into the folder of the new file, where the loaders look for
            // model files.
            using (TextWriter writer = new StreamWriter(file))
            {
                if (as_xml)
                    WriteAsXML(writer);
                else
                    WriteAsLegacyText(writer);
            }
            if(HasGeometry)
            {
                var destFolder = Path.GetDirectoryName(file);
                foreach (var modelSource in _geometrySources)
                {
                    modelSource.CopyFilesTo(destFolder, true);
                }
            }
        }

        

        public override Jalvador.Lib3D.Render.IRenderTarget CreateRenderTarget(I3DEngine engine)
        {
            return new Render.RenderNode(this, engine);
        }

        /// <summary>
        /// Adds MinVolume to the extents only when it is valid.
        /// </summary>
        public override void AddExtents(ref Extents3D ext)
        {
            base.AddExtents(ref ext);
            if (MinVolume.IsValid)
                ext.Update(ref _minVolume);
        }

        public event EventHandler JointCollectionChanged;

        /// <summary>
        /// JointCollectionChanged fires only for joints added or removed directly on the robot.
        /// Joints nested under other joints are added through their parent's AddChild.
        /// </summary>
        public override void AddChild(ISpatialObject child)
        {
            base.AddChild(child);
            if (child is Joint)
                if (JointCollectionChanged != null)
                    JointCollectionChanged(this,EventArgs.Empty);
        }

        public override void RemoveChild(ISpatialObject child)
        {
            base.RemoveChild(child);
            if (child is Joint)
                if (JointCollectionChanged != null)
                    JointCollectionChanged(this, EventArgs.Empty);
        }

        /// <summary>
        /// Transfers all members of a different CadRobo into this one
        /// </summary>
        /// <param name="cadrobo">Source of import operation</param>
        /// <param name="namePrefix">will be added to any name of the transferred children and model source data</param>
        /// <param name="nameSuffix">will be added to any name of the transferred children and model source data</param>
        /// <param name="onAdded">If not NULL, this action will be performed when a child is added to the structure</param>
        public void TransferContentFrom(CadRobo cadrobo, string namePrefix, string nameSuffix,
                                        SpatialObjectHandler onAdded)
        {
            // All collisions are checked before anything moves, so a shared data file throws while
            // both robots are still untouched.
            foreach (var gSource in cadrobo._geometrySources)
            {
                foreach (var myGSource in _geometrySources)
                {
                    myGSource.ThrowOnCollisionWith(gSource);
                }
            }
            
            // Children are copied to an array first because RemoveChild changes the collection
            // being walked.
            var kids = cadrobo.Children.ToArray();
            foreach (var child in kids)
            {
                cadrobo.RemoveChild(child);
                // Renaming runs only when an affix is given, and covers the child and all its
                // descendants.
                if (namePrefix != null || nameSuffix != null)
                    RenameNodes(child, namePrefix, nameSuffix);
                AddChild(child);
                if (onAdded != null)
                    onAdded(this, child);
            }
            // Sources move along with their meshes and take the same affixes. The other robot's
            // list is then cleared so the sources are no longer listed there.
            foreach (var gSource in cadrobo._geometrySources)
            {
                gSource.AddPrefixAndSuffix(namePrefix, nameSuffix);
                _geometrySources.Add(gSource);
            }
            cadrobo._geometrySources.Clear();
        }

        /// <summary>
        /// Leaves unnamed nodes alone and changes nothing when both affixes are empty. With L_ and
        /// _1, a node named arm becomes L_arm_1.
        /// </summary>
        private static void RenameNode(ISpatialObject root, string prefix, string suffix)
        {
            if (!string.IsNullOrEmpty(root.Name) && (!string.IsNullOrEmpty(prefix) || !string.IsNullOrEmpty(suffix)))
                root.Name = prefix + root.Name + suffix;
        }

        /// <summary>
        /// Renames root itself, then every descendant that TraverseNode visits; the callback
        /// returns true for each node.
        /// </summary>
        private static void RenameNodes(ISpatialObject root, string prefix, string suffix)
        {
            RenameNode(root, prefix, suffix);
            SpatialObject.TraverseNode<ISpatialObject>(root, (p, c) =>
            {
                RenameNode(c, prefix, suffix);
                return true;
            }, true);
        }

        /// <summary>
        /// Loads a robot definition from file. If the file is a cad file, a robot is
        /// created holding the file.
        /// </summary>
        /// <param name="fileName">Source file</param>
        /// <param name="problemLog">optional list of string for catching error messages</param>
        /// <returns>CadRobo class as result of import</returns>
        public static CadRobo FromFile(string fileName, List<string> problemLog, bool meshesOnly = false, GeometrySourceType srcType = GeometrySourceType.Undefined)
        {
            // The robot is named after the file. Files with the robot extension are read as XML
            // when their root is robo and as legacy text otherwise. RoKiSim is used when requested
            // or detected. Anything else is loaded as a single model file from its own folder,
            // with a hint taken from srcType.
            var cadObj = new CadRobo{Name = Path.GetFileName(fileName)};
            if (fileName.EndsWith(RoboFileExtension,StringComparison.OrdinalIgnoreCase))
            {
                if (IsXmlFile(fileName))
                {
                    cadObj.LoadXMLRoboFile(fileName, problemLog);
                }
                else
                {
                    cadObj.LoadLegacyRoboFile(fileName, problemLog);
                }
            }
            else if(srcType == GeometrySourceType.RoKiSim || IsRoKiSimRobotFile(fileName))
            {
                cadObj.LoadRoKiSimXMLFile(fileName, problemLog);
            }
            else
            {
                // Only the file name is stored because LoadContent combines it with the directory
                // again; an unsupported type fails there with NotSupportedException.
                var geometrySource = GeometrySource.Create(Path.GetFileName(fileName), null, null, null, HintFromType(srcType), meshesOnly);
                if (geometrySource != null)
                {
                    cadObj._geometrySources.Add(geometrySource);
                    geometrySource.LoadContent(Path.GetDirectoryName(fileName), cadObj, null, problemLog);
                }
                else
                    throw new NotSupportedException( Localizable.StrUnsupportedFileType + fileName);
            }
            // Once the whole tree is built, each joint is given MoveTo with its own current
            // Movement.
            Joint.TraceJoints(cadObj, j => { j.MoveTo(j.Movement); });
            return cadObj;
        }


    }
}
