/*
 * Adds lookup by line and single-marker removal to a collection of text markers.
 */
using System.Collections.Generic;

namespace Jalvador.SharedLibrary
{
    public class TextMarkerCollection : CodeLineElementCollection<TextMarker>
    {
        #region Method
        /// <summary>
        /// Scans every marker and returns a new list, empty when none match; for runtime-value
        /// markers, Line is computed from the document on each call.
        /// </summary>
        public IEnumerable<TextMarker> GetMarkersForLine(int line)
        {
            List<TextMarker> markersForLine = new List<TextMarker>();

            foreach (var marker in this)
            {
                if (marker.Line == line)
                {
                    markersForLine.Add(marker);
                }
            }

            return markersForLine;
        }

        public void RemoveMarkers(TextMarker markerToRemove)
        {
            this.Remove(markerToRemove);
        }
        #endregion
    }
}
