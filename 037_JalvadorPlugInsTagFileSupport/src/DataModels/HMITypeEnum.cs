/*
 * Declares four HMI kinds, implicitly numbered 0 to 3 in declaration order.
 */
namespace Jalvador.PlugIns.TagFileSupport.DataModels
{
    public enum HMITypeEnum
    {
       Estun,
       Weinview,
       XINJE,
       Estun2
    }
}
