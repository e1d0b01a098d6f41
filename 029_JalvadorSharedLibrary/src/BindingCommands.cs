/*
 * Declares the routed UI commands for binding to different value sources, each paired with a
 * KeyBinding that carries its keyboard key. Every command is a RoutedUICommand with display text,
 * a name and BindingCommands as owner; the command does no work itself. Handlers attached through
 * CommandBindings on elements do the work, and the KeyBindings take effect once they are added to
 * an element's InputBindings. All fields are static readonly and are created during type
 * initialization, in the order they are written.
 */
using System.Windows.Input;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Several pairs share a key with no modifier: A is used by Cmd_BindToVrAuto,
    /// Cmd_BindToTABLEAuto and Cmd_BindToAxis. V and T appear both bare and with Shift. The class
    /// itself does not attach any binding to an element.
    /// </summary>
    public static class BindingCommands
    {
        /// <summary>
        /// Display text is read from the Localizable resources once, when the static fields are
        /// initialized, using the culture current at that moment. Changing the UI culture later
        /// does not change the text of an existing command. The second argument is the command's
        /// name; the owner type is always BindingCommands.
        /// </summary>
        public static readonly RoutedCommand Cmd_BindToVr = new RoutedUICommand(Localizable.Cmd_BindToVr, "Cmd_BindToVr", typeof(BindingCommands));
        /// <summary>
        /// Each KeyBinding takes its Command from the field just above it. Static field
        /// initializers run in source order, so moving a KeyBinding above its command would leave
        /// Command null.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToVr = new KeyBinding() { Command = Cmd_BindToVr, Key = System.Windows.Input.Key.V };

        /// <summary>
        /// The display text is the literal "Auto", so it is the same in every culture. Its key A is
        /// shared with the TABLE auto and axis bindings.
        /// </summary>
        public static readonly RoutedCommand Cmd_BindToVrAuto = new RoutedUICommand("Auto", "Cmd_BindToVrAuto", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToVrAuto = new KeyBinding() { Command = Cmd_BindToVrAuto, Key = System.Windows.Input.Key.A };

        /// <summary>
        /// Text comes from StrVrBit rather than a resource named after the command.
        /// </summary>
        public static readonly RoutedCommand Cmd_BindToVrBit = new RoutedUICommand(Localizable.StrVrBit, "Cmd_BindToVrBit", typeof(BindingCommands));
        /// <summary>
        /// Shift+V separates this binding from the plain V of Cmd_BindToVr.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToVrBit = new KeyBinding() { Command = Cmd_BindToVrBit, Key = System.Windows.Input.Key.V,
        Modifiers = ModifierKeys.Shift};

        /// <summary>
        /// Plain T. The Shift variant belongs to Cmd_BindToTableBit below.
        /// </summary>
        public static readonly RoutedCommand Cmd_BindToTABLE = new RoutedUICommand(Localizable.Cmd_BindToTABLE, "Cmd_BindToTABLE", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToTABLE = new KeyBinding() { Command = Cmd_BindToTABLE, Key = System.Windows.Input.Key.T };

        /// <summary>
        /// Also uses the literal text "Auto" and the bare A key, the same as the VR auto binding.
        /// </summary>
        public static readonly RoutedCommand Cmd_BindToTABLEAuto = new RoutedUICommand("Auto", "Cmd_BindToTABLEAuto", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToTABLEAuto = new KeyBinding() { Command = Cmd_BindToTABLEAuto, Key = System.Windows.Input.Key.A };

        public static readonly RoutedCommand Cmd_BindToTableBit = new RoutedUICommand(Localizable.StrTableBit, "Cmd_BindToTableBit", typeof(BindingCommands));
        /// <summary>
        /// Shift+T, paired with Cmd_BindToTableBit, whose text is StrTableBit.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToTableBit = new KeyBinding()
        {
            Command = Cmd_BindToTableBit,
            Key = System.Windows.Input.Key.T,
            Modifiers = ModifierKeys.Shift
        };

        public static readonly RoutedCommand Cmd_BindToDigitalInput = new RoutedUICommand(Localizable.Cmd_BindToDigitalInput, "Cmd_BindToDigitalInput", typeof(BindingCommands));
        /// <summary>
        /// Key I, for input.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToDigitalInput = new KeyBinding() { Command = Cmd_BindToDigitalInput, Key = System.Windows.Input.Key.I };

        public static readonly RoutedCommand Cmd_BindToDigitalOutput = new RoutedUICommand(Localizable.Cmd_BindToDigitalOutput, "Cmd_BindToDigitalOutput", typeof(BindingCommands));
        /// <summary>
        /// Key O, for output.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToDigitalOutput = new KeyBinding() { Command = Cmd_BindToDigitalOutput, Key = System.Windows.Input.Key.O };

        public static readonly RoutedCommand Cmd_BindToAnalogInput = new RoutedUICommand(Localizable.Cmd_BindToAnalogInput, "Cmd_BindToAnalogInput", typeof(BindingCommands));
        /// <summary>
        /// Key N is used for analog input, because A is taken by the auto and axis bindings.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToAnalogInput = new KeyBinding() { Command = Cmd_BindToAnalogInput, Key = System.Windows.Input.Key.N };

        /// <summary>
        /// Text comes from StrAnalogOutput rather than a resource named after the command.
        /// </summary>
        public static readonly RoutedCommand Cmd_BindToAnalogOutput = new RoutedUICommand(Localizable.StrAnalogOutput, "Cmd_BindToAnalogOutput", typeof(BindingCommands));
        /// <summary>
        /// Key B for analog output.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToAnalogOutput = new KeyBinding() { Command = Cmd_BindToAnalogOutput, Key = System.Windows.Input.Key.B };

        /// <summary>
        /// The display text "Device Variable" is a literal, not a localized resource.
        /// </summary>
        public static readonly RoutedCommand Cmd_BindToDeviceVar = new RoutedUICommand("Device Variable", "Cmd_BindToDeviceVar", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToDeviceVar = new KeyBinding() { Command = Cmd_BindToDeviceVar, Key = System.Windows.Input.Key.D};

        public static readonly RoutedCommand Cmd_BindToDigitalOutputReadout = new RoutedUICommand(Localizable.Cmd_BindToDigitalOutputReadout, "Cmd_BindToDigitalOutputReadout", typeof(BindingCommands));
        /// <summary>
        /// Key R, distinct from the O of Cmd_BindToDigitalOutput.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToDigitalOutputReadout = new KeyBinding() { Command = Cmd_BindToDigitalOutputReadout, Key = System.Windows.Input.Key.R };

        public static readonly RoutedCommand Cmd_BindToAxis = new RoutedUICommand(Localizable.Cmd_BindToAxis, "Cmd_BindToAxis", typeof(BindingCommands));
        /// <summary>
        /// Bare A again, the third binding on this key alongside the two auto commands.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToAxis = new KeyBinding() { Command = Cmd_BindToAxis, Key = System.Windows.Input.Key.A };

        public static readonly RoutedCommand Cmd_BindToGlobalVariable = new RoutedUICommand(Localizable.Cmd_BindToGlobalVariable, "Cmd_BindToGlobalVariable", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToGlobalVariable = new KeyBinding() { Command = Cmd_BindToGlobalVariable, Key = System.Windows.Input.Key.G };

        public static readonly RoutedCommand Cmd_BindToSystemVariable = new RoutedUICommand(Localizable.Cmd_BindToSystemVariable, "Cmd_BindToSystemVariable", typeof(BindingCommands));
        /// <summary>
        /// Key Y, because S is used for Cmd_BindToSlotVariable below.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToSystemVariable = new KeyBinding() { Command = Cmd_BindToSystemVariable, Key = System.Windows.Input.Key.Y };

        public static readonly RoutedCommand Cmd_BindToPortVariable = new RoutedUICommand(Localizable.Cmd_BindToPortVariable, "Cmd_BindToPortVariable", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToPortVariable = new KeyBinding() { Command = Cmd_BindToPortVariable, Key = System.Windows.Input.Key.P };

        public static readonly RoutedCommand Cmd_BindToProcessVariable = new RoutedUICommand(Localizable.Cmd_BindToProcessVariable, "Cmd_BindToProcessVariable", typeof(BindingCommands));
        /// <summary>
        /// Key C for the process variable command.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToProcessVariable = new KeyBinding() { Command = Cmd_BindToProcessVariable, Key = System.Windows.Input.Key.C };

        public static readonly RoutedCommand Cmd_BindToSlotVariable = new RoutedUICommand(Localizable.Cmd_BindToSlotVariable, "Cmd_BindToSlotVariable", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToSlotVariable = new KeyBinding() { Command = Cmd_BindToSlotVariable, Key = System.Windows.Input.Key.S };

        public static readonly RoutedCommand Cmd_BindToControlProperty = new RoutedUICommand(Localizable.Cmd_BindToControlProperty, "Cmd_BindToControlProperty", typeof(BindingCommands));
        /// <summary>
        /// Key L for the control property command.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToControlProperty = new KeyBinding() { Command = Cmd_BindToControlProperty, Key = System.Windows.Input.Key.L };

        /// <summary>
        /// Text comes from StrHmiLocalVariable. The paired KeyBinding field is named
        /// KeyBinding_Cmd_BindHmiLocalVar, without the "To" the other fields carry.
        /// </summary>
        public static readonly RoutedCommand Cmd_BindToHmiLocalVar = new RoutedUICommand(Localizable.StrHmiLocalVariable, "Cmd_BindToHmiLocalVar", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindHmiLocalVar = new KeyBinding() { Command = Cmd_BindToHmiLocalVar, Key = System.Windows.Input.Key.H };

        public static readonly RoutedCommand Cmd_BindToExpression = new RoutedUICommand(Localizable.Cmd_BindToExpression, "Cmd_BindToExpression", typeof(BindingCommands));
        /// <summary>
        /// Key E for the expression command.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToExpression= new KeyBinding() { Command = Cmd_BindToExpression, Key = System.Windows.Input.Key.E };



        /// <summary>
        /// Ten program-variable commands, numbered 0 to 9. All share the StrProgramVar display text
        /// and differ only in their command names and keys. A handler that needs the number must
        /// tell them apart by command instance or name.
        /// </summary>
        public static readonly RoutedCommand Cmd_BindToProgram0Var = new RoutedUICommand(Localizable.StrProgramVar, "Cmd_BindToProgram0Var", typeof(BindingCommands));
        /// <summary>
        /// D0 through D9 are the digit keys on the main row of the keyboard, not the numeric
        /// keypad.
        /// </summary>
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram0Var = new KeyBinding() { Command = Cmd_BindToProgram0Var, Key = System.Windows.Input.Key.D0 };
        public static readonly RoutedCommand Cmd_BindToProgram1Var = new RoutedUICommand(Localizable.StrProgramVar, "Cmd_BindToProgram1Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram1Var = new KeyBinding() { Command = Cmd_BindToProgram1Var, Key = System.Windows.Input.Key.D1 };
        public static readonly RoutedCommand Cmd_BindToProgram2Var = new RoutedUICommand(Localizable.StrProgramVar, "Cmd_BindToProgram2Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram2Var = new KeyBinding() { Command = Cmd_BindToProgram2Var, Key = System.Windows.Input.Key.D2 };
        public static readonly RoutedCommand Cmd_BindToProgram3Var = new RoutedUICommand(Localizable.StrProgramVar, "Cmd_BindToProgram3Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram3Var = new KeyBinding() { Command = Cmd_BindToProgram3Var, Key = System.Windows.Input.Key.D3 };
        public static readonly RoutedCommand Cmd_BindToProgram4Var = new RoutedUICommand(Localizable.StrProgramVar, "Cmd_BindToProgram4Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram4Var = new KeyBinding() { Command = Cmd_BindToProgram4Var, Key = System.Windows.Input.Key.D4 };
        public static readonly RoutedCommand Cmd_BindToProgram5Var = new RoutedUICommand(Localizable.StrProgramVar, "Cmd_BindToProgram5Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram5Var = new KeyBinding() { Command = Cmd_BindToProgram5Var, Key = System.Windows.Input.Key.D5 };
        public static readonly RoutedCommand Cmd_BindToProgram6Var = new RoutedUICommand(Localizable.StrProgramVar, "Cmd_BindToProgram6Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram6Var = new KeyBinding() { Command = Cmd_BindToProgram6Var, Key = System.Windows.Input.Key.D6 };
        public static readonly RoutedCommand Cmd_BindToProgram7Var = new RoutedUICommand(Localizable.StrProgramVar, "Cmd_BindToProgram7Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram7Var = new KeyBinding() { Command = Cmd_BindToProgram7Var, Key = System.Windows.Input.Key.D7 };
        public static readonly RoutedCommand Cmd_BindToProgram8Var = new RoutedUICommand(Localizable.StrProgramVar, "Cmd_BindToProgram8Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram8Var = new KeyBinding() { Command = Cmd_BindToProgram8Var, Key = System.Windows.Input.Key.D8 };
        public static readonly RoutedCommand Cmd_BindToProgram9Var = new RoutedUICommand(Localizable.StrProgramVar, "Cmd_BindToProgram9Var", typeof(BindingCommands));
        public static readonly KeyBinding KeyBinding_Cmd_BindToProgram9Var = new KeyBinding() { Command = Cmd_BindToProgram9Var, Key = System.Windows.Input.Key.D9 };

        /// <summary>
        /// Index n holds the binding for digit key n, so callers can index by program number. This
        /// field must stay after the ten bindings it lists: static initializers run in source
        /// order, so moving it earlier would fill the array with nulls.
        /// </summary>
        public static readonly KeyBinding[] KeyBinding_Cmd_BindToProgramXVar = new[] {
            KeyBinding_Cmd_BindToProgram0Var,
            KeyBinding_Cmd_BindToProgram1Var,
            KeyBinding_Cmd_BindToProgram2Var,
            KeyBinding_Cmd_BindToProgram3Var,
            KeyBinding_Cmd_BindToProgram4Var,
            KeyBinding_Cmd_BindToProgram5Var,
            KeyBinding_Cmd_BindToProgram6Var,
            KeyBinding_Cmd_BindToProgram7Var,
            KeyBinding_Cmd_BindToProgram8Var,
            KeyBinding_Cmd_BindToProgram9Var };

    }

}
