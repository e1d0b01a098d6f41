namespace Jalvador.Themes
{
    /// <summary>
    /// Where TWindow.CenterWindowOnFrameworkElement places a window: centred on the element, on
    /// its window (the parent/owner), on the main window or the screen, beside or below the
    /// element, or at the mouse. Names that mean the same place share a value.
    /// </summary>
    public enum WindowLocation
    {
        /// <summary>
        /// Centred on the element.
        /// </summary>
        Center,
        Centre = Center,
        Centered = Center,
        Middle = Center,
        MiddleCenter = Center,
        CenterElement = Center,
        CenterOnElement = Center,
        CenterWithinEditor = Center,
        CenterVisible = Center,

        /// <summary>
        /// Centred on the window that holds the element.
        /// </summary>
        CenterOwner,
        CenterParent = CenterOwner,
        CenterCenterParent = CenterOwner,
        CenterOfParent = CenterOwner,
        CenteredOnParent = CenterOwner,
        ParentCenter = CenterOwner,
        ParentWindow = CenterOwner,
        Owner = CenterOwner,
        CenterWindowChild = CenterOwner,
        CenterWithSelfAndOwner = CenterOwner,
        MiddleCenterWithOwner = CenterOwner,
        ParentRelativeToNearest = CenterOwner,

        /// <summary>
        /// Centred on the element's window, and kept inside that window where it fits.
        /// </summary>
        ParentWindowBoundaries,

        /// <summary>
        /// Centred on the application's main window.
        /// </summary>
        CenterApp,
        MainWindow = CenterApp,

        /// <summary>
        /// Centred on the window the user activated last.
        /// </summary>
        LastWindowActivated,

        CenterScreen,

        /// <summary>
        /// Below the element, left edges aligned.
        /// </summary>
        BelowElement,
        BelowChildElement = BelowElement,
        RelativeToTarget = BelowElement,
        BottomLeft = BelowElement,
        LeftBottom = BelowElement,

        /// <summary>
        /// Below the element, right edges aligned.
        /// </summary>
        BottomRight,

        /// <summary>
        /// Below the element's window.
        /// </summary>
        BelowWindow,

        /// <summary>
        /// Right of the element, top edges aligned.
        /// </summary>
        Right,

        /// <summary>
        /// Left of the element, centred vertically.
        /// </summary>
        LeftCenter,

        /// <summary>
        /// In the top right corner of the element's window.
        /// </summary>
        ParentTopRight,

        /// <summary>
        /// With its top left corner at the mouse.
        /// </summary>
        Cursor,
        FromMouse = Cursor,
        MouseOver = Cursor,

        /// <summary>
        /// Left where the window's own startup location puts it.
        /// </summary>
        DontCare,
    }
}
