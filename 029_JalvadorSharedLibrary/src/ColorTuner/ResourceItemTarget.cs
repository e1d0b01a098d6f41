/*
 * Replaces one entry of a resource dictionary by key. The key must already be present; otherwise
 * nothing is written and a localized message is returned instead of null.
 */
using System;
using System.Windows;

namespace Jalvador.SharedLibrary.ColorTuner
{
	class ResourceItemTarget : ITarget
	{
		private object _key;
		public object Key
		{
			get
			{
				return _key;
			}
		}

		private ResourceDictionary _container;
		public ResourceDictionary Container
		{
			get
			{
				return _container;
			}
		}

		public ResourceItemTarget(ResourceDictionary container, object key)
		{
			_container = container ?? throw new ArgumentNullException(nameof(container));
			_key = key ?? throw new ArgumentNullException(nameof(key));
		}

		public string ApplyTarget(object value)
		{
			if (_container.Contains(_key))
			{
				_container[_key] = value;
				return null;
			}
			return Properties.Localizable.StrTheDictionary_container_Source_DoesNotContainKey_key_;
		}
	}
}
