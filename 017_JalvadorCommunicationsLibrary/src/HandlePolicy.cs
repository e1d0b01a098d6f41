namespace Jalvador.CommunicationsLibrary
{
    /// <summary>
    /// How a failed command of a context is treated (SimpleCommunicationsContext.ErrorHandlingPolicy).
    /// </summary>
    public enum HandlePolicy
    {
        ShowMessage,
        Ignore
    }
}
