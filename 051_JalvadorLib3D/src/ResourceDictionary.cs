/*
 * Keeps a reference-counted list of disposable objects, each reachable by one or more string keys.
 * GetOrCreateResource returns the object for a key, creating and registering it on first use, and
 * every acquisition adds one to its count. ReleaseResourceObject subtracts one and disposes and
 * drops the object when the count reaches zero. Dispose disposes everything still held regardless
 * of counts, and GenerateResourceKey hands out numbered keys from a counter shared by all
 * instances.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Diagnostics.CodeAnalysis;
using System.Text;
using Jalvador.Lib3D.Properties;

namespace Jalvador.Lib3D
{
    public class ResourceDictionary : IDisposable
    {
        /// <summary>
        /// s_lock guards s_nextRresourceNumber, which is shared across every instance.
        /// </summary>
        private static object s_lock = new object();
        private static int s_nextRresourceNumber = 0;

        private class ResourceInfo
        {
            public IDisposable _obj;
            /// <summary>
            /// Counts acquisitions not yet released. One entry may hold several keys for the same
            /// object.
            /// </summary>
            public int _count;
            public HashSet<string> _keys = new HashSet<string>();

            public ResourceInfo(IDisposable obj, string key)
            {
                _count = 1;
                _obj = obj;
                _keys.Add(key);
            }


            /// <summary> Note: this method is for debugging purposes only. It is not meant to be reliable.</summary>
            public override string ToString()
            {
                StringBuilder sb = new StringBuilder("keys=");
                foreach (string key in _keys)
                {
                    sb.Append(key);
                    sb.Append(',');
                }
                sb.Append(" obj=");
                sb.Append(_obj.GetHashCode());
                return sb.ToString();
            }
        }

        private List<ResourceInfo> Resources = new List<ResourceInfo>();

        public void AddResource(IDisposable obj, string key)
        {
            if (obj == null)
                throw new ArgumentNullException(null, Localizable.StrParameterObjCannotBeNull);
            if (string.IsNullOrWhiteSpace(key))
                throw new ArgumentNullException(null, Localizable.StrResourceKeyCannotBeNullOrEmpty);

            // A key may belong to only one object. Adding it for a different object throws, while
            // adding it again for the same object just raises the count.
            if (Resources.Any(i => !object.ReferenceEquals(i._obj, obj) && i._keys.Contains(key)))
                throw new ApplicationException(String.Format(Localizable.StrAnotherResourceWithTheKey_0_AlreadyExists, key));

            // Registering an object that is already present adds a count and the key instead of
            // creating a second entry.
            ResourceInfo ri = Resources.FirstOrDefault(i => object.ReferenceEquals(i._obj, obj));
            if (ri != null)
            {   //we have the resource here.
                ri._count++;
                ri._keys.Add(key);
            }
            else
                Resources.Add(new ResourceInfo(obj, key));
        }
        public T GetOrCreateResource<T>(string key, Func<T> creator) where T : IDisposable
        {
            if (creator == null)
                throw new ArgumentNullException("creator");
            if (string.IsNullOrEmpty(key))
                throw new ArgumentNullException(null, Localizable.StrResourceKeyCannotBeNullOrEmpty);

            // When the key is found, the count goes up and the existing object is returned cast to
            // T; a stored object of another type makes the cast throw.
            ResourceInfo ri = Resources.FirstOrDefault(i => i._keys.Contains(key));

            if (ri == null)
            {
                T res = creator();
                AddResource(res, key);
                return res;
            }
            ri._count++;
            return (T)ri._obj;
        }

        public void ReleaseResourceObject(object obj)
        {
            // Objects not in the list are ignored, and matching is by reference, not Equals.
            ResourceInfo ri = Resources.FirstOrDefault(i => object.ReferenceEquals(i._obj, obj));
            if (ri != null)
            {
                ri._count--;
                if (ri._count <= 0)
                {
                    ri._obj.Dispose();
                    Resources.Remove(ri);
                }
            }
        }

        public void DisposeUnused()
        {
            // Removing an entry changes the list, so after each removal the scan restarts through
            // recursion and this pass returns without enumerating further.
            foreach (ResourceInfo ri in Resources)
            {
                if (ri._count <= 0)
                {
                    ri._obj.Dispose();
                    Resources.Remove(ri);
                    DisposeUnused();
                    return;
                }
            }
        }
        /// <summary>
        /// Entries are disposed one by one from the front regardless of count. The list is then set
        /// to null, so a second Dispose does nothing.
        /// </summary>
        public void Dispose()
        {
            if (Resources != null)
            {
                ResourceInfo ri = Resources.FirstOrDefault();
                while (Resources.Any())
                {
                    ri._obj.Dispose();
                    Resources.Remove(ri);
                    ri = Resources.FirstOrDefault();
                }
                Resources = null;
            }
        }

        /// <summary>
        /// Example: prefix "vb" with the counter at 4 returns "vb4" and leaves the counter at 5; a
        /// null prefix returns just "4".
        /// </summary>
        public static string GenerateResourceKey(string prefix)
        {
            lock (s_lock)
            {
                var toRet = prefix != null ? prefix + s_nextRresourceNumber : s_nextRresourceNumber.ToString();
                s_nextRresourceNumber++;
                return toRet;
            }
        }
    }
}
