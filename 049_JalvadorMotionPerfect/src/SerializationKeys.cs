/*
 * Groups shared constant key strings for controller, axis, digital and analogue line collections,
 * and for per-item metadata.
 */
using System;

namespace Jalvador.MotionPerfect
{
	/// <summary>
	/// Key names for serialization.
	/// </summary>
	internal static class SerializationKeys
	{
		//Controller/Axis/Digital/Analogue.
		internal const String _keyController = "Controller";
		internal const String  _keyAxes = "Axes";
		internal const String _keyAxis  = "Axis";
		internal const String  _keyAxesInUse = "AxesInUse";

		internal const String  _keyDigitalLines = "DigitalLines";
		internal const String  _keyAnalogueLines = "AnalogueLines";

		// Meta keys.
		internal const String _keyIndex = "Index";
		internal const String  _keyName = "Name";
		internal const String  _keyLine = "Line";
		internal const String  _keyDirection = "Direction";
		/// <summary>
		/// The stored key text is "DisplayAs", not "PresentAs", so match stored data against the
		/// string value rather than the constant's name.
		/// </summary>
		internal const String  _keyPresentAs = "DisplayAs";
	}
}
