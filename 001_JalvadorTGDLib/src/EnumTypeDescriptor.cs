/*
 * Describes an enum type by its full name, whether it carries FlagsAttribute, and its member
 * names, filled either by reflection from a live Type or from XML, and written back to XML by
 * Save. Load(Type) acts only when the type's full name matches the stored name. Load(XmlReader)
 * takes the name and flag from attributes and the member names from a Values child element. The
 * actual enum values come only from reflection, so an XML round trip carries names alone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Jalvador.BaseLib;

namespace Jalvador.TGDLib
{
public class EnumTypeDescriptor
{
	private String _enumTypeName = String.Empty;
	private bool _isEnumFlags = false;
	private List<String> _enumValueNames = new List<string>();
	/// <summary>
	/// Stays null after an XML load, and after Load(Type) on a type from a reflection-only
	/// assembly.
	/// </summary>
	private Array _enumValues;


	public const String s_KeyName = "Name";
	public const String s_KeyIsFlags = "IsFlags";
	public const String s_KeyValue = "Value";
	public const String s_KeyValues = "Values";
	public const String s_KeyEnumDescriptor = "EnumDescriptor";


	public EnumTypeDescriptor(String enumTypeName)
	{
		_enumTypeName = enumTypeName;
	}

	public EnumTypeDescriptor(Type enumType)
	{
		_enumTypeName = enumType.FullName;
	}

	public String EnumTypeName
	{
		get { return _enumTypeName; }
	}

	public bool IsEnumFlags
	{
		get { return _isEnumFlags; }
		set { _isEnumFlags = value; }
	}

	public List<String> EnumValueNames
	{
		get { return _enumValueNames; }
	}
	
	public Array EnumValues
	{
		get { return _enumValues; }
	}

	public void Load(Type enumType)
	{
		// Ordinal comparison; when the names differ, nothing is changed.
		if (String.Compare(enumType.FullName, EnumTypeName) == 0)
		{
			_enumValueNames.Clear();
			Array names = enumType.GetEnumNames();
			_enumValueNames.AddRange(names.OfType<String>());
			if (!enumType.Assembly.ReflectionOnly)
				_enumValues = enumType.GetEnumValues();
			bool isFlags = false;
			// CustomAttributeData reads attribute metadata without creating attribute instances,
			// so the flags check also works for reflection-only types where GetEnumValues was
			// skipped.
			var customAttrs = System.Reflection.CustomAttributeData.GetCustomAttributes(enumType);
			if (customAttrs.Count > 0)
			{
				foreach (var attr in customAttrs)
				{
					if (attr.Constructor.DeclaringType.Equals(typeof(System.FlagsAttribute)))
						isFlags = true;
				}
			}
			_isEnumFlags = isFlags;
		}
	}

	public void Load(XmlReader reader)
	{
		reader.ReadXmlNode((String n, String v) =>
		{
			switch (n)
			{
			case s_KeyName:
				_enumTypeName = v;
				break;
			case s_KeyIsFlags:
				// Boolean.Parse throws FormatException for anything but "true" or "false" (any
				// case).
				_isEnumFlags = Boolean.Parse(v);
				break;
			default:
				return XmlNodeReadResult.NotFound;
			}
			return XmlNodeReadResult.Done;
		},
		(XmlReader r) =>
		{
			if (r.Name == s_KeyValues)
				ReadEnumValues(r);
			else
				return XmlNodeReadResult.NotFound;
			return XmlNodeReadResult.Done;
		});

	}

	private void ReadEnumValues(XmlReader reader)
	{
		// Each Values element restarts the list, so only the last one read survives.
		_enumValueNames.Clear();
		reader.ReadXmlNode(null,
		(XmlReader r) =>
		{
			if (r.Name == s_KeyValue)
				_enumValueNames.Add(reader.ReadXmlNodeText());
			else
				return XmlNodeReadResult.NotFound;
			return XmlNodeReadResult.Done;
		});
	}

	public void Save(IXmlWriter x)
	{
		// Attributes are written before the Values element is opened, because an XML writer
		// accepts attributes only before child content.
		x.WriteAttributeString(s_KeyIsFlags, XmlConvert.ToString(IsEnumFlags));
		x.WriteAttributeString(s_KeyName, EnumTypeName);
		x.WriteStartElement(s_KeyValues);
		foreach (String name in EnumValueNames)
		{
			x.WriteElementString(s_KeyValue, name);
		}
		x.WriteEndElement();
	}
}
}
