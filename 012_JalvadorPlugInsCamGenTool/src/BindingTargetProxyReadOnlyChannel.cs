namespace Jalvador.PlugIns.CamGenTool
{
    /// <summary>
    /// A <see cref="BindingTargetProxyChannel{T}"/> that only shows the source's value: writes
    /// through the proxy are refused.
    /// </summary>
    public class BindingTargetProxyReadOnlyChannel<T> : BindingTargetProxyChannel<T>
    {
        public BindingTargetProxyReadOnlyChannel(string name, System.Type ownerType)
            : base(name, ownerType)
        {
        }

        public override bool IsReadOnly => true;
    }
}
