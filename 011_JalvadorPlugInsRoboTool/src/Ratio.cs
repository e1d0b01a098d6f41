/*
 * A pair of long values, multiplier and divider, that raises change notifications. It counts as
 * valid only when both values are non-zero. It needs saving only when it is valid and not 1:1.
 * Equality treats a null Ratio as 1:1.
 */
using System;
using Jalvador.BaseLib;

namespace Jalvador.PlugIns.RoboTool
{
	public class Ratio : NotifyPropertyChangedBase, IEquatable<Ratio>
	{
		private long _multiplier;
		private long _divider;

		public static Ratio Identity { get; private set; }

		static Ratio()
		{
			Identity = new Ratio(1, 1);
		}

		/// <summary>
		/// Both fields start at 0, so a Ratio built this way is invalid until both setters run.
		/// </summary>
		public Ratio()
		{
		}

		public Ratio(Ratio src) : this(src._multiplier, src._divider)
		{
		}

		public Ratio(long multiplier, long divider)
		{
			_multiplier = multiplier;
			_divider = divider;
		}

		public long Multiplier
		{
			get => _multiplier;
			set
			{
				if (value != _multiplier)
				{
					// Validity is read before the assignment, so IsValid is reported only when it
					// flips. For example, with Divider 3, changing Multiplier from 0 to 5 raises
					// both Multiplier and IsValid.
					var wasValid = IsValid;
					_multiplier = value;
					NotifyPropertyChanged(nameof(Multiplier));
					if (wasValid != IsValid)
					{
						NotifyPropertyChanged(nameof(IsValid));
					}
				}
			}
		}

		public long Divider
		{
			get => _divider;
			set
			{
				if (value != _divider)
				{
					var wasValid = IsValid;
					_divider = value;
					NotifyPropertyChanged(nameof(Divider));
					if (wasValid != IsValid)
					{
						NotifyPropertyChanged(nameof(IsValid));
					}
				}
			}
		}

		/// <summary>
		/// For example, 2:1 needs saving, 1:1 does not, and 0:4 does not because it is invalid.
		/// </summary>
		public bool NeedsSave => IsValid && (_divider != 1 || _multiplier != 1);

		public bool IsValid => _divider != 0 && _multiplier != 0;

		public Ratio Clone() => new Ratio(_multiplier, _divider);

		public void CopyFrom(Ratio other)
		{
			// Each setter raises its own notifications only when its value differs. The other
			// Ratio must not be null.
			Divider = other.Divider;
			Multiplier = other.Multiplier;
		}

		public bool Equals(Ratio other)
		{
			// A null argument counts as equal only when this Ratio is exactly 1:1.
			return (other != null && _divider == other._divider && _multiplier == other._multiplier)
				|| (other == null && _divider == 1 && _multiplier == 1);
		}

		/// <summary>
		/// Both directions are checked, so Equals(null, 1:1) and Equals(1:1, null) both return
		/// true.
		/// </summary>
		public static bool Equals(Ratio left, Ratio right)
		{
			if (left == null && right == null)
			{
				return true;
			}
			if (left != null && left.Equals(right))
			{
				return true;
			}
			return right != null && right.Equals(left);
		}
	}
}
