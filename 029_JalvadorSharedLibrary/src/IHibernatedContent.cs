using System.Xml.Linq;
namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Hibernation handler for transferring editor content as XML and back
    /// </summary>
    public interface IHibernatedContent
    {
        /// <summary>
        /// FromXml and ToXml round-trip the state. AwakeIn rebuilds the editor in a container;
        /// Match reports whether two snapshots refer to the same editor and, through completeMatch,
        /// whether they agree fully.
        /// </summary>
        void FromXml(XElement node);
        XElement ToXml();
        IDocumentControl AwakeIn(IDocumentContainer container, bool activate);
        bool Match(IHibernatedContent obj, out bool completeMatch);
    }
}
