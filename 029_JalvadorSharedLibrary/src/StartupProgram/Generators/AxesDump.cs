/*
 * Handles the axis parameter section of a startup program: it reads which axes and parameter names
 * an existing program sets, and writes a BASE(axis) block of assignments for one axis. The static
 * constructor builds the default parameter name list from an XML file, falling back to a built-in
 * list. The instance constructor scans program lines for BASE(n) and NAME= lines. DumpAxis lays
 * the values out by the groups of AxisParametersLayout.Instance, using CreateGroups, FindParameter
 * and SortParametersByGroups.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.StartupProgram.Generators
{
    /// <summary>
    /// An array of selected axes, parameter names.
    /// </summary>
    public class AxesDump
    {
        private const string _xmlDataFile = "StartupProgramBuilder.xml";
        public const string BeginTag = "Axis Parameters";
        public int[] Axes { get; set; }
        /// <summary>
        /// Axes stays null when the constructor saw no BASE(n) line, so HasContent is false.
        /// </summary>
        public bool HasContent { get { return (Axes != null && Axes.Length > 0); } }
        public List<string> Parameters { get; set; }
        #region Default Axis parameters
        private static List<string> _defaultParameters;
        /// <summary>
        /// Clears first, so names read from the XML before a failure are replaced by this list.
        /// </summary>
        private static void FillDefaultParameters()
        {
            _defaultParameters.Clear();
            _defaultParameters.Add("ACCEL");
            _defaultParameters.Add("CREEP");
            _defaultParameters.Add("DATUM_IN");
            _defaultParameters.Add("DECEL");
            _defaultParameters.Add("D_GAIN");
            _defaultParameters.Add("FE_LIMIT");
            _defaultParameters.Add("FHOLD_IN");
            _defaultParameters.Add("FS_LIMIT");
            _defaultParameters.Add("FWD_IN");
            _defaultParameters.Add("I_GAIN");
            _defaultParameters.Add("JOGSPEED");
            _defaultParameters.Add("OV_GAIN");
            _defaultParameters.Add("P_GAIN");
            _defaultParameters.Add("REP_DIST");
            _defaultParameters.Add("REV_IN");
            _defaultParameters.Add("RS_LIMIT");
            _defaultParameters.Add("SERVO");
            _defaultParameters.Add("SPEED");
            _defaultParameters.Add("UNITS");
            _defaultParameters.Add("VFF_GAIN");
        }
        /// <summary>
        /// The list is empty when the XML loads cleanly but has no AxisParameters entries.
        /// </summary>
        public static System.Collections.Generic.IReadOnlyList<string> DefaultParameters { get { return _defaultParameters; } }
        #endregion
        #region Static Constructor
        static AxesDump()
        {
            _defaultParameters = new List<string>();
            try
            {
                var doc = new XmlDocument();
                // The file is read from the StartupProgram subfolder of the main assembly folder.
                var xmlFiles = System.IO.Path.Combine(AppFolders.s_MainAssemblyFolder, "StartupProgram\\" + _xmlDataFile);
                doc.Load(xmlFiles);
                var docRootNode = doc.DocumentElement;
                // A wrong root element throws, and the catch below turns that into the built-in
                // list.
                if (docRootNode.Name != "StartupProgramBuilder")
                {
                    throw new ApplicationException(string.Format(Localizable.StrBadContentOf_0_, _xmlDataFile));
                }
                // The foreach casts every child node to XmlElement, so a comment or other
                // non-element child also throws and falls back to the built-in list.
                foreach (XmlElement a in docRootNode.ChildNodes)
                {
                    if (a.Name == "AxisParameters")
                    {
                        foreach (XmlElement b in a.ChildNodes)
                        {
                            if (b.Name == "Parameter")
                            {
                                var pname = b.InnerText.Trim();
                                _defaultParameters.Add(pname);
                            }
                        }
                        // The list is sorted with culture-sensitive string.Compare after each
                        // AxisParameters element is read.
                        _defaultParameters.Sort((x, y) => string.Compare(x, y));
                    }
                }
            }
            catch (Exception)
            {
                // Any exception reaches here, from a missing file to bad content.
                FillDefaultParameters();
            }
        }
        #endregion
        public AxesDump(IEnumerable<string> lines)
        {
            // arr and ps stay null until something matches, which lets the final assignments pick
            // defaults when nothing was found.
            List<int> arr = null;
            HashSet<string> ps = null;
            if (lines != null && lines.Any())
            {
                // baseRe finds "BASE(n)" anywhere in a line; paraRe takes the run of non-space
                // characters just before '=', so "  SPEED = 100" gives "SPEED".
                var baseRe = new Regex(@"\s*BASE\(\s*(\d+)\s*\)");
                var paraRe = new Regex(@"\s*(\S+)\s*=\.*");
                var currentAxis = -1;
                foreach (var line in lines)
                {
                    var m0 = baseRe.Match(line);
                    // Each BASE line sets the current axis and is appended, so a repeated axis
                    // appears twice in Axes.
                    if (m0.Success)
                    {
                        if (int.TryParse(m0.Groups[1].Value, out currentAxis))
                        {
                            if (arr == null)
                            {
                                arr = new List<int>();
                            }
                            arr.Add(currentAxis);
                        }
                    }
                    else
                    {
                        m0 = paraRe.Match(line);
                        // Assignments count only after the first BASE line, and names from all
                        // axes are pooled into one set, which drops duplicates.
                        if (currentAxis >= 0 && m0.Success)
                        {
                            if (ps == null)
                            {
                                ps = new HashSet<string>();
                            }
                            ps.Add(m0.Groups[1].Value);
                        }
                    }
                }
            }
            // Falls back to a copy of DefaultParameters when no assignment line was found.
            Parameters = (ps != null && ps.Count > 0) ? ps.ToList() : DefaultParameters.ToList();
            if (arr != null)
            {
                Axes = arr.ToArray();
            }
        }
        #region Dump
        /// <summary>
        /// One entry in a layout group; IsSet is true only once a value has been given, and
        /// DumpAxis writes only set entries.
        /// </summary>
        private class Parameter
        {
            public Parameter(string name, double value)
            {
                this.Name = name;
                this.Value = value;
                this.SortIndex = 0;
                this.IsSet = true;
            }
            public Parameter(string name)
            {
                this.Name = name;
                this.SortIndex = 0;
                this.IsSet = false;
            }
            public bool IsReadOnly { get; set; }
            public ParameterGroup Owner { get; set; }
            public int SortIndex { get; set; }
            public string Name { get; private set; }
            public double Value { get; set; }
            public bool IsSet { get; set; }
        }
        /// <summary>
        /// IsSet becomes true once any of its parameters receives a value, and DumpAxis skips
        /// groups where it is false.
        /// </summary>
        private class ParameterGroup
        {
            private Collection<Parameter> _parameters = new Collection<Parameter>();
            public ParameterGroup(string name)
            {
                this.Name = name;
                this.IsSet = false;
            }
            public string Name { get; set; }
            public bool IsSet { get; set; }
            public Collection<Parameter> Parameters { get { return _parameters; } }
        }
        /// <summary>
        /// Orders by SortIndex, then writable before read-only (false sorts before true), then by
        /// name.
        /// </summary>
        private static int MultipleSortProc(Parameter a, Parameter b)
        {
            int cmp = a.SortIndex.CompareTo(b.SortIndex);
            if (cmp != 0)
            {
                return cmp;
            }
            int cmp1 = a.IsReadOnly.CompareTo(b.IsReadOnly);
            if (cmp1 != 0)
            {
                return cmp1;
            }
            return a.Name.CompareTo(b.Name);
        }
        private static IEnumerable<ParameterGroup> CreateGroups(out ParameterGroup special)
        {
            special = null;
            var ret = new List<ParameterGroup>();
            ParameterGroup g = null;
            // Builds one ParameterGroup per layout group, in layout order; a group with a hidden
            // title gets an empty name and becomes the special group, a later such group replacing
            // an earlier one.
            foreach (var x1 in AxisParametersLayout.Instance.Groups)
            {
                g = new ParameterGroup(x1.ShowTitle ? x1.Name : string.Empty);
                if (string.IsNullOrEmpty(g.Name))
                {
                    special = g;
                }
                ret.Add(g);
                foreach (var p in x1.Params)
                {
                    var x2 = new Parameter(p.Name);
                    x2.Owner = g;
                    x2.IsReadOnly = p.IsReadOnly;
                    x2.SortIndex = p.SortIndex;
                    g.Parameters.InsertSorted(x2, MultipleSortProc);
                }
            }
            // If the layout has no untitled group, one is created at the front to hold parameters
            // the layout does not list.
            if (special == null)
            {
                ret.Insert(0, special = new ParameterGroup(string.Empty));
            }
            return ret;
        }
        private static bool FindParameter(string parameterName, IEnumerable<ParameterGroup> groups, out Parameter parameter)
        {
            parameter = null;
            foreach (var x in groups)
            {
                foreach (var y in x.Parameters)
                {
                    // The name match ignores case, and the first hit in group order wins.
                    if (string.Compare(y.Name, parameterName, true) == 0)
                    {
                        parameter = y;
                        return true;
                    }
                }
            }
            return false;
        }
        /// <summary>
        /// parameters and parameterValues are parallel: parameters[k] takes parameterValues[k], so
        /// parameterValues needs at least as many entries as parameters.
        /// </summary>
        private static IEnumerable<ParameterGroup> SortParametersByGroups(List<string> parameters, double[] parameterValues)
        {
            ParameterGroup ps;
            var x = CreateGroups(out ps);
            int parameterIndex = 0;
            foreach (var parameterName in parameters)
            {
                Parameter p = null;
                if (FindParameter(parameterName, x, out p))
                {
                    p.Value = parameterValues[parameterIndex];
                    p.IsSet = p.Owner.IsSet = true;
                }
                else
                {
                    // A name the layout does not list goes into the special group, in the order
                    // given.
                    p = new Parameter(parameterName, parameterValues[parameterIndex]);
                    p.Owner = ps;
                    ps.Parameters.Add(p);
                    ps.IsSet = true;
                }
                ++parameterIndex;
            }
            return x;
        }
        public static void DumpAxis(DumpHelper.StoreLineHandler handler, int axis, System.Collections.Generic.List<string> parameters, double[] parameterValues)
        {
            // This upper-cased copy is used only to find UNITS regardless of case; the output uses
            // the layout's spelling or the caller's.
            var p0 = (from x in parameters select x.ToUpper()).ToList();
            handler(string.Format("BASE({0})", axis));
            // UNITS is written first, right after BASE: parameters {"speed","units"} with values
            // {100,2} give i = 1, so the UNITS line is built from 2 before any group.
            var i = p0.IndexOf("UNITS");
            if (i >= 0)
            {
                handler(DumpHelper.GenerateLineFromValue(parameterValues[i], "UNITS={0}"));
            }
            foreach (var g in SortParametersByGroups(parameters, parameterValues))
            {
                if (g.IsSet)
                {
                    if (!string.IsNullOrEmpty(g.Name))
                    {
                        handler(DumpHelper.GenerateCommentLine(g.Name));
                    }
                    foreach (var p in g.Parameters)
                    {
                        // UNITS is skipped here because it was already written above.
                        if (p.IsSet && !string.Equals(p.Name, "UNITS", StringComparison.OrdinalIgnoreCase))
                        {
                            // The doubled braces leave a placeholder, so for SPEED the format is
                            // "SPEED={0}", which GenerateLineFromValue fills from the value.
                            handler(DumpHelper.GenerateLineFromValue(p.Value, string.Format("{0}={{0}}", p.Name)));
                        }
                    }
                }
            }
            // A blank line ends the axis block.
            handler(string.Empty);
        }
        #endregion
    }
}
