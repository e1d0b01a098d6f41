/*
 * Extends Member with a default value, binding settings, a write event, a scaling mode and an
 * optional enum descriptor. Attribute parsing handles its own keys first and passes the rest to
 * Member. Element parsing tries Member first and then DefaultValue, which TGDValueHolderFactory
 * builds using the current TypeName. Saved attributes are written only when they differ from the
 * field initializers, so an absent attribute loads back as the same default.
 */
using System;
using System.Xml;

using Jalvador.BaseLib;
using Jalvador.TGDLib.Properties;

namespace Jalvador.TGDLib
{
[System.Diagnostics.DebuggerDisplay("{Name}")]
public class Property : Member
{
	public const String s_KeyDefaultValue = "DefaultValue";
	public const bool DefaultBindableState = false;
	public const String s_KeyIsBindable = "IsBindable";
	public const String s_KeyBindingMode = "BindingMode";
	public const String s_KeyDefaultWriteEvent = "DefaultWriteEvent";
	public const String s_KeyScalingMode = "ScalingMode";

	private ITGDValueHolder _defaultValue = null;
	private bool _isBindable = DefaultBindableState;
	private HMIBindingMode _bindingMode = HMIBindingMode.ReadOnly;
	private String _defaultWriteEvent = "LostFocus";
	/// <summary>
	/// This class's XML load and save never touch the descriptor; IsEnumType is true only after it
	/// is assigned.
	/// </summary>
	private EnumTypeDescriptor _enumDescriptor;
	private HMIValueScaing _scalingMode = HMIValueScaing.None;

	public ITGDValueHolder DefaultValue
	{
		get
		{
			return _defaultValue;
		}
		set
		{
			if (_defaultValue != value)
			{
				_defaultValue = value;
				NotifyPropertyChanged(s_KeyDefaultValue);
			}
		}
	}

	public bool IsBindable
	{
		get
		{
			return _isBindable;
		}
		set
		{
			if (_isBindable != value)
			{
				_isBindable = value;
				NotifyPropertyChanged(s_KeyIsBindable);
			}
		}
	}

	public HMIBindingMode BindingMode
	{
		get
		{
			return _bindingMode;
		}
		set
		{
			if (_bindingMode != value)
			{
				_bindingMode = value;
				NotifyPropertyChanged(s_KeyBindingMode);
			}
		}
	}

	public String DefaultWriteEvent
	{
		get
		{
			return _defaultWriteEvent;
		}
		set
		{
			if (_defaultWriteEvent != value)
			{
				_defaultWriteEvent = value;
				NotifyPropertyChanged(s_KeyDefaultWriteEvent);
			}
		}
	}

	public bool IsEnumType
	{
		get { return _enumDescriptor != null; }
	}

	public EnumTypeDescriptor EnumDescriptor
	{
		get { return _enumDescriptor; }
		// Unlike the other setters, this one raises no change notification.
		set { _enumDescriptor = value; }
	}

	public HMIValueScaing ScalingMode
	{
		get { return _scalingMode; }
		set
		{
			if (_scalingMode != value)
			{
				_scalingMode = value;
				NotifyPropertyChanged(s_KeyScalingMode);
			}
		}
	}

	public Property() : base()
	{

	}

	public Property(Property src)
		: base (src)
	{
		if (src == null)
			throw new ArgumentNullException(null, Localizable.StrSrcCannotBeNull);

		// DefaultValue and EnumDescriptor are copied by reference, so the clone shares those
		// objects with its source.
		_defaultValue = src.DefaultValue;
		_isBindable = src.IsBindable;
		_bindingMode = src.BindingMode;
		IsHidden = src.IsHidden;
		_defaultWriteEvent = src.DefaultWriteEvent;
		_enumDescriptor = src.EnumDescriptor;
		_scalingMode = src.ScalingMode;
	}

	public override XmlNodeReadResult ParseXmlAttribute(String name, String value)
	{
		switch (name)
		{
		case s_KeyIsBindable:
			IsBindable = Boolean.Parse(value);
			break;
		case s_KeyBindingMode:
			// Enum.Parse is case-sensitive here and throws for a name that is not defined.
			BindingMode = (HMIBindingMode)Enum.Parse(typeof(HMIBindingMode), value);
			break;
		case s_KeyDefaultWriteEvent:
			DefaultWriteEvent = value;
			break;
		case s_KeyScalingMode:
			ScalingMode = (HMIValueScaing)Enum.Parse(typeof(HMIValueScaing), value);
			break;
		case s_KeyIsHidden:
			IsHidden = Boolean.Parse(value);
			break;
		default:
			return base.ParseXmlAttribute(name, value);
		}
		return XmlNodeReadResult.Done;
	}

	public override XmlNodeReadResult ParseXmlNode(XmlReader reader)
	{
		XmlNodeReadResult result = base.ParseXmlNode(reader);
		if (result == XmlNodeReadResult.NotFound)
		{
			// The element name is matched ignoring case, unlike the base class's element names.
			if (String.Compare(reader.Name, s_KeyDefaultValue, true) == 0)
			{
				// ReadNode consumes the whole DefaultValue subtree. If it does not yield an
				// element, the result stays NotFound.
				XmlElement element = new XmlDocument().ReadNode(reader) as XmlElement;
				if (element != null)
				{
					// This relies on TypeName having been read already; SaveElements writes Type
					// before DefaultValue, which keeps that order in saved files.
					DefaultValue = TGDValueHolderFactory.ReadFromXML(element, TypeName, null);
					result = XmlNodeReadResult.Done;
				}
			}

		}

		return result;
	}

	public override void SaveAttributes(IXmlWriter x)
	{
		base.SaveAttributes(x);

		if (IsBindable)
			x.WriteAttributeString(s_KeyIsBindable, XmlConvert.ToString(IsBindable));

		if (IsHidden)
			x.WriteAttributeString(s_KeyIsHidden, XmlConvert.ToString(IsHidden));
		if (BindingMode != HMIBindingMode.ReadOnly)
			x.WriteAttributeString(s_KeyBindingMode, BindingMode.ToString());

		// This literal must match the field initializer, or the default value would be written out
		// or lost on a round trip.
		if (DefaultWriteEvent != "LostFocus")
			x.WriteAttributeString(s_KeyDefaultWriteEvent, DefaultWriteEvent);

		if (ScalingMode != HMIValueScaing.None)
			x.WriteAttributeString(s_KeyScalingMode, ScalingMode.ToString());
	}

	public override void SaveElements(IXmlWriter x)
	{
		base.SaveElements(x);

		if (DefaultValue != null)
		{
			x.WriteStartElement(s_KeyDefaultValue);
			DefaultValue.WriteToXML(x);
			x.WriteEndElement();
		}
	}

	public override void SaveInTGM(IXmlWriter x)
	{
		base.SaveInTGM(x);

		if (DefaultValue != null)
		{
			x.WriteStartElement(s_KeyDefaultValue);
			DefaultValue.WriteToXML(x);
			x.WriteEndElement();
		}
	}

	public const String CustomStylePropName = "CustomStyle";
	/// <summary>
	/// True when the name starts with "CustomStyle" (ordinal) and the type is exactly
	/// "System.String". With exactMatch the name must also have that exact length. For example,
	/// "CustomStyle2" with System.String passes unless exactMatch is set, and "Custom" never
	/// passes.
	/// </summary>
	public static bool IsCustomStyle(String propertyName, String propertyType, bool exactMatch = false)
	{
		return String.Compare(propertyName, 0, CustomStylePropName, 0, CustomStylePropName.Length, StringComparison.Ordinal) == 0 &&
			String.CompareOrdinal(propertyType, typeof(System.String).FullName) == 0 &&
			(!exactMatch || propertyName.Length == CustomStylePropName.Length);
	}

	public override object Clone()
	{
		return new Property(this);
	}
}
}
