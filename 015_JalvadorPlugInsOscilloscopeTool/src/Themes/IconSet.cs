/*
 * Declares the oscilloscope plug-in's icon keys as static read-only fields on a subclass of the
 * shared theme icon set. Each key is built once, when the type is first used. It is built from a
 * name string, this type, two size numbers and one or more (number, file name) pairs. The pairs
 * point at a .png and, for all but one key, an .svg with the same base name. The Theme dictionary
 * in the companion file passes this type as the type argument of ThemeSwitch.
 */
using System;
using System.Drawing.Imaging;

using Jalvador.Themes;

namespace Jalvador.PlugIns.OscilloscopeTool.Themes
{
  /// <summary>
  /// Adds no members beyond the keys. Inside this class, IconSet.ResKey resolves to the nested
  /// ResKey type inherited from the base icon set.
  /// </summary>
  public class IconSet : Jalvador.Themes.IconSet
  {
    /// <summary>
    /// Only forwards to the base constructor. The keys below are static and do not depend on any
    /// instance.
    /// </summary>
    public IconSet()
    : base()
    {
    }

    /// <summary>
    /// The field is named Mode3D_16 because a C# identifier cannot start with a digit, while the
    /// key string and file names keep the 3DMode_16 spelling. The 4D and 6D keys below follow the
    /// same pattern. Here typeof(IconSet) names this derived type, not the base one.
    /// </summary>
    public static readonly IconSet.ResKey Mode3D_16 = new IconSet.ResKey( "3DMode_16", typeof( IconSet ), 16, 16, new Tuple<int, string>( 96, "3DMode_16.png" ), new Tuple<int, string>( 134, "3DMode_16.svg" ) );
    public static readonly IconSet.ResKey Mode4D_16 = new IconSet.ResKey( "4DMode_16", typeof( IconSet ), 16, 16, new Tuple<int, string>( 96, "4DMode_16.png" ), new Tuple<int, string>( 134, "4DMode_16.svg" ) );
    public static readonly IconSet.ResKey Mode6D_16 = new IconSet.ResKey( "6DMode_16", typeof( IconSet ), 16, 16, new Tuple<int, string>( 96, "6DMode_16.png" ), new Tuple<int, string>( 134, "6DMode_16.svg" ) );
    public static readonly IconSet.ResKey CenterY = new IconSet.ResKey( "CenterY", typeof( IconSet ), 16, 16, new Tuple<int, string>( 96, "CenterY.png" ), new Tuple<int, string>( 134, "CenterY.svg" ) );
    public static readonly IconSet.ResKey ContinuousTrigger = new IconSet.ResKey( "ContinuousTrigger", typeof( IconSet ), 16, 16, new Tuple<int, string>( 96, "ContinuousTrigger.png" ), new Tuple<int, string>( 134, "ContinuousTrigger.svg" ) );
    public static readonly IconSet.ResKey CoordinateXY = new IconSet.ResKey( "CoordinateXY", typeof( IconSet ), 16, 16, new Tuple<int, string>( 96, "CoordinateXY.png" ), new Tuple<int, string>( 134, "CoordinateXY.svg" ) );
    public static readonly IconSet.ResKey CoordinateXY11 = new IconSet.ResKey( "CoordinateXY11", typeof( IconSet ), 16, 16, new Tuple<int, string>( 96, "CoordinateXY11.png" ), new Tuple<int, string>( 134, "CoordinateXY11.svg" ) );
    public static readonly IconSet.ResKey CoordinateYT = new IconSet.ResKey( "CoordinateYT", typeof( IconSet ), 16, 16, new Tuple<int, string>( 96, "CoordinateYT.png" ), new Tuple<int, string>( 134, "CoordinateYT.svg" ) );
    public static readonly IconSet.ResKey DisplayTriggerPos_16 = new IconSet.ResKey( "DisplayTriggerPos_16", typeof( IconSet ), 16, 16, new Tuple<int, string>( 96, "DisplayTriggerPos_16.png" ), new Tuple<int, string>( 134, "DisplayTriggerPos_16.svg" ) );
    public static readonly IconSet.ResKey MultiTrigger = new IconSet.ResKey( "MultiTrigger", typeof( IconSet ), 16, 16, new Tuple<int, string>( 96, "MultiTrigger.png" ), new Tuple<int, string>( 134, "MultiTrigger.svg" ) );
    /// <summary>
    /// Oscilloscope is the only key given 24, 24 for the two size numbers. Its 16, 16 sibling is
    /// the next field.
    /// </summary>
    public static readonly IconSet.ResKey Oscilloscope = new IconSet.ResKey( "Oscilloscope", typeof( IconSet ), 24, 24, new Tuple<int, string>( 96, "Oscilloscope.png" ), new Tuple<int, string>( 134, "Oscilloscope.svg" ) );
    public static readonly IconSet.ResKey Oscilloscope_16 = new IconSet.ResKey( "Oscilloscope_16", typeof( IconSet ), 16, 16, new Tuple<int, string>( 96, "Oscilloscope_16.png" ), new Tuple<int, string>( 134, "Oscilloscope_16.svg" ) );
    public static readonly IconSet.ResKey ScopeDelay = new IconSet.ResKey( "ScopeDelay", typeof( IconSet ), 16, 16, new Tuple<int, string>( 96, "ScopeDelay.png" ), new Tuple<int, string>( 134, "ScopeDelay.svg" ) );
    public static readonly IconSet.ResKey SingleTrigger = new IconSet.ResKey( "SingleTrigger", typeof( IconSet ), 16, 16, new Tuple<int, string>( 96, "SingleTrigger.png" ), new Tuple<int, string>( 134, "SingleTrigger.svg" ) );
    public static readonly IconSet.ResKey TimeScale = new IconSet.ResKey( "TimeScale", typeof( IconSet ), 16, 16, new Tuple<int, string>( 96, "TimeScale.png" ), new Tuple<int, string>( 134, "TimeScale.svg" ) );
    /// <summary>
    /// The four TraceState keys use 15, 16 instead of 16, 16 for the two size numbers, as does
    /// Triggering_Program. Triggering_Manual uses 15, 15.
    /// </summary>
    public static readonly IconSet.ResKey TraceState_Automatic = new IconSet.ResKey( "TraceState_Automatic", typeof( IconSet ), 15, 16, new Tuple<int, string>( 96, "TraceState_Automatic.png" ), new Tuple<int, string>( 134, "TraceState_Automatic.svg" ) );
    public static readonly IconSet.ResKey TraceState_Freeze = new IconSet.ResKey( "TraceState_Freeze", typeof( IconSet ), 15, 16, new Tuple<int, string>( 96, "TraceState_Freeze.png" ), new Tuple<int, string>( 134, "TraceState_Freeze.svg" ) );
    public static readonly IconSet.ResKey TraceState_Manual = new IconSet.ResKey( "TraceState_Manual", typeof( IconSet ), 15, 16, new Tuple<int, string>( 96, "TraceState_Manual.png" ), new Tuple<int, string>( 134, "TraceState_Manual.svg" ) );
    public static readonly IconSet.ResKey TraceState_Off = new IconSet.ResKey( "TraceState_Off", typeof( IconSet ), 15, 16, new Tuple<int, string>( 96, "TraceState_Off.png" ), new Tuple<int, string>( 134, "TraceState_Off.svg" ) );
    public static readonly IconSet.ResKey Triggering_Manual = new IconSet.ResKey( "Triggering_Manual", typeof( IconSet ), 15, 15, new Tuple<int, string>( 96, "Triggering_Manual.png" ), new Tuple<int, string>( 134, "Triggering_Manual.svg" ) );
    public static readonly IconSet.ResKey Triggering_Program = new IconSet.ResKey( "Triggering_Program", typeof( IconSet ), 15, 16, new Tuple<int, string>( 96, "Triggering_Program.png" ), new Tuple<int, string>( 134, "Triggering_Program.svg" ) );
    /// <summary>
    /// ZeroY is given only the 96/.png pair, with no 134/.svg pair, unlike every other key here.
    /// </summary>
    public static readonly IconSet.ResKey ZeroY = new IconSet.ResKey( "ZeroY", typeof( IconSet ), 16, 16, new Tuple<int, string>( 96, "ZeroY.png" ) );
  }

}
