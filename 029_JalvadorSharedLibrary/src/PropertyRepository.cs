/*
 * Keeps string property values per item id in a two-level dictionary, guarded by a lock on that
 * dictionary. It writes the data to, or reads it from, a PropertyRepository XML element that holds
 * one Item element per id, each with Property elements carrying Name and Value attributes. Set and
 * reset calls raise Modified only when something changed.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Xml.Linq;

namespace Jalvador.SharedLibrary
{
  public class PropertyRepository
  {
    #region Private Attributes

    private const string _keyPropertyRepository = "PropertyRepository";
    private const string _keyItem = "Item";
    private const string _keyId = "id";
    private const string _keyProperty = "Property";
    private const string _keyName = "Name";
    private const string _keyValue = "Value";

    /// <summary>
    /// The outer key is the item id and the inner key the property name; ResetProperty drops an
    /// item once its last property is removed.
    /// </summary>
    private Dictionary<string, Dictionary<string, string>> _repository = new Dictionary<string, Dictionary<string, string>>();

    #endregion Private Attributes

    #region Methods

    public bool GetProperty(string itemId, string propertyName, out string propertyValue)
    {
      lock (_repository)
      {
        Dictionary<string, string> dict;
        if (_repository.TryGetValue(itemId, out dict))
        {
          if (dict.TryGetValue(propertyName, out propertyValue))
            return true;
        }
        // The out value is null whenever false is returned.
        propertyValue = null;
      }
      return false;
    }

    public void SetProperty(string itemId, string propertyName, string propertyValue)
    {
      bool hasChanged = false;
      // A null value is ignored and raises no event, and setting the same value again still raises
      // Modified.
      if (propertyValue != null)
      {
        lock (_repository)
        {
          Dictionary<string, string> dict;
          if (!_repository.TryGetValue(itemId, out dict))
            _repository[itemId] = dict = new Dictionary<string, string>();
          dict[propertyName] = propertyValue;
          hasChanged = true;
        }
      }
      // Modified is raised after the lock is released, so a handler can call back into the
      // repository.
      if (hasChanged)
        RaiseModified();
    }

    public void ResetProperty(string itemId, string propertyName)
    {
      bool hasChanged = false;
      if (propertyName != null)
      {
        lock (_repository)
        {
          Dictionary<string, string> dict;
          if (_repository.TryGetValue(itemId, out dict))
          {
            hasChanged = dict.Remove(propertyName);
            // Example: resetting "Color" on an item that holds only "Color" removes the property,
            // then the empty item, and reports a change. An item read with no properties is also
            // removed and reported when any name is reset on it.
            if (dict.Count == 0)
            {
              _repository.Remove(itemId);
              hasChanged = true;
            }
          }
        }
      }
      if (hasChanged)
        RaiseModified();
    }

    public void ResetAllProperties(string itemId)
    {
      bool hasChanged = false;
      lock (_repository)
      {
        hasChanged = this._repository.ContainsKey(itemId);
        if (hasChanged)
          _repository.Remove(itemId);
      }
      if (hasChanged)
        RaiseModified();
    }

    public event EventHandler Modified;

    private void RaiseModified()
    {
      if (Modified != null)
        Modified(this, EventArgs.Empty);
    }

    #endregion Methods

    #region IXmlSerializable Members

    public void ResetAll()
    {
      lock (_repository)
      {
        this._repository.Clear();
      }
    }

    public bool ToXml(XElement xeParent)
    {
      lock (_repository)
      {
        // An empty repository adds nothing to the parent and returns false.
        if (_repository.Count == 0) return false;
        xeParent.Add(new XElement(_keyPropertyRepository,
          from item in _repository
          select new XElement(_keyItem
            , new XAttribute(_keyId, item.Key)
            , from prop in item.Value
              select new XElement(_keyProperty
                , new XAttribute(_keyName, prop.Key)
                , new XAttribute(_keyValue, prop.Value)
                )
            )
          )
        );
      }
      return true;
    }

    public void FromXml(XElement xeParent)
    {
      lock (_repository)
      {
        // Existing content is always cleared first, so a null parent or a missing element leaves
        // the repository empty.
        _repository.Clear();
        XElement root = xeParent == null ? null : xeParent.Element(_keyPropertyRepository);
        if (root != null)
        {
          foreach (XElement xeItem in root.Elements(_keyItem))
          {
            // Items with an empty id are skipped; a repeated id replaces the earlier item, and an
            // item with no valid properties is kept as an empty entry.
            string key = xeItem.GetAttributeValueOrDefault(_keyId, string.Empty);
            if (!string.IsNullOrEmpty(key))
            {
              Dictionary<string, string> dict = new Dictionary<string, string>();
              this._repository[key] = dict;
              IEnumerable<XElement> properties = xeItem.Elements(_keyProperty);
              if (properties.Any())
              {
                foreach (XElement xeProp in properties)
                {
                  string propertyName = xeProp.GetAttributeValueOrDefault(_keyName, string.Empty);
                  string propertyValue = xeProp.GetAttributeValueOrDefault(_keyValue, (string)null);
                  // Properties with an empty name or a null value are skipped; a repeated name
                  // keeps the last value.
                  if (!string.IsNullOrEmpty(propertyName) && propertyValue != null)
                    dict[propertyName] = propertyValue;
                }
              }
            }
          }
        }
      }
    }

    #endregion IXmlSerializable Members

  }

}
