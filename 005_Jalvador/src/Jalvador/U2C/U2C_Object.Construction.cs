namespace Jalvador.U2C
{
    public partial class U2C_Object
    {
        /// <summary>
        /// An instance of 0 asks the native runtime for a new instance of the type (placed under
        /// parent when one is given); any other value wraps an instance the runtime already made.
        /// Either way the wrapper is registered with the context under its handle.
        /// </summary>
        protected internal U2C_Object(U2C_TypeInfo typeInfo, U2C_Widget parent, int instance)
        {
            _typeInfo = typeInfo;
            U2C_Context context = typeInfo.Context;
            bool created = instance == 0;
            if (created)
            {
                instance = context.CreateInstance(typeInfo);
            }
            _instance = instance;
            context.AddInstance(instance, this);

            if (created && parent != null)
            {
                context.SetParent(this, parent);
            }
            else
            {
                _parent = parent;
            }
        }
    }
}
