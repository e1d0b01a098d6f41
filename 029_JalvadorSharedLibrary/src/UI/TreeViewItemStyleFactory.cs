using System;
using System.Windows;
using Jalvador.SharedLibrary.Interfaces;

namespace Jalvador.SharedLibrary.UI
{
    /// <summary>
    /// Gives the project tree the item styles of one descriptor: registered, it stands under
    /// "App.TreeViewItemStyle" with the descriptor as key. The styles are read on each use.
    /// </summary>
    public class TreeViewItemStyleFactory : FactoryBase, IItemStyleFactory
    {
        private readonly IProjectItemDescriptor _descriptor;
        private readonly Func<Style> _normal;
        private readonly Func<Style> _embedded;

        public TreeViewItemStyleFactory(IProjectItemDescriptor descriptor, Func<Style> normal, Func<Style> embedded)
        {
            _descriptor = descriptor ?? throw new ArgumentNullException(nameof(descriptor));
            _normal = normal;
            _embedded = embedded;
        }

        public Style ItemStyleNormal => _normal?.Invoke();

        public Style ItemStyleInPackage => _embedded?.Invoke();

        protected override void OnRegister()
        {
            MPSingletons.App.InstallComponent(AppTarget.TreeViewItemStyle, _descriptor, this);
        }

        protected override void OnUnregister()
        {
            MPSingletons.App.UninstallComponent(AppTarget.TreeViewItemStyle, _descriptor);
        }
    }
}
