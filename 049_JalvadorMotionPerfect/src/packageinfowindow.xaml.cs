using System.Linq;
using Jalvador.BaseLib;
using Jalvador.MotionPerfect.GroupsAndPackages;
using Jalvador.SharedLibrary;
using Jalvador.Themes;

namespace Jalvador.MotionPerfect
{
  /// <summary>
  /// A window used to display package information in a windowed dialog format.
  /// </summary>
  public partial class PackageInfoWindow : TWindow, IHelp
  {
    public string HelpKeyword
    {
      get { return "MotionPerfect/Packages"; }
    }

    /// <summary>
    /// Initializes a new instance of the <see cref="PackageInfoWindow"/> class.
    /// </summary>
    /// <param name="package">The package to show.</param>
    public PackageInfoWindow(ItemGroupPackage package)
    {
      InitializeComponent();

      ItemPackageManagerImpl instance = Singleton<ItemPackageManagerImpl>.Instance;

      // The package lookups run inside the BeginUse scope, which is disposed once the control has
      // been filled.
      using (instance.BeginUse())
      {
        // Keeps only entries with this package's id and exactly the same version string.
        var versions = instance.GetPackagesById(package.Id, false)
          .Where(p => p.VersionString == package.VersionString)
          .Select(p => new PackageUIEntry(p, MPSingletons.Controller, null))
          .ToList();

        // Set the versions data context
        __packageView.PackageVersions = versions;
        // This is null when nothing matches. The control also selects index 0 later, once its list
        // change is processed.
        __packageView.SelectedPackage = versions.FirstOrDefault();
        // Set the package in project for properly displaying the platform icons
        __packageView.PackageInProject = package;


      }
    }

  }
}
