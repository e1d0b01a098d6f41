
/*
 * Builds a StyleEventData from an existing EventData by handing it to the base constructor.
 */
namespace Jalvador.HMI.Support
{
    internal class StyleEventData : EventData
    {
        public StyleEventData(EventData other)
            : base(other)
        {
        }
    }
}
