/*
 * Pairs a caller with an instance name, and offers a shared empty value. DisplayName shows a
 * localized no-instance text when Instance is null or empty. IsSameAs compares only the Instance
 * strings; Caller is ignored.
 */
namespace Jalvador.PlugIns.IEC61131_3.Views
{
	using Jalvador.PlugIns.IEC61131_3.Properties;
	using Jalvador.SharedLibrary.TextEditing;
	using Windows.Native;
	using Jalvador.PlugIns.IEC61131_3.Models;
	using Jalvador.PlugIns.IEC61131_3.Views.Commands;
	using Jalvador.SharedLibrary;
	using Jalvador.SharedLibrary.Interfaces;

	public class InstanceInfo
	{
		public static readonly InstanceInfo EmptyInstanceData = new InstanceInfo(string.Empty, string.Empty);

		public string Caller { get; private set; }
		public string Instance { get; private set; }

		public string DisplayName
		{
			get
			{
				if (string.IsNullOrEmpty(this.Instance))
				{
					return Localizable.StrNoInstance;
				}
				return this.Instance;
			}
		}

		public InstanceInfo(string caller, string instance)
		{
			this.Caller = caller;
			this.Instance = instance;
		}

		/// <summary>
		/// Returns true when neither side has an instance, where a null other counts as having
		/// none. Otherwise the Instance strings must be equal: this "" vs a null other gives true,
		/// and this "A" vs a null other gives false.
		/// </summary>
		public bool IsSameAs(InstanceInfo other)
		{
			if (string.IsNullOrEmpty(this.Instance) && (other == null || string.IsNullOrEmpty(other.Instance)))
				return true;

			if (other == null && string.IsNullOrEmpty(this.Instance))
				return true;

			return other != null && this.Instance == other.Instance;
		}
	}
}
