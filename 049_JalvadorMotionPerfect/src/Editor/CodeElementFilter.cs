/*
 * Narrows code-label elements to the label span around one code location. When the location is in
 * a Program_BASIC_Library, the constructor finds the nearest label above the location line and the
 * nearest label at or below it. FilterElement then keeps only labels of that same location whose
 * line falls in this half-open range. Every other element passes.
 */
using System.Linq;
using Jalvador.SharedLibrary;

namespace Jalvador.MotionPerfect.Editor
{
	internal class CodeElementFilter : ICodeElementFilter
	{
		private CodeLocation _location;
		private int _startScopeLine;
		private int _endScopeLine;
		public CodeElementFilter(CodeLocation location)
		{
			_location = location;

			_startScopeLine = int.MinValue;
			_endScopeLine = int.MaxValue;

			if (_location.Location is Program_BASIC_Library)
			{
				var labels = from f in LibraryManager.GetItems(_location.Location.Project)
							 where ((CodeLocation)f).Location == _location.Location
							 select f;
				CodeLabel? previous = null;
				CodeLabel? next = null;
				foreach (var label in labels)
				{
					if (label.Line < _location.Line)
					{
						if (previous is null || _location.Line - label.Line < _location.Line - previous.Line)
							previous = label;
					}
					else
					{
						if (next is null || label.Line - _location.Line < next.Line - _location.Line)
							next = label;
					}
				}
				if(previous is not null)
				{
					_startScopeLine = previous.Line;
				}
				if (next is not null)
				{
					_endScopeLine = next.Line;
				}
			}
		}

		public bool FilterElement(CodeLineElement element)
		{
			if (element is CodeLabel && ((element as CodeLabel)?.Location == _location.Location))
			{
				var l = element as CodeLabel;
				return l.Line >= _startScopeLine && l.Line < _endScopeLine;
			}
			return true;
		}
	}
}
