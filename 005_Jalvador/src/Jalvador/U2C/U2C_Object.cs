/*
 * Acts as the disposable managed handle for a native instance, pairing type info, whose Context
 * owns the native side, with an integer handle and a parent widget. A handle of zero means
 * detached or released. Release destroys the native instance only while the handle is non-zero, so
 * a second Dispose, or a Dispose after Detach, makes no destroy call.
 */
using System;
using System.Runtime.InteropServices;

namespace Jalvador.U2C
{
    public partial class U2C_Object: IDisposable
    {
        public System.Int32 Instance
        {
            get
            {
                return _instance;
            }
        }

        public U2C_TypeInfo TypeInfo
        {
            get
            {
                return _typeInfo;
            }
        }

        internal void IntSetParent(U2C_Widget parent)
        {
            _parent = parent;
        }

        internal void Detach()
        {
            // Zeroes the handle but keeps _typeInfo, so a later Dispose skips DestroyInstance for
            // this object.
            lock(this)
            {
                _instance = 0;
                _parent = null;
            }
        }


        protected U2C_TypeInfo _typeInfo;
        protected int _instance;
        protected U2C_Widget _parent;

        protected virtual void Dispose([MarshalAs(UnmanagedType.U1)] bool disposing)
        {
            if (disposing == true)
            {
                Release();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Release()
        {
            U2C_Context context;
            int instance;

            // Fields are read and cleared under the lock, and DestroyInstance runs after the lock
            // is released, so the native call is not made while this object's lock is held.
            lock(this)
            {
                context = (_typeInfo != null) ? _typeInfo.Context : null;
                _typeInfo = null;
                instance = _instance;
                _instance = 0;
                _parent = null;
            }

            if (context != null && instance != 0)
            {
                context.DestroyInstance(instance);
            }
        }

        public void PostponeLayoutUpdate([MarshalAs(UnmanagedType.U1)] bool value)
        {
            _typeInfo.Context.PostponeLayoutUpdate(_instance, value);
        }
    }
}
