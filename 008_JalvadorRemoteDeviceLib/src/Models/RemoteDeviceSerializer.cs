using System;
using System.Linq;
using System.Xml.Linq;
using Jalvador.DrivesLib.Models;
using Jalvador.SharedLibrary;

namespace Jalvador.RemoteDeviceLib.Models;

/// <summary>
/// Serializer class to serialize component object to XML elements
/// </summary>
internal class RemoteDeviceSerializer : IComponentVisitor<XElement>
{
    /// <summary>
    /// These names form the stored file format; renaming them makes saved files unreadable by a
    /// loader that expects them.
    /// </summary>
    private const string _keyParameter = "Parameter";
    private const string _keyParameterId = "Id";
    private const string _keyParameterValue = "Value";

    /// <summary>
    /// Name of element to be created
    /// </summary>
    private string _elementName;

    /// <summary>
    /// The name is used for the empty placeholder elements; spaces are replaced with underscores
    /// there because XML names cannot contain spaces.
    /// </summary>
    public RemoteDeviceSerializer(string elementName) => _elementName = elementName;

    /// <summary>
    /// Serilaze the object component
    /// </summary>
    /// <param name="component">Component object to serializer</param>
    /// <returns>XML element converted from the component operation</returns>
    public XElement Serialize(DriveComponent component)
    {
        // Any failure while visiting is logged and turned into a null result, so callers must
        // check for null rather than catch.
        try
        {
            return component.AcceptModuleVisitor(this);
        }
        catch (Exception e)
        {
            Logger.LogMessage(LogMessageType.Error,
                e.Message, e);
            return null;
        }
    }

    /// <summary>
    /// Visit Parameters component
    /// </summary>
    /// <param name="module">Module object to visit</param>
    /// <returns>Returns XML element that serializes the component</returns>
    public XElement Visit(Component_Parameters module)
    {
        // ReadParameters operation when the component read
        if(module.GetDataLink().IsMediumAvailable)
        {
            // Only parameters whose cached value is not OK are re-read, and only while the link
            // has a medium; offline, the cached values are written as they stand.
            module.ReadParameters(
                module.Parameters
                    .Where(p => p.Value.State != ValueState.OK), false);
        }

        // create element for the component
        XElement node = new XElement(module.DisplayName.Replace(' ', '_'));

        // for each parameter
        foreach (Parameter param in module.Parameters)
        {
            // copy if parameter is not default value
            if (!param.Value.IsValueDefault)
            {
                // Only values that differ from the default are written, so a drive with all
                // defaults yields an empty element and loading must treat a missing parameter as
                // default.
                node.Add(new XElement(_keyParameter,
                    new XAttribute(_keyParameterId, param.DisplayNO),
                    new XAttribute(_keyParameterValue, param.Value.RawValue)));
            }
        }

        // The element is named after the component's display name, not the name passed to the
        // constructor.
        return node;
    }

    /// <summary>
    /// Visit Monitor component
    /// </summary>
    /// <param name="module">Module object to visit</param>
    /// <returns>Returns XML element that serializes the component</returns>
    public XElement Visit(Component_Monitor module)
    {
        // no need to read from device as it does not refer to add-on

        return module.GetMonitorsSettings();
    }

    /// <summary>
    /// Visit Alarm component
    /// </summary>
    /// <param name="module">Module object to visit</param>
    /// <returns>Returns XML element that serializes the component</returns>
    public XElement Visit(Component_Alarms module)
    {
        // as history alarms are stored, no special handling is needed
        return new XElement(_elementName.Replace(' ', '_'));
    }

    /// <summary>
    /// Visit Advance component
    /// </summary>
    /// <param name="module">Module object to visit</param>
    /// <returns>Returns XML element that serializes the component</returns>
    public XElement Visit(Component_Advanced module)
    {
        // no any information to store in this component
        return new XElement(_elementName.Replace(' ', '_'));
    }

    /// <summary>
    /// Visit Tuning component
    /// </summary>
    /// <param name="module">Module object to visit</param>
    /// <returns>Returns XML element that serializes the component</returns>
    public XElement Visit(Component_Tuning module)
    {
        // no any information to store in this component
        return new XElement(_elementName.Replace(' ', '_'));
    }

    /// <summary>
    /// Visit Jog component
    /// </summary>
    /// <param name="module">Module object to visit</param>
    /// <returns>Returns XML element that serializes the component</returns>
    public XElement Visit(Component_Jog module)
    {
        // no any information to store in this component
        return new XElement(_elementName.Replace(' ', '_'));
    }

    /// <summary>
    /// Visit PJog component
    /// </summary>
    /// <param name="module">Module object to visit</param>
    /// <returns>Returns XML element that serializes the component</returns>
    public XElement Visit(Component_PJog module)
    {
        // no any information to store in this component
        return new XElement(_elementName.Replace(' ', '_'));
    }

    /// <summary>
    /// Visit Encoder component
    /// </summary>
    /// <param name="module">Module object to visit</param>
    /// <returns>Returns XML element that serializes the component</returns>
    public XElement Visit(Component_Encoder module)
    {
        // no any information to store in this component
        return new XElement(_elementName.Replace(' ', '_'));
    }

    /// <summary>
    /// Visit Info component
    /// </summary>
    /// <param name="module">Module object to visit</param>
    /// <returns>Returns XML element that serializes the component</returns>
    public XElement Visit(Component_Info module)
    {
        // no any information to store in this component
        return new XElement(_elementName.Replace(' ', '_'));
    }

    /// <summary>
    /// Visit State component
    /// </summary>
    /// <param name="module">Module object to visit</param>
    /// <returns>Returns XML element that serializes the component</returns>
    public XElement Visit(Component_State module)
    {
        // no any information to store in this component
        return new XElement(_elementName.Replace(' ', '_'));
    }

    /// <summary>
    /// Visit Setup component
    /// </summary>
    /// <param name="module">Module object to visit</param>
    /// <returns>Returns XML element that serializes the component</returns>
    public XElement Visit(Component_Setup module)
    {
        // no any information to store in this component
        return new XElement(_elementName.Replace(' ', '_'));
    }

    /// <summary>
    /// Visit Scope component
    /// </summary>
    /// <param name="module">Module object to visit</param>
    /// <returns>Returns XML element that serializes the component</returns>
    public XElement Visit(Component_Scope module)
    {
        // store scope's configuration and create document to be stored.
        return module.StoreConfiguration();
    }

    /// <summary>
    /// Nothing from this component is stored; only an empty element with the component name is
    /// written.
    /// </summary>
    public XElement Visit(Component_CableBreakProtection module)
    {
        return new XElement(_elementName.Replace(' ', '_'));
    }

    public XElement Visit(Component_LED module)
    {
        // no any information to store in this component
        return new XElement(_elementName.Replace(' ', '_'));
    }
}
