/*
 * Shared string keys for serialized settings, so the code that writes a value and the code that
 * reads it use one spelling. Being const, each value is compiled into its callers.
 */
namespace Jalvador.SharedLibrary
{
	/// <summary>
	/// Common serialization keys.
	/// </summary>
	public static class SerializationKeys
	{
    public const string _keyController = "Controller";
    public const string _keyAxes = "Axes";
    public const string _keyAxis = "Axis";
    public const string _keyAxesInUse = "AxesInUse";
    public const string _keyDigitalLines = "DigitalLines";
    public const string _keyAnalogueLines = "AnalogueLines";
    public const string _keyBindingManagerSettings = "BindingManagerSettings";
    public const string _keyIndex = "Index";
    public const string _keyName = "Name";
    public const string _keyLine = "Line";
    public const string _keyDirection = "Direction";
    /// <summary>
    /// Stored under "DisplayAs", so the key text differs from the constant's name; renaming it
    /// would break reading of data already saved.
    /// </summary>
    public const string _keyPresentAs = "DisplayAs";
	}
}
