/*
 * Reads the line-based legacy robot format, where each line is a keyword followed by values. Model
 * lines become geometry sources, and joint blocks are collected in JointConstructor objects until
 * the whole file has been read. After reading, the geometry is loaded first, then the joints are
 * built, linked to their parents, and given the meshes their assoc lines name.
 * EnumGeometrySourceFilesLegacy rescans the same format for model file names only.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using SharpDX;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D.Model
{
    partial class CadRobo
    {
        public static char[] SplitSpace = {' '};
        /// <summary>
        /// Parses the file in one pass, then loads geometry and builds the joint tree. An unknown
        /// keyword throws ApplicationException, and a missing value token or a bad number makes the
        /// indexing or Parse calls throw.
        /// </summary>
        private void LoadLegacyRoboFile(string fileName, List<string> problemLog)
        {
            // The first constructor never gets a joint name, so values given before the first
            // joint line land in it and Construct later returns null for it. Index 0 of jctors and
            // of joints is therefore always this nameless entry.
            var jctors = new List<JointConstructor>();
            var jc = new JointConstructor();
            jctors.Add(jc);
            // These hold the model announced by the latest usemodel line. It becomes a
            // GeometrySource only when the next usemodel line or the end of the file arrives, so
            // nameprefix, namesuffix and hint lines belong to the model above them.
            string nextDataName = null;
            string namePrefix = null;
            string nameSuffix = null;
            string hint = null;
            using (TextReader reader = new StreamReader(fileName))
            {
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    // Only lines whose very first character is '#' are skipped as comments,
                    // because this check runs before Trim.
                    if (line.Length == 0 || line[0] == '#')
                        continue;
                    line = line.Trim();
                    var tokens = line.Split(OBJImport.SplitSpace, StringSplitOptions.RemoveEmptyEntries);
                    if (tokens.Length > 0)
                    {
                        if (tokens[0].Equals("base_pos"))
                            jc.basePoint = new Vector3(
                                float.Parse(tokens[1], CultureInfo.InvariantCulture),
                                float.Parse(tokens[2], CultureInfo.InvariantCulture),
                                float.Parse(tokens[3], CultureInfo.InvariantCulture));
                        else if (tokens[0].Equals("base_axis"))
                            jc.vecAxis = new Vector3(
                                float.Parse(tokens[1], CultureInfo.InvariantCulture),
                                float.Parse(tokens[2], CultureInfo.InvariantCulture),
                                float.Parse(tokens[3], CultureInfo.InvariantCulture));
                        else if (tokens[0].Equals("move_base"))
                            jc.zeroPositionMovement = float.Parse(tokens[1], CultureInfo.InvariantCulture);
                        else if (tokens[0].Equals("move_max"))
                            jc.maxMovement = float.Parse(tokens[1], CultureInfo.InvariantCulture);
                        else if (tokens[0].Equals("move_min"))
                            jc.minMovement = float.Parse(tokens[1], CultureInfo.InvariantCulture);
                        else if (tokens[0].Equals("joint"))
                        {
                            // Names are cut from the raw line after the keyword (5 characters for
                            // joint), not taken from tokens, so a name may contain spaces: "joint
                            // upper arm" gives "upper arm". Every keyword line that follows
                            // applies to this new constructor.
                            jc = new JointConstructor {jointName = line.Substring(5).Trim()};
                            jctors.Add(jc);
                        }
                        else if (tokens[0].Equals("parent"))
                        {
                            jc.parentName = line.Substring(6).Trim();
                        }
                        else if (tokens[0].Equals("type"))
                        {
                            // Enum.Parse here is case-sensitive and throws for a name that is not
                            // a Joint.JointType member.
                            jc.jointType = (Joint.JointType) Enum.Parse(typeof (Joint.JointType), tokens[1]);
                        }
                        else if (tokens[0].Equals("assoc"))
                        {
                            // assoc may repeat; each line adds one mesh name to move under this
                            // joint.
                            jc.parts.Add(line.Substring(5).Trim());
                        }
                        else if (tokens[0].Equals("usemodel"))
                        {
                            // A second usemodel line closes the previous model, which is created
                            // with the prefix, suffix and hint gathered since. Those values are
                            // then reset so they do not carry over to the next model.
                            if (!string.IsNullOrEmpty(nextDataName))
                            {
                                _geometrySources.Add(GeometrySource.Create(nextDataName, null, namePrefix, nameSuffix, hint));
                                nameSuffix = null;
                                namePrefix = null;
                                hint = null;
                            }
                            // The text after the 8-character keyword is the model file, resolved
                            // later against the robot file's folder.
                            nextDataName = line.Substring(8).Trim();
                        }
                        else if (tokens[0].Equals("nameprefix"))
                        {
                            namePrefix = line.Substring(10).Trim();
                        }
                        else if (tokens[0].Equals("namesuffix"))
                        {
                            nameSuffix = line.Substring(10).Trim();
                        }
                        else if (tokens[0].Equals("hint"))
                        {
                            // WriteAsLegacyText writes the reader hint of a model after its usemodel line.
                            hint = line.Substring(4).Trim();
                        }
                        else throw new ApplicationException(Localizable.StrUnknownTag + tokens[0]);
                    }
                }
            }
            // Flushes the last model, which no later usemodel line closed.
            if (!string.IsNullOrEmpty(nextDataName))
            {
                _geometrySources.Add(GeometrySource.Create(nextDataName, null, namePrefix, nameSuffix, hint));
                nameSuffix = null;
                namePrefix = null;
                nextDataName = null;
                hint = null;
            }

            // Geometry is loaded before the joints are built so that the meshes named by assoc
            // lines exist when they are looked up.
            var path = Path.GetDirectoryName(fileName);
            foreach (var modelSource in _geometrySources)
            {
                modelSource.LoadContent(path, this, null, problemLog);
            }

            // Every constructor is built first, so a parent line may name a joint defined later in
            // the file; index i in joints matches index i in jctors.
            int i = 0;
            var joints = new Joint[jctors.Count];
            foreach (var jcc in jctors)
                joints[i++] = jcc.Construct();
            for (i = 0; i < joints.Length; i++)
            {
                if (joints[i] == null)
                    continue;
                // A joint without a parent line goes directly under the robot, which raises
                // JointCollectionChanged. A named parent is looked up by exact ordinal name among
                // the built joints, and a name that matches none throws.
                Node parentNode = this;
                if (!string.IsNullOrEmpty(jctors[i].parentName))
                {
                    parentNode = joints.FirstOrDefault(
                        x => x != null && string.CompareOrdinal(x.Name,jctors[i].parentName) == 0
                        );
                    if (parentNode == null)
                        throw new ApplicationException(string.Format(Localizable.StrTheJoint_0_CannotFindItsParent_1_, joints[i].Name,jctors[i].parentName));
                }
                parentNode.AddChild(joints[i]);
                // Each assoc name found under the robot is re-parented to this joint. Names that
                // match nothing are skipped without error.
                if(this.HasGeometry)
                    foreach (var name in jctors[i].parts)
                    {
                        var childName = name.Trim();
                        var child = SpatialObject.FindChildByName(this, childName, false);
                        if (child != null)
                            child.Parent = joints[i];
                    }
            }
        }

        /// <summary>
        /// Returns the model file names exactly as written after usemodel, without loading them.
        /// Blank names are skipped and all other keywords are ignored, so unknown tags do not throw
        /// here.
        /// </summary>
        private static IEnumerable<string> EnumGeometrySourceFilesLegacy(string fileName)
        {
            using (TextReader reader = new StreamReader(fileName))
            {
                var result = new List<string>();
                string line;
                while ((line = reader.ReadLine()) != null)
                {
                    if (line.Length == 0 || line[0] == '#')
                        continue;
                    line = line.Trim();
                    var tokens = line.Split(OBJImport.SplitSpace, StringSplitOptions.RemoveEmptyEntries);
                    if (tokens.Length > 0)
                    {
                        if (tokens[0].Equals("usemodel"))
                        {
                            var mdlName = line.Substring(8).Trim();
                            if (string.IsNullOrEmpty(mdlName))
                                continue;
                            result.Add(mdlName);
                        }
                    }
                }
                return result;
            }
        }

    }
}
