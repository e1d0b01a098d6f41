using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Jalvador.Lib3D.Model
{
    partial class CadRobo
    {
        /// <summary>
        /// Which reader loads a geometry file. Auto (the default of a geometry entry) and Undefined
        /// both let the file name and content decide.
        /// </summary>
        public enum GeometrySourceType
        {
            Auto,
            Undefined,
            Obj,
            STL,
            Tbg3d,
            Step,
            Raw3dm,
            Assimp,
            RoKiSim,
        }

        public const string Tbg3dFileExtension = ".tbg3d";

        /// <summary>
        /// The reader hint kept with a geometry source for a source type; null lets the file
        /// decide. RoKiSim geometry is STL read with the RoKiSim robot options.
        /// </summary>
        private static string HintFromType(GeometrySourceType type)
        {
            switch (type)
            {
                case GeometrySourceType.Obj: return "obj";
                case GeometrySourceType.STL: return "stl";
                case GeometrySourceType.Tbg3d: return "tbg3d";
                case GeometrySourceType.Step: return "step";
                case GeometrySourceType.Raw3dm: return "3dm";
                case GeometrySourceType.Assimp: return "assimp";
                case GeometrySourceType.RoKiSim: return "rokisim_robot";
                default: return null;
            }
        }

        private static GeometrySourceType TypeFromHint(string hint)
        {
            switch (hint)
            {
                case "obj": return GeometrySourceType.Obj;
                case "stl": return GeometrySourceType.STL;
                case "tbg3d": return GeometrySourceType.Tbg3d;
                case "step": return GeometrySourceType.Step;
                case "3dm": return GeometrySourceType.Raw3dm;
                case "assimp": return GeometrySourceType.Assimp;
                case "rokisim_robot":
                case "rokisim_tool": return GeometrySourceType.RoKiSim;
                default: return GeometrySourceType.Auto;
            }
        }

        public static bool IsObjFile(string fileName)
        {
            return fileName != null && fileName.EndsWith(".obj", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// The known model id of an XML robot file, or null for any other file.
        /// </summary>
        public static string ReadKnownModelId(string fileName)
        {
            if (!IsXmlFile(fileName))
                return null;
            using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read))
            {
                var roboXml = _xmlSerializer.Deserialize(fs) as XML.robo;
                return roboXml != null ? roboXml.known_model_id : null;
            }
        }

        /// <summary>
        /// Image file of the environment (cube) map shown around the robot, or null.
        /// </summary>
        public string EnvironmentMap { get; set; }

        /// <summary>
        /// A relative map path in a robot file is relative to the folder of that file.
        /// </summary>
        private static string ResolveEnvironmentMap(string roboFile, string map)
        {
            if (string.IsNullOrWhiteSpace(map))
                return null;
            return Path.IsPathRooted(map) ? map : Path.Combine(Path.GetDirectoryName(roboFile) ?? string.Empty, map);
        }

        /// <summary>
        /// Writes every mesh of the robot into one binary geometry file (.tbg3d).
        /// </summary>
        public void WriteBinaryGeometry(string fileName)
        {
            var meshes = new List<Mesh>();
            SpatialObject.TraverseNode<ISpatialObject>(this, (o, c) =>
            {
                var mesh = c as Mesh;
                if (mesh != null)
                    meshes.Add(mesh);
                return true;
            }, true);
            BinarySerializer.WriteBinaryGeometry(fileName, meshes, Name);
        }

        partial class GeometrySource
        {
            /// <summary>
            /// The reader for the formats beyond plain OBJ and STL: binary geometry, Rhino 3dm and
            /// the formats of the Assimp library. An explicit hint wins over the extension; null
            /// leaves the file to the OBJ and STL readers.
            /// </summary>
            private static SourceReader ReaderFromHint(string fileName, string hint, bool meshesOnly)
            {
                switch (hint)
                {
                    case "tbg3d": return new SourceReaderTbg3d();
                    case "3dm": return new SourceReaderRhino();
                    case "assimp":
                    case "step": return new SourceReaderAssimp(meshesOnly);
                    case "obj":
                    case "stl":
                    case "rokisim_robot":
                    case "rokisim_tool": return null;
                }
                if (fileName.EndsWith(Tbg3dFileExtension, StringComparison.OrdinalIgnoreCase))
                    return new SourceReaderTbg3d();
                if (Rhino3DImport.IsSupportedFormat(fileName))
                    return new SourceReaderRhino();
                if (!IsObjFile(fileName) && !fileName.EndsWith(".stl", StringComparison.OrdinalIgnoreCase) && AssimpImport.IsSupportedFormat(fileName))
                    return new SourceReaderAssimp(meshesOnly);
                return null;
            }

            /// <summary>
            /// Moves the children of an imported node over to target.
            /// </summary>
            private static void TakeOver(Node imported, CadRobo target, SpatialObjectHandler onAdded)
            {
                if (imported == null)
                    return;
                foreach (var child in imported.Children.ToArray())
                {
                    child.Parent = target;
                    if (onAdded != null)
                        onAdded(target, child);
                }
            }

            class SourceReaderTbg3d : SourceReader
            {
                public SrcType FileType { get { return SrcType.Unknown; } }

                public void ReadData(string fileAndPath, DataFileSet dataFiles, CadRobo target,
                                     SpatialObjectHandler onAdded, List<string> problemLog)
                {
                    var meshes = BinarySerializer.LoadBinaryGeometry(fileAndPath, dataFiles, problemLog);
                    dataFiles.AddDataName(fileAndPath, problemLog);
                    foreach (var mesh in meshes)
                    {
                        mesh.Parent = target;
                        if (onAdded != null)
                            onAdded(target, mesh);
                    }
                }
            }

            class SourceReaderRhino : SourceReader
            {
                public SrcType FileType { get { return SrcType.Unknown; } }

                public void ReadData(string fileAndPath, DataFileSet dataFiles, CadRobo target,
                                     SpatialObjectHandler onAdded, List<string> problemLog)
                {
                    var imported = Rhino3DImport.LoadFromFile(fileAndPath, problemLog);
                    dataFiles.AddDataName(fileAndPath, problemLog);
                    TakeOver(imported, target, onAdded);
                }
            }

            class SourceReaderAssimp : SourceReader
            {
                private readonly bool _meshesOnly;

                public SourceReaderAssimp(bool meshesOnly)
                {
                    _meshesOnly = meshesOnly;
                }

                public SrcType FileType { get { return SrcType.Unknown; } }

                public void ReadData(string fileAndPath, DataFileSet dataFiles, CadRobo target,
                                     SpatialObjectHandler onAdded, List<string> problemLog)
                {
                    var imported = new AssimpImport(fileAndPath, dataFiles, problemLog).LoadFromFile(_meshesOnly);
                    TakeOver(imported, target, onAdded);
                }
            }
        }
    }
}
