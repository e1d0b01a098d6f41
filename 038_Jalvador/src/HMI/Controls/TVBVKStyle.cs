namespace Jalvador.HMI.Controls
{
	/// <summary>
	/// 虚拟键盘样式
	/// </summary>
	public enum TVBVKStyle
	{
		/// <summary>
		/// 整数数字
		/// </summary>
		INT_NUMPAD = 0,
		/// <summary>
		/// 整数数字带ENT
		/// </summary>
		INT_NUMPAD_ENTER = 1,
		/// <summary>
		/// 带小数点
		/// </summary>
		REAL_NUMPAD = 2,
		/// <summary>
		/// 带小数点带ENT
		/// </summary>
		REAL_NUMPAD_ENTER = 3,
		/// <summary>
		/// QWERTY全键盘
		/// </summary>
		QWERTY = 5,
		/// <summary>
		/// 字母按键
		/// </summary>
		ALPHA = 7,
		/// <summary>
		/// 整数,定位123
		/// </summary>
		INT_NUMPAD_123 = 8,
		/// <summary>
		/// 整数带ENT,定位123
		/// </summary>
		INT_NUMPAD_ENTER_123 = 9,
		/// <summary>
		/// 带小数点,定位123
		/// </summary>
		REAL_NUMPAD_123 = 10,
		/// <summary>
		/// 带小数点带ENT,定位123
		/// </summary>
		REAL_NUMPAD_ENTER_123 = 11
	}
}
