/*
 * Holds one static factory object per kind of variable binding: I/O points, VR, TABLE, their bit,
 * shared-memory (SM) and Auto variants, global, none and unknown. Each factory carries an icon, a
 * title, a profile name, an inline-text regex and printer, a binding type and class, a command and
 * key binding, and a predicate that says which type definitions it accepts. GetKnownBindingTypes
 * builds the candidate list for a support target. It also flips the user-creatable flag between
 * each plain factory and its SM twin, so the flag reflects the most recent call. The lookups pick
 * either the highest Priority or the first match in list order, and fall back to Unknown. The
 * instance matchers lazily compile one shared regex, which ParseBinding then uses to create and
 * load a binding.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using System.Text.RegularExpressions;
using Jalvador.SharedLibrary.Themes;
using Jalvador.SharedLibrary.Global;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.Global
{
  public abstract class VariableBindingFactory
  {
    #region Factory Types

    // Binding to nothing
    public static readonly VariableBindingFactory None = new VariableBindingFactoryImpl
    (
      (s, gd) => { return VariableBindingNone.Instance; },
      IconSet.Delete16,
      Localizable.StrClearBinding,
      String.Empty,
      String.Empty,
      null, BindingType.None, BindingClass.None, null, null,
      String.Empty,
      true, true,
      (TypeDefinition typeDefinition) =>
      {
        // Accepts every non-null type definition, simple or not.
        if(typeDefinition == null)
        {
          return false;
        }

        return true;
      },
      true, 0, false
    );

    /// <summary>
    /// The pattern accepts an optional size letter, then bank 0 and a numeric index. Matching
    /// ignores case, so "%IW0.12" and "%ix0.12" both match with index 12. Bank 1 is analog input,
    /// so "%I1.3" does not match here.
    /// </summary>
    private static readonly VariableBindingFactoryIO DigitalInput = new VariableBindingFactoryIO
    (
      VariableBindingIO.IOModeID.DigitalInput,
      BindingType.DigitalInput,
      "%I[XBWDL]?0\\.(?<index>[0-9]+)\\z", InlinePrintDIN,
      IconSet.DigitalIO_16, Localizable.DigitalInput,
      BindingCommands.Cmd_BindToDigitalInput, BindingCommands.KeyBinding_Cmd_BindToDigitalInput,
      "DigitalInput",
      (TypeDefinition typeDefinition) =>
      {
        if(typeDefinition == null)
        {
          return false;
        }

        // Reduces to: reject non-simple types, simple types that have a DataType, and simple types
        // whose system type is not Boolean. A simple Int32 is rejected, and a simple Boolean is
        // accepted. A simple type with neither DataType nor SystemDataType also passes.
        if((typeDefinition.IsSimpleType == false) || (typeDefinition.IsSimpleType && (typeDefinition.DataType != null || (typeDefinition.SystemDataType != null && typeDefinition.SystemDataType.Name != SystemDataTypes.Boolean.Name))))
        {
          return false;
        }

        return true;
      }
    );
    /// <summary>
    /// Bank 0 under %Q is the digital output. Banks 1 and 2 belong to AnalogOutput and
    /// DigitalOutputReadout, so each output text matches exactly one of the three.
    /// </summary>
    private static readonly VariableBindingFactoryIO DigitalOutput = new VariableBindingFactoryIO
    (
      VariableBindingIO.IOModeID.DigitalOutput,
      BindingType.DigitalOutput,
      "%Q[XBWDL]?0\\.(?<index>[0-9]+)\\z", InlinePrintDOUT,
      IconSet.DigitalIO_16, Localizable.DigitalOutput,
      BindingCommands.Cmd_BindToDigitalOutput, BindingCommands.KeyBinding_Cmd_BindToDigitalOutput,
      "DigitalOutput",
      (TypeDefinition typeDefinition) =>
      {
        if(typeDefinition == null)
        {
          return false;
        }

        // && binds tighter than ||, so this is the same test as DigitalInput even without the
        // inner parentheses: only simple Boolean types, or simple types with no DataType and no
        // SystemDataType, pass.
        if((typeDefinition.IsSimpleType == false) || (typeDefinition.IsSimpleType && (typeDefinition.DataType != null || typeDefinition.SystemDataType != null && typeDefinition.SystemDataType.Name != SystemDataTypes.Boolean.Name)))
        {
          return false;
        }

        return true;
      }
    );
    private static readonly VariableBindingFactoryIO AnalogInput = new VariableBindingFactoryIO
    (
      VariableBindingIO.IOModeID.AnalogInput, BindingType.AnalogInput,
      "%I[XBWDL]?1\\.(?<index>[0-9]+)\\z", InlinePrintAIN, IconSet.AnalogueIO_16, Localizable.AnalogInput,
      BindingCommands.Cmd_BindToAnalogInput, BindingCommands.KeyBinding_Cmd_BindToAnalogInput,
      "AnalogInput",
      (TypeDefinition typeDefinition) =>
      {
        if(typeDefinition == null)
        {
          return false;
        }

        // Analog points accept any simple type except String. DataType is not checked, so a simple
        // Boolean or a simple type with a DataType still passes.
        if((typeDefinition.IsSimpleType == false) || (typeDefinition.IsSimpleType && (typeDefinition.SystemDataType != null && typeDefinition.SystemDataType.Name == SystemDataTypes.String.Name)))
        {
          return false;
        }
        return true;
      }
    );
    private static readonly VariableBindingFactoryIO AnalogOutput = new VariableBindingFactoryIO
    (
      VariableBindingIO.IOModeID.AnalogOutput, BindingType.AnalogOutput, "%Q[XBWDL]?1\\.(?<index>[0-9]+)\\z",
      InlinePrintAOUT, IconSet.AnalogueIO_16, Localizable.AnalogOutput,
      BindingCommands.Cmd_BindToAnalogOutput, BindingCommands.KeyBinding_Cmd_BindToAnalogOutput,
      "AnalogOutput",
      (TypeDefinition typeDefinition) =>
      {
        if(typeDefinition == null)
        {
          return false;
        }

        if((typeDefinition.IsSimpleType == false) || (typeDefinition.IsSimpleType && (typeDefinition.SystemDataType != null && typeDefinition.SystemDataType.Name == SystemDataTypes.String.Name)))
        {
          return false;
        }
        return true;
      }
    );
    /// <summary>
    /// Readout uses bank 2 under %Q, for example "%Q2.4" with index 4. Like the digital points, it
    /// only accepts Boolean-compatible simple types.
    /// </summary>
    private static readonly VariableBindingFactoryIO DigitalOutputReadout = new VariableBindingFactoryIO
    (
      VariableBindingIO.IOModeID.DigitalOutputReadout, BindingType.DigitalOutputReadout,
      "%Q[XBWDL]?2\\.(?<index>[0-9]+)\\z", InlinePrintDOUT_READ, IconSet.DigitalIO_16,
      Localizable.DigitalOutputReadout,
      BindingCommands.Cmd_BindToDigitalOutputReadout, BindingCommands.KeyBinding_Cmd_BindToDigitalOutputReadout,
      "DigitalOutputReadout",
      (TypeDefinition typeDefinition) =>
      {
        if(typeDefinition == null)
        {
          return false;
        }

        if((typeDefinition.IsSimpleType == false) || (typeDefinition.IsSimpleType && (typeDefinition.DataType != null || (typeDefinition.SystemDataType != null && typeDefinition.SystemDataType.Name != SystemDataTypes.Boolean.Name))))
        {
          return false;
        }

        return true;
      }
    );

    /// <summary>
    /// VR, VRAuto, VRSM and VRSMAuto share one pattern and printer. Inline matching separates them
    /// only by IsAuto and, in GetFactoryForInline, by Priority.
    /// </summary>
    private static readonly VariableBindingFactoryImpl VR = new VariableBindingFactoryImpl
    (
      (s, gd) => { return new VariableBindingVR(VR); },
      IconSet.VR16, Localizable.TitleVR,
      "VR", "%M[XBWDL]?0\\.(?<index>[0-9]+)\\z", InlinePrintVR,
      BindingType.VR, BindingClass.VR,
      BindingCommands.Cmd_BindToVr, BindingCommands.KeyBinding_Cmd_BindToVr, "VR", true, true,
      (TypeDefinition typeDefinition) =>
      {
        // VR can be bound to almost anything...
        if(typeDefinition == null)
        {
          return false;
        }

        // Any simple type is accepted, whatever its system type or DataType; only non-simple types
        // are refused.
        if(typeDefinition.IsSimpleType == false)
        {
          return false;
        }

        return true;
      },
      true, 0, false
    );
    /// <summary>
    /// Auto twin of VR, with its own binding type, profile name and commands; the create lambda
    /// builds the binding with VRAuto as its factory.
    /// </summary>
    private static readonly VariableBindingFactoryImpl VRAuto = new VariableBindingFactoryImpl
    (
      (s, gd) => { return new VariableBindingVR(VRAuto); },
      IconSet.VR16, "Auto",
      "VR_Auto", "%M[XBWDL]?0\\.(?<index>[0-9]+)\\z", InlinePrintVR,
      BindingType.VR_AUTO, BindingClass.VR,
      BindingCommands.Cmd_BindToVrAuto, BindingCommands.KeyBinding_Cmd_BindToVrAuto, "VR_Auto", true, true,
      (TypeDefinition typeDefinition) =>
      {
        // VR can be bound to almost anything...
        if(typeDefinition == null)
        {
          return false;
        }

        if(typeDefinition.IsSimpleType == false)
        {
          return false;
        }

        return true;
      },
      false, 0, true
    );

    /// <summary>
    /// Shared-memory twin of VR. It reuses VR's BindingType.VR, class and commands, so
    /// GetFactoryFor(BindingType.VR, ...) can see both and picks by Priority.
    /// </summary>
    private static readonly VariableBindingFactorySMImpl VRSM = new VariableBindingFactorySMImpl
    (
      (s, gd) => { return new SMBindingVR(VRSM); },
      IconSet.VR16, Localizable.TitleVR,
      "VRSM", "%M[XBWDL]?0\\.(?<index>[0-9]+)\\z", InlinePrintVR,
      BindingType.VR, BindingClass.VR,
      BindingCommands.Cmd_BindToVr, BindingCommands.KeyBinding_Cmd_BindToVr, "VRSM", true, true,
      (TypeDefinition typeDefinition) =>
      {
        // VR can be bound to almost anything...
        if(typeDefinition == null)
        {
          return false;
        }

        // Unlike VR, the SM predicate accepts non-simple types as well; only null is refused.
        return true;
      },
      1, false
    );
    private static readonly VariableBindingFactorySMImpl VRSMAuto = new VariableBindingFactorySMImpl
    (
      (s, gd) => { return new SMBindingVR(VRSMAuto); },
      IconSet.VR16, "Auto",
      "VRSM_Auto", "%M[XBWDL]?0\\.(?<index>[0-9]+)\\z", InlinePrintVR,
      BindingType.VR_AUTO, BindingClass.VR,
      BindingCommands.Cmd_BindToVrAuto, BindingCommands.KeyBinding_Cmd_BindToVrAuto, "VRSM_Auto", true, true,
      (TypeDefinition typeDefinition) =>
      {
        // VR can be bound to almost anything...
        if(typeDefinition == null)
        {
          return false;
        }

        return true;
      },
      1, true
    );

    /// <summary>
    /// Needs two numbers after the bank: "%M0.4.2" gives index 4 and sub_index 2. VR's pattern
    /// fails on this text, because \z must follow its single index.
    /// </summary>
    private static readonly VariableBindingFactoryImpl VRBit = new VariableBindingFactoryImpl
    (
      (s, gd) => { return new VariableBindingVRBit(VRBit); },
      IconSet.VR16, "VR_BIT",
      "VR_BIT", "%M[XBWDL]?0\\.(?<index>[0-9]+)\\.(?<sub_index>[0-9]+)\\z", InlinePrintVR_BIT,
      BindingType.VR_BIT, BindingClass.VR,
      BindingCommands.Cmd_BindToVrBit, BindingCommands.KeyBinding_Cmd_BindToVrBit, "VR_BIT", true, true,
      (TypeDefinition typeDefinition) =>
      {
        if(typeDefinition == null)
        {
          return false;
        }

        // Same Boolean-only rule as the digital points: non-simple types, types with a DataType,
        // and non-Boolean system types are refused.
        if((typeDefinition.IsSimpleType == false) || (typeDefinition.IsSimpleType && (typeDefinition.DataType != null || (typeDefinition.SystemDataType != null && typeDefinition.SystemDataType.Name != SystemDataTypes.Boolean.Name))))
        {
          return false;
        }

        return true;
      },
      false, 0, false
    );

    /// <summary>
    /// TABLE uses bank 1 under %M, where VR uses bank 0: "%MD1.7" is a table entry, "%MD0.7" a VR.
    /// </summary>
    private static readonly VariableBindingFactoryImpl TABLE = new VariableBindingFactoryImpl
    (
      (s, gd) => { return new VariableBindingTable(TABLE); },
      IconSet.TableViewer_16, Localizable.TitleTABLE,
      "TABLE", "%M[XBWDL]?1\\.(?<index>[0-9]+)\\z", InlinePrintTABLE,
      BindingType.Table, BindingClass.Table,
      BindingCommands.Cmd_BindToTABLE, BindingCommands.KeyBinding_Cmd_BindToTABLE, "TABLE", true, true,
      (TypeDefinition typeDefinition) =>
      {
        // TABLE can be bound to pretty much anything
        if(typeDefinition == null)
        {
          return false;
        }

        // Any simple type is accepted; non-simple types are refused.
        if((typeDefinition.IsSimpleType == false))
        {
          return false;
        }

        return true;
      },
      true, 0, false
    );
    /// <summary>
    /// Auto twin of TABLE, sharing its pattern and printer; it differs from TABLE in binding type,
    /// profile name and commands.
    /// </summary>
    private static readonly VariableBindingFactoryImpl TABLEAuto = new VariableBindingFactoryImpl
    (
      (s, gd) => { return new VariableBindingTable(TABLEAuto); },
      IconSet.TableViewer_16, "Auto",
      "TABLE_Auto", "%M[XBWDL]?1\\.(?<index>[0-9]+)\\z", InlinePrintTABLE,
      BindingType.Table_Auto, BindingClass.Table,
      BindingCommands.Cmd_BindToTABLEAuto, BindingCommands.KeyBinding_Cmd_BindToTABLEAuto, "TABLE_Auto", true, true,
      (TypeDefinition typeDefinition) =>
      {
        // TABLE can be bound to pretty much anything
        if(typeDefinition == null)
        {
          return false;
        }

        if((typeDefinition.IsSimpleType == false))
        {
          return false;
        }

        return true;
      },
      false, 0, true
    );

    /// <summary>
    /// Shared-memory twin of TABLE, sharing BindingType.Table and its commands. Its predicate
    /// accepts every non-null type.
    /// </summary>
    private static readonly VariableBindingFactorySMImpl TABLESM = new VariableBindingFactorySMImpl
    (
      (s, gd) => { return new SMBindingTable(TABLESM); },
      IconSet.TableViewer_16, Localizable.TitleTABLE,
      "TABLESM", "%M[XBWDL]?1\\.(?<index>[0-9]+)\\z", InlinePrintTABLE,
      BindingType.Table, BindingClass.Table,
      BindingCommands.Cmd_BindToTABLE, BindingCommands.KeyBinding_Cmd_BindToTABLE, "TABLESM", true, true,
      (TypeDefinition typeDefinition) =>
      {
        // TABLE can be bound to pretty much anything
        if(typeDefinition == null)
        {
          return false;
        }

        return true;
      },
      1, false
    );
    private static readonly VariableBindingFactorySMImpl TABLESMAuto = new VariableBindingFactorySMImpl
    (
      (s, gd) => { return new SMBindingTable(TABLESMAuto); },
      IconSet.TableViewer_16, "Auto",
      "TABLESM_Auto", "%M[XBWDL]?1\\.(?<index>[0-9]+)\\z", InlinePrintTABLE,
      BindingType.Table_Auto, BindingClass.Table,
      BindingCommands.Cmd_BindToTABLEAuto, BindingCommands.KeyBinding_Cmd_BindToTABLEAuto, "TABLESM_Auto", true, true,
      (TypeDefinition typeDefinition) =>
      {
        // TABLE can be bound to pretty much anything
        if(typeDefinition == null)
        {
          return false;
        }

        return true;
      },
      1, true
    );

    /// <summary>
    /// Table bit form "%M1.3.7" gives index 3 and sub_index 7. Its predicate is the same
    /// Boolean-only rule as VR_BIT.
    /// </summary>
    private static readonly VariableBindingFactoryImpl TABLEBit = new VariableBindingFactoryImpl
    (
      (s, gd) => { return new VariableBindingTableBit(TABLEBit); },
      IconSet.TableViewer_16, Localizable.TitleTableBit,
      "TABLE_BIT", "%M[XBWDL]?1\\.(?<index>[0-9]+)\\.(?<sub_index>[0-9]+)\\z", InlinePrintTABLE_BIT,
      BindingType.TABLE_BIT, BindingClass.Table,
      BindingCommands.Cmd_BindToTableBit, BindingCommands.KeyBinding_Cmd_BindToTableBit, "TABLE_BIT", true, true,
      (TypeDefinition typeDefinition) =>
      {
        if(typeDefinition == null)
        {
          return false;
        }

        if((typeDefinition.IsSimpleType == false) || (typeDefinition.IsSimpleType && (typeDefinition.DataType != null || (typeDefinition.SystemDataType != null && typeDefinition.SystemDataType.Name != SystemDataTypes.Boolean.Name))))
        {
          return false;
        }

        return true;
      },
      false, 0, false
    );

    /// <summary>
    /// The inline pattern is empty and the printer is null, so MatchBinding(string, bool) and
    /// ParseBinding never match for Global. The create lambda is the only one here that forwards
    /// the GlobalDataManager.
    /// </summary>
    private static readonly VariableBindingFactoryImpl Global = new VariableBindingFactoryImpl
    (
      (s, gd) => { return new VariableBindingGlobal(Global, gd); },
      IconSet.Controller_16, Localizable.TitleGlobal,
      "GLOBAL", String.Empty, null,
      BindingType.Global, BindingClass.Global,
      BindingCommands.Cmd_BindToGlobalVariable, BindingCommands.KeyBinding_Cmd_BindToGlobalVariable, "GLOBAL",
      false, false,
      (TypeDefinition typeDefinition) =>
      {
        if(typeDefinition == null)
        {
          return false;
        }

        // Refuses non-simple types and String; every other simple type passes.
        if(typeDefinition.IsSimpleType == false || (typeDefinition.IsSimpleType && typeDefinition.SystemDataType != null && typeDefinition.SystemDataType.Name == SystemDataTypes.String.Name))
        {
          return false;
        }
        return true;
      },
      true, 0, true
    );
    /// <summary>
    /// Shared-memory twin of Global, also with no inline pattern; it accepts every non-null type
    /// definition.
    /// </summary>
    private static readonly VariableBindingFactorySMImpl GlobalSM = new VariableBindingFactorySMImpl
    (
      (s, gd) => { return new SMBindingGlobal(GlobalSM, gd); },
      IconSet.Controller_16, Localizable.TitleGlobal,
      "GLOBALSM", String.Empty, null,
      BindingType.Global, BindingClass.Global,
      BindingCommands.Cmd_BindToGlobalVariable, BindingCommands.KeyBinding_Cmd_BindToGlobalVariable, "GLOBALSM",
      false, false,
      (TypeDefinition typeDefinition) =>
      {
        if(typeDefinition == null)
        {
          return false;
        }

        return true;
      },
      1, true
    );

    /// <summary>
    /// The create lambda keeps the incoming profile name in the VariableBindingUnknown it builds,
    /// so the unrecognised name is retained. The empty pattern means Unknown is never chosen from
    /// inline text.
    /// </summary>
    private static readonly VariableBindingFactoryImpl Unknown = new VariableBindingFactoryImpl
    (
      (string s, GlobalDataManager gd) => { return new VariableBindingUnknown(Unknown, s); },
      IconSet.Unknown_16, Localizable.TitleUnknown,
      string.Empty, String.Empty, null,
      BindingType.Unknown, BindingClass.Unknown, null, null, string.Empty,
      false, false,
      (TypeDefinition typeDefinition) =>
      {
        if(typeDefinition == null)
        {
          return false;
        }

        return true;
      },
      true, -1, false
    );

    #endregion Factory Types
    #region Static Methods

    /// <summary>
    /// Turns a data type name into the size letter used in inline text: B for 8 bits, W for 16, D
    /// for 32 and L for 64. An unknown name, String, Boolean, TimeOfDay or any other size yields no
    /// letter.
    /// </summary>
    private static string InlinePrintDataType(string dataType)
    {
      ISystemDataType systemDataType = SystemDataTypes.GetTypeByName(dataType);

      // default(ISystemDataType) is null, so this catches names that GetTypeByName could not
      // resolve.
      if(systemDataType == default(ISystemDataType))
      {
        return String.Empty;
      }

      if(systemDataType == SystemDataTypes.String)
      {
        return String.Empty;
      }

      if(systemDataType == SystemDataTypes.Boolean)
      {
        return String.Empty;
      }

      if(systemDataType == SystemDataTypes.TimeOfDay)
      {
        return string.Empty;
      }

      switch(systemDataType.SizeInBits)
      {
          case 8:
          return "B";
          case 16:
          return "W";
          case 32:
          return "D";
          case 64:
          return "L";
        default:
          return string.Empty;
      }
    }

    /// <summary>
    /// With index 5 and a 16-bit type this gives "IW0.5"; for Boolean it gives "I0.5". The output
    /// has no leading '%', which every inline pattern above requires.
    /// </summary>
    private static string InlinePrintDIN(VariableBinding binding, string dataType)
    {
      return string.Format("I{1}0.{0}", binding.Index, InlinePrintDataType(dataType));
    }
    private static string InlinePrintDOUT(VariableBinding binding, string dataType)
    {
      return string.Format("Q{1}0.{0}", binding.Index, InlinePrintDataType(dataType));
    }
    private static string InlinePrintAIN(VariableBinding binding, string dataType)
    {
      return string.Format("I{1}1.{0}", binding.Index, InlinePrintDataType(dataType));
    }
    private static string InlinePrintAOUT(VariableBinding binding, string dataType)
    {
      return string.Format("Q{1}1.{0}", binding.Index, InlinePrintDataType(dataType));
    }
    /// <summary>
    /// Bank 2 under Q, mirroring the readout pattern; with index 4 and no size letter this gives
    /// "Q2.4".
    /// </summary>
    private static string InlinePrintDOUT_READ(VariableBinding binding, string dataType)
    {
      return string.Format("Q{1}2.{0}", binding.Index, InlinePrintDataType(dataType));
    }
    private static string InlinePrintVR(VariableBinding binding, string dataType)
    {
      return string.Format("M{1}0.{0}", binding.Index, InlinePrintDataType(dataType));
    }
    private static string InlinePrintTABLE(VariableBinding binding, string dataType)
    {
      return string.Format("M{1}1.{0}", binding.Index, InlinePrintDataType(dataType));
    }
    /// <summary>
    /// Only a VariableBindingTableBit has a BitIndex; it is printed as "M1.index.bit" with no size
    /// letter. Any other binding falls back to the plain TABLE form, such as "MW1.3".
    /// </summary>
    private static string InlinePrintTABLE_BIT(VariableBinding binding, string dataType)
    {
      if(binding is VariableBindingTableBit tableBinding)
      {
        return string.Format("M1.{0}.{1}", binding.Index, tableBinding.BitIndex);
      }

      return InlinePrintTABLE(binding, dataType);
    }
    /// <summary>
    /// Same scheme for VR bits: "M0.4.2" for index 4 and bit 2, otherwise the plain VR text.
    /// </summary>
    private static string InlinePrintVR_BIT(VariableBinding binding, string dataType)
    {
      if(binding is VariableBindingVRBit vrBinding)
      {
        return string.Format("M0.{0}.{1}", binding.Index, vrBinding.BitIndex);
      }

      return InlinePrintVR(binding, dataType);
    }

    /// <summary>
    /// Returns the highest-priority factory whose binding type equals type among those
    /// GetKnownBindingTypes(supported) returns. Because the search starts from Unknown and uses a
    /// strict greater-than, a candidate replaces Unknown only if its Priority exceeds Unknown's,
    /// and among equal priorities the earliest in list order wins.
    /// </summary>
    public static VariableBindingFactory GetFactoryFor(BindingType type, ISupportedBy supported)
    {
      IEnumerable<VariableBindingFactory> bindingTypes = GetKnownBindingTypes(supported).Where(f => { return f.VariableBindingType == type; });
      if(bindingTypes == null || !bindingTypes.Any())
      {
        return Unknown;
      }

      VariableBindingFactory factoryType = Unknown;
      foreach(VariableBindingFactory bindingType in bindingTypes)
      {
        if(bindingType.Priority > factoryType.Priority)
        {
          factoryType = bindingType;
        }
      }
      return factoryType;
    }

    /// <summary>
    /// Looks to all known Binding Type Factories, and returns the factory with the highest priority that supports targets Jalvador Version
    /// </summary>
    /// <param name="inlineText">Inline binding text to match against known binding factories</param>
    /// <param name="supported">The Jalvador Version the inline text will ultimately apply to</param>
    /// <param name="isAutoBinding">Match factories for autobound variables if true</param>
    /// <returns></returns>
    public static VariableBindingFactory GetFactoryForInline(string inlineText, ISupportedBy supported, bool isAutoBinding)
    {
      // This also runs GetKnownBindingTypes' side effect of resetting user-creatable flags for
      // this support target.
      IEnumerable<VariableBindingFactory> bindingTypes = GetKnownBindingTypes(supported);
      if(bindingTypes == null || !bindingTypes.Any())
      {
        return Unknown;
      }

      // Starts from null rather than Unknown. When factories exist but none matches the text, the
      // result is null, not Unknown.
      VariableBindingFactory factoryType = null;
      foreach(VariableBindingFactory bindingType in bindingTypes)
      {
        if(bindingType.MatchBinding(inlineText, isAutoBinding))
        {
          // Strict < keeps the first factory found among equal priorities. For "%M0.7" with
          // isAutoBinding false, both VR and VRSM can match, and Priority decides between them.
          if(factoryType == null || factoryType.Priority < bindingType.Priority)
          {
            factoryType = bindingType;
          }
        }
      }
      return factoryType;
    }
    /// <summary>
    /// List order matters to first-match callers such as MatchBinding and MakeBinding. The order is
    /// IO points, VR, VRSM, VRBit, TABLE, TABLESM, Global, GlobalSM, TABLEBit, then the four Auto
    /// factories.
    /// </summary>
    public static IEnumerable<VariableBindingFactory> GetKnownBindingTypes(ISupportedBy isSupported)
    {
      List<VariableBindingFactory> l = new List<VariableBindingFactory>();
      l.AddRange(GetIOPointBindingTypes(isSupported));

      // Each plain/SM pair shares static instances. If both are supported, the SM branch runs
      // second, so the SM factory ends up user-creatable and the plain one does not. If only the
      // plain one is supported, it is made creatable and its SM twin is not.
      if(VR.IsSupportedBy(isSupported))
      {
        l.Add(VR);
        VR.SetUserCreatable(true);
        VRSM.SetUserCreatable(false);
      }
      if(VRSM.IsSupportedBy(isSupported))
      {
        l.Add(VRSM);
        VRSM.SetUserCreatable(true);
        VR.SetUserCreatable(false);
      }
      if(VRBit.IsSupportedBy(isSupported))
      {
        l.Add(VRBit);
      }

      if(TABLE.IsSupportedBy(isSupported))
      {
        l.Add(TABLE);
        TABLE.SetUserCreatable(true);
        TABLESM.SetUserCreatable(false);
      }
      if(TABLESM.IsSupportedBy(isSupported))
      {
        l.Add(TABLESM);
        TABLESM.SetUserCreatable(true);
        TABLE.SetUserCreatable(false);
      }
      if(Global.IsSupportedBy(isSupported))
      {
        l.Add(Global);
        GlobalSM.SetUserCreatable(false);
        Global.SetUserCreatable(true);
      }
      if(GlobalSM.IsSupportedBy(isSupported))
      {
        l.Add(GlobalSM);
        GlobalSM.SetUserCreatable(true);
        Global.SetUserCreatable(false);
      }

      if(TABLEBit.IsSupportedBy(isSupported))
      {
        l.Add(TABLEBit);
      }

      if(VRAuto.IsSupportedBy(isSupported))
      {
        l.Add(VRAuto);
        VRAuto.SetUserCreatable(true);
        VRSMAuto.SetUserCreatable(false);
      }
      if(VRSMAuto.IsSupportedBy(isSupported))
      {
        l.Add(VRSMAuto);
        VRSMAuto.SetUserCreatable(true);
        VRAuto.SetUserCreatable(false);
      }

      if(TABLEAuto.IsSupportedBy(isSupported))
      {
        l.Add(TABLEAuto);
        TABLEAuto.SetUserCreatable(true);
        TABLESMAuto.SetUserCreatable(false);
      }
      if(TABLESMAuto.IsSupportedBy(isSupported))
      {
        l.Add(TABLESMAuto);
        TABLESMAuto.SetUserCreatable(true);
        TABLEAuto.SetUserCreatable(false);
      }

      return l;
    }
    /// <summary>
    /// Checks the five I/O factories in a fixed order, digital before analog, and keeps only those
    /// supported by the target.
    /// </summary>
    public static IEnumerable<VariableBindingFactory> GetIOPointBindingTypes(ISupportedBy isSupported)
    {
      List<VariableBindingFactory> l = new List<VariableBindingFactory>();

      if(DigitalInput.IsSupportedBy(isSupported))
      {
        l.Add(DigitalInput);
      }

      if(DigitalOutput.IsSupportedBy(isSupported))
      {
        l.Add(DigitalOutput);
      }

      if(DigitalOutputReadout.IsSupportedBy(isSupported))
      {
        l.Add(DigitalOutputReadout);
      }

      if(AnalogInput.IsSupportedBy(isSupported))
      {
        l.Add(AnalogInput);
      }

      if(AnalogOutput.IsSupportedBy(isSupported))
      {
        l.Add(AnalogOutput);
      }

      return l;
    }

    /// <summary>
    /// Looks to all known Binding Type Factories, and returns the factory with the highest priority that supports targets Jalvador Version
    /// </summary>
    /// <param name="target">Reference to a variable binding with a profile name and profile properties to test candidate binding types against </param>
    /// <param name="supported">Target Jalvador Version Variables must support</param>
    /// <param name="isAutoBinding">if true, matches against all VariableBindingFactories; if false only user created bindings are considered even if profile name and properties match</param>
    /// <returns></returns>
    public static VariableBindingFactory MatchBinding(IBindingTarget target, ISupportedBy supported, bool isAutoBinding)
    {
      // Returns the first factory in list order whose MatchBinding accepts the target's profile
      // name and embedded profile. Unknown is appended last, so it is reached only when nothing
      // else matches.
      foreach(VariableBindingFactory bindingType in GetAllBindingTypes(supported))
      {
        if(bindingType.MatchBinding(target.ProfileName, target.EmbeddedProfile, isAutoBinding))
        {
          return bindingType;
        }
      }
      // GetFactoryFor(Unknown, null) filters GetKnownBindingTypes(null) for BindingType.Unknown.
      // Only Unknown carries that type, and it is never in that list, so this returns Unknown. As
      // a side effect, the call also resets the user-creatable flags for a null target.
      return GetFactoryFor(BindingType.Unknown, null);
    }
    /// <summary>
    /// Same as GetKnownBindingTypes but with Unknown added at the end as the catch-all for
    /// first-match searches.
    /// </summary>
    private static IEnumerable<VariableBindingFactory> GetAllBindingTypes(ISupportedBy supported)
    {
      List<VariableBindingFactory> l = new List<VariableBindingFactory>();
      l.AddRange(GetKnownBindingTypes(supported));
      l.Add(VariableBindingFactory.Unknown);
      return l;
    }

    #endregion Static Methods

    #region Constructor & Fields
    /// <summary>
    /// Compiled from InlineNamePattern on first use by MatchBinding(string, bool) or ParseBinding,
    /// then reused. It stays null while the pattern is empty, and a pattern change after compiling
    /// is not picked up.
    /// </summary>
    protected System.Text.RegularExpressions.Regex _regexInlineText;

    protected VariableBindingFactory() : base()
    {
    }
    #endregion Constructor & Fields


    #region public abstract Members

    /// <summary>
    /// Tie-breaker for GetFactoryFor and GetFactoryForInline; the higher value wins.
    /// </summary>
    public abstract int Priority { get;}

    /// <summary>
    /// Every matcher here requires IsAuto to equal the caller's isAutoBinding, so Auto and non-Auto
    /// factories never match the same request.
    /// </summary>
    public abstract bool IsAuto { get; }

    #region public virtual bool IsUserEditable { get; }

    public virtual bool IsUserEditable => true;

    #endregion public virtual bool IsUserEditable { get; }

    #region public virtual bool IsUserCreatable { get; }

    public virtual bool IsUserCreatable => true;

    #endregion public virtual bool IsUserCreatable { get; }

    #region public virtual bool SupportsArrays { get; }

    public virtual bool SupportsArrays => true;

    #endregion public virtual bool SupportsArrays { get; }

    public abstract VariableBinding CreateBinding(string profileName, GlobalDataManager manager);

    public abstract string InlineText(VariableBinding binding, string dataType);

    #region public virtual bool MatchBinding(IBindingTarget variable, bool isAutoBinding)

    /// <summary>
    /// The base version matches on profile name and auto mode only; the embedded profile is not
    /// consulted unless a subclass overrides this.
    /// </summary>
    public virtual bool MatchBinding(IBindingTarget variable, bool isAutoBinding)
    {
      return MatchProfileName(variable.ProfileName, isAutoBinding);
    }

    #endregion public virtual bool MatchBinding(IBindingTarget variable, bool isAutoBinding)

    #region public virtual bool MatchBinding(string profileName, string profileProperties, bool isAutoBinding)
    /// <summary>
    /// Returns true is the provisionally defined variable PV.Name and PV.Properties match the input search string profileName
    /// </summary>
    /// <param name="profileName"></param>
    /// <param name="profileProperties"></param>
    /// <param name="isAutoBinding"></param>
    /// <returns></returns>
    public virtual bool MatchBinding(string profileName, string profileProperties, bool isAutoBinding)
    {
      // profileProperties is ignored here; only the name and the auto flag decide the match.
      return MatchProfileName(profileName, isAutoBinding);
    }
    #endregion public virtual bool MatchBinding(string profileName, string profileProperties, bool isAutoBinding)
    #region public virtual bool MatchBinding(string lineText, bool isAutoBinding)
    /// <summary>
    /// Returns true if the the given string names a profile that matches this binding factories rules AND matches for auto or non-auto binding as per isAutoBinding
    /// </summary>
    /// <param name="lineText"></param>
    /// <param name="isAutoBinding"></param>
    /// <returns></returns>
    public virtual bool MatchBinding(string lineText, bool isAutoBinding)
    {
      // Built lazily here and in ParseBinding, so whichever runs first creates the regex for both.
      if(_regexInlineText == null && !string.IsNullOrEmpty(InlineNamePattern))
      {
        _regexInlineText = new System.Text.RegularExpressions.Regex
        (
          InlineNamePattern,
         RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant
        );
      }

      if(_regexInlineText == null)
      {
        return false;
      }

      // The text must match the pattern and the auto mode must agree. "%M0.7" with isAutoBinding
      // true matches VRAuto and VRSMAuto but not VR.
      return _regexInlineText.Match(lineText).Success && IsAuto == isAutoBinding;
    }
    #endregion public virtual bool MatchBinding(string lineText, bool isAutoBinding)

    #region public virtual VariableBinding ParseBinding(string lineText, GlobalDataManager manager)

    /// <summary>
    /// Returns null when the factory has no pattern, as with Global or Unknown, or when the text
    /// does not match. A match goes on to ParseInlineBinding, which can throw.
    /// </summary>
    public virtual VariableBinding ParseBinding(string lineText, GlobalDataManager manager)
    {
      if(_regexInlineText == null && !string.IsNullOrEmpty(InlineNamePattern))
      {
        _regexInlineText = new System.Text.RegularExpressions.Regex
        (
          InlineNamePattern,
         RegexOptions.IgnoreCase | RegexOptions.Compiled | RegexOptions.CultureInvariant
        );
      }

      if(_regexInlineText == null)
      {
        return null;
      }

      Match result = _regexInlineText.Match(lineText);
      if(result.Success)
      {
        return ParseInlineBinding(result, manager);
      }

      return null;
    }

    #endregion public abstract VariableBinding ParseBinding(string lineText, GlobalDataManager manager)

    #region protected virtual VariableBinding ParseInlineBinding(System.Text.RegularExpressions.Match result, GlobalDataManager manager)

    /// <summary>
    /// Creates a binding under this factory's own ProfileName and loads it from the regex match,
    /// whose named groups index and, for bit patterns, sub_index come from InlineNamePattern. A
    /// false result from LoadFrom becomes an ArgumentException instead of a null return.
    /// </summary>
    protected virtual VariableBinding ParseInlineBinding(System.Text.RegularExpressions.Match result, GlobalDataManager manager)
    {
      VariableBinding binding = CreateBinding(this.ProfileName, manager);
      if(!binding.LoadFrom(result))
      {
        throw new ArgumentException("Invalid inline binding specified.");
      }

      return binding;
    }

    #endregion protected abstract VariableBinding ParseInlineBinding(System.Text.RegularExpressions.Match result, GlobalDataManager manager)

    #region public bool MatchProfileName(string profileName, bool isAutoBinding)

    /// <summary>
    /// A null name is treated as empty. The comparison ignores case, so "vr" matches "VR", and the
    /// auto flag must also agree.
    /// </summary>
    public bool MatchProfileName(string profileName, bool isAutoBinding)
    {
      profileName = profileName ?? string.Empty;
      return string.Compare(profileName, ProfileName, true) == 0 && IsAuto == isAutoBinding;
    }

    #endregion public bool MatchProfileName(string profileName, bool isAutoBinding)

    #region public static VariableBinding MakeBinding(GlobalDataManager manager, string profileName, string profileProperties, bool isAutoBinding)

    /// <summary>
    /// Takes the first known factory whose MatchBinding accepts the name, properties and auto flag,
    /// or Unknown if none does. Unlike ParseInlineBinding, the result of LoadFrom is not checked,
    /// so the binding is returned either way.
    /// </summary>
    public static VariableBinding MakeBinding(GlobalDataManager manager, string profileName, string profileProperties, bool isAutoBinding)
    {
      VariableBindingFactory factory = VariableBindingFactory.Unknown;
      // Passing null as the target means each factory's own IsSupportedBy decides what null
      // allows. The call also resets the plain/SM user-creatable flags.
      foreach(VariableBindingFactory bindType in VariableBindingFactory.GetKnownBindingTypes(null))
      {
        if(bindType.MatchBinding(profileName, profileProperties, isAutoBinding))
        {
          factory = bindType;
          break;
        }
      }

      VariableBinding binding = factory.CreateBinding(profileName, manager);
      
      binding.LoadFrom(profileProperties);

      return binding;
    }

    #endregion public static VariableBinding MakeBinding(GlobalDataManager manager, string profileName, string profileProperties, bool isAutoBinding)

    public abstract ResourceKey ImageKey { get; }
    public abstract string Title { get; }
    public abstract string ProfileName { get; }

    /// <summary>
    /// Alias for Title.
    /// </summary>
    public string Name
    {
      get
      {
        return Title;
      }
    }
    #region public abstract bool IsSharedMemory { get; }

    public abstract bool IsSharedMemory { get; }

    #endregion public abstract bool IsSharedMemory { get; }
    #region public abstract string InlineNamePattern { get; }

    /// <summary>
    /// An empty value disables inline matching and parsing for the factory, since no regex is ever
    /// built.
    /// </summary>
    public abstract string InlineNamePattern { get; }

    #endregion public abstract string InlineNamePattern { get; }
    #region public abstract BindingType VariableBindingType { get; }

    /// <summary>
    /// The key GetFactoryFor filters on; several factories can share one value, such as VR and
    /// VRSM.
    /// </summary>
    public abstract BindingType VariableBindingType { get; }

    #endregion public abstract BindingType VariableBindingType { get; }

    #region public abstract BindingClass VariableBindingClass { get; }

    public abstract BindingClass VariableBindingClass { get; }

    #endregion public abstract BindingClass VariableBindingClass { get; }

    public abstract RoutedCommand Command { get; }
    public abstract KeyBinding KeyBinding { get; }
    public abstract bool IsSupportedBy(ISupportedBy supportedBy);
    public abstract bool SupportsType(TypeDefinition typeDefinition);
    public abstract IEnumerable<string> GetSupportedTypes(SortedDictionary<string, TypeDefinition> types);

    #endregion public abstract Members
  }
}
