using System;
using System.Collections.Generic;
using System.Windows.Input;
using Jalvador.PlugIns.IECProjectProvider.IEC61331;
using Jalvador.PlugIns.IECProjectProvider.Properties;
using Jalvador.SharedLibrary;

namespace Jalvador.PlugIns.IECProjectProvider
{
    /// <summary>
    /// Each factory describes one binding type. The static instances below are shared, so their
    /// state must not change after start-up.
    /// </summary>
    public abstract class VariableBindingFactory
    {
        /// <summary>
        /// Create new object of represented binding type. No user editor is created at the point of call.
        /// </summary>
        /// <returns>New binding object of this type.</returns>
        public abstract VariableBinding CreateBinding(IProject project);
        /// <summary>
        /// Is the binding type supported by the given controller?
        /// </summary>
        /// <param name="controller">Controller</param>
        /// <returns>True if a user edtior for this binding can be opened and the procedure for 
        /// generating binding code is implemented.</returns>
        public abstract bool IsSupportedBy(IController controller);
        /// <summary>
        /// Determines whether this binding type should be offered for editing
        /// as single attribute data (e.g. for profiled ICs, it means that this binding is not part of IO/IN/OUT profiles). 
        /// Specific binding type required classes but already embeded in a controller
        /// profile (or newer IO/IN/OUT profile) should not be showed - e.g. VR, Table.
        /// Global and IO bindings are not handled by this method - these always offered.
        /// </summary>
        public virtual bool IsUserEditable { get { return true; } }
        /// <summary>
        /// Bitmap image of the binding type. Same image that user editor use.
        /// </summary>
        public abstract Uri Image { get; }
        /// <summary>
        /// Short name that does not need I18N support. Can be used for display.
        /// Must be distinct.
        /// </summary>
        public abstract string Title { get; }
        /// <summary>
        /// Profile name. This is the prefix that is written into HMA files or AIOC files as well as displayed for the user if 
        /// the user interface does not allow more detailed choice.
        /// Must be distinct.
        /// </summary>
        public abstract string ProfileName { get; }
        /// <summary>
        /// Binding type.
        /// </summary>
        public abstract BindingType VariableBindingType { get; }
        /// <summary>
        /// Binding class.
        /// </summary>
        public abstract BindingClass VariableBindingClass { get; }

        public abstract RoutedCommand Command { get; }
        public abstract KeyBinding KeyBinding { get; }

        /// <summary>
        /// The list always starts with the IO types, then VR, VR_BIT, TABLE and GLOBAL, each only
        /// when the controller supports it. A null controller gets every type.
        /// </summary>
        public static IEnumerable<VariableBindingFactory> GetKnownBindingTypes(IController controller)
        {
            List<VariableBindingFactory> list = new List<VariableBindingFactory>();
            list.AddRange(GetIOPointBindingTypes(controller));
            if (VariableBindingFactory.FactoryVR.IsSupportedBy(controller))
            {
                list.Add(VariableBindingFactory.FactoryVR);
            }
            if (VariableBindingFactory.FactoryVRBit.IsSupportedBy(controller))
            {
                list.Add(VariableBindingFactory.FactoryVRBit);
            }
            if (VariableBindingFactory.FactoryTABLE.IsSupportedBy(controller))
            {
                list.Add(VariableBindingFactory.FactoryTABLE);
            }
            if (VariableBindingFactory.FactoryGlobal.IsSupportedBy(controller))
            {
                list.Add(VariableBindingFactory.FactoryGlobal);
            }
            return list;
        }
        public static IEnumerable<VariableBindingFactory> GetIOPointBindingTypes(IController controller)
        {
            List<VariableBindingFactory> list = new List<VariableBindingFactory>();
            if (VariableBindingFactory.FactoryDigitalInput.IsSupportedBy(controller))
            {
                list.Add(VariableBindingFactory.FactoryDigitalInput);
            }
            if (VariableBindingFactory.FactoryDigitalOutput.IsSupportedBy(controller))
            {
                list.Add(VariableBindingFactory.FactoryDigitalOutput);
            }
            if (VariableBindingFactory.FactoryDigitalOutputReadout.IsSupportedBy(controller))
            {
                list.Add(VariableBindingFactory.FactoryDigitalOutputReadout);
            }
            if (VariableBindingFactory.FactoryAnalogInput.IsSupportedBy(controller))
            {
                list.Add(VariableBindingFactory.FactoryAnalogInput);
            }
            if (VariableBindingFactory.FactoryAnalogOutput.IsSupportedBy(controller))
            {
                list.Add(VariableBindingFactory.FactoryAnalogOutput);
            }
            return list;
        }
        /// <summary>
        /// The only list that also holds FactoryUnknown, so a variable whose profile matches no
        /// type still gets a binding.
        /// </summary>
        public static IEnumerable<VariableBindingFactory> GetAllBindingTypes(IController controller)
        {
            List<VariableBindingFactory> list = new List<VariableBindingFactory>();
            list.AddRange(GetKnownBindingTypes(controller));
            list.Add(VariableBindingFactory.FactoryUnknown);
            return list;
        }

        public virtual bool MatchBinding(ProjectItemVar variable)
        {
            return MatchProfileName(variable.ProfileName);
        }

        /// <summary>
        /// Compares without regard to case, and treats null as empty. This means FactoryNone and
        /// FactoryUnknown both match a variable with an empty profile name.
        /// </summary>
        public bool MatchProfileName(string profileName)
        {
            profileName = profileName != null ? profileName : string.Empty;
            return string.Compare(profileName, ProfileName, true) == 0;
        }

        /// <summary>
        /// FactoryNone hands out one shared instance instead of a new binding. It is not in any of
        /// the lists above.
        /// </summary>
        public static readonly VariableBindingFactory FactoryNone = new VariableBindingFactoryImpl(
        (p) => VariableBindingNone.Instance,
        new Uri("/JalvadorSharedLibrary;component/Images/Delete16.png", System.UriKind.RelativeOrAbsolute),
        Localizable.StrClearBinding, string.Empty, BindingType.None, BindingClass.None, null, null, string.Empty, true);

        /// <summary>
        /// All five IO factories share the profile name "IO" and differ only in mode, which
        /// VariableBindingFactoryIO.MatchBinding tells apart.
        /// </summary>
        public static readonly VariableBindingFactory FactoryDigitalInput = new VariableBindingFactoryIO(VariableBindingIO.IOModeID.DigitalInput,
            BindingType.DigitalIO, new Uri("/JalvadorSharedLibrary;component/Images/DigitalIO_16.png", UriKind.RelativeOrAbsolute),
            Localizable.DigitalInput, BindingCommands.Cmd_BindToDigitalInput, BindingCommands.KeyBinding_Cmd_BindToDigitalInput, "DigitalInput");
        public static readonly VariableBindingFactory FactoryDigitalOutput = new VariableBindingFactoryIO(VariableBindingIO.IOModeID.DigitalOutput,
            BindingType.DigitalIO, new Uri("/JalvadorSharedLibrary;component/Images/DigitalIO_16.png", UriKind.RelativeOrAbsolute),
            Localizable.DigitalOutput, BindingCommands.Cmd_BindToDigitalOutput, BindingCommands.KeyBinding_Cmd_BindToDigitalOutput, "DigitalOutput");
        public static readonly VariableBindingFactory FactoryAnalogInput = new VariableBindingFactoryIO(VariableBindingIO.IOModeID.AnalogInput,
            BindingType.AnalogIO, new Uri("/JalvadorSharedLibrary;component/Images/AnalogueIO_16.png", UriKind.RelativeOrAbsolute),
            Localizable.AnalogInput, BindingCommands.Cmd_BindToAnalogInput, BindingCommands.KeyBinding_Cmd_BindToAnalogInput, "AnalogInput");
        public static readonly VariableBindingFactory FactoryAnalogOutput = new VariableBindingFactoryIO(VariableBindingIO.IOModeID.AnalogOutput,
            BindingType.AnalogIO, new Uri("/JalvadorSharedLibrary;component/Images/AnalogueIO_16.png", UriKind.RelativeOrAbsolute),
            Localizable.AnalogOutput, BindingCommands.Cmd_BindToAnalogOutput, BindingCommands.KeyBinding_Cmd_BindToAnalogOutput, "AnalogOutput");
        public static readonly VariableBindingFactory FactoryDigitalOutputReadout = new VariableBindingFactoryIO(VariableBindingIO.IOModeID.DigitalOutputReadout,
            BindingType.DigitalIO, new Uri("/JalvadorSharedLibrary;component/Images/DigitalIO_16.png", UriKind.RelativeOrAbsolute),
            Localizable.DigitalOutputReadout, BindingCommands.Cmd_BindToDigitalOutputReadout, BindingCommands.KeyBinding_Cmd_BindToDigitalOutputReadout, "DigitalOutputReadout");

        public static readonly VariableBindingFactory FactoryVR = new VariableBindingFactoryImpl(
        (p) => new VariableBindingVR(),
        new Uri("/JalvadorSharedLibrary;component/Images/VR16.png", System.UriKind.RelativeOrAbsolute),
        Localizable.TitleVR, "VR", BindingType.VR, BindingClass.VR, BindingCommands.Cmd_BindToVr, BindingCommands.KeyBinding_Cmd_BindToVr, "VR", true);

        public static readonly VariableBindingFactory FactoryVRBit = new VariableBindingFactoryImpl(
        (p) => new VariableBindingVRBit(),
        new Uri("/JalvadorSharedLibrary;component/Images/VR16.png", System.UriKind.RelativeOrAbsolute),
        Localizable.TitleVRBit, "VR_BIT", BindingType.VR_BIT, BindingClass.VR, BindingCommands.Cmd_BindToVrBit, BindingCommands.KeyBinding_Cmd_BindToVrBit, "VR_BIT", true);

        public static readonly VariableBindingFactory FactoryTABLE = new VariableBindingFactoryImpl(
        (p) => new VariableBindingTable(),
        new Uri("/JalvadorSharedLibrary;component/Images/TableViewer_16.png", System.UriKind.RelativeOrAbsolute),
        Localizable.TitleTABLE, "TABLE", BindingType.Table, BindingClass.Table, BindingCommands.Cmd_BindToTABLE, BindingCommands.KeyBinding_Cmd_BindToTABLE, "TABLE", true);

        /// <summary>
        /// The only creator that uses the project, because a global binding takes its index from
        /// that project's global variables.
        /// </summary>
        public static readonly VariableBindingFactory FactoryGlobal = new VariableBindingFactoryImpl(
        (p) => new VariableBindingGlobal(p),
        new Uri("/JalvadorSharedLibrary;component/Images/Controller_16.png", System.UriKind.RelativeOrAbsolute),
        Localizable.TitleGlobal, "GLOBAL", BindingType.Global, BindingClass.Global, BindingCommands.Cmd_BindToGlobalVariable, BindingCommands.KeyBinding_Cmd_BindToGlobalVariable, "GLOBAL", false);
        // e.g. BINDING, BIT or IRQR. No need to implement a user editor.
        public static readonly VariableBindingFactory FactoryUnknown = new VariableBindingFactoryImpl(
        (p) => new VariableBindingUnknown(),
        new Uri("/JalvadorSharedLibrary;component/Images/Unknown_16.png", System.UriKind.RelativeOrAbsolute),
        Localizable.TitleUnknown, string.Empty, BindingType.Unknown, BindingClass.Unknown, null, null, string.Empty, false);
    }
}
