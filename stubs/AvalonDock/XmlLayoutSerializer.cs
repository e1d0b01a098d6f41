// Stands in for AvalonDock's XmlLayoutSerializer (AvalonDock.Layout.Serialization): writes the docking
// manager's layout as XML and reads one back, asking the application for each content it names.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Xml;
using System.Xml.Linq;

namespace AvalonDock.Layout.Serialization
{
    public class XmlLayoutSerializer
    {
        private readonly DockingManager _manager;

        public XmlLayoutSerializer(DockingManager manager)
        {
            _manager = manager ?? throw new ArgumentNullException(nameof(manager));
        }

        public event EventHandler<LayoutSerializationCallbackEventArgs> LayoutSerializationCallback;

        public void Serialize(XmlWriter writer)
        {
            Write(_manager.Layout).WriteTo(writer);
        }

        public void Serialize(Stream stream)
        {
            Write(_manager.Layout).Save(stream);
        }

        /// <summary>
        /// Reads the LayoutRoot element the reader is on and makes it the manager's layout.
        /// </summary>
        public void Deserialize(XmlReader reader)
        {
            reader.MoveToContent();
            Read((XElement)XNode.ReadFrom(reader));
        }

        public void Deserialize(Stream stream)
        {
            Read(XElement.Load(stream));
        }

        #region Writing
        private static readonly GridLengthConverter _gridLength = new GridLengthConverter();

        private static XElement Write(ILayoutElement element)
        {
            var xe = new XElement(element.GetType().Name);
            var content = element as LayoutContent;
            if (content != null)
            {
                xe.Add(new XAttribute("ContentId", content.ContentId ?? string.Empty),
                    new XAttribute("Title", content.Title ?? string.Empty),
                    new XAttribute("CanClose", content.CanClose),
                    new XAttribute("IsHidden", (content as LayoutAnchorable)?.IsHidden ?? false));
                AddFloating(xe, content.FloatingWidth, content.FloatingHeight, content.FloatingLeft, content.FloatingTop);
            }
            var panel = element as LayoutPanel;
            if (panel != null)
            {
                xe.Add(new XAttribute("Orientation", panel.Orientation));
                AddDock(xe, panel.DockWidth, panel.DockHeight);
            }
            var group = element as LayoutAnchorablePaneGroup;
            if (group != null)
            {
                xe.Add(new XAttribute("Orientation", group.Orientation));
                AddDock(xe, group.DockWidth, group.DockHeight);
            }
            var pane = element as LayoutAnchorablePane;
            if (pane != null)
            {
                AddDock(xe, pane.DockWidth, pane.DockHeight);
                AddFloating(xe, pane.FloatingWidth, pane.FloatingHeight, pane.FloatingLeft, pane.FloatingTop);
            }
            var container = element as ILayoutContainer;
            if (container != null)
            {
                foreach (ILayoutElement child in container.Children)
                {
                    xe.Add(Write(child));
                }
            }
            return xe;
        }

        private static void AddDock(XElement xe, GridLength width, GridLength height)
        {
            xe.Add(new XAttribute("DockWidth", _gridLength.ConvertToInvariantString(width)),
                new XAttribute("DockHeight", _gridLength.ConvertToInvariantString(height)));
        }

        private static void AddFloating(XElement xe, double width, double height, double left, double top)
        {
            xe.Add(new XAttribute("FloatingWidth", width), new XAttribute("FloatingHeight", height),
                new XAttribute("FloatingLeft", left), new XAttribute("FloatingTop", top));
        }
        #endregion

        #region Reading
        private void Read(XElement xe)
        {
            if (xe.Name.LocalName != nameof(LayoutRoot))
            {
                throw new InvalidOperationException("A layout starts with LayoutRoot, not " + xe.Name.LocalName + ".");
            }
            var root = new LayoutRoot();
            foreach (XElement child in xe.Elements())
            {
                ILayoutElement element = ReadElement(child);
                if (element is LayoutPanel)
                {
                    root.RootPanel = (LayoutPanel)element;
                }
                else if (element is LayoutFloatingWindow)
                {
                    root.FloatingWindows.Add((LayoutFloatingWindow)element);
                }
            }
            _manager.Layout = root;
        }

        /// <summary>
        /// A content that the application cancels (or gives no content for) is left out.
        /// </summary>
        private ILayoutElement ReadElement(XElement xe)
        {
            switch (xe.Name.LocalName)
            {
                case nameof(LayoutPanel):
                    var panel = new LayoutPanel { Orientation = Orientation(xe) };
                    ReadDock(xe, panel);
                    foreach (ILayoutPanelElement child in xe.Elements().Select(ReadElement).OfType<ILayoutPanelElement>())
                    {
                        panel.Children.Add(child);
                    }
                    return panel;
                case nameof(LayoutAnchorablePaneGroup):
                    var group = new LayoutAnchorablePaneGroup { Orientation = Orientation(xe) };
                    ReadDock(xe, group);
                    foreach (ILayoutAnchorablePane child in xe.Elements().Select(ReadElement).OfType<ILayoutAnchorablePane>())
                    {
                        group.Children.Add(child);
                    }
                    return group;
                case nameof(LayoutAnchorablePane):
                    var pane = new LayoutAnchorablePane();
                    ReadDock(xe, pane);
                    pane.FloatingWidth = Number(xe, "FloatingWidth");
                    pane.FloatingHeight = Number(xe, "FloatingHeight");
                    pane.FloatingLeft = Number(xe, "FloatingLeft");
                    pane.FloatingTop = Number(xe, "FloatingTop");
                    foreach (LayoutAnchorable child in xe.Elements().Select(ReadElement).OfType<LayoutAnchorable>())
                    {
                        pane.Children.Add(child);
                    }
                    return pane;
                case nameof(LayoutAnchorableFloatingWindow):
                    return new LayoutAnchorableFloatingWindow { RootPanel = xe.Elements().Select(ReadElement).OfType<LayoutAnchorablePaneGroup>().FirstOrDefault() };
                case nameof(LayoutAnchorable):
                case nameof(LayoutDocument):
                    LayoutContent content = xe.Name.LocalName == nameof(LayoutAnchorable) ? (LayoutContent)new LayoutAnchorable() : new LayoutDocument();
                    content.ContentId = (string)xe.Attribute("ContentId");
                    content.Title = (string)xe.Attribute("Title");
                    content.CanClose = (bool?)xe.Attribute("CanClose") ?? true;
                    content.FloatingWidth = Number(xe, "FloatingWidth");
                    content.FloatingHeight = Number(xe, "FloatingHeight");
                    content.FloatingLeft = Number(xe, "FloatingLeft");
                    content.FloatingTop = Number(xe, "FloatingTop");
                    if (((bool?)xe.Attribute("IsHidden") ?? false) && content is LayoutAnchorable)
                    {
                        ((LayoutAnchorable)content).Hide();
                    }
                    var args = new LayoutSerializationCallbackEventArgs(content, null);
                    LayoutSerializationCallback?.Invoke(this, args);
                    if (args.Cancel)
                    {
                        return null;
                    }
                    content.Content = args.Content;
                    return content;
                default:
                    return null;
            }
        }

        private static Orientation Orientation(XElement xe)
        {
            System.Windows.Controls.Orientation orientation;
            return Enum.TryParse((string)xe.Attribute("Orientation"), out orientation) ? orientation : System.Windows.Controls.Orientation.Horizontal;
        }

        private static double Number(XElement xe, string name)
        {
            double value;
            return double.TryParse((string)xe.Attribute(name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0.0;
        }

        private static void ReadDock<T>(XElement xe, LayoutPositionableGroup<T> group) where T : class, ILayoutElement
        {
            string width = (string)xe.Attribute("DockWidth");
            string height = (string)xe.Attribute("DockHeight");
            if (width != null)
            {
                group.DockWidth = (GridLength)_gridLength.ConvertFromInvariantString(width);
            }
            if (height != null)
            {
                group.DockHeight = (GridLength)_gridLength.ConvertFromInvariantString(height);
            }
        }
        #endregion
    }
}
