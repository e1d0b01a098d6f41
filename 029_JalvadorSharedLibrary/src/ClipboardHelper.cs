using System.Runtime.InteropServices;
using System.Text;
using Jalvador.SharedLibrary.Properties;
using Pelrorix.Windows.Controls;
using System;
using System.Windows;
using Windows.Native;

namespace Jalvador.SharedLibrary
{
	public static class ClipboardHelper
	{
		// Copy from MSDN - see http://msdn.microsoft.com/en-us/library/ms649015(v=VS.85).aspx
		private const string cbDescriptionFormat = "Version:0.9\r\nStartHTML:{0}\r\nEndHTML:{1}\r\nStartFragment:{2}\r\nEndFragment:{3}\r\n";

		// Copy from MSDN - see http://msdn.microsoft.com/en-us/library/ms649015(v=VS.85).aspx
		private const string cbStartFragment = "<!--StartFragment-->";

		// Copy from MSDN - see http://msdn.microsoft.com/en-us/library/ms649015(v=VS.85).aspx
		private const string cbEndFragment = "<!--EndFragment-->";

		/// <summary>
		/// HRESULT that the clipboard raises when another process has it open.
		/// </summary>
		private const int CLIPBRD_E_CANT_OPEN = unchecked((int)0x800401D0);

		private const int MAX_PATH = 260;


		//
		// See http://msdn.microsoft.com/en-us/library/ms649015(v=VS.85).aspx
		//

		public static	string	PrepareHtmlForClipboard(string htmlIn)
		{
			StringBuilder		result	= new StringBuilder();

			// If the opening body tag is missing, the fragment starts at the beginning of the input.
			int					bodyOpenTag			= htmlIn.IndexOf("<body", StringComparison.OrdinalIgnoreCase);
			int					startBodyTag		= bodyOpenTag < 0 ? 0 : htmlIn.IndexOf('>', bodyOpenTag) + 1;	//Start after the '<body>' tag.
			int					endBodyTag			= htmlIn.IndexOf("</body>", StringComparison.OrdinalIgnoreCase);		//End before the '</body>' tag.
			if (endBodyTag < startBodyTag)
				endBodyTag = htmlIn.Length;

			var				   strUTF8			= Encoding.UTF8;	// Determine byte count in UTF-8 format - NOTE: .NET strings are always UTF-16.
			int					utf8ByteCount		= strUTF8.GetByteCount(htmlIn);

			// Make up the header files
			int					descriptionHeaderNumDigits = 3;
			// Estimates the total size so the offset fields get enough digits. Each extra digit
			// widens the four fields by 4 characters, so the length grows by 4 per loop.
			int					descriptionHeaderLength = utf8ByteCount + (cbDescriptionFormat.Length + cbStartFragment.Length + cbEndFragment.Length);
			while (Math.Pow(10, (double)descriptionHeaderNumDigits) < descriptionHeaderLength)
			{
				descriptionHeaderNumDigits++;
				descriptionHeaderLength += 4;
			}
			string descriptionHeaderFormat = "D" + descriptionHeaderNumDigits.ToString();

			// Placeholders 1 to 4 are zero-padded to the final width. Replacing them later keeps
			// the header length and all computed offsets unchanged.
			result.AppendFormat(cbDescriptionFormat,
				1.ToString(descriptionHeaderFormat),
				2.ToString(descriptionHeaderFormat),
				3.ToString(descriptionHeaderFormat),
				4.ToString(descriptionHeaderFormat));

			// Build clipboard format HTML
			int		descriptionHeaderEndPos	= result.Length;
			result.Append(htmlIn.Substring(0, startBodyTag));
			result.Append(cbStartFragment);
			// Offsets are UTF-8 byte counts, as the CF_HTML format requires, not UTF-16 character
			// counts.
			int		startFragment	= strUTF8.GetByteCount(result.ToString());
			result.Append(htmlIn.Substring(startBodyTag, endBodyTag - startBodyTag));
			int		endFragment		= strUTF8.GetByteCount(result.ToString());
			result.Append(cbEndFragment);
			result.Append(htmlIn.Substring(endBodyTag));
			int		endHTMLVal		= strUTF8.GetByteCount(result.ToString());

			// Replace holders in the Description header to make it real :)
			result.Replace(1.ToString(descriptionHeaderFormat), descriptionHeaderEndPos	.ToString(descriptionHeaderFormat), 0, descriptionHeaderEndPos);
			result.Replace(2.ToString(descriptionHeaderFormat), endHTMLVal				.ToString(descriptionHeaderFormat), 0, descriptionHeaderEndPos);
			result.Replace(3.ToString(descriptionHeaderFormat), startFragment			.ToString(descriptionHeaderFormat), 0, descriptionHeaderEndPos);
			result.Replace(4.ToString(descriptionHeaderFormat), endFragment				.ToString(descriptionHeaderFormat), 0, descriptionHeaderEndPos);

			return result.ToString();
		}

		private static OperationResult SafeSetDataCore<T>(T data, string titleOnError, Func<T, bool> clipboardFunc)
		{
			string		error = string.Empty;
			do
			{
				// On success the loop exits at once. On any failure the user picks Retry to try
				// again, or anything else to cancel.
				try { clipboardFunc(data); return OperationResult.OK; }
				catch (COMException errClipboard)
				{
					error = errClipboard.Message;
					if (errClipboard.ErrorCode == CLIPBRD_E_CANT_OPEN)
					{
						string	apptxt	= string.Empty;
						// The clipboard owner window's title is looked up only to name the
						// blocking application in the message.
						var		hWnd	= User32.GetClipboardOwner();
						if (hWnd != IntPtr.Zero)
						{
							StringBuilder	clsName	= new StringBuilder(MAX_PATH);
							if (User32.GetWindowText(hWnd, clsName, MAX_PATH) > 0)
								apptxt = clsName.ToString();
						}
				
						if (!string.IsNullOrEmpty(apptxt	))	{ error = string.Format(Localizable.ErrTheApplication_0_IsHoldingClipboard_1_, apptxt	, error); }
						else																		{ error = Localizable.ErrTheClipboardIsOpenByAnotherApplication; }
					}
				}
				catch (Exception err)
				{
					error = err.Message;
				}
			} while (MPMessageBox.Show(MPMessageBox.Outlook.Warning, MPSingletons.MainWindow.Window, titleOnError, error,
									   new[] { Localizable.StrRetry, Localizable.StrCancel }, TaskDialogResult.Close, true) == TaskDialogResult.Button1);

			// Reached only when the user declines to retry.
			return OperationResult.UserCancel;
		}

		/// <summary> Safe set text to clipboard. In case of failing, retry with user intervention. </summary>
		/// <param name="text"> The text. </param>
		/// <returns> The result from <see cref="OperationResult"/></returns>
		public static	OperationResult	SafeSetText(string text)																				{ return SafeSetDataCore(text													, Localizable.StrCannotCopyDataToTheClipboard	, t => { Clipboard.SetText			(  t	); return true; } );}
		/// <summary> Safe set data to clipboard. In case of failing, retry with user intervention. </summary>
		/// <param name="format"> Describes the format to use. </param>
		/// <param name="data">   The data. </param>
		/// <returns> The result from <see cref="OperationResult"/></returns>
		public static	OperationResult	SafeSetData(string format, object data)																	{ return SafeSetDataCore(data													, Localizable.StrCannotCopyDataToTheClipboard	, t => { Clipboard.SetData			(format	, t	); return true; } );}
		/// <summary> Safe set data object to clipboard. In case of failing, retry with user intervention. </summary>
		/// <param name="data"> The data object. </param>
		/// <returns> The result from <see cref="OperationResult"/></returns>
		public static	OperationResult	SafeSetDataObject(object data)																			{ return SafeSetDataCore(data													, Localizable.StrCannotCopyDataToTheClipboard	, t => { Clipboard.SetDataObject	(  t	); return true; } );}
		/// <summary> Safe set data object to clipboard. In case of failing, retry with user intervention. </summary>
		/// <param name="data"> The data object. </param>
		/// <param name="copy"> Whether to retain the information in the data object once the application shuts down or not. </param>
		/// <returns> The result from <see cref="OperationResult"/></returns>
		public static	OperationResult	SafeSetDataObject(object data, bool copy)																{ return SafeSetDataObject(data, copy, Localizable.StrCannotCopyDataToTheClipboard);}
		/// <summary> Safe set data object to clipboard. In case of failing, retry with user intervention. </summary>
		/// <param name="data">		 The data object. </param>
		/// <param name="copy">		 Whether to retain the information in the data object once the application shuts down or not. </param>
		/// <param name="titleOnError">	The title on error. </param>
		/// <returns> The result from <see cref="OperationResult"/></returns>
		public static	OperationResult	SafeSetDataObject(object data, bool copy, string titleOnError)											{ return SafeSetDataCore(data													, titleOnError									, t => { Clipboard.SetDataObject	(t, copy); return true; } );}
	}
}
