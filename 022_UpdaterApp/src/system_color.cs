namespace UpdaterApp
{
	/// <summary>
	/// Indexes of the Windows CE system colours, in the order of the "SysColor" registry value
	/// (System\GWE), which holds 4 bytes (R, G, B, 0) per colour.
	/// </summary>
	enum system_color : int
	{
		SCROLLBAR = 0,
		BACKGROUND,
		ACTIVECAPTION,
		INACTIVECAPTION,
		MENU,
		WINDOW,
		WINDOWFRAME,
		MENUTEXT,
		WINDOWTEXT,
		CAPTIONTEXT,
		ACTIVEBORDER,
		INACTIVEBORDER,
		APPWORKSPACE,
		HIGHLIGHT,
		HIGHLIGHTTEXT,
		BTNFACE,
		BTNSHADOW,
		GRAYTEXT,
		BTNTEXT,
		INACTIVECAPTIONTEXT,
		BTNHIGHLIGHT,
		BTNDKSHADOW,
		BTNLIGHT,
		INFOTEXT,
		INFOBK,
		STATIC,
		STATICTEXT,
		HOTLIGHT,
		GRADIENTACTIVECAPTION
	}
}
