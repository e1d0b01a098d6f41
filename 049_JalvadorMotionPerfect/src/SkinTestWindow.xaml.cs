/*
 * Test window whose hyperlinks copy a named application resource to the clipboard as indented
 * XAML. A message box reports whether the resource was found.
 */
using System.Text;

using Jalvador.SharedLibrary;
using Jalvador.Themes;
using System.IO;

namespace Jalvador.MotionPerfect
{
	public partial class SkinTestWindow : TWindow, IHelp
	{
		#region IHelp Members

		public string HelpKeyword
		{
			get { return nameof(MotionPerfect); }
		}

		#endregion

		public SkinTestWindow()
		{
			InitializeComponent();
		}

		private void OnCopyStyleToClipboard_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			System.Windows.Documents.Hyperlink hl = sender as System.Windows.Documents.Hyperlink;
			if (hl != null)
			{
				// The clicked link's CommandParameter is a second hyperlink. That link's
				// CommandParameter holds the resource key, and its Tag holds the display name.
				System.Windows.Documents.Hyperlink pl = hl.CommandParameter as System.Windows.Documents.Hyperlink;
				if (pl != null)
				{
					object ri = pl.CommandParameter;
					if (ri != null)
					{
						string key = pl.Tag as string;

						// TryFindResource returns null instead of throwing when the key is absent,
						// which leads to the warning branch.
						object value = System.Windows.Application.Current.TryFindResource(ri);
						if (value == null)
							MPMessageBox.Show(MPMessageBox.Outlook.Warning, this, "Resource", string.Format("No resource found for {0}", key));
						else
						{
							StringBuilder sb = new StringBuilder(1024);
							using (StringWriter ts = new StringWriter(sb))
							{
								// Disposing the XML writer flushes the serialized markup into sb
								// before it is read for the clipboard.
								using (System.Xml.XmlTextWriter writer = new System.Xml.XmlTextWriter(ts))
								{
									writer.Formatting = System.Xml.Formatting.Indented;
									System.Windows.Markup.XamlWriter.Save(value, writer);
								}
							}
							System.Windows.Clipboard.SetText(sb.ToString());
							MPMessageBox.Show(MPMessageBox.Outlook.Information, this, "Resource", string.Format("{0} resource copied to the Clipboard", key));
						}
					}
				}
			}

		}
	}
}
