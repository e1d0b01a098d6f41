/*
 * A reporter lists the axis parameters it references in a registry and marks each one as read-only
 * or not.
 */
namespace Jalvador.TGDLib
{
    public interface ITGDReferenceRegistry
    {
        void RegisterAxisParam(string paramName, bool rdonly);
    }

    public interface ITGDReferenceReporter
    {
        void ReportReferences(ITGDReferenceRegistry registry);
    }
}
