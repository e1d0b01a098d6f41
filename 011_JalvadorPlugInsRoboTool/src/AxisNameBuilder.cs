/*
 * Builds and recognizes default robot axis names of the form "R<robot>, J<joint>", where the joint
 * number shown is the zero-based axis index plus one.
 */
using System.Text.RegularExpressions;

namespace Jalvador.PlugIns.RoboTool
{
    public class AxisNameBuilder
    {
        static string s_defaultRobotAxisNameTempate = "R{0}, J{1}";
        /// <summary>
        /// Anchored only at the end, case-insensitive, with optional comma and spaces, so "r2 j5"
        /// and "Arm R1,J3" both match.
        /// </summary>
        static Regex s_defaultRobotAxisNamePattern = new Regex(@"\s*R\s*(\d+)\s*,?\s*J\s*(\d+)\s*$", RegexOptions.IgnoreCase | RegexOptions.CultureInvariant | RegexOptions.Compiled);

        int _robotIndex;

        public AxisNameBuilder(int robotIndex) { this._robotIndex = robotIndex; }

        private static string GenerateDefaultRobotAxisName(int robotIndex, int robotAxisIndex)
        { return string.Format(s_defaultRobotAxisNameTempate, robotIndex, robotAxisIndex + 1); }

        public static bool DetectDefaultRobotAxisName(string name, out int robotIndex, out int robotAxisIndex)
        {
            var m = s_defaultRobotAxisNamePattern.Match(name);
            if (!m.Success)
            {
                robotIndex = robotAxisIndex = -1;
            }
            else
            {
                robotIndex = int.Parse(m.Groups[1].Value);
                // The joint number is returned as written, so "R1, J3" yields robotAxisIndex 3; a
                // digit run beyond int range makes int.Parse throw.
                robotAxisIndex = int.Parse(m.Groups[2].Value);
            }
            return m.Success;
        }

        public static bool IsDefaultRobotAxisName(string name)
        {
            int robotIndex, axisIndex;
            return DetectDefaultRobotAxisName(name, out robotIndex, out axisIndex);
        }

        public string GenerateDefaultRobotAxisName(int robotAxisIndex)
        { return GenerateDefaultRobotAxisName(_robotIndex, robotAxisIndex); }
    }

}
