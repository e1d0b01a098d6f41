/*
 * Abstract base for named, typed members that carry a description and the used, browsable,
 * stylable and hidden flags; each setter raises a change notification only when the value actually
 * changes. Load clears the name, type and description, then passes attributes to ParseXmlAttribute
 * and child elements to ParseXmlNode. Subclasses override these and fall back to the base. Save
 * writes flags as attributes only when they differ from their defaults, then writes Type, Name and
 * Description elements; SaveInTGM writes only Type and Name.
 */
using System;
using System.Xml;

using Jalvador.BaseLib;


namespace Jalvador.TGDLib
{
public abstract class Member : NotifyPropertyChangedBase, System.ICloneable, INamed
{
	public abstract object Clone();

	private string _name = String.Empty;
	private string _typeName = String.Empty;
	private string _description = String.Empty;
	public const bool DefaultIsUsedState = false;
	private bool _isUsed = DefaultIsUsedState;
	public const bool DefaultIsBrowsableState = true;
	private bool _isBrowsable = DefaultIsBrowsableState;
	public const bool DefaultStylableState = true;
	private bool _isStylable = DefaultStylableState;
	public const bool DefaultIsHiddenState = false;
	private bool _isHidden = DefaultIsHiddenState;

	public const String s_KeyIsUsed = "IsUsed";
	public const String s_KeyIsBrowsable = "IsBrowsable";
	public const String s_KeyIsStylable = "IsStylable";
	public const String s_KeyIsHidden = "IsHidden";
	public const String s_KeyType = "Type";
	public const String s_KeyName = "Name";
	public const String s_KeyDescription = "Description";

	public Member() { }
	/// <summary>
	/// Copies the backing fields directly, so no change notifications are raised.
	/// </summary>
	public Member(Member source)
	{
		_name = source._name;
		_typeName = source._typeName;
		_isUsed = source._isUsed;
		_isBrowsable = source._isBrowsable;
		_isStylable = source._isStylable;
		_isHidden = source._isHidden;
		_description = source._description;
	}

	public String Name
	{
		get { return _name; }
		set
		{
			// String.Compare accepts nulls and compares using the current culture.
			if (String.Compare(_name, value) != 0)
			{
				_name = value;
				NotifyPropertyChanged(s_KeyName);
			}
		}
	}

	public String Description
	{
		get { return _description; }
		set
		{
			if (String.Compare(_description, value) != 0)
			{
				_description = value;
				NotifyPropertyChanged(s_KeyDescription);
			}
		}
	}

	public virtual String TypeName
	{
		get { return _typeName; }
		set
		{

			if (String.Compare(_typeName, value) != 0)
			{
				_typeName = value;
				NotifyPropertyChanged("TypeName");
			}
		}
	}

	public bool IsUsed
	{
		get { return _isUsed; }
		set
		{
			if (value != _isUsed)
			{
				_isUsed = value;
				NotifyPropertyChanged(s_KeyIsUsed);
			}
		}
	}

	public bool IsBrowsable
	{
		get { return _isBrowsable; }
		set
		{
			if (value != _isBrowsable)
			{
				_isBrowsable = value;
				NotifyPropertyChanged(s_KeyIsBrowsable);
			}
		}
	}

	public bool IsValid
	{
		get
		{
			return !String.IsNullOrEmpty(Name) && !String.IsNullOrEmpty(TypeName);
		}
	}

	public bool IsStylable
	{
		get { return _isStylable; }
		set
		{
			if (_isStylable != value)
			{
				_isStylable = value;
				NotifyPropertyChanged(s_KeyIsStylable);
			}
		}
	}

	public bool IsHidden
	{
		get { return _isHidden; }
		set
		{
			if (_isHidden != value)
			{
				_isHidden = value;
				NotifyPropertyChanged(s_KeyIsHidden);
			}
		}
	}

	public virtual XmlNodeReadResult ParseXmlAttribute(String name, String value)
	{
		// IsHidden has no case here, so this method reports it as NotFound; Property's override
		// reads it.
		switch (name)
		{
		case s_KeyIsBrowsable:
			IsBrowsable = Boolean.Parse(value);
			break;
		case s_KeyIsStylable:
			IsStylable = Boolean.Parse(value);
			break;
		case s_KeyIsUsed:
			IsUsed = Boolean.Parse(value);
			break;
		default:
			return XmlNodeReadResult.NotFound;
		}

		return XmlNodeReadResult.Done;
	}

	public virtual XmlNodeReadResult ParseXmlNode(XmlReader reader)
	{
		switch (reader.Name)
		{
		case s_KeyName:
			Name = reader.ReadXmlNodeText();
			break;
		case s_KeyType:
			TypeName = reader.ReadXmlNodeText();
			break;
		case s_KeyDescription:
			Description = reader.ReadXmlNodeText();
			break;

		default:
			return XmlNodeReadResult.NotFound;
		}

		return XmlNodeReadResult.Done;

	}

	/// <summary>
	/// Returns false when the name or type is missing, or in OnlyUsed mode when the member is not
	/// marked used; the member still keeps whatever was read. Flags are not reset first, so
	/// attributes missing from the XML leave the previous values in place.
	/// </summary>
	public virtual bool Load(XmlReader reader, TGT.LoadMode loadMode)
	{
		Name = String.Empty;
		TypeName = String.Empty;
		Description = String.Empty;

		reader.ReadXmlNode(ParseXmlAttribute, ParseXmlNode);

		if (String.IsNullOrEmpty(Name) || String.IsNullOrEmpty(TypeName) ||
			(loadMode == TGT.LoadMode.OnlyUsed && !IsUsed))
			return false;
		return true;
	}

	public virtual void Save(IXmlWriter x)
	{
		SaveAttributes(x);
		SaveElements(x);
	}
	public virtual void SaveAttributes(IXmlWriter x)
	{
		// Each flag is written only when it differs from its Default constant, so on a fresh
		// instance an absent attribute loads back as the same default.
		if (IsUsed)
			x.WriteAttributeString(s_KeyIsUsed, XmlConvert.ToString(IsUsed));
		if (!IsBrowsable)
			x.WriteAttributeString(s_KeyIsBrowsable, XmlConvert.ToString(IsBrowsable));
		if (!IsStylable)
			x.WriteAttributeString(s_KeyIsStylable, XmlConvert.ToString(IsStylable));
	}
	/// <summary>
	/// Element order does not matter for loading, because ParseXmlNode dispatches on the element
	/// name.
	/// </summary>
	public virtual void SaveElements(IXmlWriter x)
	{
		x.WriteElementString(s_KeyType, TypeName);
		x.WriteElementString(s_KeyName, Name);
		if (!String.IsNullOrEmpty(Description))
			x.WriteElementString(s_KeyDescription, Description);
	}

	public virtual void SaveInTGM(IXmlWriter x)
	{
		x.WriteElementString(s_KeyType, TypeName);
		x.WriteElementString(s_KeyName, Name);
	}
}
}
