/*
 * Holds a resource dictionary with one lazily created instance per thread, plus a family of target
 * types that classify a script string by regular expression. Each target pairs a loose detector,
 * which recognises its kind even while the script is half typed, with a strict validator and a
 * template whose '?' marks spots still to fill. FindMCTargetFromScript asks the targets in
 * SupportedTargets order and returns the first one whose detector matches. The context menu
 * handler finds the DataValue behind the menu and rewrites its RawValue through the chosen
 * target's TransformScript.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using Jalvador.SharedLibrary.UI;
using Button = System.Windows.Controls.Button;

namespace Jalvador.PlugIns.AlarmSupport
{
    /// <summary>
    /// Interaction logic for AlarmsEditorResourceDictionary.xaml
    /// </summary>
    public partial class AlarmsEditorResourceDictionary
    {
        /// <summary>
        /// ThreadStatic gives each thread its own field, and WPF objects belong to the thread that
        /// made them. The field has no initializer, so it starts null on every thread.
        /// </summary>
        [ThreadStatic]
        private static AlarmsEditorResourceDictionary _instance;

        public static AlarmsEditorResourceDictionary Instance
        {
            get
            {
                // The first access on a thread creates the dictionary. No lock is needed because
                // no other thread sees this field.
                if (_instance == null)
                {
                    _instance = new AlarmsEditorResourceDictionary();
                }

                return _instance;
            }
        }

        #region MC Target

        /// <summary>
        /// The base target keeps an icon key, a display name, a template and two regular
        /// expressions. Subclasses supply these and may override TransformScript.
        /// </summary>
        public class MCTarget
        {
            public MCTarget(ResourceKey icon, string name, string template, Regex detector, Regex validator)
            {
                Icon = icon;
                Name = name;
                ScriptTemplate = template;
                _detector = detector;
                _validator = validator;
            }

            //--------------------------

            public ResourceKey Icon { get; private set; }

            public string Name { get; private set; }

            public string ScriptTemplate { get; private set; }

            //--------------------------

            internal virtual string TransformScript(string src)
            {
                // By default a script that already belongs to this target is kept, and anything
                // else is replaced by the template. For example, the TABLE target turns "OP(3)"
                // into "TABLE(?)".
                return Detect(src) ? src : ScriptTemplate;
            }

            //--------------------------

            internal virtual bool Detect(string script)
            {
                // Regex.IsMatch throws ArgumentNullException for a null script, so callers must
                // pass a string.
                return _detector.IsMatch(script);
            }

            internal virtual bool IsScriptValid(string script)
            {
                return _validator.IsMatch(script);
            }

            //--------------------------

            public static MCTarget FindMCTargetFromScript(string script)
            {
                // Order decides the result. "VR(5)" matches VR first, "VR(5).2" fails VR's
                // detector and falls to VRBit, and a blank string reaches None. Text such as "FOO"
                // matches no detector, so null is returned.
                for (int i = 0; i < SupportedTargets.Length; i++)
                {
                    if (SupportedTargets[i].Detect(script))
                    {
                        return SupportedTargets[i];
                    }
                }

                return null;
            }

            //--------------------------

            private Regex _detector;
            private Regex _validator;

            //--------------------------

            private static MCTarget_None s_targetNone = new MCTarget_None();
            private static MCTarget_VR s_targetVR = new MCTarget_VR();
            private static MCTarget_VRBit s_targetVRBit = new MCTarget_VRBit();
            private static MCTarget_ProgramVar s_targetProgVar = new MCTarget_ProgramVar();
            private static MCTarget_TABLE s_targetTABLE = new MCTarget_TABLE();
            private static MCTarget_AxisParam s_targetAxisParam = new MCTarget_AxisParam();
            private static MCTarget_DigitalOutput s_targetDigitalOutput = new MCTarget_DigitalOutput();
            private static MCTarget_AnalogOutput s_targetAnalogOutput = new MCTarget_AnalogOutput();
            /// <summary>
            /// Targets are searched in this order, with None last.
            /// </summary>
            public static readonly MCTarget[] SupportedTargets = new MCTarget[]
                                                      {
                                                          s_targetVR,
                                                          s_targetVRBit,
                                                          s_targetProgVar,
                                                          s_targetTABLE,
                                                          s_targetAxisParam,
                                                          s_targetDigitalOutput,
                                                          s_targetAnalogOutput,
                                                          s_targetNone
                                                      };
        }

        public class MCTarget_None
            : MCTarget
        {
            public MCTarget_None()
                : base(IconSet.CancelB_16, Jalvador.SharedLibrary.Properties.Localizable.StrNone, string.Empty, OwnDetector, OwnDetector)
            {
            }

            /// <summary>
            /// One regex serves as both detector and validator, so only empty or whitespace-only
            /// text belongs to None. Its empty template means switching to None clears the script.
            /// </summary>
            private static Regex OwnDetector =
                new Regex("^\\s*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }

        public class MCTarget_VR
            : MCTarget
        {
            public MCTarget_VR()
                : base(IconSet.VR16, Jalvador.SharedLibrary.Properties.Localizable.StrVR, "VR(?)", OwnDetector, OwnValidator)
            {
            }

            //--------------------------

            internal override string TransformScript(string src)
            {
                // A script already in VR form is kept. Otherwise a bit-form script keeps its
                // index: "VR(12).3" gives group 1 = "12", so "VR(?)" becomes "VR(12)".
                if (Detect(src))
                {
                    return src;
                }

                var m = MCTarget_VRBit.OwnDetector.Match(src);

                if (m.Success)
                {
                    return ScriptTemplate.Replace("?", m.Groups[1].Value);
                }

                return ScriptTemplate;
            }

            //--------------------------

            public static Regex OwnDetector =
                new Regex("^\\s*VR\\(([^\\s\\)]*)?\\)?\\s*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

            /// <summary>
            /// The validator needs digits inside the parentheses. The detector also accepts
            /// unfinished text: "VR(" matches because the group and the closing parenthesis are
            /// optional.
            /// </summary>
            public static Regex OwnValidator =
                new Regex("^\\s*VR\\((\\d+)\\)\\s*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }

        public class MCTarget_VRBit
            : MCTarget
        {
            public MCTarget_VRBit()
                : base(IconSet.VR16, Jalvador.SharedLibrary.Properties.Localizable.StrVrBit, "VR(?).?", OwnDetector, OwnValidator)
            {
            }

            //--------------------------

            internal override string TransformScript(string src)
            {
                if (Detect(src))
                {
                    return src;
                }

                // Converting from the plain VR form keeps the index and leaves the bit as a
                // placeholder.
                var m = MCTarget_VR.OwnDetector.Match(src);

                if (m.Success)
                {
                    // skip the '.?'
                    int n = ScriptTemplate.IndexOf('.');

                    // The template "VR(?).?" has its '.' at index 5, so only "VR(?)" gets the
                    // replacement. "VR(7)" becomes "VR(7)" + ".?", which is "VR(7).?". If the
                    // optional group did not take part, the value is empty, giving "VR().?".
                    return ScriptTemplate.Substring(0, n).Replace("?", m.Groups[1].Value) + ScriptTemplate.Substring(n);
                }

                return ScriptTemplate;
            }

            //--------------------------

            public static Regex OwnDetector =
                new Regex("^\\s*VR\\(([^\\s\\)]*)\\)\\.([^\\s\\)]*)?\\s*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

            /// <summary>
            /// Both the index and the bit must be digits, as in "VR(7).2". The template "VR(?).?"
            /// itself fails until both are filled.
            /// </summary>
            public static Regex OwnValidator =
                new Regex("^\\s*VR\\((\\d+)\\)\\.(\\d+)\\s*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }
        //--------------------------------

        public class MCTarget_ProgramVar
            : MCTarget
        {
            public MCTarget_ProgramVar()
                : base(IconSet.ProgramBASIC, Jalvador.SharedLibrary.Properties.Localizable.StrProgramVar, "LOOKUP(\"?\",\"?\") PROC(?)", OwnDetector, OwnValidator)
            {
            }

            //--------------------------

            public static Regex OwnDetector =
                new Regex("^\\s*LOOKUP\\(.*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

            /// <summary>
            /// The detector only needs a leading "LOOKUP(". The validator needs two quoted word
            /// arguments and allows an optional " PROC(digits)", so LOOKUP("a","b") is valid and
            /// the untouched template is not.
            /// </summary>
            public static Regex OwnValidator =
                new Regex("^\\s*LOOKUP\\(\"(\\w+)\",\"(\\w+)\"\\)(\\s+PROC\\((\\d+)\\))?\\s*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }

        public class MCTarget_TABLE
            : MCTarget
        {
            public MCTarget_TABLE()
                : base(IconSet.TableViewer_16, Jalvador.SharedLibrary.Properties.Localizable.StrTABLE, "TABLE(?)", OwnDetector, OwnValidator)
            {
            }

            //--------------------------

            public static Regex OwnDetector =
                new Regex("^\\s*TABLE\\(.*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

            /// <summary>
            /// "TABLE(12)" passes, while "TABLE(?)" or "TABLE()" is detected but not valid.
            /// </summary>
            public static Regex OwnValidator =
                new Regex("^\\s*TABLE\\((\\d+)\\)\\s*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }

        public class MCTarget_AxisParam
            : MCTarget
        {
            /// <summary>
            /// The template puts a word placeholder before AXIS, separated by one space.
            /// </summary>
            public MCTarget_AxisParam()
                : base(IconSet.ServoMotor16, Jalvador.SharedLibrary.Properties.Localizable.StrAxisParameter, "? AXIS(?)", OwnDetector, OwnValidator)
            {
            }

            //--------------------------

            public static Regex OwnDetector =
                new Regex("^\\s*(\\S*)?\\s+AXIS\\(.*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

            /// <summary>
            /// Whitespace is required before AXIS in both patterns, so "AXIS(0)" on its own is not
            /// detected. "abc AXIS(0)" is detected and valid.
            /// </summary>
            public static Regex OwnValidator =
                new Regex("^\\s*(\\w+)\\s+AXIS\\((\\d+)\\)\\s*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }

        public class MCTarget_DigitalOutput
            : MCTarget
        {
            public MCTarget_DigitalOutput()
                : base(IconSet.DigitalIO_16, Jalvador.SharedLibrary.Properties.Localizable.StrDigitalOutput, "OP(?)", OwnDetector, OwnValidator)
            {
            }

            //--------------------------

            public static Regex OwnDetector =
                new Regex("^\\s*OP\\(.*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

            /// <summary>
            /// Only a digit index passes, for example "OP(3)".
            /// </summary>
            public static Regex OwnValidator =
                new Regex("^\\s*OP\\((\\d+)\\)\\s*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }

        public class MCTarget_AnalogOutput
            : MCTarget
        {
            public MCTarget_AnalogOutput()
                : base(IconSet.AnalogueIO_16, Jalvador.SharedLibrary.Properties.Localizable.StrAnalogOutput, "AOUT(?)", OwnDetector, OwnValidator)
            {
            }

            //--------------------------

            public static Regex OwnDetector =
                new Regex("^\\s*AOUT\\(.*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);

            /// <summary>
            /// Like the other validators, but with no capture group, since nothing is extracted
            /// from it.
            /// </summary>
            public static Regex OwnValidator =
                new Regex("^\\s*AOUT\\(\\d+\\)\\s*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
        }
        #endregion MC Target

        //--------------------------------

        public AlarmsEditorResourceDictionary()
        {
            // Loads the XAML resources that go with this dictionary.
            InitializeComponent();
        }


        //
        // Handlers
        //
        public void OnTargetMenuItem_Click(object sender, EventArgs args)
        {
            // The sender is expected to be a menu item inside a ContextMenu. The null-conditional
            // turns any other sender into a no-op.
            var cm = (sender as DependencyObject)?.FindVisualParent<ContextMenu>();

            if (cm != null)
            {
                // The menu's DataContext must be a DataValue. Otherwise nothing changes.
                if (cm.DataContext is DataValue dv)
                {
                    if (((sender as MenuItem)?.CommandParameter is MCTarget t))
                    {
                        // For example, RawValue "VR(4)" with the VRBit target becomes "VR(4).?".
                        dv.RawValue = t.TransformScript(dv.RawValue);
                    }
                }
            }
        }
    }
}
