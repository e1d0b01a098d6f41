// Stands in for Microsoft.WindowsAPICodePack.Shell.IconReference (Windows API Code Pack, not served): an icon
// given as a module file and a resource index in it.
namespace Microsoft.WindowsAPICodePack.Shell
{
    public struct IconReference
    {
        public IconReference(string moduleName, int resourceId)
        {
            ModuleName = moduleName;
            ResourceId = resourceId;
        }

        public string ModuleName { get; set; }

        public int ResourceId { get; set; }
    }
}
