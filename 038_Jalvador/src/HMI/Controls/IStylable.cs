/*
 * Declares a settable custom style string and a replaceable style-provider delegate.
 */
namespace Jalvador.HMI.Controls
{
    public interface IStylable
    {
        string CustomStyle { get; set; }
        void SetStyleProvider2(StyleProviderDelegate2 styleProvider);
        StyleProviderDelegate2 StyleProvider { get; }
    }
}
