/*
 * A member whose ValueType resolves TypeName to a Type through LoadedAssembly.ResolveType on first
 * access and caches it; changing TypeName drops the cache.
 */
using System;


using Jalvador.BaseLib;
using Jalvador.TGDLib.Properties;

namespace Jalvador.TGDLib
{
[System.Diagnostics.DebuggerDisplay("{Name}")]
public class Variable : Member
{
	public Variable() : base()
	{
	}


	public Variable(Variable source) : base (source)
	{
		_valueType = source.ValueType;
	}

	public override String TypeName
	{
		get { return base.TypeName; }
		set
		{
			String oldType = base.TypeName;
			base.TypeName = value;
			// A notification is raised only when a cached type is actually dropped. A null result
			// from resolution is retried on every read.
			if (_valueType != null && !String.Equals(oldType, value))
			{
				_valueType = null;
				NotifyPropertyChanged("ValueType");
			}
		}
	}

	private Type _valueType;
	public Type ValueType
	{
		get
		{
			if (_valueType == null)
			{
				_valueType = LoadedAssembly.ResolveType(null, TypeName);
			}
			return _valueType;
		}
	}

	public override object Clone()
	{
		return new Variable(this);
	}

}
}
