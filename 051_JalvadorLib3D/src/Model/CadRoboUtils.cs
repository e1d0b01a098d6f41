/*
 * Lists the geometry files that a robot definition or model file refers to, using the same format
 * detection as FromFile but without loading anything. Robot-extension files are split into XML and
 * legacy text, RoKiSim files are recognised by their root element, a supported model file lists
 * itself, and any other file yields null.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using SharpDX;

namespace Jalvador.Lib3D.Model
{
    /// <summary>
    /// Collections of utility methods and attributes for working with CadRobo items
    /// </summary>
    partial class CadRobo
    {
        public static IEnumerable<string> EnumGeometrySourceFiles(string fileName)
        {
            if (fileName.EndsWith(RoboFileExtension, StringComparison.OrdinalIgnoreCase))
            {
                if (IsXmlFile(fileName))
                {
                    return EnumGeometrySourceFilesXml(fileName);
                }
                return EnumGeometrySourceFilesLegacy(fileName);
            }

            if (IsRoKiSimRobotFile(fileName))
            {
                return EnumGeometrySourceFilesRoKiSim(fileName);
            }
            if(GeometrySource.IsSupportedFile(fileName))
            {
                return new[]{fileName};
            }
            return null;
        }
    }
}
