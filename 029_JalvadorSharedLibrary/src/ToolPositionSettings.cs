/*
 * Holds the stored placement of one tool window and converts it to and from a PositionSettings XML
 * element, with one attribute per field. Tool keeps one instance per tool and saves it under a
 * pos_ name in the user registry. ResetAllXMLData clears all such entries.
 */
using System;
using System.Xml.Linq;
using System.Windows;
using Windows.Native;

namespace Jalvador.SharedLibrary
{
    public class ToolPositionSettings
    {
        /// <summary>
        /// Prefix of every registry entry holding position settings; Tool names each entry as
        /// prefix plus tool name.
        /// </summary>
        internal const string _keyPosNamePrefix = @"pos_";
        private const string _keyPositionSettings = @"PositionSettings";
        private const string _keyIsDocked = @"IsDocked";
        private const string _keyAnchor = @"AnchorStyle";
        private const string _keySizeToContent = @"SizeToContent";
        private const string _keyResizeMode = @"ResizeMode";
        private const string _keyLeft = @"Left";
        private const string _keyTop = @"Top";
        private const string _keyWidth = @"Width";
        private const string _keyHeight = @"Height";
        private const string _keyDockWidth = @"DockWidth";
        private const string _keyDockHeight = @"DockHeight";

        public bool isDocked;
        public DockHint dockHint;
        public SizeToContent sizeToContent;
        public ResizeMode resizeMode;
        /// <summary>
        /// fleft and ftop default to NaN, both in the chained constructors and when missing from
        /// XML.
        /// </summary>
        public double fleft, ftop, fwidth, fheight;
        /// <summary>
        /// dwidth and dheight default to 300 in the constructors but to 0.2 when missing from XML.
        /// </summary>
        public double dwidth, dheight;

        /// <summary>
        /// Not docked, with DockHint.Right, the given SizeToContent and the shared defaults below.
        /// </summary>
        public ToolPositionSettings(SizeToContent sizeToContent)
            : this(false, DockHint.Right, sizeToContent)
        { }

        /// <summary>
        /// Docked at the given hint, with SizeToContent.Manual.
        /// </summary>
        public ToolPositionSettings(DockHint dockHint)
            : this(true, dockHint, SizeToContent.Manual)
        { }

        /// <summary>
        /// Supplies CanResize, NaN for fleft and ftop, and 300 for the four sizes.
        /// </summary>
        public ToolPositionSettings(bool isDocked,
                                    DockHint dockHint,
                                    SizeToContent sizeToContent)
            : this(isDocked,
                    dockHint,
                    sizeToContent,
                    ResizeMode.CanResize,
                    double.NaN, double.NaN, 300, 300,
                    300, 300)
        { }

        public ToolPositionSettings(bool isDocked,
                                    DockHint dockHint,
                                    SizeToContent sizeToContent,
                                    ResizeMode resizeMode,
                                    double fleft, double ftop,
                                    double fwidth, double fheight,
                                    double dwidth, double dheight)
        {
            this.isDocked = isDocked;
            this.dockHint = dockHint;
            this.sizeToContent = sizeToContent;
            this.resizeMode = resizeMode;
            this.fleft = fleft;
            this.ftop = ftop;
            this.fwidth = fwidth;
            this.fheight = fheight;
            this.dwidth = dwidth;
            this.dheight = dheight;
        }

        /// <summary>
        /// Every field is a bool, enum or double, so the memberwise copy shares no state with the
        /// original.
        /// </summary>
        public ToolPositionSettings ShallowCopy() => (ToolPositionSettings)this.MemberwiseClone();

        public XElement ToXML()
        {
            // Enums and bools are written as their text, and NaN values are written as well.
            XElement xeContent = new XElement(_keyPositionSettings,
                            new XAttribute(_keyIsDocked, this.isDocked),
                            new XAttribute(_keyAnchor, this.dockHint),
                            new XAttribute(_keySizeToContent, this.sizeToContent),
                            new XAttribute(_keyResizeMode, this.resizeMode),
                            new XAttribute(_keyLeft, this.fleft),
                            new XAttribute(_keyTop, this.ftop),
                            new XAttribute(_keyWidth, this.fwidth),
                            new XAttribute(_keyHeight, this.fheight),
                            new XAttribute(_keyDockWidth, this.dwidth),
                            new XAttribute(_keyDockHeight, this.dheight)
                            );
            return xeContent;
        }
        /// <summary>
        /// Expects a wrapper element whose PositionSettings child holds the attributes. A null
        /// wrapper or missing child leaves every field unchanged.
        /// </summary>
        public void FromXML(XElement xeContent)
        {
            if (xeContent == null)
                return;
            XElement xe = xeContent.Element(_keyPositionSettings);
            if (xe == null)
                return;
            // Each missing attribute falls back to its own default; for example, an absent Width
            // gives 100. sizeToContent and resizeMode are not read and keep their current values.
            this.isDocked = xe.GetAttributeValueOrDefault(_keyIsDocked, false);
            this.dockHint = xe.GetAttributeValueOrDefault(_keyAnchor, DockHint.Right);
            this.fleft = xe.GetAttributeValueOrDefault(_keyLeft, double.NaN);
            this.ftop = xe.GetAttributeValueOrDefault(_keyTop, double.NaN);
            this.fwidth = xe.GetAttributeValueOrDefault(_keyWidth, 100d);
            this.fheight = xe.GetAttributeValueOrDefault(_keyHeight, 100d);
            this.dwidth = xe.GetAttributeValueOrDefault(_keyDockWidth, .2);
            this.dheight = xe.GetAttributeValueOrDefault(_keyDockHeight, .2);
        }

        public static void ResetAllXMLData(XmlRegistry registry)
        {
            // Removes every entry whose name starts with pos_, such as pos_Scope, and leaves the
            // rest of the registry.
            foreach (string cname in registry.GetContentNames())
                if (cname.StartsWith(_keyPosNamePrefix))
                    registry.RemoveXmlContent(cname);
        }
    }
}
