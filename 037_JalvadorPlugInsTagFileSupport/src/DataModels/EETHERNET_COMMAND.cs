namespace Jalvador.PlugIns.TagFileSupport.DataModels
{
    /// <summary>
    /// Endpoint codes the export wizard passes to ETHERNET's endpoint parameter query; FIND_FIRST
    /// asks for the first active endpoint, whose number comes back as the value.
    /// </summary>
    public enum EETHERNET_COMMAND
    {
        FIND_FIRST
    }
}
