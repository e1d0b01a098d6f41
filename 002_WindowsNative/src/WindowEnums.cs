namespace Windows.Native
{
    using System;

    /// <summary>
    /// Flags of SetWindowPos. The SWP_ names and the short names are the same bits.
    /// </summary>
    [Flags]
    public enum SetWindowPosFlags : uint
    {
        SWP_NOSIZE = 0x0001,
        SWP_NOMOVE = 0x0002,
        SWP_NOZORDER = 0x0004,
        SWP_NOACTIVATE = 0x0010,
        SWP_SHOWWINDOW = 0x0040,
        SWP_HIDEWINDOW = 0x0080,
        SWP_NOOWNERZORDER = 0x0200,
        SWP_NOSENDCHANGING = 0x0400,
        SWP_ASYNCWINDOWPOS = 0x4000,

        NoSize = SWP_NOSIZE,
        NoMove = SWP_NOMOVE,
        NoZOrder = SWP_NOZORDER,
        NoActivate = SWP_NOACTIVATE,
        ShowWindow = SWP_SHOWWINDOW,
        HideWindow = SWP_HIDEWINDOW,
        NoOwnerZOrder = SWP_NOOWNERZORDER,
        NoSendChanging = SWP_NOSENDCHANGING,
    }

    /// <summary>
    /// nCmdShow values of ShowWindow.
    /// </summary>
    public enum ShowCommands : int
    {
        SW_RESTORE = 9,
    }

    /// <summary>
    /// Indexes of GetSystemMetrics.
    /// </summary>
    public enum SystemMetric : int
    {
        SM_CXSMICON = 49,
        SM_CYSMICON = 50,
        SM_MENUDROPALIGNMENT = 40,
    }

    /// <summary>
    /// Window message numbers.
    /// </summary>
    public enum WindowMessage : int
    {
        WM_ENTERSIZEMOVE = 0x0231,
        WM_EXITSIZEMOVE = 0x0232,
    }

    /// <summary>
    /// Indexes of GetWindowLong/GetWindowLongPtr.
    /// </summary>
    public enum GWL : int
    {
        WNDPARENT = -8,
        STYLE = -16,
        EXSTYLE = -20,
    }

    /// <summary>
    /// Window style bits as read and written through GWL_STYLE.
    /// </summary>
    [Flags]
    public enum SetWindowLongParam : long
    {
        WS_DISABLED = 0x08000000L,
        WS_VISIBLE = 0x10000000L,
    }
}
