/*
 * A popup used for editing. It tracks modification and can apply and close. It shows or hides an
 * error tooltip placed against a target element, below it by default.
 */
using System.ComponentModel;
using System.Windows.Controls.Primitives;
using System.Windows;

namespace Jalvador.SharedLibrary
{
    public interface IPopupEditor : IPopup, INotifyPropertyChanged
    {
        void ApplyAndClose();
        void ShowErrorTooltipFor(UIElement placementTarget, object errorTooltipContent, PlacementMode placementMode = PlacementMode.Bottom);
        void HideErrorTooltip();
        bool IsModified { get; set; }
    }
}
