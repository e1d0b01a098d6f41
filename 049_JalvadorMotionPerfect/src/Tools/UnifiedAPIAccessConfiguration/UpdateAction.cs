namespace Jalvador.MotionPerfect.Tools.UnifiedAPIAccessConfiguration
{
    /// <summary>
    /// Defines the actions that can be applied to containers
    /// when accessing and changing them in a configuration file.
    /// </summary>
    public enum UpdateAction
    {
        /// <summary>
        /// Actions applied to a container in a configuration file.
        /// </summary>
        AddContainer,
        RemoveContainer,
        UpdateContainer,
        ResetContainer
    }
}
