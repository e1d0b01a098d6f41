namespace Jalvador.PlugIns.TagFileSupport.DataModels
{
    /// <summary>
    /// Which bindings the selection page shows, by the text their binding path holds. The wizard's
    /// ExportType holds the number and starts at 3, ALL, so every binding is offered unless another
    /// type is chosen.
    /// </summary>
    public enum ExportTypeEnum
    {
        VR = 0,
        TABLE = 1,
        DI = 2,
        ALL = 3,
        DO = 4,
        AI = 5,
        AO = 6
    }
}
