/*
 * Supplies the recipe editor's shared resources, one instance per thread, plus the context-menu
 * logic that switches a recipe value between kinds of controller script. Each MCTarget pairs an
 * icon, a localized name and a script template with a loose detector regex, which recognises a
 * kind even while half typed, and a strict validator regex. A menu item carries a target as its
 * CommandParameter. The click handler finds the RecipeValue behind the ContextMenu and replaces
 * its RawValue with the target's TransformScript result, and FindMCTargetFromScript maps existing
 * text back to a target by trying SupportedTargets in order.
 */
using System;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;

using Jalvador.Themes;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;
using Jalvador.SharedLibrary.Properties;
using IconSet = Jalvador.SharedLibrary.Themes.IconSet;

namespace Jalvador.PlugIns.RecipeSupport
{
	public partial class RecipeEditorResourceDictionary : ResourceDictionary
	{
		/// <summary>
		/// Each thread gets its own instance, created lazily on the first Instance access from that
		/// thread, so the getter needs no locking.
		/// </summary>
		[ThreadStatic]
		private static RecipeEditorResourceDictionary _instance;
		public RecipeEditorResourceDictionary()
		{
			InitializeComponent();
		}
		public static RecipeEditorResourceDictionary Instance
		{
			get
			{
				if (_instance == null)
					_instance = new RecipeEditorResourceDictionary();
				return _instance;
			}
		}
		/// <summary>
		/// Walks up from the clicked item to its ContextMenu, whose DataContext should be the
		/// RecipeValue. If the menu, the value or an MCTarget parameter is missing, nothing
		/// changes. For example, choosing the VR-bit entry on VR(12) sets the value to VR(12).?.
		/// </summary>
		public void OnTargetMenuItem_Click(object sender, EventArgs args)
		{
			ContextMenu cm = (sender as DependencyObject).FindVisualParent<ContextMenu>();
			if (cm != null)
			{
				RecipeValue recipeValue = cm.DataContext as RecipeValue;
				if (recipeValue != null)
				{
					MCTarget targetType = (sender as MenuItem)?.CommandParameter as MCTarget;
					if (targetType != null)
						recipeValue.RawValue = targetType.TransformScript(recipeValue.RawValue);
				}
			}
		}

		/// <summary>
		/// This base class represents the targets affected by the context-menu buttons.
		/// </summary>
		public class MCTarget
		{
			private Regex _detector;
			/// <summary>
			/// Used only by IsScriptValid, so a script can be detected yet invalid: TABLE(abc
			/// passes the TABLE detector but not its validator.
			/// </summary>
			private Regex _validator;

			public ResourceKey Icon { get; private set; }
			public string Name { get; private set; }
			public string ScriptTemplate { get; private set; }

			private static MCTarget_None s_targetNone = new MCTarget_None();
			private static MCTarget_VR s_targetVR = new MCTarget_VR();
			private static MCTarget_VRBit s_targetVRBit = new MCTarget_VRBit();
			private static MCTarget_ProgramVar s_targetProgVar = new MCTarget_ProgramVar();
			private static MCTarget_TABLE s_targetTABLE = new MCTarget_TABLE();
			private static MCTarget_AxisParam s_targetAxisParam = new MCTarget_AxisParam();
			private static MCTarget_DigitalOutput s_targetDigitalOutput = new MCTarget_DigitalOutput();
			private static MCTarget_AnalogOutput s_targetAnalogOutput = new MCTarget_AnalogOutput();

			/// <summary>
			/// The order decides which target FindMCTargetFromScript returns when several detectors
			/// match. OP(1) AXIS(0) satisfies both the axis-parameter and digital-output detectors,
			/// and it resolves to the axis parameter because that comes first.
			/// </summary>
			public static readonly MCTarget[] SupportedTargets = new MCTarget[] {
													s_targetVR,
													s_targetVRBit,
													s_targetProgVar,
													s_targetTABLE,
													s_targetAxisParam,
													s_targetDigitalOutput,
													s_targetAnalogOutput,
													s_targetNone
												};

			public MCTarget(ResourceKey icon
							, string name
							, string template
							, Regex detector
							, Regex validator)
			{
				this.Icon = icon;
				this.Name = name;
				this.ScriptTemplate = template;
				this._detector = detector;
				this._validator = validator;
			}
			/// <summary>
			/// A script already in this target's form is left untouched. Otherwise the old text is
			/// dropped and the bare template with its ? placeholders is returned, so the TABLE
			/// target turns OP(3) into TABLE(?). Only the VR and VR-bit targets override this to
			/// carry the register across.
			/// </summary>
			internal virtual string TransformScript(string src)
			{
				if (Detect(src))
					return src;
				return this.ScriptTemplate;
			}
			/// <summary>
			/// Regex.IsMatch throws ArgumentNullException on null, so script must not be null here
			/// or in FindMCTargetFromScript.
			/// </summary>
			internal virtual bool Detect(string script)
			{
				return this._detector.IsMatch(script);
			}
			internal virtual bool IsScriptValid(string script)
			{
				return this._validator.IsMatch(script);
			}
			/// <summary>
			/// Returns the first supported target whose detector matches, or null. Because the none
			/// target matches only blank text, null means non-blank text of no known kind.
			/// </summary>
			public static MCTarget FindMCTargetFromScript(string script)
			{
				for (int i = 0; i < MCTarget.SupportedTargets.Length; i++)
					if (MCTarget.SupportedTargets[i].Detect(script))
						return MCTarget.SupportedTargets[i];
				return null;
			}
		} // MCTarget

		/// <summary>
		/// This target stands for the status when a recipe value does not yet map to a specific target, i.e. the user-friendly mode is elapsed.
		/// </summary>
		public class MCTarget_None : MCTarget
		{
			/// <summary>
			/// Detector and validator are the same pattern, so blank text is both recognised and
			/// valid. The empty template means choosing this target clears any non-blank value.
			/// </summary>
			private static Regex OwnDetector = new Regex(@"^\s*$", RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
			public MCTarget_None()
				: base(IconSet.CancelB_16, Localizable.StrNone, string.Empty, OwnDetector, OwnDetector)
			{
			}
		} // MCTarget_None

		/// <summary>
		/// Target to show that the recipe value is set to a variable register
		/// </summary>
		public class MCTarget_VR : MCTarget
		{
			/// <summary>
			/// Also matches unfinished input such as VR( or VR(12, since the group and the closing
			/// parenthesis are optional. It does not match VR(12).3, because nothing may follow the
			/// parenthesis.
			/// </summary>
			public static Regex OwnDetector = new Regex(@"^\s*VR\(([^\s\)]*)?\)?\s*$"
                                                        , RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
			public static Regex OwnValidator = new Regex(@"^\s*VR\((\d+)\)\s*$"
                                                        , RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
			
			public MCTarget_VR()
				: base(IconSet.VR16, Localizable.StrVR, "VR(?)", OwnDetector, OwnValidator)
			{
			}
			/// <summary>
			/// Converts from the bit form by keeping the register: VR(12).3 gives group 1 = 12 and
			/// becomes VR(12). Any other text becomes VR(?).
			/// </summary>
			internal override string TransformScript(string src)
			{
				if (Detect(src))
					return src;

				Match match = MCTarget_VRBit.OwnDetector.Match(src); // this returns either 0 or 1
				if (match.Success)
					return ScriptTemplate.Replace("?", match.Groups[1].Value);
				return ScriptTemplate;
			}
		} // MCTarget_VR

		/// <summary>
		/// Target to show that the recipe value is set to a bit-part of a variable register
		/// </summary>
		public class MCTarget_VRBit : MCTarget
		{

			/// <summary>
			/// Requires the closing parenthesis and a dot, but the bit part may be empty, so
			/// VR(12). already counts as this kind.
			/// </summary>
			public static Regex OwnDetector = new Regex(@"^\s*VR\(([^\s\)]*)\)\.([^\s\)]*)?\s*$"
                                                        , RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
			public static Regex OwnValidator = new Regex(@"^\s*VR\((\d+)\)\.(\d+)\s*$"
                                                        , RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
			
			public MCTarget_VRBit()
				: base(IconSet.VR16, Localizable.StrVrBit, "VR(?).?", OwnDetector, OwnValidator)
			{
			}
			/// <summary>
			/// From the plain form only the register placeholder is filled. For VR(12), ndx is 5,
			/// the prefix VR(?) becomes VR(12) and the untouched suffix .? is appended, giving
			/// VR(12).?. Replacing across the whole template would fill the bit placeholder too.
			/// </summary>
			internal override string TransformScript(string src)
			{
				if (Detect(src))
					return src;

				Match match = MCTarget_VR.OwnDetector.Match(src); // this returns either 0 or 1
				if (match.Success)
				{
					int ndx = ScriptTemplate.IndexOf('.');
					return ScriptTemplate.Substring(0, ndx).Replace("?", match.Groups[1].Value) + ScriptTemplate.Substring(ndx);
				}
				return ScriptTemplate;
			}
		} // MCTarget_VRBit

		/// <summary>
		/// Target to show that the recipe value is set to a program variable
		/// </summary>
		public class MCTarget_ProgramVar : MCTarget
		{
			public static Regex OwnDetector = new Regex(@"^\s*LOOKUP\(.*$"
                                                        , RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
			/// <summary>
			/// The valid form is LOOKUP("main","speed") with word characters only and no spaces
			/// around the comma, optionally followed by whitespace and PROC(n). The detector
			/// accepts anything starting with LOOKUP(.
			/// </summary>
			public static Regex OwnValidator = new Regex(@"^\s*LOOKUP\(""(\w+)"",""(\w+)""\)(\s+PROC\((\d+)\))?\s*$"
                                                        , RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
			
			public MCTarget_ProgramVar()
				: base(IconSet.ProgramBASIC, Localizable.StrProgramVar, "LOOKUP(\"?program\",\"?variable\") PROC(?)", OwnDetector, OwnValidator)
			{
			}
		} // MCTarget_ProgramVar

		/// <summary>
		/// Target to show that the recipe value is set to re-use a value in the named TABLE
		/// </summary>
		public class MCTarget_TABLE : MCTarget
		{
			public static Regex OwnDetector = new Regex(@"^\s*TABLE\(.*$"
                                                        , RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
			public static Regex OwnValidator = new Regex(@"^\s*TABLE\((\d+)\)\s*$"
                                                         , RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
			public MCTarget_TABLE()
				: base(IconSet.TableViewer_16, Localizable.StrTABLE, "TABLE(?)", OwnDetector, OwnValidator)
			{
			}
		} // MCTarget_TABLE

		/// <summary>
		/// Target for targeting parameters in the configuration-area of axis-settings
		/// </summary>
		public class MCTarget_AxisParam : MCTarget
		{
			/// <summary>
			/// The name before AXIS( may be empty but must be separated from it by whitespace. So
			/// AXIS(0) with no leading whitespace is not detected, while SPEED AXIS(0) is both
			/// detected and valid.
			/// </summary>
			public static Regex OwnDetector = new Regex(@"^\s*(\S*)?\s+AXIS\(.*$"
                                                        , RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
			public static Regex OwnValidator = new Regex(@"^\s*(\w+)\s+AXIS\((\d+)\)\s*$"
                                                        , RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
			
			public MCTarget_AxisParam()
				: base(IconSet.ServoMotor16, Localizable.StrAxisParameter, "? AXIS(?)", OwnDetector, OwnValidator)
			{
			}
		} // MCTarget_AxisParam

		/// <summary>
		/// Target to show that the recipe value is set to a digital output value
		/// </summary>
		public class MCTarget_DigitalOutput : MCTarget
		{
			public static Regex OwnDetector = new Regex(@"^\s*OP\(.*$"
                                                        , RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
			public static Regex OwnValidator = new Regex(@"^\s*OP\((\d+)\)\s*$"
                                                        , RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
			public MCTarget_DigitalOutput()
				: base(IconSet.DigitalIO_16, Localizable.StrDigitalOutput, "OP(?)", OwnDetector, OwnValidator)
			{
			}
		} // MCTarget_DigitalOutput

		/// <summary>
		/// Target to show that the recipe value is set to an `AOUT` value
		/// </summary>
		public class MCTarget_AnalogOutput : MCTarget
		{
			public static Regex OwnDetector = new Regex(@"^\s*AOUT\(.*$"
                                                        , RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
			public static Regex OwnValidator = new Regex(@"^\s*AOUT\(\d+\)\s*$"
                                                        , RegexOptions.CultureInvariant | RegexOptions.IgnoreCase);
			public MCTarget_AnalogOutput()
				: base(IconSet.AnalogueIO_16, Localizable.StrAnalogOutput, "AOUT(?)", OwnDetector, OwnValidator)
			{
			}
		} // MCTarget_AnalogOutput
	}
} // namespace
