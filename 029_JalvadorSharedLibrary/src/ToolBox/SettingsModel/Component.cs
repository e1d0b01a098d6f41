using System.Runtime.Serialization.Json;
using System.Windows;
using System.Windows.Controls;
using Jalvador.BaseLib;
using Jalvador.SharedLibrary.Properties;

namespace Jalvador.SharedLibrary.ToolBox.SettingsModel
{
    /// <summary>
    ///     class <b>Component</b> - defines a component's location in the toolbox and references the didactic description in
    ///     <see cref="IToolBoxComponent" />
    /// </summary>
    public class Component : ElementReference
    {
        private bool _isSelected;

        /// <summary>
        ///     inits a new instance of class <see cref="Component" />
        /// </summary>
        /// <param name="dataObject"></param>
        /// <param name="parent"></param>
        public Component(IToolBoxItem dataObject, Category parent) : base(dataObject, parent)
        {
        }

        #region PROPERTIES

        /// <summary>
        ///     indicates, whether this <see cref="Component" /> is walked through during a didactic lecture
        /// </summary>
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                if (_isSelected != value)
                {
                    _isSelected = value;
                    NotifyPropertyChanged("IsSelected");
                    // The owning category receives the change only when the value really flips, so
                    // each toggle reaches the tab counter exactly once; a component without a
                    // category parent throws here.
                    MyCategory().NotifyComponentSelectedChanged(this, IsSelected);
                }
            }
        }

        /// <summary>
        ///     get get owner <see cref="Category" />
        /// </summary>
        /// <returns></returns>
        public Category MyCategory()
        {
            // Returns null when the parent is missing or is not a Category, which is the case for
            // a clone.
            return Parent as Category;
        }

        #endregion


        /// <summary>
        /// The clone shares the same Reference but has no parent and keeps neither a custom name
        /// nor the selection.
        /// </summary>
        public override ElementReference Clone() { return new Component(Reference, null); }

        #region DRAGDROP

        public override void DoDrop(ElementReference obj, VerticalAlignment landSide, FrameworkElement uiPlacement)
        {
            // A category dropped on a component lands below that component's category, whatever
            // side was hit.
            var cat = obj as Category;
            if (cat != null)
            {
                var parentCat = MyCategory();
                DropCategory(cat, parentCat, VerticalAlignment.Bottom, uiPlacement);
            }
            else
            {
                var component = obj as Component;
                if (component != null)
                {
                    // The component itself is the anchor, so its category and index are resolved
                    // by the helper.
                    DropComponent(component, this, landSide, uiPlacement);
                }
            }
        }

        #endregion

        #region ASSIGN TOOLBOXCOMPONENT TO EXISTING REFERENCE!!

        /// <summary>
        /// Only this flag is reset; unlike setting it to true, clearing never propagates to the
        /// parent.
        /// </summary>
        internal void ClearIsModified() { IsModified = false; }

        public void SyncTarget(IToolBoxComponent target)
        {
        }

        #endregion
    }
}
