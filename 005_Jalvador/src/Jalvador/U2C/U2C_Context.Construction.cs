using System;
using System.Diagnostics;
using System.IO;
using jalvador.U2N;

namespace Jalvador.U2C {
    public partial class U2C_Context {
        /// <summary>
        /// Loads the native U2N.dll at dllPath, opens its context and builds one dynamic type (in
        /// DynAssembly) per native widget and object type. Only one context is meant per process.
        /// </summary>
        public unsafe U2C_Context(String dllPath) {
            _objects = new System.Collections.Generic.Dictionary<Int32, U2C_Object>();
            _pages = new System.Collections.Generic.Dictionary<Int32, U2C_Widget>();
            _imagesCache = new System.Collections.Generic.Dictionary<String, System.Drawing.Image>(StringComparer.OrdinalIgnoreCase);
            _widgetTypes = new cliext.TypeInfoVector();
            _objectTypes = new cliext.TypeInfoVector();

            _dllPath = Path.GetFullPath(dllPath);
            _dllVersion = FileVersionInfo.GetVersionInfo(_dllPath).FileVersion;
            // Loaded by its full path first, so the U2N.dll entry points bind to this copy.
            _nativeDll = HINSTANCE__.LoadLibraryW(_dllPath);
            if (_nativeDll == null)
                throw new System.ComponentModel.Win32Exception(System.Runtime.InteropServices.Marshal.GetLastWin32Error(), _dllPath);

            Int32 major, minor;
            U2N_Context.U2N_GetApiVersion(out major, out minor);
            _apiVersion = new Version(major, minor);

            using (var g = System.Drawing.Graphics.FromHwnd(IntPtr.Zero)) {
                _dpiX = g.DpiX;
                _dpiY = g.DpiY;
            };
            if (_fontCollection == null)
                _fontCollection = new System.Drawing.Text.InstalledFontCollection();

            _context = U2N_Context.U2N_CreateContext(_dpiX, _dpiY);
            if (_context == null) {
                HINSTANCE__.FreeLibrary(_nativeDll);
                _nativeDll = null;
                throw new InvalidOperationException("Cannot create native context: " + _dllPath);
            }
            _instance = this;

            _nativeInstanceCreatedHandler = OnInstanceCreated;
            _nativeInstanceDestroyedHandler = OnInstanceDestroyed;
            U2N_Context.U2N_SetInstanceCallbacks(_context,
                System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(_nativeInstanceCreatedHandler),
                System.Runtime.InteropServices.Marshal.GetFunctionPointerForDelegate(_nativeInstanceDestroyedHandler), null);

            _imagesDir = Path.GetDirectoryName(_dllPath);
            U2N_Context.U2N_SetImagesDir(_context, _imagesDir);

            _assemblyName = Path.GetFileNameWithoutExtension(_dllPath) + ".Widgets";
            _assBld = AppDomain.CurrentDomain.DefineDynamicAssembly(new System.Reflection.AssemblyName(_assemblyName), System.Reflection.Emit.AssemblyBuilderAccess.Run);
            AppDomain.CurrentDomain.AssemblyResolve += OnAssemblyResolve;

            U2C_DynBuildContext buildContext = new U2C_DynBuildContext();
            buildContext.Init(this);
            buildContext.moduleBld = _assBld.DefineDynamicModule(_assemblyName);
            buildContext.nestedEnums = new System.Collections.Generic.List<U2C_DynBuildContext.EnumBuildInfo>();

            // Each type registers itself (base types first) in _widgetTypes or _objectTypes.
            TypeInfoFactory factory = new TypeInfoFactory(&buildContext, this);
            Int32 count = U2N_Context.U2N_GetWidgetTypeCount(_context);
            for (Int32 i = 0; i < count; i++)
                factory.creator(U2N_Context.U2N_GetWidgetType(_context, i));
            count = U2N_Context.U2N_GetObjectTypeCount(_context);
            for (Int32 i = 0; i < count; i++)
                factory.creator(U2N_Context.U2N_GetObjectType(_context, i));
        }

        /// <summary>
        /// Called for each native type; builds the type (and its base first) once, and answers the
        /// same U2C_TypeInfo afterwards.
        /// </summary>
        internal unsafe U2C_TypeInfo GetOrCreateType(U2N_TypeInfo* ti, U2C_DynBuildContext* buildContext) {
            lock(this) {
                U2C_TypeInfo type = FindTypeInfo(ti);
                if (type != null)
                    return type;

                U2N_TypeInfo* baseTi = U2N_TypeInfo.U2N_TypeInfo_GetBaseType(ti);
                U2C_TypeInfo baseType = baseTi == null ? null : GetOrCreateType(baseTi, buildContext);
                Boolean isWidget = IsNativeWidgetType(ti);

                type = new U2C_TypeInfo(this, ti, baseType, isWidget, buildContext);
                if (isWidget) {
                    _widgetTypes.push_back(type);
                    // The root of the widget types is what designers treat as the control base.
                    if (baseType == null && _typeWinFormsControl == null)
                        _typeWinFormsControl = type.DynType;
                } else
                    _objectTypes.push_back(type);
                return type;
            }
        }

        private unsafe Boolean IsNativeWidgetType(U2N_TypeInfo* ti) {
            Int32 count = U2N_Context.U2N_GetWidgetTypeCount(_context);
            for (Int32 i = 0; i < count; i++) {
                if (U2N_Context.U2N_GetWidgetType(_context, i) == ti)
                    return true;
            };
            return false;
        }

        internal unsafe U2N_Context* NativeContext => _context;

        /// <summary>
        /// The new wrapper is being made by the caller, so the native created-callback that
        /// U2N_CreateInstance raises makes none.
        /// </summary>
        internal unsafe Int32 CreateInstance(U2C_TypeInfo typeInfo) {
            Int32 instance;
            lock(this) {
                _weCreatedInstance = true;
                try {
                    instance = U2N_Context.U2N_CreateInstance(_context, typeInfo.TypeInfo());
                } finally {
                    _weCreatedInstance = false;
                };
            };
            if (instance == 0)
                throw new InvalidOperationException("Cannot create native instance of " + typeInfo.FullName);
            return instance;
        }

        internal unsafe void DestroyInstance(Int32 instance) {
            lock(this) {
                _objects.Remove(instance);
                _pages.Remove(instance);
                if (_context != null)
                    U2N_Context.U2N_DestroyInstance(_context, instance);
            };
        }

        /// <summary>
        /// A null parent detaches the child; the cached parent changes only when the runtime
        /// accepts.
        /// </summary>
        internal unsafe void SetParent(U2C_Object child, U2C_Widget parent) {
            if (U2N_Context.U2N_SetParent(_context, child.Instance, parent == null ? 0 : parent.Instance))
                child.IntSetParent(parent);
        }

        internal unsafe Int32 GetZOrder(Int32 instance) {
            return U2N_Context.U2N_GetZOrder(_context, instance);
        }

        internal unsafe void SetZOrder(Int32 instance, Int32 index) {
            U2N_Context.U2N_SetZOrder(_context, instance, index);
        }

        internal unsafe Boolean DrawInstanceImage(Int32 instance, Byte* pixels, Int32 width, Int32 stride, Int32 height, Boolean children) {
            return U2N_Context.U2N_DrawInstanceImage(_context, instance, pixels, width, stride, height, children);
        }

        internal unsafe void PostponeLayoutUpdate(Int32 instance, Boolean value) {
            U2N_Context.U2N_PostponeLayoutUpdate(_context, instance, value);
        }

        /// <summary>
        /// Setting the folder (even the same one) drops every cached image.
        /// </summary>
        private unsafe void SetImagesDir(String value) {
            lock(this) {
                foreach (var image in _imagesCache.Values)
                    image?.Dispose();
                _imagesCache.Clear();
                _imagesDir = value;
                if (_context != null)
                    U2N_Context.U2N_SetImagesDir(_context, value);
            };
        }

        /// <summary>
        /// Reloads one image (name relative to ImagesDir); needs IsUpdateCachedImageSupported.
        /// </summary>
        public unsafe void UpdateCachedImage(String imageFileName) {
            lock(this) {
                System.Drawing.Image image;
                if (_imagesCache.TryGetValue(imageFileName, out image)) {
                    _imagesCache.Remove(imageFileName);
                    image?.Dispose();
                }
                U2N_Context.U2N_UpdateCachedImage(_context, imageFileName);
            };
        }

        /// <summary>
        /// Forgets every wrapper and type, closes the native context and unloads the DLL; later
        /// calls do nothing.
        /// </summary>
        private unsafe void Destroy() {
            lock(this) {
                if (_context == null)
                    return;
                AppDomain.CurrentDomain.AssemblyResolve -= OnAssemblyResolve;

                foreach (var obj in _objects.Values)
                    obj.Detach();
                _objects.Clear();
                _pages.Clear();

                foreach (var types in new[] { _widgetTypes, _objectTypes }) {
                    var end = types.end();
                    for (var it = types.begin(); !it.equal_to(ref end); it.next()) {
                        U2C_TypeInfo type = it.get_ref();
                        foreach (var prop in type.OwnProps)
                            prop.Dispose();
                        foreach (var ev in type.OwnEvents)
                            ev.Dispose();
                        type.Dispose();
                    };
                    types.clear();
                };

                U2N_Context.U2N_DestroyContext(_context);
                _context = null;
                SetImagesDir(null);
                HINSTANCE__.FreeLibrary(_nativeDll);
                _nativeDll = null;
                if (_instance == this)
                    _instance = null;
            };
        }
    }
}
