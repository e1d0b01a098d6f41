/*
 * Declares the enums, delegate and interfaces shared by the binding model. BindingType names each
 * concrete binding kind and BindingClass groups them. IBindingTarget describes a variable that can
 * carry a binding, and IVariableBindingVisitor dispatches on the binding subclasses.
 */
using System.Windows;

using Jalvador.PlugIns.IEC61131_3.Factories;
using Jalvador.SharedLibrary;
using Jalvador.SharedLibrary.Themes;

namespace Jalvador.PlugIns.IEC61131_3.Models
{
  #region Enums
  /// <summary>
  /// Finer than BindingClass: the factories put AnalogIO and DigitalIO under BindingClass.IO, and
  /// VR and VR_BIT under BindingClass.VR.
  /// </summary>
  public enum BindingType
  {
    None,
    AnalogIO,
    DigitalIO,
    Table,
    VR,
    VR_BIT,
    Global,
    Unknown
  }

  public enum BindingClass
  {
    None,
    Table,
    VR,
    IO,
    Global,
    Unknown
  }

  public delegate void EmbeddedProfileHandler(int newIndex, string newTxt);
  #endregion

  #region IBindingTarget
  public interface IBindingTarget
  {
    string DisplayName { get; }
    string VariablePath { get; }
    string VariableType { get; }
    bool IsArray { get; }
    uint ItemID { get; }
    IController Controller { get; }
    IECContainer Container { get; }
    VariableBinding Binding { get; }
    bool CanHaveBinding { get; }
    bool HasBinding { get; }
    IECObjectGroup Group { get; }
    bool IsTask { get; }
    bool IsGlobal { get; }
    string ProfileName { get; }
    string EmbeddedProfile { get; }
    uint ProfileID { get; }

    VariableBinding ApplyBinding(VariableBinding binding, string profileName, string profile);
  }
  #endregion

  #region IVariableBindingVisitor
  /// <summary>
  /// There is one method per binding subclass, so adding a binding kind means adding a method here
  /// and in every implementing visitor.
  /// </summary>
  public interface IVariableBindingVisitor
  {
    void VisitNone(VariableBindingNone vb);
    void VisitIO(VariableBindingIO io);
    void VisitTable(VariableBindingTable t);
    void VisitVR(VariableBindingVR vr);
    void VisitVRBit(VariableBindingVRBit vr);
    void VisitGlobal(VariableBindingGlobal global);
    void VisitUnknown(VariableBindingUnknown u);
  }
  #endregion
}
