namespace Jalvador.SharedLibrary.TextEditing
{
  /// <summary>
  /// Flag tests for AnnotationBehaviour. Each one checks that a single bit is set, so the result
  /// does not depend on the other flags.
  /// </summary>
  internal static class AnnotationLayerExtension
  {
    /// <summary>Checks if the annotation hides on CaretChange</summary>
    public static bool IsHideOnCaretChange(this AnnotationLayer.AnnotationBehaviour b)
    {
      return (b & AnnotationLayer.AnnotationBehaviour.HideOnCaretChange) ==
             AnnotationLayer.AnnotationBehaviour.HideOnCaretChange;
    }

    /// <summary>Checks if the annotation hides on Lost Focus</summary>
    public static bool IsHideOnLostFocus(this AnnotationLayer.AnnotationBehaviour b)
    {
      return (b & AnnotationLayer.AnnotationBehaviour.HideOnLostFocus) ==
             AnnotationLayer.AnnotationBehaviour.HideOnLostFocus;
    }

    /// <summary>Checks if the annotation hides when clicked again</summary>
    public static bool IsHideOnClick(this AnnotationLayer.AnnotationBehaviour b)
    {
      return (b & AnnotationLayer.AnnotationBehaviour.HideOnClick) ==
             AnnotationLayer.AnnotationBehaviour.HideOnClick;
    }

    /// <summary>Checks if the annotation revives on Tooltip Event</summary>
    public static bool IsReviveOnTooltipEvent(this AnnotationLayer.AnnotationBehaviour b)
    {
      return (b & AnnotationLayer.AnnotationBehaviour.ReviveOnTooltipEvent) ==
             AnnotationLayer.AnnotationBehaviour.ReviveOnTooltipEvent;
    }

    /// <summary>Checks if the annotation doesn't remove</summary>
    public static bool IsHideButDontRemove(this AnnotationLayer.AnnotationBehaviour b)
    {
      return (b & AnnotationLayer.AnnotationBehaviour.HideButDontRemove) ==
             AnnotationLayer.AnnotationBehaviour.HideButDontRemove;
    }

    /// <summary>Checks if the annotation has automatic Y-Position</summary>
    public static bool IsAutoYPosition(this AnnotationLayer.AnnotationBehaviour b)
    {
      return (b & AnnotationLayer.AnnotationBehaviour.AutoYPosition) ==
             AnnotationLayer.AnnotationBehaviour.AutoYPosition;
    }

    /// <summary>Checks if the annotation has automatic X-Position</summary>
    public static bool IsAutoXPosition(this AnnotationLayer.AnnotationBehaviour b)
    {
      return (b & AnnotationLayer.AnnotationBehaviour.AutoXPosition) ==
             AnnotationLayer.AnnotationBehaviour.AutoXPosition;
    }
  }
}
