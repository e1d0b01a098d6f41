using System.Windows;

// Default styles (DefaultStyleKey) and component resource keys of this assembly resolve in themes/generic.xaml.
[assembly: ThemeInfo(ResourceDictionaryLocation.None, ResourceDictionaryLocation.SourceAssembly)]
