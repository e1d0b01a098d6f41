/*
 * Bridges a native library's object instances to managed wrapper objects, keeping a registry keyed
 * by the native integer handle. Native callbacks keep that registry in step: on creation the
 * matching type info is looked up, first among widget types and then among object types, and a
 * wrapper is built; on destruction the entry is removed and the wrapper detached. The shared maps
 * are guarded by locking on the context instance. The class also resolves a dynamically built
 * assembly by name and exposes DPI, image directory and version details, while Dispose and
 * ReleaseContext both route teardown through Destroy.
 */
using System;

namespace Jalvador.U2C {
    public partial class U2C_Context : IDisposable {
        static U2C_Context() {
        }

        private static U2C_Context _instance;
        private unsafe HINSTANCE__* _nativeDll;
        private unsafe jalvador.U2N.U2N_Context* _context;
        private Version _apiVersion;
        private String _dllPath;
        private String _dllVersion;
        private String _imagesDir;
        private static System.Drawing.Text.FontCollection _fontCollection;
        private Single _dpiX;
        private Single _dpiY;
        private cliext.TypeInfoVector _widgetTypes;
        private cliext.TypeInfoVector _objectTypes;
        private System.Collections.Generic.Dictionary<Int32, U2C_Object> _objects;
        private System.Collections.Generic.Dictionary<Int32, U2C_Widget> _pages;
        private readonly System.Collections.Generic.Dictionary<String, System.Drawing.Image> _imagesCache;
        private String _assemblyName;
        private System.Reflection.Emit.AssemblyBuilder _assBld;

        /// <summary>
        /// Returns the dynamic assembly only when the requested name equals its full name exactly;
        /// any other request gets null.
        /// </summary>
        private System.Reflection.Assembly OnAssemblyResolve(Object obj, ResolveEventArgs args) {
            var base1 = _assBld;
            if (args.Name == base1.FullName)
                return _assBld;
            return null;
        }

        internal U2C_Object GetInstance(Int32 instance) {
            lock(this) {
                U2C_Object tmp = null;
                if (_objects.TryGetValue(instance, out tmp))
                    return tmp;
                return null;
            }
        }

        /// <summary>
        /// A null object is ignored. A negative handle marks a page, so that object is also stored
        /// in _pages, and the cast throws if it is not a U2C_Widget. An existing entry under the
        /// same handle is overwritten.
        /// </summary>
        internal void AddInstance(Int32 instance, U2C_Object @object) {
            if (@object != null) lock(this) {
                _objects[instance] = @object;
                if (instance < 0)
                    _pages[instance] = ((U2C_Widget)@object);
            };
        }

        /// <summary>
        /// Searches widget types before object types and returns the first entry whose native
        /// type-info pointer equals ti, or null when nothing matches.
        /// </summary>
        internal unsafe U2C_TypeInfo FindTypeInfo(jalvador.U2N.U2N_TypeInfo* ti) {
            lock(this) {
                foreach(var t in _widgetTypes) {
                    if (t.TypeInfo() == ti)
                        return t;
                };
                foreach(var t in _objectTypes) {
                    if (t.TypeInfo() == ti)
                        return t;
                };
                return null;
            }
        }

        /// <summary>
        /// These Cdecl delegate types match the native callback signatures. Their instances are
        /// kept in fields so they stay reachable for as long as the context does.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private unsafe delegate void OnInstanceCreatedHandler(jalvador.U2N.U2N_TypeInfo* ti, Int32 inst, void* context);

        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private unsafe delegate void OnInstanceDestroyedHandler(Int32 inst, void* context);

        private OnInstanceDestroyedHandler _nativeInstanceDestroyedHandler;
        private OnInstanceCreatedHandler _nativeInstanceCreatedHandler;

        /// <summary>
        /// An unknown handle or a null entry is ignored. Otherwise the entry is removed from the
        /// map before its wrapper is detached.
        /// </summary>
        internal unsafe void OnInstanceDestroyed(Int32 inst, void* context) {
            lock(this) {
                U2C_Object obj = null;
                if (!_objects.TryGetValue(inst, out obj) || obj == null)
                    return;
                _objects.Remove(inst);
                obj.Detach();
            };
        }

        internal unsafe void OnInstanceCreated(jalvador.U2N.U2N_TypeInfo* ti, Int32 inst, void* context) {
            // While managed code is creating an instance itself, this callback returns early, so a
            // second wrapper is not built for the same handle.
            if (_weCreatedInstance)
                return;
            lock(this) {
                U2C_TypeInfo tIter = FindTypeInfo(ti);
                // Native types with no registered type info here get no wrapper.
                if (tIter == null)
                    return;
                tIter.CreateForInstance(null, inst);
            };
        }

        internal System.Type _typeWinFormsControl;
        internal System.Reflection.ConstructorInfo _ctorPageType;
        internal Boolean _weCreatedInstance;

        private void ReleaseContext() {
            Destroy();
        }

        /// <summary>
        /// Re-applies the current directory through SetImagesDir instead of touching _imagesCache
        /// directly.
        /// </summary>
        public void ClearImageCache() {
            ImagesDir = _imagesDir;
        }

        public Boolean IsUpdateCachedImageSupported => U2NApi.SupportsUpdateCachedImage(_apiVersion);
        public System.Type WidgetBaseType => _typeWinFormsControl;
        public System.Version ApiVersion => _apiVersion;
        public System.Reflection.Assembly DynAssembly => _assBld;

        public String AssemblyName => _assemblyName;

        public String DllPath => _dllPath;

        public String DllVersion => _dllVersion;

        public String ImagesDir {
            get => _imagesDir;
            set => SetImagesDir(value);
        }

        public static System.Drawing.Text.FontCollection FontCollection => _fontCollection;

        public Single DpiX => _dpiX;

        public Single DpiY => _dpiY;

        public System.Collections.Generic.IEnumerable<U2C_TypeInfo> WidgetTypes => _widgetTypes;

        public System.Collections.Generic.IEnumerable<U2C_TypeInfo> ObjectTypes => _objectTypes;
        
        /// <summary>
        /// Only the disposing path calls Destroy; when disposing is false, nothing is done.
        /// </summary>
        protected virtual void Dispose(Boolean disposing) {
            if (disposing) {
                Destroy();
            };
        }

        /// <summary>
        /// Finalization is suppressed once teardown has run.
        /// </summary>
        public void Dispose() {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
