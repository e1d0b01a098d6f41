using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Media.Media3D;
using System.Windows.Threading;
using Jalvador.SharedLibrary.Properties;
using Jalvador.Themes;


namespace Jalvador.SharedLibrary
{
    /// <summary>
    /// Extensions for a UI controls.
    /// </summary>
    public static class UIExtensions
    {
        private static readonly Type MyType = typeof (UIExtensions);

        /// <summary>
        /// Attached Order defaults to uint.MaxValue, so an element that never sets it sorts after
        /// every element that does when callers order by this value.
        /// </summary>
        public static readonly DependencyProperty OrderProperty = DependencyProperty.RegisterAttached(
            "Order",
            typeof (uint),
            MyType,
            new FrameworkPropertyMetadata(uint.MaxValue)
        );

        public static void SetOrder(this UIElement element, uint order)
        {
            element.SetValue(OrderProperty, order);
        }

        public static uint GetOrder(this UIElement element)
        {
            return (uint) element.GetValue(OrderProperty);
        }

        /// <summary>
        /// CustomTag is registered with no metadata, so its default is null and setting it triggers
        /// no callback.
        /// </summary>
        public static readonly DependencyProperty CustomTagProperty = DependencyProperty.RegisterAttached(
            "CustomTag",
            typeof (object),
            MyType
        );

        public static void SetCustomTag(UIElement element, object customTag)
        {
            element.SetValue(CustomTagProperty, customTag);
        }

        public static object GetCustomTag(UIElement element)
        {
            return element.GetValue(CustomTagProperty);
        }

        public static readonly DependencyProperty VisualGroupProperty = DependencyProperty.RegisterAttached(
            "VisualGroup",
            typeof (string),
            MyType,
            new FrameworkPropertyMetadata(null)
        );

        public static void SetVisualGroup(this UIElement element, string group)
        {
            element.SetValue(VisualGroupProperty, group);
        }

        public static string GetVisualGroup(this UIElement element)
        {
            return (string) element.GetValue(VisualGroupProperty);
        }

        /// <summary>
        /// OpacitySelected inherits down the element tree, so setting it once on a container
        /// reaches every descendant that does not set its own value; the default is 1 (fully
        /// opaque).
        /// </summary>
        public static readonly DependencyProperty OpacitySelectedProperty = DependencyProperty.RegisterAttached(
            "OpacitySelected",
            typeof (double),
            MyType,
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.Inherits)
        );

        public static void SetOpacitySelected(UIElement element, double value)
        {
            element.SetValue(OpacitySelectedProperty, value);
        }

        public static double GetOpacitySelected(UIElement element)
        {
            return (double) element.GetValue(OpacitySelectedProperty);
        }

        /// <summary>
        /// Inherits like OpacitySelected: one value on a container applies to all descendants, and
        /// the default of 1 leaves error content fully opaque.
        /// </summary>
        public static readonly DependencyProperty OpacityInErrorProperty = DependencyProperty.RegisterAttached(
            "OpacityInError",
            typeof(double),
            MyType,
            new FrameworkPropertyMetadata(1d, FrameworkPropertyMetadataOptions.Inherits)
        );

        public static void SetOpacityInError(UIElement element, double value)
        {
            element.SetValue(OpacityInErrorProperty, value);
        }

        public static double GetOpacityInError(UIElement element)
        {
            return (double)element.GetValue(OpacityInErrorProperty);
        }

        /// <summary>
        /// Inherits down the tree; the null default means no error brush is supplied until an
        /// ancestor sets one.
        /// </summary>
        public static readonly DependencyProperty BrushInErrorProperty = DependencyProperty.RegisterAttached(
            "BrushInError",
            typeof(SolidColorBrush),
            MyType,
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits)
        );

        public static void SetBrushInError(UIElement element, SolidColorBrush value)
        {
            element.SetValue(BrushInErrorProperty, value);
        }

        public static SolidColorBrush GetBrushInError(UIElement element)
        {
            return (SolidColorBrush)element.GetValue(BrushInErrorProperty);
        }
        /// <summary>
        /// Inherits down the tree like BrushInError; null until an ancestor sets a warning brush.
        /// </summary>
        public static readonly DependencyProperty BrushHasWarningProperty = DependencyProperty.RegisterAttached(
    "BrushHasWarning",
    typeof(SolidColorBrush),
    MyType,
    new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.Inherits)
    );

        public static void SetBrushHasWarning(UIElement element, SolidColorBrush value)
        {
            element.SetValue(BrushHasWarningProperty, value);
        }

        public static SolidColorBrush GetBrushHasWarning(UIElement element)
        {
            return (SolidColorBrush)element.GetValue(BrushHasWarningProperty);
        }

        /// <summary>
        /// Lets a TextBlock take its Inlines from a binding, since TextBlock.Inlines itself cannot
        /// be bound; each new value replaces the previous runs instead of appending to them.
        /// </summary>
        public static readonly DependencyProperty InlinesProperty = DependencyProperty.RegisterAttached(
            "Inlines"
            , typeof(IEnumerable<Inline>)
            , MyType
            , new FrameworkPropertyMetadata(null, OnInlnesChanged)
        );

        /// <summary>
        /// Only TextBlock targets are filled; on any other element the value is stored and nothing
        /// else happens.
        /// </summary>
        private static void OnInlnesChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            TextBlock textBlock = d as TextBlock;
            if(textBlock != null)
            {
                // Clears first so that setting null empties the text, and a new collection never
                // stacks on the old runs.
                textBlock.Inlines.Clear();
                if(e.NewValue != null)
                    textBlock.Inlines.AddRange(e.NewValue as IEnumerable<Inline>);
            }
        }

        public static void SetInlines(UIElement element, IEnumerable<Inline> inlines)
        {
            element.SetValue(InlinesProperty, inlines);
        }

        public static IEnumerable<Inline> GetInlines(UIElement element)
        {
            return (IEnumerable<Inline>)element.GetValue(InlinesProperty);
        }

        /// <summary>
        /// Swaps one merged dictionary on the element: the new value is merged in and the previous
        /// value taken out, so only the latest one stays merged through this property.
        /// </summary>
        public static readonly DependencyProperty DynamicMergedDictionaryProperty = DependencyProperty.RegisterAttached(
            "DynamicMergedDictionary",
            typeof(ResourceDictionary),
            MyType,
            new UIPropertyMetadata(null, delegate(DependencyObject o, DependencyPropertyChangedEventArgs e)
            {
                var inputElement = o as FrameworkElement;
                if(inputElement != null)
                {
                    var d = e.NewValue as ResourceDictionary;
                    var old = e.OldValue as ResourceDictionary;

                    if(d != null)
                    {
                        // The Contains check keeps a dictionary already merged by other means from
                        // being added twice.
                        if(!inputElement.Resources.MergedDictionaries.Contains(d))
                            inputElement.Resources.MergedDictionaries.Add(d);
                    }

                    // The old dictionary is removed after the new one is added, so keys in both
                    // stay resolvable throughout the swap. If old and new are the same instance,
                    // this removes it again.
                    if(old != null)
                    {
                        if(inputElement.Resources.MergedDictionaries.Contains(old))
                            inputElement.Resources.MergedDictionaries.Remove(old);
                    }
                }
            }
            )
        );

        public static void SetDynamicMergedDictionary(FrameworkElement element, ResourceDictionary value)
        {
            element.SetValue(DynamicMergedDictionaryProperty, value);
        }

        public static ResourceDictionary GetDynamicMergedDictionary(FrameworkElement element)
        {
            return (ResourceDictionary)element.GetValue(DynamicMergedDictionaryProperty);
        }

        /// <summary>
        /// Result of the filter passed to FindVisualChild; it decides, node by node, whether to
        /// stop, prune or descend.
        /// </summary>
        public enum TraverseTree
        {
            /// <summary>
            /// Match found, stop further deeper search.
            /// </summary>
            Match,
            /// <summary>
            /// Do not match, nut continue the search with sibling node.
            /// </summary>
            Skip,
            /// <summary>
            /// Continue with recursive search
            /// </summary>
            Continue,
            // Other names callers use for the choices above. SkipBranch is what 045's topology
            // lines answer for every element that is not the node they look for, nodes that lie
            // deeper in the tree: passed over, with the search going on into it (Continue).
            ReturnObject = Match,
            SkipBranch = Continue,
            // The older robot definitions editor (011) answers StopTraverse for the panel it looks
            // for and ContinueChildren for every other element.
            StopTraverse = Match,
            ContinueChildren = Continue
        }

        /// <summary>
        /// Depth-first, pre-order walk. A node returning Match ends the whole search; Skip prunes
        /// that node and its subtree; Continue descends into its children in index order. Any
        /// unknown value is treated as Skip.
        /// </summary>
        private static DependencyObject TraverseVisualChild_Walker(DependencyObject obj, int level, Func<DependencyObject, int, object, TraverseTree> filter, object userData)
        {
            switch (filter(obj, level, userData))
            {
                case TraverseTree.Match:
                    return obj;
                case TraverseTree.Continue:
                    break;
                case TraverseTree.Skip:
                default:
                    return null;
            }

            for (int i = 0, cnt = VisualTreeHelper.GetChildrenCount(obj); i < cnt; i++)
            {
                DependencyObject child = TraverseVisualChild_Walker(VisualTreeHelper.GetChild(obj, i), level + 1, filter, userData);
                if (child != null)
                    return child;
            }

            return null;
        }

        public static bool IsVisual(DependencyObject obj)
        {
            return obj is Visual || obj is Visual3D;
        }

        /// <summary>
        /// The start object is never passed to the filter: its children are tested at level 1,
        /// grandchildren at level 2, and so on. userData goes to every filter call unchanged.
        /// Returns null when nothing matches.
        /// </summary>
        public static DependencyObject FindVisualChild(this DependencyObject obj, Func<DependencyObject, int, object, TraverseTree> filter, object userData = null)
        {
            if (obj == null) throw new ArgumentNullException("obj");

            for (int i = 0, cnt = VisualTreeHelper.GetChildrenCount(obj); i < cnt; i++)
            {
                DependencyObject child = TraverseVisualChild_Walker(VisualTreeHelper.GetChild(obj, i), 1/*start level*/, filter, userData);
                if (child != null)
                    return child;
            }
            return null;
        }

        /// <summary>
        /// As FindVisualChild with a filter that takes no user data.
        /// </summary>
        public static DependencyObject FindVisualChild(this DependencyObject obj, Func<DependencyObject, int, TraverseTree> filter)
        {
            return obj.FindVisualChild((child, level, userData) => filter(child, level));
        }

        /// <summary>
        /// Finds the visual child by name.
        /// </summary>
        /// <typeparam name="T">Type to compare</typeparam>
        /// <param name="obj">The item to find.</param>
        /// <param name="strName">Name of item to find.</param>
        /// <returns></returns>
        public static T FindVisualChildByName<T>(this DependencyObject obj, string strName) where T : DependencyObject
        {
            if(obj == null) throw new ArgumentNullException("obj");
            if(!string.IsNullOrEmpty(strName))
            {
                var templatedParent = NameScope.GetNameScope(obj);
                if(templatedParent != null)
                {
                    object res = templatedParent.FindName(strName);
                    if(res is T)
                        return res as T;
                }
            }
            for(int i = 0, cnt = VisualTreeHelper.GetChildrenCount(obj); i < cnt; i++)
            {
                var child = FindVisualChildByName<T>(VisualTreeHelper.GetChild(obj, i), strName);
                if(child != null)
                    return child;
            }
            return null;
        }

        /// <summary>
        /// Breadth-first at each level: every direct child is tested before any subtree is entered,
        /// so a nearer match beats a deeper one under an earlier sibling. When allowInheritors is
        /// false, only the exact type T counts, not subclasses. With mustBeDirectChild only the direct
        /// children are searched.
        /// </summary>
        public static T FindVisualChildByType<T>(this DependencyObject obj, bool allowInheritors = true, bool includeMe = false, bool mustBeDirectChild = false) where T : DependencyObject
        {
            if(obj == null) throw new ArgumentNullException("obj");

            // With includeMe the start object itself is the first candidate.
            if(includeMe && obj is T self && (allowInheritors || self.GetType() == typeof(T)))
                return self;

            // Direct children first
            for(int i = 0, cnt = VisualTreeHelper.GetChildrenCount(obj); i < cnt; i++)
            {
                if(VisualTreeHelper.GetChild(obj, i) is T)
                {
                    var child = (T) VisualTreeHelper.GetChild(obj, i);
                    if(allowInheritors || child.GetType() == typeof (T))
                        return child;
                }
            }

            if(mustBeDirectChild)
                return null;

            // Now keep searching.
            for(int i = 0, cnt = VisualTreeHelper.GetChildrenCount(obj); i < cnt; i++)
            {
                var child = FindVisualChildByType<T>(VisualTreeHelper.GetChild(obj, i), allowInheritors);
                if(child != null)
                    return child;
            }
            return null;
        }

        /// <summary>
        /// Lazy pre-order list of every visual descendant of type T (subclasses included). A null
        /// start gives an empty list. Children are counted again on each pass, so it reflects the
        /// tree as it is while being enumerated.
        /// </summary>
        public static IEnumerable<T> FindVisualChildrenByType<T>(this DependencyObject obj) where T : DependencyObject
        {
            if(obj == null) yield break;

            // Direct children first
            for(int i = 0; i < VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                var child = VisualTreeHelper.GetChild(obj, i);
                if(child != null && child is T)
                    yield return (T) child;

                foreach(var childOfChiled in FindVisualChildrenByType<T>(child))
                {
                    yield return childOfChiled;
                }
            }
        }

        /// <summary>
        /// Lazy pre-order list of logical descendants of type T. Logical children that are not
        /// DependencyObjects, such as plain strings, are skipped along with anything beneath them.
        /// </summary>
        public static IEnumerable<T> FindLogicalChildrenByType<T>(this DependencyObject depObj) where T : DependencyObject
        {
            if(depObj == null) yield break;
            foreach(object rawChild in LogicalTreeHelper.GetChildren(depObj))
            {
                if(rawChild is DependencyObject)
                {
                    DependencyObject child = (DependencyObject) rawChild;
                    if(child is T)
                    {
                        yield return (T) child;
                    }

                    foreach(T childOfChild in FindLogicalChildrenByType<T>(child))
                    {
                        yield return childOfChild;
                    }
                }
            }
        }

        /// <summary>
        /// Same order as FindVisualChildByType: direct logical children first, then a recursive
        /// search.
        /// </summary>
        public static T FindLogicalChildByType<T>(this DependencyObject obj, bool allowInheritors) where T : DependencyObject
        {
            if(obj == null) throw new ArgumentNullException("obj");


            foreach(T child in LogicalTreeHelper.GetChildren(obj).OfType<T>())
            {
                if(allowInheritors || child.GetType() == typeof (T))
                    return child;
            }

            // Only logical children that are DependencyObjects are searched; others, such as a
            // string content, are skipped.
            foreach(DependencyObject child in LogicalTreeHelper.GetChildren(obj).OfType<DependencyObject>())
            {
                T childOfChild = FindLogicalChildByType<T>(child, allowInheritors);
                if(childOfChild != null)
                    return childOfChild;
            }

            return null;
        }

        /// <summary>
        /// The start element itself is never returned; at most 'deep' levels are climbed. For
        /// example, deep = 1 checks only the immediate visual parent. The climb stops at the first
        /// element that is not a Visual or Visual3D, such as a content element in a document.
        /// </summary>
        public static T FindVisualParent<T>(this DependencyObject element, int deep = int.MaxValue) where T : DependencyObject
        {
            var child = element;
            for(var i = deep; child != null && i > 0; i--)
            {
                var v = IsVisual(child);
                child = (v ? VisualTreeHelper.GetParent(child) : null);

                var parent = child as T;
                if(parent != null)
                    return parent;
            }

            return null;
        }

        /// <summary>
        /// Finds the outmost visual parent of the specified type
        /// </summary>
        /// <typeparam name="T">The type to search</typeparam>
        /// <param name="element">The element to begin the search from</param>
        /// <returns>The outmost parent of the specified type from the visual tree</returns>
        public static T GetOutmostVisualParent<T>(this DependencyObject element) where T : DependencyObject
        {
            var child = element;
            T parent = null;

            while(child != null)
            {
                var v = IsVisual(child);
                var maybeParent = (v ? VisualTreeHelper.GetParent(child) : null);

                var p = child as T;
                if(p != null)
                    parent = p;

                // If we dont have a parent that means we are in the root node of the tree
                // thus return the last result and break out
                if(maybeParent == null)
                    break;

                child = maybeParent;
            }

            return parent;
        }

        /// <summary>
        /// Finds the outmost visual parent of an element
        /// </summary>
        /// <param name="element">The element to find the parent of</param>
        /// <returns>The outmost visual parent of the element</returns>
        public static DependencyObject GetOutmostVisualParent(this DependencyObject element)
        {
            DependencyObject child = element;

            while(child != null)
            {
                bool v = IsVisual(child);
                var maybeParent = (v ? VisualTreeHelper.GetParent(child) : null);

                // If we dont have a parent that means we are in the root node of the tree
                // thus return the last result and break out
                if(maybeParent == null)
                    break;

                child = maybeParent;
            }

            return child;
        }

        /// <summary>
        /// Only ancestors are tested, never the element itself. Returns null once the logical
        /// parent chain ends.
        /// </summary>
        public static T FindLogicalParent<T>(this DependencyObject element) where T : DependencyObject
        {
            var parent = element;
            while(parent != null)
            {
                parent = LogicalTreeHelper.GetParent(parent);
                var correctlyTyped = parent as T;
                if(correctlyTyped != null)
                {
                    return correctlyTyped;
                }
            }

            return null;
        }

        /// <summary>
        /// Finds the outmost logical parent of an element
        /// </summary>
        /// <param name="element">The element to find the parent of</param>
        /// <returns>The outmost logical parent of the element</returns>
        public static DependencyObject GetOutmostLogicalParent(this DependencyObject element)
        {
            DependencyObject child = element;

            while(child != null)
            {
                var maybeParent = LogicalTreeHelper.GetParent(child);

                // If we dont have a parent that means we are in the root node of the tree
                // thus return the last result and break out
                if(maybeParent == null)
                    break;

                child = maybeParent;
            }

            return child;
        }

        /// <summary>
        /// Walks the visual tree to find control of the passed in type
        /// </summary>
        /// <typeparam name="T">Type to look for</typeparam>
        /// <param name="child">Item to search from</param>
        /// <returns>null or item found</returns>
        public static T TryFindParent<T>(this DependencyObject child) where T : DependencyObject
        {
            return TryFindParent<T>(child, null);
        }

        /// <summary>
        /// Walks the visual tree to find control of the passed in type
        /// </summary>
        /// <typeparam name="T">Type to look for</typeparam>
        /// <param name="child">Item to search from</param>
        /// <param name="foundOrNot">could be null if not necessary to check</param>
        /// <returns>null or item found</returns>
        public static T TryFindParent<T>(this DependencyObject child, Func<T, bool> foundOrNot) where T : DependencyObject
        {
            if (child == null)
                return null;

            //get parent item
            DependencyObject parentObject = GetParentObject(child);

            //we've reached the end of the tree
            if(parentObject == null) return null;

            //check if the parent matches the type we're looking for
            var parent = parentObject as T;
            if(parent != null && (foundOrNot == null || foundOrNot(parent)))
                return parent;

            //use recursion to proceed with next level
            return TryFindParent(parentObject, foundOrNot);
        }

        /// <summary>
        /// Order matters. A ContentElement has no visual parent, so only its content or logical
        /// parent is tried. A FrameworkElement prefers its logical Parent. Other elements, or
        /// elements with no logical parent, fall back to the visual parent. Returns null at the
        /// root.
        /// </summary>
        public static DependencyObject GetParentObject(DependencyObject child)
        {
            if (child == null) return null;
            var contentElement = child as ContentElement;
            if (contentElement != null)
            {
                var parent = ContentOperations.GetParent(contentElement);
                if (parent != null)
                    return parent;

                var fce = contentElement as FrameworkContentElement;
                return fce != null ? fce.Parent : null;
            }

            var frameworkElement = child as FrameworkElement;
            if (frameworkElement != null)
            {
                DependencyObject parent = frameworkElement.Parent;
                if (parent != null)
                    return parent;
            }

            return IsVisual(child) ? VisualTreeHelper.GetParent(child) : null;
        }

        /// <summary>
        /// Walks the visual tree to find control of the passed in type
        /// </summary>
        /// <typeparam name="T">DataContext type to search</typeparam>
        /// <param name="child">Item to search from</param>
        /// <returns>null or item found</returns>
        public static FrameworkElement TryFindParentWithDataContext<T>(this DependencyObject child)
        {
            if(child == null)
            {
                return null;
            }

            //get parent item
            DependencyObject parentObject = GetParentObject(child);

            //we've reached the end of the tree
            if(parentObject == null)
                return null;

            //check if the parent matches the type we're looking for 
            var parent = parentObject as FrameworkElement;
            if(parent != null && parent.DataContext is T)
                return parent;

            //use recursion to proceed with next level
            return TryFindParentWithDataContext<T>(parentObject);
        }

        /// <summary>
        /// The element counts as its own descendant, so x.IsLogicalDescendantOf(x) is true.
        /// </summary>
        public static bool IsLogicalDescendantOf(this DependencyObject element, DependencyObject parent)
        {
            while (element != null)
            {
                if (element == parent)
                    return true;
                element = LogicalTreeHelper.GetParent(element);
            }
            return false;
        }

        /// <summary>
        /// Also true for the element itself. The climb ends at the first non-Visual node, so
        /// content elements inside a document are never matched through their host.
        /// </summary>
        public static bool IsVisualDescendantOf(this DependencyObject element, DependencyObject parent)
        {
            while (element != null)
            {
                if (element == parent)
                    return true;
                element = IsVisual(element) ? VisualTreeHelper.GetParent(element) : null;
            }

            return false;
        }

        public static void ExecuteInUIContext(this DispatcherObject obj, Action action)
        {
            ExecuteInUIContext(obj.Dispatcher, action);
        }

        /// <summary>
        /// Runs the action at once when already on the dispatcher thread. Otherwise it blocks until
        /// the action has run there. An exception thrown inside is caught on the UI thread and
        /// thrown again on the calling thread, so callers see the same exception as in the direct
        /// call.
        /// </summary>
        public static void ExecuteInUIContext(this Dispatcher dispatcher, Action action)
        {
            if (dispatcher.CheckAccess())
            {
                action();
                return;
            }
            // Capturing in the delegate, rather than letting Invoke throw, makes the caller get
            // the exception through PreserveStack instead of one wrapped by the dispatcher.
            Exception capturedEx = null;
            // UI accessing should be Synchronous
            dispatcher.Invoke(delegate
                {
                    try
                    {
                        action();
                    }
                    catch(Exception ex)
                    {
                        capturedEx = ex;
                    }
                }
            );

            if(capturedEx != null)
                throw capturedEx.PreserveStack();
        }

        public static TRes ExecuteWithResultInUIContext<TRes>(this DispatcherObject obj, Func<TRes> operation)
        {
            return ExecuteWithResultInUIContext(obj.Dispatcher, operation);
        }

        /// <summary>
        /// The same threading and exception rules as ExecuteInUIContext. default(TRes) is returned
        /// only if the operation fails, and in that case the exception is thrown instead, so
        /// callers never see it.
        /// </summary>
        public static TRes ExecuteWithResultInUIContext<TRes>(this Dispatcher dispatcher, Func<TRes> operation)
        {
            if (dispatcher.CheckAccess())
            {
                return operation();
            }

            TRes result = default(TRes);
            Exception capturedEx = null;
            // UI accessing should be Synchronous
            dispatcher.Invoke(delegate
            {
                try
                {
                    result = operation();
                }
                catch (Exception ex)
                {
                    capturedEx = ex;
                }
            }
            );

            if (capturedEx != null)
                throw capturedEx.PreserveStack();

            return result;

        }

        public static void FocusOnRightButtonDown<T>(object sender, RoutedEventArgs e) where T : FrameworkElement
        {
            // The event source may be a part deep inside the template, so the nearest ancestor of
            // type T is focused. The source itself is never focused, even when it is a T.
            T element = (e.OriginalSource as DependencyObject).FindVisualParent<T>(int.MaxValue);
            if(element != null)
                element.Focus();
        }

        /// <summary>
        /// Bounds of 'of' in the coordinates of 'from'. Both must share a visual ancestor, or
        /// TransformToVisual throws.
        /// </summary>
        public static Rect GetBounds(FrameworkElement of, FrameworkElement from)
        {
            Rect bounds = of.TransformToVisual(from).TransformBounds(new Rect(0.0, 0.0, of.ActualWidth,
                                                                                 of.ActualHeight));
            return bounds;
        }

        public static FrameworkElement GetTreeViewItemHeaderFromContextMenu(this object sender)
        {
            var cm = sender as ContextMenu;
            if(cm != null)
            {
                var tvi = cm.PlacementTarget as TreeViewItem;

                if(tvi != null)
                {
                    return tvi.GetTreeViewItemPartHeader();
                }
            }
            return null;
        }
        /// <summary>
        /// Returns header of TreeViewItem
        /// </summary>
        /// <param name="tvi"></param>
        /// <returns></returns>
        public static FrameworkElement GetTreeViewItemPartHeader(this TreeViewItem tvi)
        {
            if(tvi != null)
            {
                // PART_Header is the ContentPresenter name used by the TreeViewItem template. With
                // a different template the lookup returns null.
                return tvi.FindVisualChildByName<ContentPresenter>("PART_Header");
            }
            return null;
        }

        /// <summary>
        /// Per-thread guard. Setting IsChecked on sibling checkboxes raises their Click/Checked
        /// handlers, which would call back into this method.
        /// </summary>
        [ThreadStatic]
        private static bool _isMultiSelectionCheckUncheckInProgress;
        /// <summary>
        /// Checks or unchecks all of the items fromselect range wheen user checks one or all of the items in multi-selection list
        /// </summary>
        /// <param name="me"></param>
        /// <param name="sender">Checkbox clicked is the sender</param>
        /// <param name="e"></param>
        public static void MultiSelection_CheckUncheck(this UIElement me, object sender, RoutedEventArgs e)
        {
            // block recursion
            if(_isMultiSelectionCheckUncheckInProgress)
                return;
            try
            {
                _isMultiSelectionCheckUncheckInProgress = true;
                var senderCheckBox = sender as CheckBox;
                if(senderCheckBox == null)
                    return;

                MultiSelector ms = senderCheckBox.FindVisualParent<MultiSelector>();
                if(ms == null)
                    return;

                // Get the currently selected items
                IList items = ms.SelectedItems;

                // only do something
                // 1) if we have more then one selected elements
                // 2) if item is re-selected
                if(!items.Contains(senderCheckBox.DataContext))
                    return;

                var igen = ms.ItemContainerGenerator;
                if(igen == null)
                    return;

                // Rows that are virtualised or scrolled out have no container and are skipped, so
                // their checkboxes are not changed by this pass.
                foreach(var item in items.Cast<object>()
                                         .Select(it => igen.ContainerFromItem(it)))
                {
                    if(item == null)
                        continue;
                    var cb = item.FindVisualChildByType<CheckBox>(true);
                    if(cb != null)
                        cb.IsChecked = senderCheckBox.IsChecked;
                }
                // Marked handled only after the copy, so the early returns let the event carry on
                // routing.
                e.Handled = true;
            }
            finally
            {
                _isMultiSelectionCheckUncheckInProgress = false;
            }
        }
        /// <summary>
        /// Per-thread guard. pd.SetValue can raise change notifications that lead back to this
        /// handler through bound editors.
        /// </summary>
        [ThreadStatic]
        private static bool _isMultiSelectionApplyValueInProgress;
        /// <summary>
        /// Applies the value of the property of the edited item to all of the selected items in multi-selection list
        /// </summary>
        /// <param name="pd">Property to apply</param>
        /// <param name="sender">Element edited is the sender</param>
        /// <param name="e"></param>
        public static void MultiSelection_ApplyValue(PropertyDescriptor pd, object sender, RoutedEventArgs e)
        {
            // block recursion
            if(_isMultiSelectionApplyValueInProgress)
                return;
            try
            {
                // Checked inside the try, so the finally still resets the guard; the guard has not
                // been set yet at this point anyway.
                if (pd == null)
                    throw new ArgumentNullException(nameof(pd));

                _isMultiSelectionApplyValueInProgress = true;
                var senderElement = sender as FrameworkElement;
                if(senderElement == null)
                    return;

                MultiSelector ms = senderElement.FindVisualParent<MultiSelector>();
                if(ms == null)
                    return;

                // Get the currently selected items
                IList items = ms.SelectedItems;

                // only do something
                // 1) if we have more then one selected elements
                if(items.Count == 0)
                    return;

                // 2) if item is re-selected
                var ctx = senderElement.DataContext;
                if(ctx == null)
                    return;
                if(!items.Contains(ctx))
                    return;

                // 3) data element has type compatible with PropertyDescriptor
                if(pd.ComponentType != ctx.GetType() && !ctx.GetType().IsSubclassOf(pd.ComponentType))
                    return;

                var value = pd.GetValue(ctx);

                foreach(var varItem in items)
                {
                    pd.SetValue(varItem, value);
                }
                e.Handled = true;
            }
            finally
            {
                _isMultiSelectionApplyValueInProgress = false;
            }
        }
        /// <summary>
        /// Tests the current mouse position against the element's own rectangle. Hit testing,
        /// overlapping elements and clipping are not considered.
        /// </summary>
        public static bool IsMousePointerOver(this FrameworkElement fe)
        {
            var p = Mouse.GetPosition(fe);
            var r = new Rect(0.0, 0.0, fe.ActualWidth, fe.ActualHeight);
            return r.Contains(p);
        }

        /// <summary>
        /// В результате w3 привычные клавиши Enter/Arrow Up,Arrow Down служат 
        /// для навигации по Grid-ам и ChildWindow-ам без навязчивой обработки 
        /// в каждом контрле типа Грид
        /// </summary>
        /// <param name="This"></param>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void PreviewKeyDownToTraversalRequest(this FrameworkElement This, object sender, KeyEventArgs e)
        {
            var focusedElement = System.Windows.Input.Keyboard.FocusedElement as UIElement;
            if(focusedElement == null)
                return;

            // Если нажат Ctrl+[Enter/Arrow Left/Arrow Right] - значит скачем по таблице
            bool isModifierKeyPressed = ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) ==
                                         ModifierKeys.Control);
            switch(e.Key)
            {
                case Key.Enter:
                    focusedElement.MoveFocus(new TraversalRequest(!isModifierKeyPressed
                                                                      ? FocusNavigationDirection.Down
                                                                      : FocusNavigationDirection.Up));
                    break;
                case Key.Up:
                    focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Up));
                    break;
                case Key.Down:
                    focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Down));
                    break;
                case Key.Left:
                    if(isModifierKeyPressed)
                        focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Left));
                    break;
                case Key.Right:
                    if(isModifierKeyPressed)
                        focusedElement.MoveFocus(new TraversalRequest(FocusNavigationDirection.Right));
                    break;
            }
        }

        /// <summary>
        /// Sets visibility flag for an object that implements IVisible interface
        /// calculating whether it is visible or not.
        /// Kind of performance killer as it re-calculates visibility every time the
        /// parent container visibility changes regardless of the IVisible visibility property
        /// set.
        /// The visibility calculated by searching for the element container and checking if
        /// it intersects with container visual bounds
        /// </summary>
        /// <param name="container">Item's container.</param>
        /// <param name="entries">Entries to test</param>
        public static void UpdateValuesVisibility(this ItemsControl container, IEnumerable<IVisible> entries)
        {
            container.UpdateValuesVisibility(entries, (e, v) => e.IsVisible = v);
        }

        /// <summary>
        /// Sets visibility flag for an object that implements IVisible interface
        /// calculating whether it is visible or not.
        /// The visibility calculated by searching for the element container and checking if
        /// it intersects with container visual bounds
        /// </summary>
        /// <param name="container">Item's container.</param>
        /// <param name="entries">Entries to test</param>
        public static void UpdateValuesVisibility<T>(this ItemsControl container, IEnumerable<T> entries, Action<T, bool> action)
        {
            if(container == null)
                throw new ArgumentNullException("container");
            if(entries == null)
                throw new ArgumentNullException("entries");
            if(action == null)
                throw new ArgumentNullException("action");

            container.ExecuteInUIContext(
                delegate
                {
                    var generator = container.ItemContainerGenerator;
                    foreach(var entry in entries)
                    {
                        var view = generator.ContainerFromItem(entry) as FrameworkElement;
                        action(entry, container.IsContentVisible(view));
                    }
                }
                );
        }

        public static bool IsModal(this Window window)
        {
            // Reads WPF's private _showingAsDialog field by reflection. The result is true only
            // while the window was opened with ShowDialog.
            return (bool) (typeof (Window).GetField("_showingAsDialog", BindingFlags.Instance | BindingFlags.NonPublic)
                                          .GetValue(window));
        }

        /// <summary>
        /// A partial overlap counts as visible, and touching edges count too, since
        /// Rect.IntersectsWith includes the boundary. Either element being hidden, or null, gives
        /// false.
        /// </summary>
        public static bool IsContentVisible(this FrameworkElement container, FrameworkElement content)
        {
            if(content == null || container == null || !content.IsVisible || !container.IsVisible)
            {
                return false;
            }
            var rect = content.TransformToVisual(container)
                              .TransformBounds(new Rect(0.0, 0.0, content.ActualWidth, content.ActualHeight));
            var rect2 = new Rect(0.0, 0.0, container.ActualWidth, container.ActualHeight);
            return rect.IntersectsWith(rect2);
        }

        /// <summary>
        /// Sets window location to the closest screen
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        public static void OnOneTimeWndLoadedRepositionOnScreen(object sender, RoutedEventArgs e)
        {
            var wnd = sender as Window;
            if(wnd != null)
            {
                wnd.Loaded -= OnOneTimeWndLoadedRepositionOnScreen;
                if(!WindowLocationCorrector.IsAccessibleFromAnyDisplay(wnd))
                    WindowLocationCorrector.CenterOnClosestDisplay(wnd);
            }
        }

        /// <summary>
        /// Returns default(T) when the element has no DataContext of type T, or is neither a
        /// FrameworkElement nor a FrameworkContentElement. For a value type T that is
        /// indistinguishable from a real zero value.
        /// </summary>
        public static T GetDataContext<T>(this object element)
        {
            var fe = element as FrameworkElement;
            if(fe != null)
            {
                if(!(fe.DataContext is T))
                    return default(T);
                return (T) fe.DataContext;

            }

            var fce = element as FrameworkContentElement;
            if(fce != null)
            {
                if(!(fce.DataContext is T))
                    return default(T);
                return (T) fce.DataContext;
            }
            return default(T);
        }

        public static void ThrowOnNull(this object argument, string argumentName)
        {
            if(argument == null)
                throw new ArgumentNullException(null,
                                                string.Format(
                                                    Localizable.Str_0_CannotBeNull
                                                    , argumentName));
        }

        /// <summary>
        /// Whitespace-only strings are also rejected, despite the name.
        /// </summary>
        public static void ThrowOnNullOrEmpty(this string argument, string argumentName)
        {
            if(string.IsNullOrWhiteSpace(argument))
                throw new ArgumentNullException(null,
                                                string.Format(Localizable.Str_0_CannotBeNullOrEmptyString
                                                              ,
                                                              argumentName));
        }

        /// <summary>
        /// Concatenates the two key parts. If one part is null, the other is used alone. When both
        /// are null, the null key goes to ResourceManager.GetString, which throws
        /// ArgumentNullException.
        /// </summary>
        public static string GetString(this ResourceManager m, string keyPart1, string keyPart2, CultureInfo culture)
        {
            string str;
            if(keyPart1 != null && keyPart2 != null)
            {
                str = keyPart1 + keyPart2;
            }
            else
            {
                str = keyPart1 != null ? keyPart1 : keyPart2;
            }

            return m.GetString(str, culture);
        }

        /// <summary>
        /// The string name of the underlying member to which the source is bound. (Attached property.)
        /// </summary>
        public static readonly DependencyProperty MemberNameProperty =
            DependencyProperty.RegisterAttached(
                "MemberName", typeof (string), MyType,
                new PropertyMetadata(default(string)));

        public static void SetMemberName(DependencyObject element, string value)
        {
            element.SetValue(MemberNameProperty, value);
        }

        public static string GetMemberName(DependencyObject element)
        {
            return (string) element.GetValue(MemberNameProperty);
        }

        /// <summary>
        /// The default is null; until a value is set, the getter returns the element's own
        /// InputBindings, so items added to it reach the element directly. The callback only
        /// appends, so setting the property again adds more bindings and never removes the earlier
        /// ones.
        /// </summary>
        public static readonly DependencyProperty InputBindingsProperty =
            DependencyProperty.RegisterAttached("InputBindings",
                typeof (InputBindingCollection),
                MyType,
                new FrameworkPropertyMetadata(
                    null,
                    (sender, e) =>
                    {
                        var el = sender as UIElement;
                        if(el == null || e.NewValue == null)
                            return;
                        el.InputBindings.AddRange((InputBindingCollection) e.NewValue);
                    }));

        public static void SetInputBindings(UIElement element, InputBindingCollection inputBindings)
        {
            element.SetValue(InputBindingsProperty, inputBindings);
        }

        public static InputBindingCollection GetInputBindings(UIElement element)
        {
            return (InputBindingCollection) element.GetValue(InputBindingsProperty) ?? element.InputBindings;
        }

        /// <summary>
        /// Works like InputBindings: the getter falls back to the element's own CommandBindings,
        /// and each set appends to the element's CommandBindings without removing earlier ones.
        /// </summary>
        public static readonly DependencyProperty CommandBindingsProperty =
            DependencyProperty.RegisterAttached("CommandBindings",
                typeof (CommandBindingCollection),
                MyType,
                new FrameworkPropertyMetadata(
                    null,
                    (sender, e) =>
                    {
                        var el = sender as UIElement;
                        if(el == null || e.NewValue == null)
                            return;
                        el.CommandBindings.AddRange((CommandBindingCollection) e.NewValue);
                    }));

        public static void SetCommandBindings(UIElement element, CommandBindingCollection commandBindings)
        {
            element.SetValue(CommandBindingsProperty, commandBindings);
        }

        public static CommandBindingCollection GetCommandBindings(UIElement element)
        {
            return (CommandBindingCollection) element.GetValue(CommandBindingsProperty) ?? element.CommandBindings;
        }

        /// <summary>
        /// Ignores null and non-focusable targets. For an editable ComboBox, keyboard focus goes to
        /// its PART_EditableTextBox so typing reaches the text box. If the template cannot be
        /// searched, for example before it is applied, the error is logged and the ComboBox itself
        /// gets focus.
        /// </summary>
        public static void SetFocus(this IInputElement inputElement)
        {
            if(inputElement == null || !inputElement.Focusable)
                return;
            var cbo = inputElement as ComboBox;
            if(cbo != null)
            {
                try
                {
                    var editableTextBox = cbo.Template.FindName("PART_EditableTextBox", cbo) as TextBox;
                    if(editableTextBox != null)
                        Keyboard.Focus(editableTextBox);
                    else
                        cbo.Focus();
                }
                catch(Exception ex)
                {
                    Logger.LogMessage(LogMessageType.Error, ex.Message, ex, LogMessageSystemInfo.None);
                    Keyboard.Focus(inputElement);
                }
            }
            else
                Keyboard.Focus(inputElement);
        }
    }
}
