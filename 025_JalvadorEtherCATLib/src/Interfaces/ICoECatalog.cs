using Jalvador.CommunicationsLibrary;

namespace Jalvador.EtherCATLib.Interfaces
{
    /// <summary>
    /// Reads the value of a CoE object (index, subindex) as a string.
    /// </summary>
    public interface ICoECatalog
    {
        string ReadAddress(int index, int subIndex, ICommunicationsContext oc);
    }
}
