using ICSharpCode.AvalonEdit.Editing;
using System.Windows;

namespace Jalvador.SharedLibrary.TextEditing
{
    /// <summary>
    /// Weak managers for editor caret and focus events, so editor helpers do not keep an AvalonEdit
    /// caret or element alive.
    /// </summary>
    public static class EditorWeakEventManager
    {
        #region Weak Event Managers

        /// <summary>
        /// Weak event manager for wrapping the <see cref="Caret.PositionChanged"/> event
        /// </summary>
        public sealed class PositionChanged
            : WeakEventManagerT<PositionChanged, Caret>
        {
            #region Overrides of WeakEventManager

            /// <summary>Starts listening for the event on the given source.</summary>
            /// <param name="source">The source to begin listening on.</param>
            protected override void StartListening(Caret source) => source.PositionChanged += DeliverEvent;

            /// <summary>Stops listening for the event on the given source.</summary>
            /// <param name="source">The source to stop listening on.</param>
            protected override void StopListening(Caret source) => source.PositionChanged -= DeliverEvent;

            #endregion
        }

        /// <summary>
        /// Weak event manager for wrapping the <see cref="UIElement.LostKeyboardFocus"/> event
        /// </summary>
        public sealed class LostKeyboardFocus
            : WeakEventManagerT<LostKeyboardFocus, UIElement>
        {
            #region Overrides of WeakEventManager

            /// <summary>Starts listening for the event on the given source.</summary>
            /// <param name="source">The source to begin listening on.</param>
            protected override void StartListening(UIElement source) => source.LostKeyboardFocus += DeliverEvent;

            /// <summary>Stops listening for the event on the given source.</summary>
            /// <param name="source">The source to stop listening on.</param>
            protected override void StopListening(UIElement source) => source.LostKeyboardFocus -= DeliverEvent;

            #endregion
        }

        /// <summary>
        /// Weak event manager for wrapping the <see cref="UIElement.PreviewMouseDown"/> event
        /// </summary>
        public sealed class PreviewMouseDown
            : WeakEventManagerT<PreviewMouseDown, UIElement>
        {
            #region Overrides of WeakEventManager

            /// <summary>Starts listening for the event on the given source.</summary>
            /// <param name="source">The source to begin listening on.</param>
            protected override void StartListening(UIElement source) => source.PreviewMouseDown += DeliverEvent;

            /// <summary>Stops listening for the event on the given source.</summary>
            /// <param name="source">The source to stop listening on.</param>
            protected override void StopListening(UIElement source) => source.PreviewMouseDown -= DeliverEvent;

            #endregion
        }

        /// <summary>
        /// Weak event manager for wrapping the <see cref="UIElement.LostFocus"/> event
        /// </summary>
        public sealed class LostFocus
            : WeakEventManagerT<LostFocus, UIElement>
        {
            #region Overrides of WeakEventManager

            /// <summary>Starts listening for the event on the given source.</summary>
            /// <param name="source">The source to begin listening on.</param>
            protected override void StartListening(UIElement source) => source.LostFocus += DeliverEvent;

            /// <summary>Stops listening for the event on the given source.</summary>
            /// <param name="source">The source to stop listening on.</param>
            protected override void StopListening(UIElement source) => source.LostFocus -= DeliverEvent;

            #endregion
        }
        #endregion Weak Event Managers
    }
}
