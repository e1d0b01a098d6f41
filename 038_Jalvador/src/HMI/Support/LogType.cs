namespace Jalvador.HMI.Support
{
    /// <summary>
    /// Kinds of the Inspector's execution log lines (InspectorForm.AddExecuteLogMsg): 0 received,
    /// 1 sent, 2 an error, 3 plain text.
    /// </summary>
    static class LogType
    {
        public const int Error = 2;     // this build's own value
    }
}
