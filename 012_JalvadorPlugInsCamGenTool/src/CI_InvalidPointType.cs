/*
 * Describes one compatibility issue: a profile control point whose type is not allowed as the
 * first or last point of its curve. The issue can be omitted, and resolving it sets the point's
 * type to a plain point.
 */
namespace Jalvador.PlugIns.CamGenTool {
	using System;
	using System.ComponentModel;
	using System.Windows;
	using Jalvador.BaseLib;
	using Jalvador.PlugIns.CamGenTool.Properties;
	using Jalvador.ProfilesLib.Models;
	using Jalvador.SharedLibrary;

	using SharedLibrary = Jalvador.SharedLibrary;

	class CI_InvalidPointType : NotifyPropertyChangedBase, ICompatibilityIssue {
		private BasePiecewiseProfileControlPoint _point;
		public CI_InvalidPointType(BasePiecewiseProfileControlPoint point) {
			this._point = point;
		}

		#region ICompatibilityIssue Members
		private bool _isOmitted = true;
		public bool IsOmitted {
			get {
				// CanBeOmitted is always true, so this returns the stored flag, which starts as
				// true.
				return this.CanBeOmitted && _isOmitted;
			}
			set {
				// Change notification is raised only when the value actually changes.
				if (_isOmitted != value) {
					_isOmitted = value;
					this.NotifyPropertyChanged("IsOmitted");
				}
			}
		}
		public bool CanBeOmitted {
			get { return true; }
		}
		public void Resolve() {
			using (((Curve)_point.Owner).SuppressEvents(true)/*avoid undo-redo logic here as it would mess up the compatibility scenario. */) {
				// The point's owner must be a Curve; any other owner makes the cast throw
				// InvalidCastException.
				_point.Type = ProfilePointType.Point;
			}
		}
		public string Description {
			get {
				// IsFirst chooses the message: a first point gets the "cannot start with line"
				// text, and any other point gets the "cannot end with line" text. In both cases
				// the curve's name fills the placeholder.
				return string.Format(_point.IsFirst ? Localizable.StrAProfileCanNotStartWithLine : Localizable.StrAProfileCanNotEndWithLine, ((Curve)_point.Owner).Name);
			}
		}
		public string ResolveAction {
			get {
				return Localizable.StrPointTypeWillBeSetToPoint;
			}
		}
		#endregion
	}
}
