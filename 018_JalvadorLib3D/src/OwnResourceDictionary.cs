/*
 * Owns disposable resources under string keys and keeps a usage count per object. One object may
 * carry several keys, but a key names only one object. GetOrCreateResource and AddResource raise
 * the count, while ReleaseResourceObject lowers it and disposes the object when it reaches zero.
 * Dispose disposes everything still held, whatever its count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D
{
  public class OwnResourceDictionary : IDisposable
  {
    private class ResourceInfo
    {
      public IDisposable _obj;
      public int _count;
      public HashSet<string> _keys = new HashSet<string>();

      public ResourceInfo(IDisposable obj, string key)
      {
        _count = 1;
        _obj = obj;
        _keys.Add(key);
      }

      public override string ToString()
      {
        System.Text.StringBuilder sb = new System.Text.StringBuilder("keys=");
        foreach (string k in _keys)
        {
          sb.Append(k);
          sb.Append(',');
        }
        sb.Append(" obj=");
        sb.Append((uint)_obj.GetHashCode());
        return sb.ToString();
      }
    }

    List<ResourceInfo> Resources = new List<ResourceInfo>();

    /// <summary>
    /// Объекты зарегистрированный этим методом освобождается при вызове Dispose().
    /// </summary>
    /// <param name="obj">Объект-ресурс</param>
    /// <param name="key">Ключ ресурса</param>
    public void AddResource(IDisposable obj, string key)
    {
      if (obj == null)
      {
        throw new ArgumentNullException(null, Localizable.StrParameterObjCannotBeNull);
      }
      if (string.IsNullOrWhiteSpace(key))
      {
        throw new ArgumentNullException(null, Localizable.StrResourceKeyCannotBeNullOrEmpty);
      }
      // A key already held by a different object is an error. The same object added again, under
      // an existing or a new key, just gains one count and the key.
      if (Resources.Any(i => !object.ReferenceEquals(i._obj, obj) && i._keys.Contains(key)))
      {
        throw new ApplicationException(string.Format(Localizable.StrAnotherResourceWithTheKey_0_AlreadyExists, key));
      }
      var r = Resources.FirstOrDefault(i => object.ReferenceEquals(i._obj, obj));
      if (r != null)
      {
        r._count++;
        r._keys.Add(key);
      }
      else
      {
        Resources.Add(new ResourceInfo(obj, key));
      }
    }

    static object s_lock = new object();
    static int s_nextRresourceNumber = 0;

    public T GetOrCreateResource<T>(string key, Func<T> creator) where T : IDisposable
    {
      if (creator == null)
      {
        throw new ArgumentNullException(nameof(creator));
      }

      if (string.IsNullOrEmpty(key))
      {
        throw new ArgumentNullException(null, Localizable.StrResourceKeyCannotBeNullOrEmpty);
      }

      // On a key hit the stored object is cast to T, which throws InvalidCastException if the key
      // holds another type. A newly created object starts with a count of 1 through AddResource.
      ResourceInfo r = Resources.FirstOrDefault(i => i._keys.Contains(key));
      if (r == null)
      {
        T obj = creator();
        AddResource(obj, key);
        return obj;
      }
      else
      {
        r._count++;
        return (T)r._obj;
      }
    }

    public void ReleaseResourceObject(object obj)
    {
      var r = Resources.FirstOrDefault(i => ReferenceEquals(i._obj, obj));
      if (r != null)
      {
        r._count--;
        if (r._count <= 0)
        {
          r._obj.Dispose();
          Resources.Remove(r);
        }
      }
    }

    /// <summary>
    /// Removing from the list inside foreach would break the enumerator. So after one removal the
    /// method recurses to rescan from the start, then breaks out of the old loop without touching
    /// its enumerator again.
    /// </summary>
    public void DisposeUnused()
    {
      foreach (var r in Resources)
      {
        if (r._count <= 0)
        {
          r._obj.Dispose();
          Resources.Remove(r);
          DisposeUnused();
          break;
        }
      }
    }

    public void Dispose()
    {
      if (Resources != null)
      {
        var r = Resources.FirstOrDefault();
        while (Resources.Any())
        {
          r._obj.Dispose();
          Resources.Remove(r);
          r = Resources.FirstOrDefault();
        }
        Resources = null;
      }
    }

    /// <summary>
    /// The counter is static and locked, so keys differ across all instances: prefix "tex" gives
    /// "tex0", then "tex1", and a null prefix gives the bare number.
    /// </summary>
    public static string GenerateResourceKey(string prefix)
    {
      lock (s_lock)
      {
        string key = (prefix == null ? s_nextRresourceNumber.ToString() : prefix + s_nextRresourceNumber.ToString());
        s_nextRresourceNumber++;
        return key;
      }
    }
  }
}
