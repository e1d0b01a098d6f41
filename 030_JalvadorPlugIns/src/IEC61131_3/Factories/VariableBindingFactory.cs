/*
 * Defines a fixed set of shared factory instances, one for each kind of variable binding. Each
 * factory pairs a profile name with an icon, a title, a command, a key binding and a creator for
 * the binding object. Static helpers list the factories that a given controller supports.
 * MakeBinding rebuilds a binding from a stored profile name and property string: it takes the
 * first known factory whose MatchBinding accepts them and falls back to Unknown. The IO subclass
 * shares one profile name across five factories and tells them apart by the MODE value in the
 * properties.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Input;
using Jalvador.PlugIns.IEC61131_3.Models;
using Jalvador.PlugIns.IEC61131_3.Properties;
using Jalvador.PlugIns.IEC61131_3.Services;
using Jalvador.SharedLibrary;
using Global = Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Factories
{
    /// <summary>
    /// Subclasses supply metadata and creation logic through the abstract members. Matching by
    /// profile name is shared here, and subclasses can narrow it by overriding MatchBinding.
    /// </summary>
    public abstract class VariableBindingFactory
    {
        #region Static Members

        /// <summary>
        /// Each call returns the shared VariableBindingNone.Instance rather than a new object. Its
        /// profile name is empty and it is in none of the lists built below, so MakeBinding never
        /// picks it.
        /// </summary>
        public static readonly VariableBindingFactory None
            = new VariableBindingFactoryImpl((s, p) => VariableBindingNone.Instance, IconSet.Delete16, Localizable.StrClearBinding,
                                             "",
                                             BindingType.None, BindingClass.None, null, null, "", true);

        /// <summary>
        /// All five IO factories store the profile name "IO" and BindingClass.IO. They differ in IO
        /// mode, which MatchBinding reads from the MODE property, and in BindingType, which
        /// separates digital from analog.
        /// </summary>
        public static readonly VariableBindingFactory DigitalInput
            = new VariableBindingFactoryIO(VariableBindingIO.IOModeID.DigitalInput
                                           , BindingType.DigitalIO
                                           , IconSet.DigitalIO_16, Localizable.DigitalInput
                                           , BindingCommands.Cmd_BindToDigitalInput
                                           , BindingCommands.KeyBinding_Cmd_BindToDigitalInput
                                           , "DigitalInput");

        public static readonly VariableBindingFactory DigitalOutput
            = new VariableBindingFactoryIO(VariableBindingIO.IOModeID.DigitalOutput
                                           , BindingType.DigitalIO
                                           , IconSet.DigitalIO_16, Localizable.DigitalOutput
                                           , BindingCommands.Cmd_BindToDigitalOutput
                                           , BindingCommands.KeyBinding_Cmd_BindToDigitalOutput
                                           , "DigitalOutput");

        public static readonly VariableBindingFactory AnalogInput
            = new VariableBindingFactoryIO(VariableBindingIO.IOModeID.AnalogInput
                                           , BindingType.AnalogIO
                                           , IconSet.AnalogueIO_16, Localizable.AnalogInput
                                           , BindingCommands.Cmd_BindToAnalogInput
                                           , BindingCommands.KeyBinding_Cmd_BindToAnalogInput
                                           , "AnalogInput");

        public static readonly VariableBindingFactory AnalogOutput
            = new VariableBindingFactoryIO(VariableBindingIO.IOModeID.AnalogOutput
                                           , BindingType.AnalogIO
                                           ,
                                           IconSet.AnalogueIO_16, Localizable.AnalogOutput
                                           , BindingCommands.Cmd_BindToAnalogOutput
                                           , BindingCommands.KeyBinding_Cmd_BindToAnalogOutput
                                           , "AnalogOutput");

        public static readonly VariableBindingFactory DigitalOutputReadout
            = new VariableBindingFactoryIO(VariableBindingIO.IOModeID.DigitalOutputReadout
                                           , BindingType.DigitalIO
                                           ,
                                           IconSet.DigitalIO_16, Localizable.DigitalOutputReadout
                                           , BindingCommands.Cmd_BindToDigitalOutputReadout
                                           , BindingCommands.KeyBinding_Cmd_BindToDigitalOutputReadout
                                           , "DigitalOutputReadout");

        /// <summary>
        /// VR and VRBit share BindingClass.VR but have distinct profile names, binding types and
        /// feature names.
        /// </summary>
        public static readonly VariableBindingFactory VR
            = new VariableBindingFactoryImpl((s, p) => new VariableBindingVR(), IconSet.VR16, Localizable.TitleVR,
                                             "VR",
                                             BindingType.VR, BindingClass.VR,
                                             BindingCommands.Cmd_BindToVr,
                                             BindingCommands.KeyBinding_Cmd_BindToVr,
                                             "VR", true);

        public static readonly VariableBindingFactory VRBit
            = new VariableBindingFactoryImpl((s, p) => new VariableBindingVRBit(), IconSet.VR16, Localizable.TitleVRBit,
                                             "VR_BIT",
                                             BindingType.VR_BIT, BindingClass.VR,
                                             BindingCommands.Cmd_BindToVrBit,
                                             BindingCommands.KeyBinding_Cmd_BindToVrBit,
                                             "VR_BIT", true);

        public static readonly VariableBindingFactory TABLE
            = new VariableBindingFactoryImpl((s, p) => new VariableBindingTable(), IconSet.TableViewer_16,
                                             Localizable.TitleTABLE,
                                             "TABLE",
                                             BindingType.Table, BindingClass.Table,
                                             BindingCommands.Cmd_BindToTABLE,
                                             BindingCommands.KeyBinding_Cmd_BindToTABLE,
                                             "TABLE", true);

        /// <summary>
        /// This creator is the only one here that uses the project argument, and the factory is
        /// marked not user-editable.
        /// </summary>
        public static readonly VariableBindingFactory Global
            = new VariableBindingFactoryImpl((s, p) => new VariableBindingGlobal(p), IconSet.Controller_16,
                                             Localizable.TitleGlobal,
                                             "GLOBAL",
                                             BindingType.Global, BindingClass.Global,
                                             BindingCommands.Cmd_BindToGlobalVariable,
                                             BindingCommands.KeyBinding_Cmd_BindToGlobalVariable,
                                             "GLOBAL", false);

        /// <summary>
        /// Fallback for profile names that no other factory matches. Its creator passes the
        /// original profile name to VariableBindingUnknown, so that name is kept. Only
        /// GetAllBindingTypes lists it.
        /// </summary>
        public static readonly VariableBindingFactory Unknown
            = new VariableBindingFactoryImpl((s, p) => new VariableBindingUnknown(s), IconSet.Unknown_16,
                                             Localizable.TitleUnknown,
                                             "",
                                             BindingType.Unknown, BindingClass.Unknown, null, null, "", false);


        /// <summary>
        /// Returns the IO factories first, then VR, VRBit, TABLE and Global, each only if
        /// IsSupportedBy accepts the controller. With a null controller all nine are included,
        /// which MakeBinding relies on. None and Unknown are never in this list.
        /// </summary>
        public static IEnumerable<VariableBindingFactory> GetKnownBindingTypes(IController controller)
        {
            var lst = new List<VariableBindingFactory>();
            lst.AddRange(GetIOPointBindingTypes(controller));

            if (VR.IsSupportedBy(controller))
                lst.Add(VR);

            if (VRBit.IsSupportedBy(controller))
                lst.Add(VRBit);

            if (TABLE.IsSupportedBy(controller))
                lst.Add(TABLE);

            if (Global.IsSupportedBy(controller))
                lst.Add(Global);

            return lst;
        }

        /// <summary>
        /// This order is also the order in which MakeBinding tries them. All five share the profile
        /// name "IO", so only the mode check decides between them.
        /// </summary>
        public static IEnumerable<VariableBindingFactory> GetIOPointBindingTypes(IController controller)
        {
            var lst = new List<VariableBindingFactory>();

            if (DigitalInput.IsSupportedBy(controller))
                lst.Add(DigitalInput);

            if (DigitalOutput.IsSupportedBy(controller))
                lst.Add(DigitalOutput);

            if (DigitalOutputReadout.IsSupportedBy(controller))
                lst.Add(DigitalOutputReadout);

            if (AnalogInput.IsSupportedBy(controller))
                lst.Add(AnalogInput);

            if (AnalogOutput.IsSupportedBy(controller))
                lst.Add(AnalogOutput);

            return lst;
        }

        /// <summary>
        /// Same list as GetKnownBindingTypes, with Unknown appended last.
        /// </summary>
        public static IEnumerable<VariableBindingFactory> GetAllBindingTypes(IController controller)
        {
            var lst = new List<VariableBindingFactory>();
            lst.AddRange(GetKnownBindingTypes(controller));
            lst.Add(Unknown);
            return lst;
        }

        /// <summary>
        /// The default match looks at the profile name only. VariableBindingFactoryIO overrides
        /// this to also check the embedded profile.
        /// </summary>
        public virtual bool MatchBinding(IBindingTarget variable)
        {
            return MatchProfileName(variable.ProfileName);
        }

        /// <summary>
        /// profileProperties is ignored at this level; the IO override uses it.
        /// </summary>
        public virtual bool MatchBinding(string profileName, string profileProperties)
        {
            return MatchProfileName(profileName);
        }

        /// <summary>
        /// Null is treated as empty and case is ignored, so "vr_bit" matches VRBit. A null or empty
        /// name matches only factories whose ProfileName is empty, namely None and Unknown.
        /// </summary>
        public bool MatchProfileName(string profileName)
        {
            profileName = profileName ?? string.Empty;
            return 0 == string.Compare(profileName, ProfileName, true);
        }

        /// <summary>
        /// Passing null to GetKnownBindingTypes lists every known factory whatever the controller
        /// supports, so a stored binding is rebuilt even for a type the current controller lacks.
        /// The first match wins; otherwise Unknown is used. The chosen factory creates the binding,
        /// and LoadFrom then fills it from the property string. Example: profile "IO" with a MODE
        /// equal to the AnalogInput mode fails the mode check for DigitalInput, DigitalOutput and
        /// DigitalOutputReadout, and AnalogInput takes it.
        /// </summary>
        public static VariableBinding MakeBinding(IProject project, string profileName, string profileProperties)
        {
            VariableBindingFactory fact = Unknown;
            foreach (var bindingType in GetKnownBindingTypes(null))
            {
                if (bindingType.MatchBinding(profileName, profileProperties))
                {
                    fact = bindingType;
                    break;
                }
            }

            var tgt = fact.CreateBinding(profileName, project);
            tgt.LoadFrom(profileProperties);
            return tgt;
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// Implementations may ignore either argument; the IO factory uses neither.
        /// </summary>
        public abstract VariableBinding CreateBinding(string profileName, IProject project);

        /// <summary>
        /// The list helpers above filter on this result.
        /// </summary>
        public abstract bool IsSupportedBy(IController controller);
        #endregion

        #region Properties

        /// <summary>
        /// Defaults to true. VariableBindingFactoryImpl instead returns the value given to its
        /// constructor.
        /// </summary>
        public virtual bool IsUserEditable
        {
            get { return true; }
        }

        public abstract ResourceKey ImageKey { get; }

        public abstract string Title { get; }
        public abstract string ProfileName { get; }
        public abstract BindingType VariableBindingType { get; }
        public abstract BindingClass VariableBindingClass { get; }
        public abstract RoutedCommand Command { get; }
        public abstract KeyBinding KeyBinding { get; }
        #endregion
    }

    /// <summary>
    /// A generic factory whose behaviour is set entirely by constructor arguments, so each static
    /// instance above needs no subclass of its own.
    /// </summary>
    public class VariableBindingFactoryImpl : VariableBindingFactory
    {
        /// <summary>
        /// Receives the profile name and the project. It may be null, in which case CreateBinding
        /// returns null.
        /// </summary>
        private Func<string, IProject, VariableBinding> _creator = null;
        private ResourceKey _imageKey;
        private string _title;
        private string _profileName;
        private BindingType _bindingType;
        private BindingClass _bindingClass;
        private RoutedCommand _command;
        private KeyBinding _keyBinding;
        /// <summary>
        /// Passed to the supported-function-blocks filter. It is separate from _profileName, which
        /// is what stored bindings are matched against; for IO, the profile name is "IO" but the
        /// feature is, for example, "DigitalInput".
        /// </summary>
        private string _profileFeatureName;
        private bool _isUserEditable;

        #region Constructors

        public VariableBindingFactoryImpl(Func<string, IProject, VariableBinding> creator, ResourceKey imageKey,
                                          string title, string profileName,
                                          BindingType bindingType, BindingClass bindingClass,
                                          RoutedCommand command, KeyBinding keyBinding,
                                          string profileFeatureName, bool isUserEditable)
        {
            _creator = creator;
            _imageKey = imageKey;
            _title = title;
            _profileName = profileName;
            _bindingType = bindingType;
            _bindingClass = bindingClass;
            _command = command;
            _keyBinding = keyBinding;
            _profileFeatureName = profileFeatureName;
            _isUserEditable = isUserEditable;
        }

        #endregion

        #region Overrides

        public override VariableBinding CreateBinding(string name, IProject project)
        {
            if (null == _creator)
                return null;

            return _creator(name, project);
        }

        /// <summary>
        /// A null controller counts as supported, so the unfiltered lists include everything.
        /// Otherwise the SupportedFunctionBlocksFilter service from ServiceManager decides by
        /// feature name, for example "VR_BIT" for VRBit.
        /// </summary>
        public override bool IsSupportedBy(IController controller)
        {
            return null == controller || ServiceManager.GetService<SupportedFunctionBlocksFilter>().SupportsIECProfile(controller, _profileFeatureName);
        }

        public override bool IsUserEditable
        {
            get { return _isUserEditable; }
        }

        public override ResourceKey ImageKey
        {
            get { return _imageKey; }
        }

        public override string Title
        {
            get { return _title; }
        }

        public override string ProfileName
        {
            get { return _profileName; }
        }

        public override BindingType VariableBindingType
        {
            get { return _bindingType; }
        }

        public override BindingClass VariableBindingClass
        {
            get { return _bindingClass; }
        }

        public override RoutedCommand Command
        {
            get { return _command; }
        }

        public override KeyBinding KeyBinding
        {
            get { return _keyBinding; }
        }

        #endregion
    }

    /// <summary>
    /// The base class gets a null creator, the profile name "IO" and BindingClass.IO. CreateBinding
    /// is overridden to build a VariableBindingIO for the stored mode.
    /// </summary>
    public class VariableBindingFactoryIO : VariableBindingFactoryImpl
    {
        /// <summary>
        /// Set once by the constructor. It decides which MODE value this factory accepts and which
        /// mode its bindings get.
        /// </summary>
        private VariableBindingIO.IOModeID _mode = VariableBindingIO.IOModeID.Unknown;
        #region Constructors
        public VariableBindingFactoryIO(VariableBindingIO.IOModeID mode
                                        , BindingType bindingType, ResourceKey imageKey
                                        , string title
                                        , RoutedCommand command, KeyBinding keyBinding, string profileFeatureName)
            : base(null, imageKey, title, "IO", bindingType, BindingClass.IO, command, keyBinding, profileFeatureName, true)
        {
            _mode = mode;
        }
        #endregion

        #region Overrides
        /// <summary>
        /// Reads both the profile name and the embedded profile from the target, so the mode check
        /// below also applies here.
        /// </summary>
        public override bool MatchBinding(IBindingTarget variable)
        {
            return MatchBinding(variable.ProfileName, variable.EmbeddedProfile);
        }

        /// <summary>
        /// First requires the profile name "IO", ignoring case. Blank properties count as
        /// DigitalInput, so only that factory accepts them. Otherwise MODE is parsed and compared
        /// with the numeric value of _mode. Any exception counts as no match, so in MakeBinding
        /// malformed properties fall through to later factories or to Unknown.
        /// </summary>
        public override bool MatchBinding(string profileName, string profileProperties)
        {
            if (!base.MatchBinding(profileName, profileProperties))
                return false;

            try
            {
                if (string.IsNullOrWhiteSpace(profileProperties))
                    return VariableBindingIO.IOModeID.DigitalInput == _mode;

                var mode = VariableBinding.ParseProfileValue(profileProperties, "MODE");
                return mode == (int)_mode;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public override VariableBinding CreateBinding(string profileName, IProject project)
        {
            // profileName and project are unused. The binding is tied to this factory and starts
            // with Index -1, and MakeBinding then calls LoadFrom on it.
            return new VariableBindingIO(this, _mode) { Index = -1 };
        }
        #endregion
    }
}
